namespace ChartWindows
{
	/// <summary>
	/// Взаимодействие с InfoPanel.xaml
	/// </summary>
	public sealed partial class InfoPanel : System.Windows.Controls.UserControl
	{
		// Конструктор
		public InfoPanel()
		{
			// Builds the twelve row labels declared in the XAML.
			InitializeComponent();
		}
	}
}
