/*
 * Draws a vertical line only while the public IsVisible flag is true; the flag starts false, so a
 * new line stays hidden until a caller sets it, and drawing itself is left to VerticalLine.
 */
using System.Drawing;
using SyveFen.DrawingObjects;

public sealed class ToggleVerticalLine : VerticalLine
{
    /* ======================================= Fields ======================================= */

    public bool IsVisible;

    public ToggleVerticalLine(SyveFen.Chartingg.ChartCore chart) : base(chart)
    {
    }

    /* ======================================= Methods ======================================= */

    public override void Draw(Graphics graphics)
    {
        if (!this.IsVisible)
        {
            return;
        }

        base.Draw(graphics);
    }
}
