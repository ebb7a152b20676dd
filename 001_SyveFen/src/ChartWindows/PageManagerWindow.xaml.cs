/*
 * Manages saved workspace pages, each stored as a file in the folder that
 * SettingsStorage.GetDataPath resolves. A page's name is its file name without the extension, and
 * that extension is appended again whenever a path is built. Open, Delete and Import change the
 * folder and then call LoadPages to rebuild the list. Select hands the chosen page to
 * MainWindow.LoadWorkspace. Changing the selection copies the page name into nameTextBox, which
 * Open uses as the name to save under.
 */
using OBVENO.Common.Logging;
using OBVENO.View;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ChartWindows
{
	public sealed partial class PageManagerWindow : StyledWindow
	{
		/// <summary>
		/// The window whose workspace is saved, loaded and exported. It is set once in the
		/// constructor, before the first LoadPages, which reads its ServerName.
		/// </summary>
		private MainWindow mainWindow;

		public PageManagerWindow(MainWindow mainWindow)
		{
			InitializeComponent();
			this.mainWindow = mainWindow;
			LoadPages();
		}

		private void OpenButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string pageName = nameTextBox.Text;
				// ServerName is set before saving so that the following LoadPages finds this name
				// in the list and selects it.
				mainWindow.ServerName = pageName;
				mainWindow.SaveWorkspace(pageName + ResourceStrings.LookupString(-1879460797), ResourceStrings.LookupString(-1879460791), true);
				LoadPages();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
				OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Clears and refills the list from the page folder. It selects the current ServerName if
		/// present, otherwise the first entry. Any failure, such as a missing folder, is swallowed
		/// and leaves the list empty.
		/// </summary>
		private void LoadPages()
		{
			try
			{
				pageList.Items.Clear();
				string folder = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879460791));
				string[] files = Directory.GetFiles(folder);
				foreach (string file in files)
				{
					pageList.Items.Add(Path.GetFileNameWithoutExtension(file));
				}
				if (pageList.Items.Count != 0)
				{
					if (pageList.Items.Contains(mainWindow.ServerName))
					{
						// Setting SelectedItem raises PageList_SelectionChanged, which puts the
						// name into nameTextBox.
						pageList.SelectedItem = mainWindow.ServerName;
						pageList.ScrollIntoView(pageList.SelectedItem);
					}
					else
					{
						pageList.SelectedIndex = 0;
					}
				}
			}
			catch
			{
			}
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With nothing selected, SelectedItem is null and ToString throws. The empty catch
				// then makes Delete do nothing.
				string pageName = pageList.SelectedItem.ToString();
				string folder = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879460791));
				string path = Path.Combine(folder, pageName + ResourceStrings.LookupString(-1879460797));
				File.Delete(path);
				LoadPages();
			}
			catch
			{
			}
		}

		private void SelectButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MessageBoxResult result = OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, SyveFen.Properties.Resources.OverwritePageQuestion(), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
				// Answering No does not cancel the load. It only passes overwrite = false to
				// LoadWorkspace.
				bool overwrite = result == MessageBoxResult.Yes;
				string pageName = pageList.SelectedItem.ToString();
				MainWindow.CurrentLayout = ResourceStrings.LookupString(-1879447386);
				// The load runs on a thread-pool thread, while this window closes at once.
				// pageName and overwrite are captured as locals before the window goes away.
				ThreadPool.QueueUserWorkItem(state =>
				{
					mainWindow.ServerName = pageName;
					mainWindow.LoadWorkspace(pageName + ResourceStrings.LookupString(-1879460797), ResourceStrings.LookupString(-1879460791), overwrite);
				});
				base.Close();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			}
		}

		/// <summary>
		/// Copies the chosen file into the page folder under its own name, replacing any page with
		/// that name. It then selects the page and runs the Select path, which asks the overwrite
		/// question and loads it.
		/// </summary>
		private void ImportButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
				dialog.Filter = ResourceStrings.LookupString(-1879460805);
				dialog.DefaultExt = ResourceStrings.LookupString(-1879460797);
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string folder = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879460791));
					string pageName = Path.GetFileNameWithoutExtension(dialog.FileName);
					string target = Path.Combine(folder, pageName + ResourceStrings.LookupString(-1879460797));
					File.Copy(dialog.FileName, target, true);
					LoadPages();
					pageList.SelectedItem = pageName;
					SelectButton_Click(sender, e);
				}
			}
			catch
			{
			}
		}

		private void ExportButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
				dialog.Filter = ResourceStrings.LookupString(-1879460805);
				dialog.DefaultExt = ResourceStrings.LookupString(-1879460797);
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Exports by saving straight to the chosen path with an empty folder key, so
					// the page list is not touched.
					mainWindow.SaveWorkspace(dialog.FileName, string.Empty, false);
				}
			}
			catch
			{
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedItem becomes null when LoadPages clears the list, so this check skips those
			// events.
			if (pageList.SelectedItem != null)
			{
				nameTextBox.Text = pageList.SelectedItem.ToString();
			}
		}
	}
}
