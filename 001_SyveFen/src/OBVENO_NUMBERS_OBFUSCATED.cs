/*
 * Turns price ticks into candles and candles into indicator values for a charting program, and
 * supplies small helper types around them. Two candle builders take ticks under a lock. Each
 * either extends the last raw candle and reports it through ChangeLastCandle, or closes it and
 * announces a new one through UpdateLastCandle. Two indicators compute one bar at a time into
 * their data series and read values stored for the previous bar, so bars must be calculated in
 * ascending order. The other types are an enum converter that shows attribute text, value holders
 * (two of which merge and clone), attributes holding a single string, and plain snapshot records.
 */
using OBVENO.Types;
using SyveFen.Indicators;
using SyveFen.Indicators.IndicatorsParameters;

using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using Color = System.Drawing.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Candle = SyveFen.Candle;
using other = SyveFen.Indicators.other;

/// <summary>
/// Converts enum values to and from the text of their ChartPeriodTextAttribute, falling back to the
/// member name, so property grids show and accept readable labels.
/// </summary>
public sealed class EnumDescriptionConverter : EnumConverter
{
    /// <summary>
    /// Each enum value paired with its display text, built once in the constructor and searched by
    /// ConvertFrom.
    /// </summary>
    private IEnumerable<EnumValueItem> values;

    public EnumDescriptionConverter(Type type)
        : base(type)
    {
        // Enum.GetValues returns members sorted by underlying value, so when two members share a
        // description, ConvertFrom returns the one with the lower value.
        this.values = ((IEnumerable)Enum.GetValues(type)).Cast<object>().Select<object, EnumValueItem>((Func<object, EnumValueItem>)(t => new EnumValueItem(t, this.GetDescription(t))));
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        // Only enum-to-string conversion is intercepted; other target types and null values are
        // left to the base EnumConverter.
        if (destinationType == typeof(string) && value != null)
        {
            Type type = value.GetType();
            if (type.IsEnum)
                return this.GetDescription(value);
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string)
        {
            // Matching ignores case under the given culture, so text differing only in case still
            // maps to its member. Text matching no description falls through to the base
            // converter, which parses member names.
            EnumValueItem item = this.values.FirstOrDefault<EnumValueItem>((Func<EnumValueItem, bool>)(t => string.Compare(t.Description, (string)value, true, culture) == 0));
            if (item != null)
                return item.Value;
        }
        return base.ConvertFrom(context, culture, value);
    }

    private string GetDescription(object value)
    {
        // Reads the attribute from the enum field whose name equals the value's ToString text;
        // without the attribute the member name is returned.
        ChartPeriodTextAttribute attribute = CollectionChecks.FirstOrDefaultOfArray<object>(this.EnumType.GetField(value.ToString()).GetCustomAttributes(typeof(ChartPeriodTextAttribute), false)) as ChartPeriodTextAttribute;
        if (attribute != null)
            return attribute.Text;
        return Enum.GetName(this.EnumType, value);
    }

    /// <summary>
    /// The base standard values are enum members; they are replaced with their descriptions so a
    /// drop-down lists labels, which ConvertFrom turns back into members.
    /// </summary>
    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        TypeConverter.StandardValuesCollection standardValuesCollection = base.GetStandardValues(context);
        List<string> stringList = new List<string>();
        foreach (object value in standardValuesCollection)
            stringList.Add(this.GetDescription(value));
        return new TypeConverter.StandardValuesCollection((ICollection)stringList);
    }
}

internal sealed class AverageTrueRangeIndicator : Indicator
{
    /// <summary>
    /// Multiplier applied to every range; the constructor sets it to the chart's tick size, so
    /// stored values are price ranges times that size.
    /// </summary>
    private readonly double _scale = 1.0;

