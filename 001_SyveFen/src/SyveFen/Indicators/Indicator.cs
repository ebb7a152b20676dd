/*
 * Base class for chart indicators: it reads bars from a CandleCreator's RawCandles, keeps per-bar
 * output in each DataSeries plus one MaxMin per bar index, and keeps text labels keyed by tag.
 * Subclasses override CalculateBar, and optionally Apply and Draw. Init fills slots and runs
 * CalculateBar for every existing candle in ascending order, and only then attaches the live
 * handlers. After that, a new candle appends a slot and computes the last index, while an update
 * to the last candle recomputes that index in place. Output series must be added to DataSerieses
 * before Init, or no slots are created for them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OBVENO.Common.Logging;
using SyveFen.Chartingg;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Common;

namespace SyveFen.Indicators
{
    public class Indicator
    {
        #region 字段

        public IndicatorSettings Settings;

        /// <summary>
        /// Output series. The base class grows each series' Values list by one empty Value per bar,
        /// so index i in Values matches candle index i.
        /// </summary>
        public List<DataSeries> DataSerieses = new List<DataSeries>();

        /// <summary>
        /// Keyed by tag: AddText replaces an existing entry with the same tag, and Refresh empties
        /// the dictionary before recomputing.
        /// </summary>
        public Dictionary<string, LabelStyle> Labels = new Dictionary<string, LabelStyle>();

        public bool OnTopOfPrice = true;

        public string Name = string.Empty;

        public string State = string.Empty;

        public ChartCore Chart;

        private readonly CandleCreator _candleCreator;

        /// <summary>
        /// Both constructors replace this empty list with whatever RawCandles returns. Every
        /// index-based accessor below reads from it.
        /// </summary>
        public List<Candle> Candles = new List<Candle>();

        /// <summary>
        /// One range entry per bar index. GetMaxMin and CalculateMaxMin add entries on demand when
        /// asked for an index past the end.
        /// </summary>
        public List<MaxMin> MaxMinValues = new List<MaxMin>();

        public bool UseScale;
        /// <summary>
        /// True only while Init runs its backfill loop, so CalculateBar can tell history from live
        /// updates.
        /// </summary>
        public bool Historical;

        /// <summary>
        /// Set by Delete; nothing in this class reads it.
        /// </summary>
        public bool IsDeleted;
        #endregion
        public Indicator(CandleCreator candlecreat,string name,ChartCore chart)
        {
            Chart = chart;
            _candleCreator = candlecreat;
            Candles = _candleCreator.RawCandles;
            Name = name;
        }
        /// <summary>
        /// Leaves Chart null, so any subclass code that uses Chart must handle its absence.
        /// </summary>
        public Indicator(CandleCreator candlecreat,string name)
        {
            Chart = null;
            _candleCreator = candlecreat;
            Candles = _candleCreator.RawCandles;
            Name = name;
        }
        /// <summary>
        /// 返回ohcl价格
        /// </summary>
        public int GetPrice(InputType type, int i)
        {
            // Close is the default, so any InputType not matched below returns the close price.
            // The checks are independent, and at most one matches because type is a single value.
            int price = Candles[i].Close;
            if (type == InputType.High) price = Candles[i].High;
            if (type == InputType.Low) price = Candles[i].Low;
            if (type == InputType.Open) price = Candles[i].Open;
            if(type == InputType.MaxVolume)price = Candles[i].MaxVolumeLevelPrice;
            if(type == InputType.MaxTick)price = Candles[i].MaxTickLevelPrice;
            return price;
        }
        /// <summary>
        /// 返回最低价
        /// </summary>
        public int Low(int i)
        {
            return Candles[i].Low;
        }
        /// <summary>
        /// 返回最高价
        /// </summary>
        public int High(int i)
        {
            return Candles[i].High;
        }
        /// <summary>
        /// 返回开盘价
        /// </summary>
        public int Open(int i)
        {
            return Candles[i].Open;
        }
        /// <summary>
        /// 返回收盘价
        /// </summary>
        public int Close(int i)
        {
            return Candles[i].Close;
        }
        /// <summary>
        /// 返回最大值最小值
        /// </summary>
        public MaxMin GetMaxMin(int i)
        {
            try
            {
                // Pads until index i exists, adding one empty Value to every series and one MaxMin
                // per pass. For example, with Count 3 and i 5, three passes create indices 3, 4
                // and 5, which keeps the series and MaxMinValues in step. A negative i skips the
                // loop and fails at the indexer.
                while(i > MaxMinValues.Count-1)
                {
                    foreach(DataSeries ds in DataSerieses)
                    {
                        ds.Values.Add(new Value());
                    }
                    MaxMinValues.Add(new MaxMin());
                }

                return MaxMinValues[i];
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
                // The fallback MaxMin is not stored in the list, so changes made to it are lost.
                return new MaxMin();
            }
        }
        /// <summary>
        /// 设置文本
        /// </summary>
        public LabelStyle AddText(string tag, string text, bool isAbovePrice, int bar, int price, int yOffset, int xOffset, Color textcolor, Color outlinecolor, Color fillcolor, float fontSize, LabelStyle.TextAlign align)
        {
            // The parameters map onto fields as follows: fillcolor goes to borderColor,
            // outlinecolor to foreColor, textcolor to backColor, yOffset to width, xOffset to
            // height, and isAbovePrice to isVisible.
            var lbl = new LabelStyle
            {
                borderColor = fillcolor,
                left = bar,
                foreColor = outlinecolor,
                top = price,
                title = tag,
                subtitle = text,
                backColor=textcolor,
                width = yOffset,
                isVisible = isAbovePrice,
                FontSize = fontSize,
                alignment = align,
                height = xOffset
            };

            if (Labels.ContainsKey(tag))
            {
                Labels[tag] = lbl;
            }
            else
            {
                Labels.Add(tag, lbl);
            }
            return lbl;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            Historical = true;
            for (int i = 0; i < _candleCreator.RawCandles.Count; i++)
            {
                // Slots are added inside the series loop. With no series, nothing is added for the
                // bar and CalculateBar runs against the existing lists.
                foreach (var ds in DataSerieses)
                {
                    ds.Values.Add(new Value());
                    MaxMinValues.Add(new MaxMin());
                }

                // A failure on one bar is logged and the loop moves on, so one bad bar does not
                // stop the backfill.
                try
                {
                    CalculateBar(i);
                }
                catch (Exception ex)
                {
                    this.LogError(ex.Message);
                }
            }
            
            Historical = false;
            // Handlers are attached only after every historical bar is computed, so live events
            // build on a complete history.
            _candleCreator.AddCandleUpdatingHandler(new CandleHandler(OnNewObvenoCandle));
            _candleCreator.AddCandleChangingHandler(new CandleHandler(OnLastObvenoCandleUpdated));
        }
        /// <summary>
        /// reset指标
        /// </summary>
        public void Refresh()
        {
            try
            {
                Labels.Clear();
                // Recomputes every bar without adding slots, so it relies on the series already
                // being sized by Init. Per-bar errors are dropped silently.
                for (int i = 0; i < _candleCreator.RawCandles.Count; i++)
                {
                    try
                    {
                        CalculateBar(i);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }
        /// <summary>
        /// Empty hook for subclasses; the base class never calls it.
        /// </summary>
        public virtual void Apply()
        {
        }
        /// <summary>
        /// 新柱数据事件注册
        /// </summary>
        public virtual void OnNewObvenoCandle(Candle newCandle)
        {
            try
            {
                // Appends one slot per series, then computes index RawCandles.Count - 1, whichever
                // candle is last when the event runs.
                foreach (var ds in DataSerieses)
                {
                    ds.Values.Add(new Value());
                    MaxMinValues.Add(new MaxMin());
                }

                try
                {
                    CalculateBar(_candleCreator.RawCandles.Count - 1);
                }
                catch 
                {}
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }
        private void OnLastObvenoCandleUpdated(Candle e)
        {
            try
            {
                try
                {
                    // No slot is added here: the last bar is recomputed in place, so each update
                    // overwrites the previous result for that bar.
                    CalculateBar(_candleCreator.RawCandles.Count- 1);
                }
                catch { }
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }
        /// <summary>
        /// Per-bar computation for subclasses; the base does nothing. Init and Refresh call it with
        /// ascending indices starting at 0.
        /// </summary>
        public virtual void CalculateBar(int i)
        {
        }
        /// <summary>
        /// 计算最大值最小值
        /// </summary>
        public void CalculateMaxMin(int i)
        {
            try
            {
                // Unlike GetMaxMin, this grows only MaxMinValues and leaves the series' Values
                // untouched.
                while (i >= MaxMinValues.Count)
                {
                    MaxMinValues.Add(new MaxMin());
                }
                var mm = MaxMinValues[i];
                mm.Maximum = 0;
                mm.Minimum = 0;

                // Zero acts as "unset": a bound within 1e-6 of zero is replaced by the next value.
                // For example, with visible, scaled series at 5 and then -3, the first sets both
                // bounds to 5, and the second lowers the minimum to -3 while the maximum stays 5.
                // Hidden series, series overlaid on price and series without ScaleIt are skipped.
                foreach (var ds in DataSerieses.Where(v => v.VisualType != VisualMode.Hide && !v.OverlayOnPrice && (v.ScaleIt)))
                {
                    var value = ds.GetValue(i);
                    //计算最大值和最小值
                    if (value.value > mm.Maximum || Math.Abs(mm.Maximum) < 0.000001)
                    {
                        mm.Maximum = value.value;
                    }

                    if (value.value < mm.Minimum ||Math.Abs(mm.Minimum) < 0.000001 )
                    {
                        mm.Minimum = value.value;
                    }

                    
                    // For Candle and HighLow series, the PriceBar in AdditionalObj also feeds the
                    // bounds. A different object type makes the cast throw, which the catch below
                    // logs, leaving the bounds partly computed.
                    if (ds.VisualType == VisualMode.Candle || ds.VisualType == VisualMode.HighLow)
                    {
                        if (value.AdditionalObj != null)
                        {
                            var bar = (PriceBar)value.AdditionalObj;
                            if (bar.High > mm.Maximum || Math.Abs(mm.Maximum) < 0.000001)
                            {
                                mm.Maximum = bar.High;
                            }

                            if (bar.Low > mm.Maximum || Math.Abs(mm.Maximum) < 0.000001)
                            {
                                mm.Maximum = bar.Low;
                            }

                            if (bar.Low < mm.Minimum || Math.Abs(mm.Minimum) < 0.000001)
                            {
                                mm.Minimum = bar.Low;
                            }

                            if (bar.High < mm.Minimum || Math.Abs(mm.Minimum) < 0.000001)
                            {
                                mm.Minimum = bar.High;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
                return;
            }
        }
        /// <summary>
        /// 移除指标
        /// </summary>
        public virtual void Delete()
        {
            try
            {
                // Marks the indicator deleted, then detaches the two handlers that Init attached.
                IsDeleted = true;
                _candleCreator.RemoveCandleUpdatingHandler(new CandleHandler(OnNewObvenoCandle));
                _candleCreator.RemoveCandleChangingHandler(new CandleHandler(OnLastObvenoCandleUpdated));
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }

        /// <summary>
        /// Empty rendering hook for subclasses.
        /// </summary>
        public virtual void Draw(Graphics g, IPanel panel, ChartLayout coordinates,
            TimeAndSalesSettings parameters)
        {
        }
    }
}
