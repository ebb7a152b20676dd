/*
 * Groups the indicators shown in one chart panel and exposes them through the panel interface.
 * Indicators are added, moved, removed or reassigned to another panel. After each such change
 * RefreshSeries rebuilds the flattened data-series and line-series lists, the legend text and the
 * empty flag. GetMaxMin scans the scaled, visible series of every indicator for one bar to produce
 * a value range. GetYByValue, GetValueByY and GetHeightByRange map between values and pixels using
 * the cached min/max values, ChartPoint and ChartRectangle. The indicators list also serves as the
 * lock object around most reads and writes of it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using IDataSeries = OBVENO.Indicators.IDataSeries;
using VisualMode = OBVENO.Indicators.VisualMode;

public sealed class IndicatorPanel : SyveFen.Indicators.other.IPanel
{
  /// <summary>
  /// Backing delegate for the interface event; OnIndicatorPropertyChanged invokes it when the
  /// watched indicator property changes.
  /// </summary>
  private Action<Indicator> onChangingPanel;
  /// <summary>
  /// Cached value range read by the coordinate conversions; it is only assigned through the
  /// properties, never computed in this class.
  /// </summary>
  private double cashMaxValue;
  private double cashMinValue;
  private Point chartPoint;
  private Rectangle chartRectangle;
  private Rectangle closeRectangle;
  private Point point;
  private Rectangle rectangle;
  private readonly List<Indicator> indicators = new List<Indicator>();
  /// <summary>
  /// Exposed through Points for outside code; nothing in this class reads or fills it.
  /// </summary>
  private Dictionary<IDataSeries, List<Point>> points = new Dictionary<IDataSeries, List<Point>>();
  private string legend = string.Empty;
  private readonly List<LineSeries> allLineSeries = new List<LineSeries>();
  private readonly List<IDataSeries> allDataSeries = new List<IDataSeries>();
  /// <summary>
  /// Starts true because the panel begins with no indicators; only RefreshSeries updates it.
  /// </summary>
  private bool isEmpty = true;
  private string panelId = string.Empty;
  private int height = 60;

  public IndicatorPanel()
  {
  }

  public IndicatorPanel(string panelId)
  {
    this.panelId = panelId;
  }

  event Action<Indicator> SyveFen.Indicators.other.IPanel.OnChangingPanel
  {
    add { this.onChangingPanel += value; }
    remove { this.onChangingPanel -= value; }
  }

  public double CashMaxValue
  {
    get { return this.cashMaxValue; }
    set { this.cashMaxValue = value; }
  }

  public double CashMinValue
  {
    get { return this.cashMinValue; }
    set { this.cashMinValue = value; }
  }

  public Point ChartPoint
  {
    get { return this.chartPoint; }
    set { this.chartPoint = value; }
  }

  public Rectangle ChartRectangle
  {
    get { return this.chartRectangle; }
    set { this.chartRectangle = value; }
  }

  public Rectangle CloseRectangle
  {
    get { return this.closeRectangle; }
    set { this.closeRectangle = value; }
  }

  public bool OverlayOnPrice
  {
    // True only when the panel id equals one looked-up resource string; the setter ignores
    // assignments, so the id alone decides overlay mode.
    get => this.panelId==ResourceStrings.LookupString(-1879445608);
    set { }
  }

  public bool CustomDrawing
  {
    get { return false; }
    set { }
  }

  public string StringFormat
  {
    get
    {
      // Requires at least one indicator whose first entry holds a ValueDataSeries; otherwise the
      // indexer or First throws.
      lock (this.indicators)
        return this.indicators[0].DataSeries.OfType<ValueDataSeries>().First().StringFormat;
    }
  }

  public int Height
  {
    get { return this.height; }
    set { this.height = value; }
  }

  public bool IsVisibleAtBottomPanels
  {
    get { return !this.OverlayOnPrice; }
  }

  public bool ShowLegend
  {
    get { return this.IsVisibleAtBottomPanels; }
    set { }
  }

  public bool ShowDigits
  {
    get { return true; }
    set { }
  }

  public int GetYByValue(double value)
  {
    // Linear map with the maximum at the top edge. Example: min 0, max 100, ChartPoint.Y 10,
    // height 200, value 25 gives 25*200/100 = 50, so y = 10+200-50 = 160. A span under 1e-6
    // returns 0, and values outside the range land outside the rectangle because nothing clamps
    // them.
    var num1 = this.CashMaxValue - this.CashMinValue;
    if (Math.Abs(num1) < 0.000001)
      return 0;
    var num2 = value - this.CashMinValue;
    var num3 = num2;
    var chartRectangle = this.ChartRectangle;
    double num4 = num3 * chartRectangle.Height;
    return Convert.ToInt32(this.ChartPoint.Y + this.ChartRectangle.Height - num4 / num1);
  }

  public Point Point
  {
    get { return this.point; }
    set { this.point = value; }
  }

  public Rectangle Rectangle
  {
    get { return this.rectangle; }
    set { this.rectangle = value; }
  }

  public double GetHeightByRange(double range)
  {
    var num1 = this.CashMaxValue - this.CashMinValue;
    // Only an exactly zero span is guarded here, unlike the tolerance in GetYByValue. Example:
    // range 10, height 200, span 100 gives 20 pixels.
    if (num1 == 0.0)
      return 0.0;
    var num2 = range;
    var chartRectangle = this.ChartRectangle;
    double height = chartRectangle.Height;
    return num2 * height / num1;
  }

  public double GetValueByY(int y)
  {
    // Inverse of GetYByValue, clamped to the range: y at or above the top returns the maximum and
    // y at or below the bottom returns the minimum. Example: y 160, top 10, height 200, span
    // 0..100 gives (210-160)/(200/100) = 25.
    if (y <= this.ChartPoint.Y)
      return this.CashMaxValue;
    var num = y;
    var chartPoint = this.ChartPoint;
    var y1 = chartPoint.Y;
    var chartRectangle = this.ChartRectangle;
    var height = chartRectangle.Height;
    if (num >= y1 + height)
      return this.CashMinValue;
    var num1 = this.CashMaxValue - this.CashMinValue;
    var num2 = -y + (double) this.ChartPoint.Y + this.ChartRectangle.Height;
    var num3 = num2 / ((double) this.ChartRectangle.Height / num1);
    return num3 + this.CashMinValue;
  }

  public void Delete()
  {
    // Indicators are disposed but stay in the list, and RefreshSeries then rebuilds the cached
    // series from that same list.
    lock (this.indicators)
    {
      foreach (Indicator indicator in this.indicators)
        indicator.Dispose();
    }
    RefreshSeries();
  }

  public void Draw(Graphics g, SyveFen.Indicators.other.IPanel panel, ChartLayout uiData, TimeAndSalesSettings settings)
  {
  }

  public void DrawObjects(Graphics g, ChartLayout uiData, TimeAndSalesSettings settings)
  {
    // Any exception from a trend line ends drawing of all remaining lines and is swallowed, so the
    // caller's paint continues.
    try
    {
      foreach (Indicator indicator in this.indicators)
      {
       foreach (var trendLine in indicator.TrendLines)
         DrawingHelpers.DrawTrendLine(trendLine, uiData, g, settings);
      }
    }
    catch
    {
    }
  }

  public bool OnTopOfPrice
  {
    get { return false; }
  }

  public Dictionary<string, LabelStyle> Labels
  {
    // A new empty dictionary is returned on every call, so changes made by callers are not kept.
    get { return new Dictionary<string, LabelStyle>(); }
  }

  public SyveFen.Indicators.other.MaxMin GetMaxMin(int barNumber)
  {
    // num1 tracks the maximum and num2 the minimum. The flags mark whether a first value has been
    // taken, so the initial zeros are not treated as data.
    Decimal num1 = new Decimal(0);
    Decimal num2 = new Decimal(0);
    bool flag1 = false;
    bool flag2 = false;
    lock (indicators)
    {
      foreach (Indicator indicator in indicators)
      {
        foreach (IDataSeries dataSeries in indicator.DataSeries)
        {
          if (dataSeries is ValueDataSeries valueDataSeries)
          {
            if (valueDataSeries.VisualType != VisualMode.Hide && valueDataSeries.ScaleIt)
            {
              Decimal val = valueDataSeries[barNumber];
              if (valueDataSeries.VisualType == VisualMode.Histogram)
              {
                // Histograms always widen the range to include zero. For example, a value of -3
                // contributes 0 to the maximum and -3 to the minimum.
                Decimal d1 = Math.Max(new Decimal(0), val);
                Decimal d2 = Math.Min(new Decimal(0), val);
                if (d1 > num1 || !flag1)
                {
                  num1 = d1;
                  flag1 = true;
                }
                if (d2 < num2 || !flag2)
                {
                  num2 = d2;
                  flag2 = true;
                }
              }
              else
              {
                if (val > num1 || !flag1)
                {
                  num1 = val;
                  flag1 = true;
                }
                if (val < num2 || !flag2)
                {
                  num2 = val;
                  flag2 = true;
                }
              }
            }
          }
          else if (dataSeries is CandleDataSeries candleDataSeries)
          {
            if (candleDataSeries.ScaleIt && candleDataSeries.Visible)
            {
              var candle = candleDataSeries[barNumber];
              // The candle's High seeds both bounds if nothing was seen yet; Low, Open and Close
              // then only widen the range.
              if (candleDataSeries[barNumber].High > num1 || !flag1)
              {
                num1 = candle.High;
                flag1 = true;
              }
              if (candle.High < num2 || !flag2)
              {
                num2 = candle.High;
                flag2 = true;
              }
              if (candle.Low > num1)
                num1 = candle.Low;
              if (candle.Low < num2)
                num2 = candle.Low;
              if (candle.Open > num1)
                num1 = candle.Open;
              if (candle.Open < num2)
                num2 = candle.Open;
              if (candle.Close > num1)
                num1 = candle.Close;
              if (candle.Close < num2)
                num2 = candle.Close;
            }
          }
          else if (dataSeries is RangeDataSeries rangeDataSeries && rangeDataSeries.ScaleIt && rangeDataSeries.Visible)
          {
            var rangeValue = rangeDataSeries[barNumber];
            // Upper seeds the bounds the same way; Lower then widens them.
            if (rangeValue.Upper > num1 || !flag1)
            {
              num1 = rangeValue.Upper;
              flag1 = true;
            }
            if (rangeValue.Upper < num2 || !flag2)
            {
              num2 = rangeValue.Upper;
              flag2 = true;
            }
            if (rangeValue.Lower > num1 || !flag1)
              num1 = rangeValue.Lower;
            if (rangeValue.Lower < num2 || !flag2)
              num2 = rangeValue.Lower;
          }
        }
        // Horizontal levels flagged UseScale also count, so a fixed level stays inside the scaled
        // range even when the series values are far from it.
        foreach (LineSeries lineSeries in indicator.LineSeries.Where(bar => bar.UseScale))
        {
          if (lineSeries.Value > num1 || !flag1)
          {
            num1 = lineSeries.Value;
            flag1 = true;
          }
          if (lineSeries.Value < num2 || !flag2)
          {
            num2 = lineSeries.Value;
            flag2 = true;
          }
        }
      }
    }
    // A result of exactly zero at both ends, including the case where no series contributed, is
    // reported as null rather than as a range.
    if (num1 == new Decimal(0) && num2 == new Decimal(0))
      return null;
    return new SyveFen.Indicators.other.MaxMin()
    {
      Maximum = (double) num1,
      Minimum = (double) num2
    };
  }

  public string Legend
  {
    get { return this.legend; }
  }

  public List<SyveFen.Indicators.other.DataSeries> OldSeries
  {
    get { return new List<SyveFen.Indicators.other.DataSeries>(); }
  }

  public bool UseScale
  {
    get { return true; }
  }

  public List<IDataSeries> DataSeries
  {
    get { return this.allDataSeries; }
  }

  public Dictionary<IDataSeries, List<Point>> Points
  {
    get { return this.points; }
    set { this.points = value; }
  }

  public List<LineSeries> LineSeries
  {
    get { return this.allLineSeries; }
  }

  public bool IsSupportedMultiIndicators
  {
    get { return true; }
  }

  public void AddIndicator(Indicator indicator)
  {
    // The handler is attached before the indicator joins the list, so property changes during the
    // refresh are already observed.
    indicator.PropertyChanged += new PropertyChangedEventHandler(this.OnIndicatorPropertyChanged);
    lock (this.indicators)
      this.indicators.Add(indicator);
    RefreshSeries();
  }

  private void OnIndicatorPropertyChanged(object sender, PropertyChangedEventArgs args)
  {
    Indicator indicator = (Indicator) sender;
    // Only one property name, taken from the resource table, triggers the panel check. If the
    // indicator's Panel no longer matches this id, it is dropped and unsubscribed. The event fires
    // whether or not the indicator left.
    if (args.PropertyName == ResourceStrings.LookupString(-1879463568))
    {
      if (this.panelId != indicator.Panel)
      {
        lock (this.indicators)
          this.indicators.Remove(indicator);
        indicator.PropertyChanged -= new PropertyChangedEventHandler(this.OnIndicatorPropertyChanged);
        RefreshSeries();
      }
      if(onChangingPanel!=null)
      this.onChangingPanel(indicator);
    }
    // Every property change refreshes the series, so a removal above leads to a second refresh.
    RefreshSeries();
  }

  public bool RemoveIndicator(object indicator)
  {
    lock (this.indicators)
    {
      // Disposal, unsubscription and removal all happen under the lock; an object not in the list
      // returns false and is left untouched.
      if (this.indicators.Contains(indicator))
      {
        ((OBVENO.Indicators.Indicator) indicator).Dispose();
        ((OBVENO.Indicators.Indicator) indicator).PropertyChanged -= new PropertyChangedEventHandler(this.OnIndicatorPropertyChanged);
        this.indicators.Remove((Indicator) indicator);
        RefreshSeries();
        return true;
      }
    }
    return false;
  }

  public bool IsEmpty
  {
    get { return this.isEmpty; }
  }

  public List<object> GetListOfObjects
  {
    get
    {
      lock (this.indicators)
        return this.indicators.Cast<object>().ToList<object>();
    }
  }

  public string Id
  {
    get { return this.panelId; }
    set
    {
      // The field is assigned first, so if setting Panel raises the property handler, it sees
      // equal ids and keeps the indicator.
      this.panelId = value;
      lock (this.indicators)
      {
        foreach (Indicator indicator in this.indicators)
          indicator.Panel = this.panelId;
      }
    }
  }

  public void RemovePanelId(string id)
  {
    // Two reserved ids, looked up from the resource table, are never removed.
    if (id == ResourceStrings.LookupString(-1879445608) || id == ResourceStrings.LookupString(-1879445620))
      return;
    try
    {
      lock (this.indicators)
      {
        foreach (Indicator indicator in this.indicators)
        {
          object panels = indicator.DataProvider.Panels;
          // Each provider's panel collection is locked during the check and removal; any exception
          // is logged at debug level and ends the loop.
          lock (panels)
          {
            if (indicator.DataProvider.Panels.Contains(id))
              indicator.DataProvider.Panels.Remove(id);
          }
        }
      }
    }
    catch (Exception ex)
    {
      LoggerHelper.LogDebug((object) this, ex.Message);
    }
  }

  public bool MoveIndicator(object indicator, bool isUp)
  {
    lock (this.indicators)
    {
      if (this.indicators.Contains(indicator))
      {
        Indicator indicator1 = (Indicator) indicator;
        int index = this.indicators.IndexOf(indicator1);
        // Here "up" means a higher index. For example, in a list of three the item at index 2
        // cannot move up because 2 >= 3-1, and the item at index 0 cannot move down.
        if (isUp)
        {
          if (index >= this.indicators.Count - 1)
            return false;
          this.indicators.RemoveAt(index);
          this.indicators.Insert(index + 1, indicator1);
          RefreshSeries();
          return true;
        }
        if (index > 0)
        {
          this.indicators.RemoveAt(index);
          this.indicators.Insert(index - 1, indicator1);
          RefreshSeries();
          return true;
        }
      }
    }
    return false;
  }

  public bool ContainsIndicator(object indicator)
  {
    lock (this.indicators)
      return this.indicators.Contains(indicator);
  }

  public SyveFen.Indicators.other.PanelSettings GetSettings()
  {
    // IsNew is always set, and the indicators are serialized in list order, so their order is kept
    // in the settings.
    var result = new SyveFen.Indicators.other.PanelSettings
    {
      Height = this.Height,
      IsNew = true,
      SerializedIndicators = new List<string>()
    };
    lock (this.indicators)
    {
      foreach (var indicator in this.indicators)
      {
        result.SerializedIndicators.Add(AppSession.GetFeedClient().Indicators.Save(indicator));
      }
    }


    return result;
  }

  public bool IsNewVersion
  {
    get { return true; }
  }

  private void RefreshSeries()
  {
    // The combined lists follow indicator order, which is why MoveIndicator triggers a refresh.
    this.allDataSeries.Clear();
    this.allLineSeries.Clear();
    lock (this.indicators)
    {
      foreach (Indicator indicator in this.indicators)
      {
        this.allDataSeries.AddRange((IEnumerable<IDataSeries>) indicator.DataSeries);
        this.allLineSeries.AddRange((IEnumerable<LineSeries>) indicator.LineSeries);
      }
    }
    try
    {
      // The legend joins each indicator's string form, each followed by a looked-up separator; if
      // building it throws, the previous legend is kept.
      lock (this.indicators)
        this.legend = this.indicators.Aggregate<Indicator, string>(string.Empty, (Func<string, Indicator, string>) ((s, indicator) => s + indicator + ResourceStrings.LookupString(-1879445204)));
    }
    catch
    {
    }
    lock (this.indicators)
      this.isEmpty = this.indicators.Count == 0;
  }

  public override string ToString()
  {
    // Requires at least one indicator and names the panel after the first one.
    lock (this.indicators)
      return this.indicators[0].Name;
  }
}