    public AverageTrueRangeIndicator(CandleCreator candleCreator, string name, ATRSettings s, SyveFen.Chartingg.ChartCore chart)
      : base(candleCreator, name)
    {
        _scale = (double) chart.Parameters.TickSize;
        this.DataSerieses.Add(new other.DataSeries());
        this.DataSerieses[0].VisualType = other.VisualMode.Line;
        this.DataSerieses[0].OverlayOnPrice = false;
        this.DataSerieses[0].SetValue(new other.Value()
        {
            value = 0.0,
            Color = Color.Gray
        }, 0);
        this.DataSerieses[0].Width = s.width;
        this.DataSerieses[0].Digits = chart.Data.GetPriceDigits() + 3;
        this.Settings = s.Clone();
        IndicatorSettings settings = this.Settings;
        // Only the line width is reapplied here; Period and LineColor need no handler because
        // CalculateBar reads them from Settings on each call.
        settings.OnChange += delegate(object param1, EventArgs param2)
        {
            this.DataSerieses[0].Width = ((ATRSettings) this.Settings).width;
            this.Refresh();
        };
    }

    /// <summary>
    /// Reads the previous bar's stored value, so bars must be calculated in order from 0. Any
    /// exception is logged at debug level and swallowed, leaving the bar's value as it was.
    /// </summary>
    public override void CalculateBar(int bar)
    {
        try
        {
            int period = ((ATRSettings) this.Settings).Period;
            double num1;
            if (bar == 0)
            {
                // The first bar has no prior close, so its range is just high minus low.
                num1 = (this.High(bar) - this.Low(bar)) * this._scale;
            }
            else
            {
                double num2 = (this.High(bar) - this.Low(bar)) * this._scale;
                // True range is the largest of high minus low, the distance from high to the
                // previous close and the distance from low to the previous close, each scaled.
                double trueRange = Math.Max(Math.Abs(this.Low(bar) - this.Close(bar - 1)) * this._scale, Math.Max(num2, Math.Abs(this.High(bar) - this.Close(bar - 1)) * this._scale));
                // Running average with n = min(bar+1, period): ((n-1)*previous + trueRange)/n.
                // With period 14, bar 1 uses n=2, a plain mean of two values; from bar 13 on n
                // stays 14, giving (13*previous + TR)/14.
                num1 = ((double) (Math.Min(bar + 1, period) - 1) * this.DataSerieses[0].GetValue(bar - 1).value + trueRange) / (double) Math.Min(bar + 1, period);
            }
            this.DataSerieses[0].GetValue(bar).value = num1;
            this.CalculateMaxMin(bar);
            if (bar == 0)
                this.DataSerieses[0].GetValue(0).Color = ((ATRSettings) this.Settings).LineColor;
            base.CalculateBar(bar);
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug((object) this, ex.Message, new object[0]);
        }
    }
}

/// <summary>
/// Builds candles from ticks, starting a new candle on a session change or when the absolute
/// difference between the last candle's Ask and Bid reaches RangeTicks.
/// </summary>
public sealed class TickRangeCandleBuilder : CandleCreator
{
    /// <summary>
    /// Threshold compared with the last candle's absolute Ask minus Bid; the constructor replaces
    /// the 144 default.
    /// </summary>
    public int RangeTicks = 144;
    private readonly object syncRoot = new object();

    public TickRangeCandleBuilder(int rangeTicks, decimal tickSize, ChartWindows.Instrument2 instrument)
      : base(tickSize, instrument)
    {
        this.RangeTicks = rangeTicks;
    }

