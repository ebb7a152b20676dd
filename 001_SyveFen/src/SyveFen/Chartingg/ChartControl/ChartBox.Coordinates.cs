/*
 * Translates between chart geometry and market data: candle indexes from times, pixel X from bar
 * slots counted from the right edge, and pixel Y from integer price levels. Price levels are
 * integers that are scaled by Step when shown as text. RecalculatePriceRange and CenterChart set
 * НижняяЦена and ВысотаСтрок, which every Y mapping reads, so they must run before Y conversions
 * for the current window are correct. Scroll, PageUp and PageDown move НомерПоследнейСвечки and
 * then redraw, while the drawing-object methods edit DrawingObjects and then redraw. Several
 * methods catch exceptions and ignore or log them, so a failure shows up only as a missing redraw.
 */
namespace SyveFen.Chartingg.ChartControl
{
    using SyveFen;
    using SyveFen.Chartingg.ChartControl;
    using SyveFen.DrawingObjects;
    using SyveFen.Indicators.other;
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.Indicators;
    using MoreLinq;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    public partial class ChartBox : PictureBox, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a bar index for a time. Inside the candle range it is the last candle whose
        /// BeginTime is not after the time; outside the range it extrapolates from the average
        /// candle duration, giving negative indexes or indexes past Count-1.
        /// </summary>
        public int GetPosByTime(DateTime time)
        {
            if (time > Candles[Candles.Count - 1].BeginTime || time < Candles[0].BeginTime)
            {
                // Sums each candle's LastTime-BeginTime. For example, 10 candles spanning 60 s
                // each give r = 600 s and 60 s per candle.
                var r = Candles.Aggregate(new TimeSpan(), (ad, c) => ad + (c.LastTime - c.BeginTime));
                try
                {
                    // If every candle has zero span, falls back to the whole span from the first
                    // BeginTime to the last LastTime.
                    if (r.TotalSeconds == 0)
                        r = Candles[Candles.Count - 1].LastTime - Candles[0].BeginTime;
                }
                catch
                {   // ignored                    
                }
                var secondsPerCandle = r.TotalSeconds / Candles.Count;
                if (time > Candles[Candles.Count - 1].BeginTime)
                {
                    var re = time - Candles[Candles.Count - 1].BeginTime;
                    var difSeconds = re.TotalSeconds;
                    // Example: last BeginTime is 10:00, time is 10:05, and there are 60 s per
                    // candle, so 300/60 = 5 and the result is Count-1+5. Convert.ToInt32 rounds to
                    // the nearest even integer instead of truncating.
                    var countBars = Convert.ToInt32(difSeconds / secondsPerCandle);
                    return Candles.Count - 1 + countBars;
                }

                // Times before the first candle give a negative index: 150 s early at 60 s per
                // candle is 2.5, which rounds to 2, so the result is -2.
                var rr = (Candles[0].BeginTime - time).TotalSeconds;
                var countBars3 = Convert.ToInt32(rr / secondsPerCandle);
                return -countBars3;
            }

            // An exact match on the last candle is handled here because the scan below compares
            // each candle with the next one.
            if (Candles[Candles.Count - 1].BeginTime == time)
                return Candles.Count - 1;

            for (var i = 0; i <= Candles.Count - 1; i++)
            {
                if (Candles[i].BeginTime <= time &&
                    Candles[i + 1].BeginTime > time)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Picks the pixel size from the rectangle height, limits it by a width ratio that is
        /// narrower when there are more than 3 digits, and then clamps it to the range 2..max.
        /// Example: a 40x20 rect with dig 5 gives 19, which is capped to 40/2.8 and becomes 14.
        /// Each call returns a new Font, and the caller owns it and should dispose it.
        /// </summary>
        public Font GetFont(Rectangle rect, int dig, int max)
        {
            var size = rect.Height - 1;
            if (dig > 3)
            {
                if (size > rect.Width / 2.8)
                    size = Convert.ToInt32(rect.Width / 2.8);
            }
            else if (size > rect.Width / 2.3)
                size = Convert.ToInt32(rect.Width / 2.3);

            if (size < 2)
                size = 2;

            // The max clamp runs last, so a max below 2 wins over the lower bound.
            if (size > max)
                size = max;

            var font = new Font(TxtFont.FontFamily, size, FontStyle.Regular, GraphicsUnit.Pixel, 204);
            return font;
        }

        /// <summary>
        /// Level dif rows above НижняяЦена maps to the top edge of its row, or to the row's centre
        /// when началоПрямоугольника is false. Example: Height 400, НижняяЦена 100, ВысотаСтрок 10,
        /// price 105 and additionalY 0 give 340 for the top and 345 for the centre; the cast
        /// truncates fractions.
        /// </summary>
        public int GetYByPrice(int price, bool началоПрямоугольника, bool hideInvisibleElements)
        {
            var dif = price - НижняяЦена;

            var ycoord = ОбластьОтрисовкиКластеров.Height - (dif + 1) * ВысотаСтрок + additionalY;
            if (!началоПрямоугольника)
                ycoord = ОбластьОтрисовкиКластеров.Height - dif * ВысотаСтрок - ВысотаСтрок / 2 + additionalY;

            var res = (int)ycoord;
            // A point below the cluster area is moved past the control's bottom, so anything drawn
            // there falls off-screen.
            if (hideInvisibleElements && res > ОбластьОтрисовкиКластеров.Height)
                res = Height + 10;
            return res;
        }

        /// <summary>
        /// Uses the same mapping as GetYByPrice, but clamps to the bottom of the cluster area
        /// instead of hiding, so shapes are cut at the edge rather than vanishing.
        /// </summary>
        public int GetYByPriceInCandlesZone(int price, bool началоПрямоугольника)
        {
            var dif = price - НижняяЦена;

            var ycoord = ОбластьОтрисовкиКластеров.Height - (dif + 1) * ВысотаСтрок + additionalY;
            if (!началоПрямоугольника)
                ycoord = ОбластьОтрисовкиКластеров.Height - dif * ВысотаСтрок - ВысотаСтрок / 2 + additionalY;

            var res = (int)ycoord;
            if (res > ОбластьОтрисовкиКластеров.Height)
                res = ОбластьОтрисовкиКластеров.Height;
            return res;
        }

        public int GetYByPrice(int price, bool началоПрямоугольника) => this.GetYByPrice(price, началоПрямоугольника, true);

        /// <summary>
        /// Panels that are overlaid on price and have IsNewVersion share the price scale, so the
        /// value is divided by Step into level units; all other panels use their own scale.
        /// </summary>
        private int GetPanelYByValue(double value, IPanel iPanel)
        {
            if (iPanel.OverlayOnPrice && iPanel.IsNewVersion)
                return this.GetYByPriceValue(value / Step);
            return iPanel.GetYByValue(value);
        }

        private double GetPanelHeight(IPanel iPanel)
        {
            if (iPanel.OverlayOnPrice && iPanel.IsNewVersion)
                return ВысотаСтрок;
            return iPanel.GetHeightByRange(Step);
        }

        private int GetYByPriceValue(double price)
        {
            // The +0.5 gives the row centre, matching the centre formula in GetYByPrice.
            // Convert.ToInt32 rounds here instead of truncating, so the result can differ from it
            // by one pixel.
            int res = Convert.ToInt32(ОбластьОтрисовкиКластеров.Height - (price - НижняяЦена + 0.5) * ВысотаСтрок + additionalY);
            if (res > ОбластьОтрисовкиКластеров.Height)
                res = Height + 10;
            return res;
        }

        public void Scroll(int position, int max)
        {
            try
            {
                // Only the end position of the scrollbar (position == max) keeps the
                // DefaultoffsetX margin on the right.
                OffsetX = (position == max) ? DefaultoffsetX : 0;
                НомерПоследнейСвечки = position;
                DrawNow();
            }
            catch
            {
                // ignored
            }
        }

        public void AddDrawingObject(DrawingObject obj)
        {
            try
            {
                // The type check is exact, so subclasses of CustomHistogramm are still accepted on
                // spread charts.
                if (IsSpread && obj.GetType() == typeof(CustomHistogramm))
                    return;

                // An object with the same non-zero Id is replaced. Id 0 counts as having no
                // identity, so several objects with Id 0 can coexist.
                DrawingObjects.RemoveAll(x => x.Id == obj.Id && x.Id != 0);

                DrawingObjects.Add(obj);
                obj.LoadDefault();

                SaveDrawingObjects();
                DrawNow();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Subscribes and unsubscribes without a lock: each pass reads the field, builds the
        /// combined delegate and swaps it in with CompareExchange, retrying if another thread
        /// changed the field in between.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler obj = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler;
                do
                {
                    propertyChangedEventHandler = obj;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler, value);
                    obj = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler);
                }
                while (obj != propertyChangedEventHandler);
            }
            remove
            {
                PropertyChangedEventHandler obj = propertyChangedHandler;
                PropertyChangedEventHandler propertyChangedEventHandler;
                do
                {
                    propertyChangedEventHandler = obj;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler, value);
                    obj = Interlocked.CompareExchange(ref propertyChangedHandler, value2, propertyChangedEventHandler);
                }
                while (obj != propertyChangedEventHandler);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                // The handler field is read once. If one subscriber throws, the later subscribers
                // in the invocation list are skipped, and the exception is swallowed.
                propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Inverse of GetXbyBar: returns the slot whose left edge is at X 0. Example: a right-edge
        /// X of 500 with slot width 10 gives 500/10-1 = 49, and GetXbyBar(49) is 0. Integer
        /// division truncates.
        /// </summary>
        private int GetBarByX() =>
            (ПравыйВерхнийУгол.X - OffsetX + additionalX) / (ШиринаБаров + РасстояниеМеждуБарами) - 1;

        /// <summary>
        /// Unlike GetPosByTime, this needs the time to fall inside [BeginTime, LastTime] of some
        /// candle, both ends included. The first match wins, and times in gaps or outside the data
        /// give -1.
        /// </summary>
        public int GetBarByTime(DateTime time)
        {
            int j;
            Candle candle;
            try
            {
                for (int i = 0; i < Candles.Count; i++)
                {
                    candle = Candles[i];

                    j = i;
                    if (candle.BeginTime <= time && candle.LastTime >= time)
                        return j;
                }
            }
            catch (Exception)
            {
                
            }

            return -1;
        }

        /// <summary>
        /// Slot 0 is the rightmost. Example: right X 800, OffsetX 50, additionalX 0 and a slot
        /// width of 8+2 give 740 for slot 0 and 730 for slot 1.
        /// </summary>
        public int GetXbyBar(int i) => ПравыйВерхнийУгол.X - OffsetX + additionalX - (i + 1) * (ШиринаБаров + РасстояниеМеждуБарами);

        protected override void OnMouseLeave(EventArgs e)
        {
            // The flag is set before the redraw so that DrawNow sees the mouse as gone.
            IsMouseLeave = true;
            DrawNow(false);
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Gives val as a percentage of v scaled by GradientRate, with a floor of 10. Example: val
        /// 30, v 200 and rate 50 give 3000/100 = 30. 0/0 gives NaN and becomes 10, while a positive
        /// val with v 0 gives infinity, which passes through.
        /// </summary>
        private double CalculateClusterRate(double val, double v)
        {
            double res = (val * 100) / (v * (ClusterSettings.GradientRate / 100.0));
            if (res < 10)
                res = 10;
            if (double.IsNaN((double)res))
                res = 10;
            return res;
        }

        /// <summary>
        /// When additionalY is positive, this reports the level one above НижняяЦена.
        /// </summary>
        public int TruthНижняяЦена
        {
            get
            {
                int res = НижняяЦена;
                if (additionalY > 0)
                    res++;
                return res;
            }
        }

        /// <summary>
        /// Walks bar slots from the right starting at НомерПоследнейСвечки and counts only bars
        /// whose right edge is on screen. Zero serves as the "unset" marker for min and max, and
        /// candles with a zero High or Low are skipped.
        /// </summary>
        private void RecalculatePriceRange()
        {
            try
            {
                var maxValue = 0;
                var minValue = 0;


                int i = НомерПоследнейСвечки + 1;
                for (int barPosition = 0; barPosition <= КоличествоБаров + 1; barPosition++)
                {
                    --i;
                    if (i < 0)
                        break;

                    if (i <= Candles.Count - 1)
                    {
                        var x = GetXbyBar(barPosition);
                        if (x + ШиринаБаров > 0)
                        {
                            if (Candles[i].High == 0 || Candles[i].Low == 0)
                                continue;

                            if (Candles[i].High > maxValue || maxValue == 0)
                                maxValue = Candles[i].High;
                            if (Candles[i].Low < minValue || minValue == 0)
                                minValue = Candles[i].Low;
                        }
                    }
                }

                // A non-zero override outside the data range widens it, with an extra margin of 2
                // levels.
                if (Math.Abs(maxPriceOverride) > 0.00001 && maxPriceOverride > maxValue)
                    maxValue = (int)maxPriceOverride + 2;
                if (Math.Abs(minPriceOverride) > 0.00001 && minPriceOverride < minValue)
                    minValue = (int)minPriceOverride - 2;

                int labelsOffset = Settings.ChartOffset;
                double s = 2;
                // Row height is (area height - label offset) / level count. Clusters count both
                // ends, hence ++dif. Example: height 420, offset 20, max 150 and min 110 give dif
                // 41 and s ≈ 9.76; then al = 20/19.5 ≈ 1, so the bottom becomes 109.
                if (maxValue != 0 && minValue != 0 && ОбластьОтрисовкиКластеров.Height != 0)
                {
                    int dif = maxValue - minValue;
                    if (BarsType == BarsType.Clusters)
                        ++dif;

                    double ss =
                        (ОбластьОтрисовкиКластеров.Height -
                         labelsOffset) / (double)dif;
                    s = ss;
                    // A near-zero row height aborts without changing НижняяЦена or ВысотаСтрок.
                    if (s < 0.000001)
                        return;

                    int al = Convert.ToInt32(labelsOffset / (2 * s));
                    minValue -= al;
                }

                // Once the width has been changed by hand, the computed row height and bottom are
                // not applied.
                if (!ИзменилиШиринуВРучную)
                {
                    if (maxValue != 0 && minValue != 0 && ОбластьОтрисовкиКластеров.Height != 0)
                        ВысотаСтрок = s;

                    if (minValue != 0)
                        НижняяЦена = minValue;
                }
                // Keeps ВысотаСтрок non-zero because CenterChart divides by it.
                if (Math.Abs(ВысотаСтрок) < 0.0001)
                    ВысотаСтрок = 0.1;

            }
            catch (Exception ad)
            {
                LoggerHelper.LogDebug(this, ad.Message);
            }
        }

        /// <summary>
        /// Counts how many levels fit, then walks candles from the newest visible one leftwards. As
        /// soon as the high-low span exceeds that count, it anchors the bottom at the low seen so
        /// far, so the newest candles decide the view.
        /// </summary>
        public void CenterChart()
        {
            try
            {
                _количествоЦен = Convert.ToInt32(ОбластьОтрисовкиКластеров.Height / ВысотаСтрок);
                var max = 0;
                var min = 0;
                var ind = НомерПоследнейСвечки + 1;
                for (var i = 0; i <= КоличествоБаров + 1; i++)
                {
                    ind = ind - 1;
                    if (ind < 0)
                        break;

                    if (Candles[ind].High > max)
                        max = Candles[ind].High;
                    if (Candles[ind].Low < min || min == 0)
                        min = Candles[ind].Low;

                    if (max - min > _количествоЦен)
                    {
                        НижняяЦена = min;
                        return;
                    }
                }
                if (min != 0)
                    НижняяЦена = min;
            }
            catch (Exception w)
            {
                LoggerHelper.LogDebug(this, w.Message);
            }
        }

        public string GetPriceString(double price)
        {
            return GetPriceString(price, Step);
        }

        /// <summary>
        /// Levels are integers multiplied by step. Example: 12345 at step 0.01 gives 123.45,
        /// formatted with Format.
        /// </summary>
        public string GetPriceString(double price, double step)
        {


            var pr = price * step;
            // US bonds show the whole part and the fraction in 1/320ths. Example: 112.25 gives
            // "112-80".
            if (!IsSpread && Instrument.IsUSBond)
            {
                var j = Math.Truncate(pr);
                var k = Math.Truncate((pr - j) * 320);
                var data = Math.Truncate(pr).ToString(CultureInfo.InvariantCulture) + "-" + k.ToString("00", CultureInfo.InvariantCulture);
                return data;
            }


            return string.Format(Format, pr);
        }

        public void PageUp()
        {

            try
            {
                // Moves one screenful toward newer candles (КоличествоБаров is truncated), clamps
                // to Count-1, and syncs the form's scrollbar before redrawing.
                var r = НомерПоследнейСвечки + (int)КоличествоБаров;
                if (r <= Candles.Count - 1)
                    НомерПоследнейСвечки = r;
                else
                    НомерПоследнейСвечки = Candles.Count - 1;

                _chartForm.UpdateValueScroll(НомерПоследнейСвечки);

                DrawNow();
            }
            catch
            {
                // ignored
            }
        }

        public void PageDown()
        {
            try
            {
                // Moves one screenful toward older candles, clamped at 0.
                var r = НомерПоследнейСвечки - (int)КоличествоБаров;
                if (r >= 0)
                    НомерПоследнейСвечки = r;
                else
                    НомерПоследнейСвечки = 0;

                _chartForm.UpdateValueScroll(НомерПоследнейСвечки);

                DrawNow();
            }
            catch
            {
                // ignored
            }
        }

        public void DelSelected()
        {
            try
            {
                // The state is saved before the selected objects are removed.
                SaveDrawingObjects();

                DrawingObjects.RemoveAll(x => x.Selected);

                // The historical lines are not in DrawingObjects, so they are deselected and
                // hidden separately. OnHistogramIntervalChanged fires once for each line hidden,
                // which is twice if both were selected.
                if (FirstHistoricalLine.Visible && FirstHistoricalLine.Selected)
                {
                    FirstHistoricalLine.Selected = false;
                    FirstHistoricalLine.Visible = false;
                    OnHistogramIntervalChanged();
                }
                if (SecondHistoricalLine.Visible && SecondHistoricalLine.Selected)
                {
                    SecondHistoricalLine.Visible = false;
                    SecondHistoricalLine.Selected = false;
                    OnHistogramIntervalChanged();
                }

                DrawNow(true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Replaces DrawingObjects with the Clone() result of each item in _tempDrawingObjects.
        /// That list is only read, so the same Undo can be repeated.
        /// </summary>
        public void Undo()
        {
            try
            {
                DrawingObjects.Clear();
                foreach (var i in _tempDrawingObjects)
                    this.DrawingObjects.Add(i.Clone());

                DrawNow();
            }
            catch
            { }
        }
    }
}
