/*
 * Keeps an off-screen 32-bit ARGB bitmap and a Graphics drawing into it, and disposes and replaces
 * both on Resize.
 */
using System.Drawing;

internal sealed class BitmapCanvas
{
    
	public void Resize(int e, int g)
	{
		if (Graphics != null)
		{
			Graphics.Dispose();
		}
		if (Bitmap != null)
		{
			Bitmap.Dispose();
		}
		// Each side is clamped to at least 10 pixels, so zero or negative sizes still produce a
		// usable bitmap.
		Bitmap = new System.Drawing.Bitmap(System.Math.Max(10, e), System.Math.Max(10, g), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		Graphics = System.Drawing.Graphics.FromImage(Bitmap);
	}

	public System.Drawing.Graphics Graphics;
	public System.Drawing.Bitmap Bitmap;
}
