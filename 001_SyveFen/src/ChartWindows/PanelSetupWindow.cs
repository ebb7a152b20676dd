// Window of the main window's "Panels" item, defined nowhere: its caller hands it nothing and reads nothing back, so only the plain window.
using OBVENO.View;

namespace ChartWindows
{
	public sealed class PanelSetupWindow : StyledWindow
	{
		public PanelSetupWindow()
		{
			Width = 300;
			Height = 200;
		}
	}
}
