/*
 * Lets the user choose and preview sound files for the settings held in the shared AppServices.dgc
 * object, which becomes the window's DataContext. Elements inside each list row's template are
 * wired through IStyleConnector. One of them plays the row's file, and two open a file dialog that
 * writes the chosen path back to the row's SoundFileSetting. Path changes apply to those objects
 * at once, but only the save button calls dgc.Save; the close button just closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using SyveFen.other;
using Microsoft.Win32;

namespace TimeAndSales.Windows
{
	public sealed class SoundSettingsWindow : Window, IComponentConnector, IStyleConnector
	{
		internal Button SaveButton;

		internal Button CloseButton;

		internal ListView SoundsList;

		internal Border PreviewBorder;

		private bool _contentLoaded;

		public SoundSettingsWindow()
		{
			InitializeComponent();
			try
			{
				// The icon and the DataContext share one try block, so a failure while loading the
				// icon also leaves DataContext unset.
				Icon = MainWindow.LoadIconFrame();
				DataContext = AppServices.dgc;
			}
			catch
			{
			}
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppServices.dgc.Save();
			}
			catch
			{
			}
			// Close runs even when Save throws, so a failed save gives no sign to the user.
			Close();
		}

		private void BrowseSound_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The row's data comes from the clicked element's DataContext. If that is not a
				// SoundFileSetting, sound is null and the next property read throws into the empty
				// catch.
				SoundFileSetting sound = ((FrameworkElement)sender).DataContext as SoundFileSetting;

				OpenFileDialog dialog = new OpenFileDialog();
				dialog.DefaultExt = ResourceStrings.aba(-1745249368);
				// The current path is used both as the dialog's starting directory and as its
				// preselected file name.
				dialog.InitialDirectory = sound.Path;
				dialog.Filter = ResourceStrings.aba(-1745249348);
				dialog.FileName = sound.Path;

				if (dialog.ShowDialog() == true)
				{
					sound.Path = dialog.FileName;
				}
			}
			catch
			{
			}
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocater = new Uri(ResourceStrings.aba(-1745249443), UriKind.Relative);
			Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					SaveButton = (Button)target;
					SaveButton.Click += new RoutedEventHandler(SaveButton_Click);
					return;
				case 2:
					CloseButton = (Button)target;
					CloseButton.Click += new RoutedEventHandler((object o, RoutedEventArgs a) =>
					{
						Close();
					});
					return;
				case 3:
					SoundsList = (ListView)target;
					return;
				case 7:
					PreviewBorder = (Border)target;
					return;
			}
			_contentLoaded = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				// Ids 4 to 6 belong to elements inside templates, so this runs once for each
				// generated row rather than once for the window.
				case 4:
					((System.Windows.Shapes.Polygon)target).MouseUp += new MouseButtonEventHandler((object o, MouseButtonEventArgs e) =>
					{
						try
						{
							SoundFileSetting sound = ((FrameworkElement)o).DataContext as SoundFileSetting;

							SoundPlayer player = new SoundPlayer();
							player.SoundLocation = sound.Path;
							player.Play();
						}
						catch
						{
						}
					});
					return;
				case 5:
					((Image)target).MouseUp += new MouseButtonEventHandler(BrowseSound_MouseUp);
					return;
				case 6:
					((Button)target).Click += new RoutedEventHandler((object o, RoutedEventArgs e) =>
					{
						try
						{
							SoundFileSetting sound = ((FrameworkElement)o).DataContext as SoundFileSetting;

							OpenFileDialog dialog = new OpenFileDialog();
							dialog.DefaultExt = ResourceStrings.aba(-1745249368);
							dialog.InitialDirectory = sound.Path;
							dialog.Filter = ResourceStrings.aba(-1745249348);
							dialog.FileName = sound.Path;

							if (dialog.ShowDialog() == true)
							{
								sound.Path = dialog.FileName;
							}
						}
						catch
						{
						}
					});
					return;
			}
		}
	}
}
