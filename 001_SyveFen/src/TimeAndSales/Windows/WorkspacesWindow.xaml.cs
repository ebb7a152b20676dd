/*
 * Manages workspace files kept in a folder under the user's Documents folder. The list shows their
 * names without extensions. Save and Load pass a name plus a table suffix to MainWindow. Delete
 * and Import build the file path here. Import copies an outside file into the folder, and Export
 * saves to any path the user picks. Actions that change the folder refresh the list, and selecting
 * an entry copies its name into the text box. Loading is queued on the thread pool and the window
 * closes immediately.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SyveFen.other;
using OBVENO.Common.Logging;

namespace TimeAndSales.Windows
{
    public sealed partial class WorkspacesWindow : Window
    {
        /// <summary>
        /// Main window passed in by the caller; Save, Export and Load hand the actual file work to
        /// it.
        /// </summary>
        private MainWindow mainWindow;

        public WorkspacesWindow(MainWindow view)
        {
            InitializeComponent();
            var pos = SettingsStorage.GetCursorPosition();
            Top = pos.Y;
            Left = pos.X;
            mainWindow = view;
            RefreshWorkspaces();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = nameTextBox.Text;
                mainWindow.workspaceName = text;
                // Saving appends the same table suffix that Delete, Import and Load use, so names
                // shown in the list map back to the same files.
                mainWindow.SaveWorkspace(text + StringTable.aba(-1745252480), StringTable.aba(-1745252458), true);
                RefreshWorkspaces();
            }
            catch
            {
            }
        }

        private void RefreshWorkspaces()
        {
            try
            {
                // Clearing first stops repeated refreshes from adding the same entries twice.
                workspacesListBox.Items.Clear();
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var directoryName = folderPath + StringTable.aba(-1745252534) + AppState.AppFolders.AppFolderName;
                var text = directoryName + StringTable.aba(-1745252542);
                // Every file in the folder is listed, whatever its extension; only the name
                // without extension is shown.
                var files = System.IO.Directory.GetFiles(text);
                foreach (var text2 in files)
                {
                    var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(text2);
                    workspacesListBox.Items.Add(fileNameWithoutExtension);
                }

                // Selecting the first entry gives Load and Delete a target. With an empty folder
                // nothing is selected, and their SelectedItem.ToString call throws into their
                // catch.
                if (workspacesListBox.Items.Count > 0)
                    workspacesListBox.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = workspacesListBox.SelectedItem.ToString();
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var directoryName = folderPath + StringTable.aba(-1745252534) + AppState.AppFolders.AppFolderName;
                directoryName = directoryName + StringTable.aba(-1745252525) + text + StringTable.aba(-1745252480);
                System.IO.File.Delete(directoryName);
                RefreshWorkspaces();
            }
            catch
            {
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                var openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = StringTable.aba(-1745252440);
                if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                var destFileName = folderPath + StringTable.aba(-1745252534) + AppState.AppFolders.AppFolderName;
                destFileName = destFileName + StringTable.aba(-1745252525) + System.IO.Path.GetFileNameWithoutExtension(openFileDialog.FileName) + StringTable.aba(-1745252480);
                // Overwrite is true, so importing a file whose name matches an existing workspace
                // replaces that workspace.
                System.IO.File.Copy(openFileDialog.FileName, destFileName, true);
                RefreshWorkspaces();
                // Selecting the imported name raises SelectionChanged, which copies that name into
                // the text box.
                workspacesListBox.SelectedItem = fileNameWithoutExtension;
            }
            catch
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Icon = MainWindow.LoadIconFrame();
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is read on the UI thread; the worker uses only this captured string,
                // not the list box.
                var name = workspacesListBox.SelectedItem.ToString();
                // MainWindow's static layout list and layout name are reset before the load is
                // queued.
                MainWindow.layoutNameList.Clear();
                MainWindow.layoutName = StringTable.aba(-1745239451);
                // LoadWorkspace runs on a thread-pool thread, so Close below does not wait for the
                // load to finish.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    mainWindow.workspaceName = name;
                    mainWindow.LoadWorkspace(name + StringTable.aba(-1745252480), StringTable.aba(-1745252458));
                });
                Close();
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = StringTable.aba(-1745252440);
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    mainWindow.SaveWorkspace(saveFileDialog.FileName, string.Empty, false);
            }
            catch
            {
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WorkspacesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the list is cleared during a refresh, so the name box
            // keeps its text.
            if (workspacesListBox.SelectedItem == null)
                return;
            nameTextBox.Text = workspacesListBox.SelectedItem.ToString();
        }
    }
}
