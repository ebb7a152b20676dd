/*
 * Edits tape window settings in three property grids and saves or loads named presets as JSON
 * files. The general, display and columns grids show the three settings objects passed in; Apply
 * and Load hand a settings object to the parent TapeWindow, while Reset restores defaults with the
 * parent's updates paused. Presets are stored as one ".ats" file per name in the Settings\Files
 * folder under the app folder in the user's Personal folder, and the combo box text picks the
 * name. FillSettingsList fills that combo box from the folder when the window is built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using OBVENO.Common;
using SyveFen;
using SyveFen.Annotations;
using Xceed.Wpf.Toolkit;

namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for SettingsForms.xaml
    /// </summary>
    public sealed partial class TapeSettingsWindow : Window
    {
        /// <summary>
        /// The general settings object, also shown in GeneralGrid; set-default and reset act on it.
        /// </summary>
        private readonly Settings _sets;
        private readonly TapeWindow _parent;

        public TapeSettingsWindow(
            [NotNull] Settings settings, 
            [NotNull] object barSettings, 
            [NotNull] TapeWindow parent, 
            object l2Settings)
        {
            _sets = settings;

            InitializeComponent();

            GeneralGrid.SelectedObject = settings;
            DisplayGrid.SelectedObject = barSettings;
            ColumnsGrid.SelectedObject = l2Settings;

            _parent = parent;

            FillSettingsList();
        }

        private void SetDefaultBtn_OnClick(object sender, RoutedEventArgs e)
        {
            _sets.SetAsDefault();
        }

        private void ApplyBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Only the display grid's object is sent to the parent; the general and columns grids
            // are not passed here.
            _parent.UpdateTapeSettings(this.DisplayGrid.SelectedObject);
        }

        private void ResetToDefaultBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Parent updates are switched off while the defaults are restored and the grid
            // refreshed, then switched back on so the chart is repainted once.
            _parent.EnableUpdates(false);

            _sets.ResetDefault();
            GeneralGrid.Update();

            _parent.EnableUpdates(true);
            _parent.RepaintChart();
        }

        private void SettExitForm_OnLoaded(object sender, RoutedEventArgs e)
        {
            Icon = MainWindow.LoadIconFrame();
        }

        private void SaveSetClick(object sender, RoutedEventArgs e)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var fieldPath = path + @"\" + AppState.AppFolders.AppFolderName;

            try
            {
                fieldPath = fieldPath + @"\Settings\Files";

                // The folder is created on first use so the write below does not fail on a missing
                // directory.
                if (!System.IO.Directory.Exists(fieldPath))
                {
                    System.IO.Directory.CreateDirectory(fieldPath);
                }

                // The path is built by joining strings with backslashes; a combo box text of "Day"
                // gives <Personal>\<AppFolderName>\Settings\Files\Day.ats, and WriteAllText
                // replaces any preset with that name.
                fieldPath = fieldPath + @"\" + PresetComboBox.Text + ".ats";
                var settings = _parent.GetTapeWindowSetting();
                var setStr = JSONHelper.Serialize(settings);

                System.IO.File.WriteAllText(fieldPath, setStr);
            }
            catch { }
        }

        private void LoadSetClick(object sender, RoutedEventArgs e)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var fieldPath = path + @"\" + AppState.AppFolders.AppFolderName;

            try
            {
                fieldPath = fieldPath + @"\Settings\Files";

                if (!System.IO.Directory.Exists(fieldPath))
                {
                    System.IO.Directory.CreateDirectory(fieldPath);
                }

                fieldPath = fieldPath + @"\" + PresetComboBox.Text + ".ats";

                // A missing or unreadable file throws and is swallowed, leaving the window open;
                // only a successful load closes it.
                var setStr = System.IO.File.ReadAllText(fieldPath);
                var set = JSONHelper.Deserialize<TapeWindowSetting>(setStr);

                _parent.UpdateTapeSettings(set);

                Close();
            }
            catch { }
        }

        private void FillSettingsList()
        {
            try
            {
                PresetComboBox.Items.Clear();

                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var fieldPath = path + @"\" + AppState.AppFolders.AppFolderName;

                fieldPath = fieldPath + @"\Settings\Files";

                if (!System.IO.Directory.Exists(fieldPath))
                {
                    System.IO.Directory.CreateDirectory(fieldPath);
                }

                // Every file in the folder is listed by its name without extension, whatever that
                // extension is.
                var filesName = System.IO.Directory.GetFiles(fieldPath);

                foreach (var fileName in filesName)
                {
                    var name = System.IO.Path.GetFileNameWithoutExtension(fileName);

                    PresetComboBox.Items.Add(name);
                }

                // The first preset is preselected so the combo box text names an existing file;
                // with no files the combo box stays empty.
                if (PresetComboBox.Items.Count > 0)
                {
                    PresetComboBox.SelectedIndex = 0;
                }
            }
            catch { }
        }
    }
}
