// Window of the main window's "Report" item, defined nowhere: its caller hands it the main window and reads nothing back, so only the plain window.
using OBVENO.View;

namespace ChartWindows
{
	public sealed class ReportWindow : StyledWindow
	{
		private readonly MainWindow mainWindow;

		public ReportWindow(MainWindow mainWindow)
		{
			this.mainWindow = mainWindow;
			Width = 300;
			Height = 200;
		}
	}
}