    public override void AddTick(Tick tick)
    {
        // Serializes tick processing so updates to RawCandles and the last-candle notifications
        // from different threads do not interleave.
        lock (this.syncRoot)
        {
            // The very first tick seeds a candle with all four prices at its price; the same tick
            // then also runs through the checks below.
            if (this.RawCandles.Count == 0)
            {
                this.AddCandle(new Candle(tick.Time));
                Candle firstCandle = this.RawCandles[this.RawCandles.Count - 1];
                firstCandle.High = firstCandle.Low = firstCandle.Close = firstCandle.Open = tick.Print.Price;
            }
            // The test looks at the candle before this tick is applied. The tick that pushes the
            // difference past the threshold therefore stays in the old candle, and the following
            // tick opens the new one.
            if (this.IsNewSession(this.RawCandles[this.RawCandles.Count - 1].BeginTime, tick.Time, true) || Math.Abs(this.RawCandles[this.RawCandles.Count - 1].Ask - this.RawCandles[this.RawCandles.Count - 1].Bid) >= this.RangeTicks)
            {
                this.AddCandle(new Candle(tick.Time));
                // A new candle starts with open, high, low and close at the tick price before the
                // tick is applied and the candle is announced.
                this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].Close = this.RawCandles[this.RawCandles.Count - 1].Open = tick.Print.Price;
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(tick);
                this.UpdateLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
            else
            {
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(tick);
                this.ChangeLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
        }
    }
}

/// <summary>
/// Drawing style for a marker: the points to connect, gray by default, with width 2.
/// </summary>
public sealed class MarkerStyle
{
    public List<Point> Points = new List<Point>();
    public Color Color = Color.Gray;
    public int Width = 2;
}

public sealed class PointAndFigureCandleBuilder : CandleCreator
{
    /// <summary>
    /// Box height in price units, compared directly with tick prices; the constructor replaces the
    /// default 4.
    /// </summary>
    public int BoxSize = 4;
    private readonly object syncRoot = new object();

    public PointAndFigureCandleBuilder(int boxSize, decimal tickSize, ChartWindows.Instrument2 instrument)
      : base(tickSize, instrument)
    {
        this.BoxSize = boxSize;
    }

