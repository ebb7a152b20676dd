/*
 * Lets the user pick, save, delete, export and import chart templates and chart snapshots for the
 * ChartBox passed to the constructor. Templates and snapshots each live in their own folder under
 * the user's Personal folder, and the window fills two lists from those folders as it is built.
 * SourceTabs chooses the kind: index 0 works on templates, any other index on snapshots. Saving
 * turns the chart's template or its settings into JSON and writes it either through
 * SettingsStorage or to a file the user picks.
 */
namespace TimeAndSales.Windows
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    using OBVENO.Common;
    using ChartWindows;
    using SyveFen.Chartingg.ChartControl;
    using System.Windows.Forms;

    /// <summary>
    /// Chart manage window
    /// </summary>
    public sealed partial class ChartTemplateWindow : Window
    {
        #region private fields

        /// <summary>
        /// The chart every load, save and delete acts on; it is set once in the constructor.
        /// </summary>
        private readonly ChartBox _chartBox;

        #endregion

        #region ctrl

        public ChartTemplateWindow(ChartBox chartBox)
        {
            this.InitializeComponent();
            // Opens the window at the stored cursor position rather than at a default place.
            var position = SettingsStorage.GetCursorPosition();
            this.Top = position.y;
            this.Left = position.x;

            // LoadTemplates touches only the two lists and the folders, so it can run before
            // _chartBox is assigned.
            this.LoadTemplates();
            _chartBox = chartBox;
        }
        #endregion


        #region events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Icon = MainWindow.LoadIconFrame();
        }

        private void TemplatelistBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Загрузить темплейт/снапшот выбранный в списке
        /// </summary>
        private void TemplateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem is cast to string and passed on as a bare name without extension,
                // the same form the lists hold.
                if (SourceTabs.SelectedIndex == 0)
                {
                    _chartBox.LoadTemplate((string)TemplateList.SelectedItem); 
                }
                else
                {
                    _chartBox.LoadSnapshot((string)SnapshotList.SelectedItem);
                }
                // Close is reached only if the load did not throw; after an exception the window
                // stays open and the message is logged.
                this.Close();
            }
            catch (Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogDebug(this,ex.Message);
            }
        }

        /// <summary>
        /// Сохранить текущий чарт в выбранный темплейт/снапшот
        /// </summary>
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Uses the editable text of the list, so typing a name that is not in the list saves
            // under that new name.
            if (this.SourceTabs.SelectedIndex == 0)
            {
                this.SaveTemplateToStorage(this.TemplateList.Text);
            }
            else
            {
                this.SaveSettingsToStorage(this.SnapshotList.Text);
            }
        }

        /// <summary>
        /// Сохранить текущий чарт как новый темплейт
        /// </summary>
        private void NewSnapshotBtn_Click(object sender, RoutedEventArgs e)
        {
            // Always saves the current chart as a template named "new", replacing any earlier
            // "new" template through SettingsStorage.
            this.SaveTemplateToStorage("new");
        }



        /// <summary>
        /// Удалить файл темплейта/снапшота
        /// </summary>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.SourceTabs.SelectedIndex == 0)
            {
                _chartBox.DeleteTemplate(this.TemplateList.Text);

                var templates = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                TemplateList.Items.Clear();
                // Rebuilds the template list from disk after the delete, using the same folder and
                // "!default" filter as LoadTemplates.
                string templatesFolder = $@"{templates}\Strategies\{System.IO.Path.GetFileName(SettingsStorage.RootFolder)}\Templates\Charts";
                var tempatesList = Directory.GetFiles(templatesFolder);
                foreach (var temp in tempatesList)
                {
                    var fileName = Path.GetFileNameWithoutExtension(temp);
                    if (fileName != "!default")
                    {
                        TemplateList.Items.Add(fileName);
                    }
                }
            }
            else
            {
                _chartBox.DeleteSnapshot(this.SnapshotList.Text);
                
                var templates = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SnapshotList.Items.Clear();
                // Rebuilds the snapshot list the same way; snapshots get no "!default" filter.
                string templatesFolder = $@"{templates}\Strategies\{System.IO.Path.GetFileName(SettingsStorage.RootFolder)}\Snapshots\Charts";

                var tempatesList = Directory.GetFiles(templatesFolder);
                foreach (var temp in tempatesList)
                {
                    var fileName = Path.GetFileNameWithoutExtension(temp);
                    SnapshotList.Items.Add(fileName);
                }
            }
        }

        /// <summary>
        /// Сохранить чарт в другое место 
        /// </summary>
        private void SaveAsBtn_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                var dlg = new SaveFileDialog();
                var result = dlg.ShowDialog();
                // Cancelling or closing the dialog leaves the handler without writing anything.
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                if (this.SourceTabs.SelectedIndex == 0)
                {
                    // запись
                    this.SaveTemplateToFile(dlg.FileName);

                }
                else
                {
                    // запись 
                    this.SaveSettingsToFile(dlg.FileName);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Метод Сохранения снапшота
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveSettingsToFile(string fileName)
        {
            try
            {
                // Takes the chart form's settings, which is the snapshot content, not the template
                // that GetTemplate returns.
                var json = JSONHelper.Serialize(_chartBox._chartForm.GetSettings());

                var path = fileName;
                var text = json;
                // WriteAllText replaces any existing file at that path.
                System.IO.File.WriteAllText(path, text);
            }
            catch (Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Метод сохранения темплейта как новый файл
        /// </summary>
        public void SaveTemplateToFile(string fileName)
        {
            try
            {
                var json = JSONHelper.Serialize(this._chartBox.GetTemplate());

                var path = fileName;
                var text = json;
                System.IO.File.WriteAllText(path, text);
            }
            catch (Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
            }
        }


        /// <summary>
        /// Метод сохранения снапшота
        /// </summary>
        public void SaveSettingsToStorage(string snapshotName)
        {
            try
            {
                var json = JSONHelper.Serialize(this._chartBox._chartForm.GetSettings());

                var text = json;
                // The "snapshot_template" argument keeps snapshots apart from templates, which
                // SaveTemplateToStorage saves with "chart_template".
                SettingsStorage.Save(snapshotName, "snapshot_template", text);
            }
            catch (Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Метод Сохранения темплейта
        /// </summary>
        public void SaveTemplateToStorage(string templateName)
        {
            try
            {
                var json = JSONHelper.Serialize(_chartBox.GetTemplate());
                var text = json;
                // Saved under the template kind key; the list is not reloaded, so a new name
                // appears only when the window is next built.
                SettingsStorage.Save(templateName, "chart_template", text);
            }
            catch (Exception ex)
            {
                OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        #endregion

        private void ImportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // выбор файла

                var dlg = new OpenFileDialog();
                var result = dlg.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                var templatePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string newFile;

                var fileName = Path.GetFileNameWithoutExtension(dlg.FileName);


                // The base folder is Personal\Strategies\ plus the last segment of
                // SettingsStorage.RootFolder; a root of C:\Apps\Foo gives Personal\Strategies\Foo.
                newFile = templatePath + $@"\Strategies\{System.IO.Path.GetFileName(SettingsStorage.RootFolder)}";
                var fileList = File.ReadAllText(dlg.FileName);
                // The file's whole text decides its kind: if it contains
                // "ChartColorsSerialization" it is a snapshot, otherwise a template.
                if (fileList.Contains("ChartColorsSerialization"))
                {
                    newFile = newFile + @"\Snapshots\Charts\";
                    newFile = newFile + Path.GetFileNameWithoutExtension(dlg.FileName);
                    // The copy keeps only the name without extension and overwrites a file of that
                    // name; importing eu.json as a snapshot yields Snapshots\Charts\eu.
                    System.IO.File.Copy(dlg.FileName, newFile, true);
                    // Loads by the bare name just copied in, so the imported chart shows at once.
                    _chartBox.LoadSnapshot(fileName);
                }
                else
                {
                    newFile = newFile + @"\Templates\Charts\";
                    newFile = newFile + Path.GetFileNameWithoutExtension(dlg.FileName);
                    System.IO.File.Copy(dlg.FileName, newFile, true);
                    _chartBox.LoadTemplate(fileName);

                }

                // Reached only when the copy and the load both succeed.
                this.Close();
            }

            catch (Exception)
            {
            }
        }

        #region private methods

        /// <summary>
        /// Получаем список темплейтов и снапшотов из локальной директории
        /// </summary>
        private void LoadTemplates()
        {
            // удаляем содержание ComboBox
            TemplateList.Items.Clear();
            SnapshotList.Items.Clear();

            string templatesFolder;
            string templatesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Same folder layout as in ImportBtn_Click: Personal\Strategies\<root folder
            // name>\Templates\Charts.
            templatesFolder = $@"{templatesPath}\Strategies\{System.IO.Path.GetFileName(SettingsStorage.RootFolder)}\Templates\Charts";

            // Both the template and the snapshot folders are created when missing.
            if (!Directory.Exists(templatesFolder))
            {
                // Creating the folder here lets Directory.GetFiles below, and in DeleteBtn_Click,
                // read it without a missing-folder error.
                Directory.CreateDirectory(templatesFolder);
            }

            var tempatesList = Directory.GetFiles(templatesFolder);

            foreach (var filePename in tempatesList)
            {
                var fileName = Path.GetFileNameWithoutExtension(filePename);
                // The "!default" template is never listed, so it cannot be picked, saved over or
                // deleted from this window.
                if (fileName != "!default")
                {
                    TemplateList.Items.Add(fileName);
                }
            }

            // The same variable is reused for the snapshot folder, which is built and listed the
            // same way but without the "!default" filter.
            templatesFolder = $@"{templatesPath}\Strategies\{System.IO.Path.GetFileName(SettingsStorage.RootFolder)}\Snapshots\Charts";

            if (!Directory.Exists(templatesFolder))
            {
                Directory.CreateDirectory(templatesFolder);
            }

            tempatesList = Directory.GetFiles(templatesFolder);

            foreach (var filePename in tempatesList)
            {
                var fileName = Path.GetFileNameWithoutExtension(filePename);

                SnapshotList.Items.Add(fileName);
            }
        }

        #endregion
    }
}
