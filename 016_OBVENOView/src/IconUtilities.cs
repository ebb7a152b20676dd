/*
 * Converts a GDI+ icon into a WPF ImageSource by drawing it to a bitmap, wrapping that bitmap's
 * GDI handle as a BitmapSource, and then freeing the handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OBVENO.View
{
	internal static class IconUtilities
	{
		[DllImport("gdi32.dll", SetLastError = true)]
		private static extern bool DeleteObject(IntPtr hObject);

		public static ImageSource ToImageSource(this Icon icon)
		{
			Bitmap bitmap = icon.ToBitmap();
			IntPtr hBitmap = bitmap.GetHbitmap();

			ImageSource wpfBitmap = System.Windows.Interop
				.Imaging.CreateBitmapSourceFromHBitmap(
					hBitmap,
					IntPtr.Zero,
					Int32Rect.Empty,
					BitmapSizeOptions.FromEmptyOptions());

			// GetHbitmap creates a GDI object that has to be deleted, and a failed delete throws
			// with the last Win32 error.
			if (!DeleteObject(hBitmap))
				throw new System.ComponentModel.Win32Exception();

			return wpfBitmap;
		}
	}
}