    public override void AddTick(Tick tick)
    {
        lock (this.syncRoot)
        {
            if (this.RawCandles.Count == 0)
            {
                this.AddCandle(new Candle(tick.Time));
                Candle firstCandle = this.RawCandles[this.RawCandles.Count - 1];
                firstCandle.High = firstCandle.Low = firstCandle.Close = firstCandle.Open = tick.Print.Price;
            }
            Candle lastCandle = this.RawCandles[this.RawCandles.Count - 1];
            bool newSession = this.IsNewSession(this.RawCandles[this.RawCandles.Count - 1].BeginTime, tick.Time, true);
            // An upward break needs a price strictly above Open + BoxSize. With Open 100 and
            // BoxSize 4, a tick at 104 stays in the candle, while 105 closes it at 104 and opens a
            // new candle at 105.
            if (newSession || tick.Print.Price > lastCandle.Open + this.BoxSize)
            {
                // On a session change the old candle keeps its own close instead of being set to
                // the box edge.
                lastCandle.Close = newSession ? lastCandle.Close : lastCandle.Open + this.BoxSize;
                // The finished candle is reported with its adjusted close before AddCandle makes
                // the new candle the last one.
                this.ChangeLastCandle(lastCandle);
                this.AddCandle(new Candle(tick.Time));
                this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Close = this.RawCandles[this.RawCandles.Count - 1].Open = tick.Print.Price;
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(tick);
                this.UpdateLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
            else if (lastCandle.Open - this.BoxSize > tick.Print.Price)
            {
                lastCandle.Close = lastCandle.Open - this.BoxSize;
                this.ChangeLastCandle(lastCandle);
                this.AddCandle(new Candle(tick.Time));
                this.RawCandles[this.RawCandles.Count - 1].Low = this.RawCandles[this.RawCandles.Count - 1].High = this.RawCandles[this.RawCandles.Count - 1].Close = this.RawCandles[this.RawCandles.Count - 1].Open = tick.Print.Price;
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(tick);
                this.UpdateLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
            else
            {
                // Inside the box the tick only updates the current candle.
                this.RawCandles[this.RawCandles.Count - 1].CalculateTick(tick);
                this.ChangeLastCandle(this.RawCandles[this.RawCandles.Count - 1]);
            }
        }
    }
}

/// <summary>
/// Value node holding an arbitrary object and reporting ValueKind.Object.
/// </summary>
internal sealed class ObjectValueContainer : ValueNode
{
    private object storedValue;

    public object GetStoredValue()
    {
        return this.storedValue;
    }

    public void SetStoredValue(object value)
    {
        this.storedValue = value;
    }

    [SpecialName]
    public override object GetValue()
    {
        return this.GetStoredValue();
    }

    [SpecialName]
    public override void SetValue(object value)
    {
        this.SetStoredValue(value);
    }

    [SpecialName]
    public override ValueKind GetKind()
    {
        return ValueKind.Object;
    }

    /// <summary>
    /// Takes the source's runtime type and its value through GetValue, so a source of any kind is
    /// accepted, and returns this node rather than a new one.
    /// </summary>
    public override ValueNode Merge(ValueNode source)
    {
        this.SetRuntimeType(source.GetRuntimeType());
        this.SetStoredValue(source.GetValue());
        return this;
    }

    /// <summary>
    /// The clone references the same stored object, so changes made inside a mutable stored object
    /// are seen through both nodes.
    /// </summary>
    public override ValueNode Clone()
    {
        ObjectValueContainer container = new ObjectValueContainer();
        container.SetStoredValue(this.storedValue);
        container.SetRuntimeType(this.GetRuntimeType());
        return container;
    }
}

/// <summary>
/// Allowed on methods and parameters; the name can be set only through the constructor.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
public sealed class CategoryNameAttribute : Attribute
{
    private string name;

    public CategoryNameAttribute(string name)
    {
        this.SetName(name);
    }

    public string GetName()
    {
        return this.name;
    }

    private void SetName(string value)
    {
        this.name = value;
    }
}

/// <summary>
/// Records a bar range and time window for an instrument, together with the inherited counter.
/// </summary>
public sealed class TimeRangeSnapshot : CounterHolder
{
    public ChartWindows.Instrument2 Instrument;
    public DateTime StartTime;
    public DateTime EndTime;
    public int FirstBar;
    public int LastBar;

    public TimeRangeSnapshot(ChartWindows.Instrument2 instrument, int counter, DateTime startTime, DateTime endTime, int firstBar, int lastBar)
      : base(counter)
    {
        this.Instrument = instrument;
        this.StartTime = startTime;
        this.EndTime = endTime;
        this.FirstBar = firstBar;
        this.LastBar = lastBar;
    }

    public override string ToString()
    {
        // The format text comes from the resource table. Arguments are counter, start, end, first
        // bar and last bar in that order; the instrument is not included.
        return string.Format(ResourceStrings.LookupString(-1879446612), (object)this.Counter, (object)this.StartTime, (object)this.EndTime, (object)this.FirstBar, (object)this.LastBar);
    }
}

public sealed class BollingerBandsIndicator : Indicator
{
    /// <summary>
    /// Hidden per-bar copy of the input price, kept at index 0 so the smoothed average can read it.
    /// </summary>
    private readonly other.DataSeries priceSeries;
    private readonly other.DataSeries middleSeries;
    private readonly other.DataSeries upperSeries;
    private readonly other.DataSeries lowerSeries;
    /// <summary>
    /// Hidden running sum of recent input prices, from which the mean used for the deviation is
    /// taken.
    /// </summary>
    private other.DataSeries sumSeries;

    public BollingerBandsIndicator(CandleCreator candleCreator, string name, BBandsSetting settings)
      : base(candleCreator, name)
    {
        other.DataSeries dataSeries1 = new other.DataSeries();
        dataSeries1.VisualType = other.VisualMode.Hide;
        this.priceSeries = dataSeries1;
        this.DataSerieses.Add(this.priceSeries);
        other.DataSeries dataSeries2 = new other.DataSeries();
        dataSeries2.VisualType = other.VisualMode.Line;
        dataSeries2.ShowCurrentValue = false;
        dataSeries2.OverlayOnPrice = true;
        dataSeries2.LineDashStyle = settings.Style;
        this.middleSeries = dataSeries2;
        this.DataSerieses.Add(this.middleSeries);
        this.middleSeries.SetValue(new other.Value()
        {
            value = 0.0,
            Color = Color.Gray
        }, 0);
        this.Settings = settings.Clone();
        other.DataSeries dataSeries3 = new other.DataSeries();
        dataSeries3.VisualType = other.VisualMode.Line;
        dataSeries3.ShowCurrentValue = false;
        dataSeries3.OverlayOnPrice = true;
        dataSeries3.LineDashStyle = settings.Style;
        this.upperSeries = dataSeries3;
        this.DataSerieses.Add(this.upperSeries);
        other.DataSeries dataSeries4 = new other.DataSeries();
        dataSeries4.VisualType = other.VisualMode.Line;
        dataSeries4.ShowCurrentValue = false;
        dataSeries4.OverlayOnPrice = true;
        dataSeries4.LineDashStyle = settings.Style;
        this.lowerSeries = dataSeries4;
        this.DataSerieses.Add(this.lowerSeries);
        other.DataSeries dataSeries5 = new other.DataSeries();
        dataSeries5.VisualType = other.VisualMode.Hide;
        dataSeries5.ShowCurrentValue = false;
        dataSeries5.OverlayOnPrice = true;
        this.sumSeries = dataSeries5;
        this.DataSerieses.Add(this.sumSeries);
        // Only the dash style is reapplied here; colors, widths, period and deviation multiplier
        // are read from Settings on every CalculateBar.
        this.Settings.OnChange += (EventHandler) ((param1, param2) =>
        {
            DashStyle dashStyle = ((BBandsSetting) this.Settings).Style;
            this.middleSeries.LineDashStyle = dashStyle;
            this.lowerSeries.LineDashStyle = dashStyle;
            this.upperSeries.LineDashStyle = dashStyle;
            this.Refresh();
        });
    }

    public override void CalculateBar(int Value)
    {
        try
        {
            BBandsSetting ls = (BBandsSetting) this.Settings;
            this.priceSeries.GetValue(Value).value = this.GetPrice(ls.InputType, Value);
            other.Value middle = this.middleSeries.GetValue(Value);
            // The average reads DataSerieses[0] and [1], which rely on priceSeries and
            // middleSeries being added first and in that order.
            middle.value = MovingCalculations.CalcSmoothedAverage(Value, this.DataSerieses[0], this.DataSerieses[1], ls.period);
            middle.Color = ls.LineColor;
            this.middleSeries.Width = ls.width;
            if (Value == 0)
            {
                this.lowerSeries.GetValue(Value).Color = ls.DevColor;
                this.upperSeries.GetValue(Value).Color = ls.DevColor;
                // Bar 0 sets all three lines to the bar's price, overwriting the average just
                // computed; no sum is written for this bar.
                this.upperSeries.GetValue(Value).value = (this.lowerSeries.GetValue(Value).value = middle.value = this.GetPrice(ls.InputType, 0));
            }
            else
            {
                // Rolling sum: adds the current price and, once past period bars, drops the price
                // period bars back. With period 3, bar 5 holds sum(bar 4) + price 5 - price 2.
                double num1 = this.GetPrice(ls.InputType, Value) + this.sumSeries.GetValue(Value - 1).value;
                if (Value > ls.period)
                    num1 -= this.GetPrice(ls.InputType, Value - ls.period);
                this.sumSeries.SetValue(new other.Value()
                {
                    value = num1
                }, Value);
                // The mean always divides by period, whether or not the window is full yet.
                double num2 = num1 / (double) ls.period;
                double num3 = 0.0;
                // Covers bars Value down to Value-period+1, at most period bars, and never
                // includes bar 0.
                for (int index = Value; index > Math.Max(Value - ls.period, 0); --index)
                    num3 += (this.GetPrice(ls.InputType, index) - num2) * (this.GetPrice(ls.InputType, index) - num2);
                double num4 = Math.Sqrt(num3 / (double) ls.period);
                // Before a full window the deviation is forced to zero, so the upper and lower
                // lines equal the middle line.
                if (Value < ls.period)
                    num4 = 0.0;
                other.Value local1 = this.upperSeries.GetValue(Value);
                // Bands sit at middle ± deviation * StDev; the deviation is measured around the
                // rolling mean, not around the middle line's value.
                local1.value = middle.value + num4 * ls.StDev;
                local1.Color = ls.DevColor;
                this.upperSeries.Width = ls.width;
                other.Value local2 = this.lowerSeries.GetValue(Value);
                local2.value = middle.value - num4 * ls.StDev;
                local2.Color = ls.DevColor;
                this.lowerSeries.Width = ls.width;
                this.CalculateMaxMin(Value);
            }
        }
        catch (Exception ex)
        {
            OBVENO.Common.Logging.LoggerHelper.LogDebug((object) this, ex.Message, new object[0]);
        }
    }
}

/// <summary>
/// Markup extension whose provided value is the extension instance itself, so XAML receives the
/// object with the properties set on it.
/// </summary>
public abstract class SelfMarkupExtension : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}

internal sealed class IntegerStateItem : NullValue
{
    private int storedInt;

