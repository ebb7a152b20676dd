/*
 * Shows any object's properties in a property grid, in a window that Return or Escape closes.
 */
using OBVENO.View;
using System.Windows;
using System.Windows.Input;

namespace ChartWindows
{
	public sealed partial class PropertyBrowser : StyledWindow
	{
		public PropertyBrowser(object e)
		{
			this.InitializeComponent();
			this.propertyGrid.SelectedObject = e;
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void OnWindowKeyDown(object sender, KeyEventArgs e)
		{
			bool flag = e.Key == Key.Return || e.Key == Key.Escape;
			if (flag)
			{
				base.Close();
			}
		}
	}
}
