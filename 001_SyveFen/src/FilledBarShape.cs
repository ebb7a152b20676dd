/*
 * Fills a rectangle with a brush, but skips it when it lies wholly left of or above the origin.
 */
using System.Drawing;

public sealed class FilledBarShape : GraphicsDrawer
{
	public Rectangle bounds;

	public Brush fillBrush;

	public Pen outlinePen;

	public override void Draw(Graphics g)
	{
		if (bounds.X + bounds.Width < 0)
		{
			return;
		}
		if (bounds.Y + bounds.Height < 0)
		{
			return;
		}
		g.FillRectangle(fillBrush, bounds);
	}
}