    public int GetStoredInt()
    {
        return this.storedInt;
    }

    public void SetStoredInt(int value)
    {
        this.storedInt = value;
    }

    [SpecialName]
    public override ValueKind GetKind()
    {
        return ValueKind.Int32;
    }

    public override ValueNode Merge(ValueNode source)
    {
        this.SetRuntimeType(source.GetRuntimeType());
        // Accepts only Int32-kind sources and throws ArgumentOutOfRangeException for any other
        // kind; the cast below assumes every Int32-kind source is an IntegerStateItem.
        if (source.GetKind() != ValueKind.Int32)
            throw new ArgumentOutOfRangeException();
        this.SetStoredInt(((IntegerStateItem)source).GetStoredInt());
        return this;
    }

    public override ValueNode Clone()
    {
        IntegerStateItem item = new IntegerStateItem();
        item.SetStoredInt(this.storedInt);
        item.SetRuntimeType(this.GetRuntimeType());
        return item;
    }
}

/// <summary>
/// Holds two integers and reports ItemKind.IntegerPair.
/// </summary>
internal sealed class IntegerPairState : ChartSourceBase
{
    private int firstValue;
    private int secondValue;

    public int GetFirstValue()
    {
        return this.firstValue;
    }

    public void SetFirstValue(int value)
    {
        this.firstValue = value;
    }

