using System.Collections.Generic;
using System.Drawing.Drawing2D;
using MediaColor = System.Windows.Media.Color;
using MediaColors = System.Windows.Media.Colors;

namespace OBVENO.Indicators
{
    public enum ObjectType { Rectangle, Circle, Triangle, Rhombus, Ellipse, FilledSquare, Bubbles, MinMax, StackedImbalance, Up_and_Down_Arrows }

    public enum VisualMode
    {
        Line, Histogram, Hide, Dots, Cross, Square, Block, Hash, UpArrow, DownArrow, OnlyValueOnAxis, Candle
    }

    public enum MarketDataType { Trade, Bid, Ask }

    public enum LineDashStyle { Solid, Dash, Dot, DashDot, DashDotDot }

    /// <summary>Side of a cluster cell a price selection covers.</summary>
    public enum SelectionType { Full, Bid, Ask }

    /// <summary>One output series of an indicator: a value per bar.</summary>
    public interface IDataSeries
    {
        void Clear();
    }

    /// <summary>Values by bar index; reading past the end gives the default, writing past it grows the list.</summary>
    public abstract class DataSeries<T> : IDataSeries
    {
        protected readonly List<T> Values = new List<T>();

        public bool Visible { get; set; } = true;
        public bool ScaleIt { get; set; } = true;
        public VisualMode VisualType { get; set; }

        protected virtual T Empty() => default(T);

        public T this[int bar]
        {
            get
            {
                if (bar < 0) return Empty();
                while (Values.Count <= bar) Values.Add(Empty());
                return Values[bar];
            }
            set
            {
                while (Values.Count <= bar) Values.Add(Empty());
                Values[bar] = value;
            }
        }

        public void Clear() => Values.Clear();
    }

    public class ValueDataSeries : DataSeries<decimal>
    {
        public MediaColor Color = MediaColors.Blue;
        public int Width = 1;
        public LineDashStyle LineDashStyle;
        public bool ShowCurrentValue = true;
        public string StringFormat = "G";

        public ValueDataSeries(string name) { }
    }

    public class RangeValue
    {
        public decimal Upper;
        public decimal Lower;
    }

    public class RangeDataSeries : DataSeries<RangeValue>
    {
        public MediaColor RangeColor = MediaColor.FromArgb(60, 0, 0, 255);

        public RangeDataSeries(string name) { }

        protected override RangeValue Empty() => new RangeValue();
    }

    public class CandleDataSeries : DataSeries<IndicatorCandle>
    {
        public MediaColor UpCandleColor = MediaColors.Green;
        public MediaColor DownCandleColor = MediaColors.Red;
        public MediaColor BorderColor = MediaColors.Black;
        public VisualMode Mode;

        public CandleDataSeries(string name) { }

        protected override IndicatorCandle Empty() => new IndicatorCandle();
    }

    /// <summary>A marked price range of one bar.</summary>
    public class PriceSelectionValue
    {
        public decimal MinimumPrice;
        public decimal MaximumPrice;
        public int HeightFactor;
        public int Size = 4;
        public ObjectType VisualObject;
        public SelectionType SelectionSide;
        public MediaColor ObjectColor = MediaColors.Yellow;
        public string Tooltip = string.Empty;
        public System.Drawing.SolidBrush PriceSelectionBrush => new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(ObjectColor.A, ObjectColor.R, ObjectColor.G, ObjectColor.B));

        public PriceSelectionValue(decimal price) { MinimumPrice = MaximumPrice = price; }
    }

    public class PriceSelectionDataSeries : DataSeries<List<PriceSelectionValue>>
    {
        public PriceSelectionDataSeries(string name) { }

        protected override List<PriceSelectionValue> Empty() => new List<PriceSelectionValue>();
    }

    /// <summary>A horizontal line at a fixed value.</summary>
    public class LineSeries
    {
        public decimal Value;
        public MediaColor Color = MediaColors.Gray;
        public int Width = 1;
        public LineDashStyle LineDashStyle;
        public string Text = string.Empty;
        /// <summary>Whether the line takes part in the panel's value range.</summary>
        public bool UseScale;

        public LineSeries(string text) { Text = text; }
    }

    public static class Extensions
    {
        public static DashStyle To(LineDashStyle style) => (DashStyle)(int)style;

        public static LineDashStyle To(this DashStyle style) => style > DashStyle.DashDotDot ? LineDashStyle.Solid : (LineDashStyle)(int)style;
    }
}
