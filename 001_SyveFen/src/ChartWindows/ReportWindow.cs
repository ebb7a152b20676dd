// The layout editor (the main window's Layout editor entry): the main window's layouts, renamed or removed through it.
using System.Windows;
using System.Windows.Controls;
using OBVENO.View;

namespace ChartWindows
{
	public sealed partial class ReportWindow : StyledWindow
	{
		private readonly MainWindow mainWindow;

		public ReportWindow(MainWindow mainWindow)
		{
			this.mainWindow = mainWindow;
			InitializeComponent();
			LayoutsList.ItemsSource = MainWindow.Layouts;
		}

		private void OnLayoutSelected(object sender, SelectionChangedEventArgs e)
		{
			NameTextBox.Text = LayoutsList.SelectedItem as string;
		}

		private void OnRenameClick(object sender, RoutedEventArgs e)
		{
			string layout = LayoutsList.SelectedItem as string;
			if (layout != null && !string.IsNullOrWhiteSpace(NameTextBox.Text) && NameTextBox.Text != layout)
				mainWindow.RenameLayout(layout, NameTextBox.Text);
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			string layout = LayoutsList.SelectedItem as string;
			if (layout != null)
				mainWindow.RemoveLayout(layout);
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
