using System.Windows;
using System.Windows.Controls.Primitives;

namespace OBVENO.View
{
	/// <summary>
	/// A toggle button that opens its ContextMenu below itself while checked.
	/// </summary>
	public class DropDownButton : ToggleButton
	{
		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);
			if (ContextMenu == null)
				return;
			ContextMenu.PlacementTarget = this;
			ContextMenu.Placement = PlacementMode.Bottom;
			ContextMenu.Closed -= ContextMenuClosed;
			ContextMenu.Closed += ContextMenuClosed;
			ContextMenu.IsOpen = true;
		}

		private void ContextMenuClosed(object sender, RoutedEventArgs e)
		{
			IsChecked = false;
		}
	}
}
