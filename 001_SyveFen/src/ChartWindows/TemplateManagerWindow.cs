using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using SyveFen;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
	public sealed class TemplateManagerWindow : StyledWindow, IComponentConnector
	{
		public TemplateManagerWindow(ChartWindow chartWindow)
		{
			InitializeComponent();
			RefreshLists();
			this.chartWindow = chartWindow;
		}

		private void RefreshLists()
		{
			templateList.Items.Clear();
			settingList.Items.Clear();
			templateFiles.Clear();
			settingFiles.Clear();
			string text = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879441842));
			string[] files = Directory.GetFiles(text);
			string value;
			foreach (string text2 in files)
			{
				value = Path.GetFileNameWithoutExtension(text2);
				templateFiles.Add(new Tuple<string, string>(value, text2));
				if (value != ResourceStrings.LookupString(-1879497065))
				{
					templateList.Items.Add(value);
				}
			}
			text = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457394));
			files = Directory.GetFiles(text, ResourceStrings.LookupString(-1879497084));
			string text3;
			foreach (string text4 in files)
			{
				text3 = Path.GetFileNameWithoutExtension(text4);
				settingFiles.Add(new Tuple<string, string>(text3, text4));
				settingList.Items.Add(text3);
			}
		}

		private void LoadButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (tabs.SelectedIndex == 0)
				{
					TemplateNameFilter templateFilter = new TemplateNameFilter();
					templateFilter.TemplateName = (string)templateList.SelectedItem;
					string text = Enumerable.First<Tuple<string, string>>(templateFiles, new Func<Tuple<string, string>, bool>(templateFilter.MatchesTemplateName)).Item2;
					if (WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mkx(), templateFilter.TemplateName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
					{
						return;
					}
					chartWindow.ImportTemplate(text);
				}
				else
				{
					SettingNameFilter settingFilter = new SettingNameFilter();
					settingFilter.SettingName = (string)settingList.SelectedItem;
					string item2 = Enumerable.First<Tuple<string, string>>(settingFiles, new Func<Tuple<string, string>, bool>(settingFilter.MatchesSettingName)).Item2;
					if (WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mkw(), settingFilter.SettingName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
					{
						return;
					}
					chartWindow.ApplySettings(item2);
				}
				Close();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			if (tabs.SelectedIndex == 0)
			{
				if (WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mld(), templateNameBox.Text), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				{
					return;
				}
				SaveTemplate(templateNameBox.Text);
			}
			else
			{
				if (WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mlc(), settingNameBox.Text), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				{
					return;
				}
				SaveWindowSettings(settingNameBox.Text + ResourceStrings.LookupString(-1879497078));
			}
			RefreshLists();
		}

		private void SaveDefaultButton_Click(object sender, RoutedEventArgs e)
		{
			SaveTemplate(ResourceStrings.LookupString(-1879441822));
		}

		private void ExportButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
				if (tabs.SelectedIndex == 1)
				{
					saveFileDialog.DefaultExt = ResourceStrings.LookupString(-1879497104);
					saveFileDialog.Filter = ResourceStrings.LookupString(-1879497115);
				}
				else
				{
					saveFileDialog.Filter = ResourceStrings.LookupString(-1879497127);
				}
				System.Windows.Forms.DialogResult dialogResult = saveFileDialog.ShowDialog();
				if (dialogResult != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}
				if (tabs.SelectedIndex == 0)
				{
					ExportTemplate(saveFileDialog.FileName);
					return;
				}
				ExportWindowSettings(saveFileDialog.FileName);
			}
			catch
			{
			}
		}

		public void ExportWindowSettings(string fileName)
		{
			try
			{
				string msg = JSONHelper.Serialize<ChartWindowSetting>(chartWindow.GetWindowSettings());
				File.WriteAllText(fileName, msg);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		public void ExportTemplate(string fileName)
		{
			try
			{
				string msg = JSONHelper.Serialize<ChartTemplate>(chartWindow.ResolveTemplate());
				File.WriteAllText(fileName, msg);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		public void SaveWindowSettings(string fileName)
		{
			try
			{
				string msg = JSONHelper.Serialize<ChartWindowSetting>(chartWindow.GetWindowSettings());
				SettingsStorage.Save(fileName, ResourceStrings.LookupString(-1879457394), msg);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		public void SaveTemplate(string fileName)
		{
			try
			{
				string msg = JSONHelper.Serialize<ChartTemplate>(chartWindow.ResolveTemplate());
				SettingsStorage.Save(fileName, ResourceStrings.LookupString(-1879441842), msg);
				RefreshLists();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		private void ImportButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
				if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
					if (File.ReadAllText(openFileDialog.FileName).Contains(ResourceStrings.LookupString(-1879497153)))
					{
						File.Copy(openFileDialog.FileName, Path.Combine(SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457394)), fileNameWithoutExtension + ResourceStrings.LookupString(-1879497078)), true);
						chartWindow.ApplySettings(fileNameWithoutExtension + ResourceStrings.LookupString(-1879497078));
					}
					else
					{
						File.Copy(openFileDialog.FileName, Path.Combine(SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879441842)), fileNameWithoutExtension), true);
						chartWindow.ImportTemplate(fileNameWithoutExtension);
					}
					Close();
				}
			}
			catch
			{
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Application.LoadComponent(this, new Uri(ResourceStrings.LookupString(-1879497170), UriKind.Relative));
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((TemplateManagerWindow)target).KeyDown += delegate(object o, KeyEventArgs s)
				{
					if (s.Key == Key.Escape)
					{
						Close();
					}
					if (s.Key == Key.Return)
					{
						LoadButton_Click(o, null);
					}
				};
				return;
			case 2:
				((MenuItem)target).Click += delegate(object o, RoutedEventArgs r)
				{
					optionsPopup.IsOpen = !optionsPopup.IsOpen;
				};
				return;
			case 3:
				optionsPopup = (Popup)target;
				return;
			case 4:
				loadButton = (Button)target;
				loadButton.Click += LoadButton_Click;
				return;
			case 5:
				saveButton = (Button)target;
				saveButton.Click += SaveButton_Click;
				return;
			case 6:
				saveDefaultButton = (Button)target;
				saveDefaultButton.Click += SaveDefaultButton_Click;
				return;
			case 7:
				deleteButton = (Button)target;
				deleteButton.Click += delegate(object o, RoutedEventArgs r)
				{
					if (tabs.SelectedIndex == 0)
					{
						if (WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mkv(), templateNameBox.Text), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
						{
							return;
						}
						SettingsStorage.Delete((string)templateList.SelectedItem, ResourceStrings.LookupString(-1879441842));
						templateList.Items.Clear();
					}
					else
					{
						if (WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mku(), settingNameBox.Text), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
						{
							return;
						}
						SettingsStorage.Delete(settingNameBox.Text + ResourceStrings.LookupString(-1879497078), ResourceStrings.LookupString(-1879457394));
						settingList.Items.Clear();
					}
					RefreshLists();
				};
				return;
			case 8:
				importButton = (Button)target;
				importButton.Click += ImportButton_Click;
				return;
			case 9:
				exportButton = (Button)target;
				exportButton.Click += ExportButton_Click;
				return;
			case 10:
				tabs = (TabControl)target;
				return;
			case 11:
				templatesTab = (TabItem)target;
				return;
			case 12:
				templateNameBox = (TextBox)target;
				return;
			case 13:
				templateList = (ListBox)target;
				templateList.SelectionChanged += delegate(object o, SelectionChangedEventArgs s)
				{
					templateNameBox.Text = (string)templateList.SelectedItem;
				};
				return;
			case 14:
				settingsTab = (TabItem)target;
				return;
			case 15:
				settingNameBox = (TextBox)target;
				return;
			case 16:
				settingList = (ListBox)target;
				settingList.SelectionChanged += delegate(object o, SelectionChangedEventArgs s)
				{
					settingNameBox.Text = (string)settingList.SelectedItem;
				};
				return;
			default:
				this.contentLoaded = true;
				return;
			}
		}

		private readonly ChartWindow chartWindow;

		private readonly List<Tuple<string, string>> templateFiles = new List<Tuple<string, string>>();

		private readonly List<Tuple<string, string>> settingFiles = new List<Tuple<string, string>>();

		internal Popup optionsPopup;

		internal Button loadButton;

		internal Button saveButton;

		internal Button saveDefaultButton;

		internal Button deleteButton;

		internal Button importButton;

		internal Button exportButton;

		internal TabControl tabs;

		internal TabItem templatesTab;

		internal TextBox templateNameBox;

		internal ListBox templateList;

		internal TabItem settingsTab;

		internal TextBox settingNameBox;

		internal ListBox settingList;

		private bool contentLoaded;

		private sealed class TemplateNameFilter
		{
			public bool MatchesTemplateName(Tuple<string, string> item)
			{
				return item.Item1 == this.TemplateName;
			}

			public string TemplateName;
		}

		private sealed class SettingNameFilter
		{
			public bool MatchesSettingName(Tuple<string, string> item)
			{
				return item.Item1 == this.SettingName;
			}

			public string SettingName;
		}
	}
}
