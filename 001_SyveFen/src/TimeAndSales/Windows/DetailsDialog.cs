/*
 * Shows a message dialog that swaps between two texts and can open a given address. The
 * constructor sets the title, shows the long text first, labels the link button, and hides that
 * button when the address is empty. OnLoaded collapses the toggle when AppState.AppFolders.bta is
 * false.
 */
using System.Diagnostics;
using System.Windows;

using ChartWindows;
namespace TimeAndSales.Windows {
	public sealed partial class DetailsDialog : Window
	{
		/// <summary>
		/// Starts false, which matches the long text the constructor shows; each toggle click flips
		/// it.
		/// </summary>
		private bool More = false;
		private string shrt = string.Empty;
		private string lng = string.Empty;
		private string url = string.Empty;

		public DetailsDialog(string m, string m2, string t, string addr, string linkmes)
		{
			InitializeComponent();
			Title = t;
			url = addr;
			shrt = m;
			lng = m2;
			messageText.Text = lng;
			linkButton.Content = linkmes;
			if (addr == string.Empty)
				linkButton.Visibility = System.Windows.Visibility.Hidden;
			Icon = MainWindow.LoadIconFrame();
		}
		
		private void OnMoreClick(object sender, RoutedEventArgs e)
		{
			More = !More;
			if (More)
			{
				toggleButton.Content = "<--Less";
				messageText.Text = shrt;
			}
			else
			{
				toggleButton.Content = "Читать далее...";
				messageText.Text = lng;
			}

		}

		private void OnMoreMes(object sender, RoutedEventArgs e)
		{
			// Hands the stored address to the shell through Process.Start.
			Process.Start(this.url);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (!AppState.AppFolders.bta)
			{
				this.toggleButton.Visibility = System.Windows.Visibility.Collapsed;
			}
		}
	}
}
