using System.Windows;

namespace OBVENO.View.WPFMessageBox
{
	/// <summary>
	/// MessageBox.Show in the program's window style (<see cref="StyledMessageBox"/>).
	/// </summary>
	public static class WPFMessageBox
	{
		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return Show(null, text, caption, button, image);
		}

		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image = MessageBoxImage.None)
		{
			var box = new StyledMessageBox(text, caption, button, image);
			// An owner that is not shown yet cannot own a dialog, so the box then stands alone.
			if (owner != null && owner.IsLoaded)
				box.Owner = owner;
			else
				box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			box.ShowDialog();
			return box.Result;
		}
	}
}