    public int GetSecondValue()
    {
        return this.secondValue;
    }

    public void SetSecondValue(int value)
    {
        this.secondValue = value;
    }

    [SpecialName]
    public override ItemKind GetItemKind()
    {
        return ItemKind.IntegerPair;
    }
}

/// <summary>
/// Allowed on methods and parameters; the tag can be set only through the constructor.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
public sealed class TagAttribute : Attribute
{
    private string tag;

    public TagAttribute(string tag)
    {
        this.SetTag(tag);
    }

    public string GetTag()
    {
        return this.tag;
    }

    private void SetTag(string value)
    {
        this.tag = value;
    }
}

public sealed class BigTradeSnapshot
{
    public int Id;
    public DateTime Timestamp;
    public int CumulativeVolume;

    public BigTradeSnapshot(BigTrade big)
    {
        // Timestamp is the local clock reading when the snapshot is made, not the trade's own
        // time.
        this.Timestamp = DateTime.Now;
        this.CumulativeVolume = big.CumulativeVol;
        this.Id = big.ID;
    }
}

/// <summary>
/// At most one per method and inherited by overrides; the name may be omitted, in which case it
/// stays null.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class MethodIdAttribute : Attribute
{
    private string methodName;

    public MethodIdAttribute(string methodName = null)
    {
        this.SetMethodName(methodName);
    }

    public string GetMethodName()
    {
        return this.methodName;
    }

    private void SetMethodName(string value)
    {
        this.methodName = value;
    }
}
