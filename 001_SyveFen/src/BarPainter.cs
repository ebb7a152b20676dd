/*
 * Draws one candlestick bar. It draws a wick at CenterX from the high row to the low row, then
 * fills a body between the open and close rows.
 */
using System.Drawing;
using SyveFen.Indicators.other;
using System;
using Rectangle = System.Drawing.Rectangle;

public sealed class BarPainter : GraphicsDrawer
{

    public Brush Brush;
    public IPanel Panel;
    public int BarX;
    public int CenterX;
    public int BarWidth;
    public PriceBar Range;
    public override void Draw(Graphics context)
    {
        int num;
        int x = Panel.GetYByValue(Range.High);
        int y = Panel.GetYByValue(Range.Low);
        int s = Panel.GetYByValue(Range.Open);
        int n = Panel.GetYByValue(Range.Close);
        num = Math.Max(s, n);
        int num2 = Math.Min(s, n);
        context.DrawLine(new Pen(Brush), CenterX, x, CenterX, y);
        int num3 = Math.Abs(num - num2);
        // FillRectangle with a zero-height rectangle would draw nothing, so an open and close on
        // the same pixel row are drawn as a flat line BarWidth wide.
        if (num3 == 0)
        {
            context.DrawLine(new Pen(Brush), BarX, num, BarX + BarWidth, num);
            return;
        }
        Rectangle r = new Rectangle(BarX, num2, BarWidth, num3);
        context.FillRectangle(Brush, r);
    }
}
