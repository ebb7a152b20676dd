// The hot-keys window (the main window's Screener entry; its older copy is TimeAndSales/Windows/ScreenerWindow.cs).
using System;
using System.Windows;
using OBVENO.View;

namespace ChartWindows
{
	public sealed partial class PanelSetupWindow : StyledWindow
	{
		/// <summary>The view model of the open window, which the key capture window edits.</summary>
		public static HotKeysViewModel ViewModel;

		public PanelSetupWindow()
		{
			ViewModel = new HotKeysViewModel();
			InitializeComponent();
			DataContext = ViewModel;
			// The keys are a plain dictionary changed in place, so the list is redrawn on each change.
			ViewModel.PropertyChanged += (sender, e) => KeysList.Items.Refresh();
			Icon = MainWindow.LoadIconFrame();
			POINT cursorPosition = SettingsStorage.GetCursorPosition();
			Top = cursorPosition.y;
			Left = cursorPosition.x;
		}

		private void OnClosed(object sender, EventArgs e)
		{
			HotKeysViewModel.SaveKeys();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OnRefreshClick(object sender, RoutedEventArgs e)
		{
			ViewModel.RestoreDefaultKeys();
		}

		private void OnReloadClick(object sender, RoutedEventArgs e)
		{
			ViewModel.ClearKeys();
		}
	}
}
