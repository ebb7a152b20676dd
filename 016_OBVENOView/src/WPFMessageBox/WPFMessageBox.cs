using System.Windows;

namespace OBVENO.View.WPFMessageBox
{
	/// <summary>
	/// MessageBox.Show in the program's own message dialog (<see cref="MessageDialog"/>).
	/// </summary>
	public static class WPFMessageBox
	{
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return Show(null, text, caption, button, image);
		}

		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image = MessageBoxImage.None)
		{
			return MessageDialog.ShowMessageBox(dialog =>
			{
				// An owner that is not shown yet cannot own a dialog, so the box then stands alone.
				if (owner != null && owner.IsLoaded)
				{
					dialog.Owner = owner;
					dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				}
				else
					dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}, text, caption, button, image, MessageBoxResult.None, MessageBoxOptions.None);
		}
	}
}
