using System;
using System.Collections.Generic;
using System.Drawing;

namespace SyveFen.Chartingg.ChartControl
{
    /// <summary>Drawing actions queued while laying out the time axis and grid, played back later.</summary>
    public sealed class DrawBatch
    {
        public readonly List<Action> Actions = new List<Action>();

        public void Add(Action action) => Actions.Add(action);

        public void Play()
        {
            foreach (var action in Actions) action();
        }
    }

    public partial class ChartBox
    {
        /// <summary>Graphics, pens and brushes of one time-axis pass.</summary>
        private sealed class DrawContext
        {
            public Graphics Canvas;
            public Pen LinePen;
            public Pen GridPen;
            public Brush TextBrush;
            public Brush FillBrush;
            public ChartBox Chart;
        }

        private sealed class BackgroundFiller
        {
            public DrawContext Context;
            public Rectangle Bounds;

            public void FillBackground() => Context.Canvas.FillRectangle(Context.FillBrush, Bounds);
        }

        private sealed partial class BarDrawState
        {
            /// <summary>Grid line from the top to the bottom of the plot at X.</summary>
            public void DrawVerticalGuide() =>
                Context.Canvas.DrawLine(Context.GridPen, new Point(X, Context.Chart.ПравыйВерхнийУгол.Y), new Point(X, Context.Chart.ПравыйНижнийУгол.Y));
        }

        private sealed class AxisLabelState
        {
            public BackgroundFiller Layout;
            public DrawContext Resources;
            public int X;
            public Rectangle Area;
            public KeyValuePair<int, string> Label;

            public void DrawTickMark() =>
                Resources.Canvas.DrawLine(Resources.LinePen, new Point(X, Resources.Chart.ПравыйНижнийУгол.Y), new Point(X, Resources.Chart.ПравыйНижнийУгол.Y + 6));

            public void DrawAxisLabel() =>
                Resources.Canvas.DrawString(Label.Value, Resources.Chart.Axisfont, Resources.TextBrush, Area,
                    new StringFormat { Alignment = StringAlignment.Center });
        }
    }
}
