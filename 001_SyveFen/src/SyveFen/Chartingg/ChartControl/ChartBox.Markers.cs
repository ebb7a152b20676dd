using System.Drawing;

namespace SyveFen.Chartingg.ChartControl
{
    public partial class ChartBox
    {
        // State the old chart's indicator marker painters share while one bar is drawn.
        private sealed class ChartMetrics { }

        private sealed class ChartScale2 { }

        private sealed class ChartTheme { }

        private sealed class DrawingSettings { }

        private sealed class CanvasHolder
        {
            public Graphics Graphics;
        }

        private sealed class ColumnGeometry
        {
            public int Right;
        }

        /// <summary>The chart a marker is drawn on and the Y of its price level.</summary>
        private sealed class ClusterLevelPainter
        {
            public ChartBox Owner;
            public int Y;
        }

        /// <summary>Finds the panel whose area holds the Y of the mouse.</summary>
        private sealed class PanelDigitsChecker
        {
            public ChartBox Owner;
            public int Y;

            public bool IsInPanelRange(SyveFen.Indicators.other.IPanel panel)
            {
                return Y >= panel.Rectangle.Y && Y <= panel.Rectangle.Y + panel.Rectangle.Height;
            }
        }
    }
}
