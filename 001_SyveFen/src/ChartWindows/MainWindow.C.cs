using System;
using System.Windows.Media.Imaging;

namespace ChartWindows
{
	public sealed partial class MainWindow
	{
		/// <summary>The program icon for a window's title bar; null when the icon resource is not in the build.</summary>
		public static System.Windows.Media.ImageSource LoadIconFrame()
		{
			try
			{
				return BitmapFrame.Create(new Uri("pack://application:,,," + IconResources.Icon));
			}
			catch
			{
				return null;
			}
		}
	}
}
