/*
 * Accumulates a value per price from incoming trades and paints it as one column of a price
 * ladder, with an optional fading flash for rows that just changed and a horizontal histogram
 * scaled to the largest value seen. NewTrades fills a synchronized dictionary keyed by scaled
 * price. The Type setting chooses what each trade adds, and for AboveAsks and BelowBids it is
 * checked against the best quotes cached by BestBidAskUpdates. Draw reads that dictionary for each
 * row and divides by the shared _maxValue to size bars. An optional timed reset clears the counts
 * at interval boundaries computed by GetBeginTime, a left click on the button drawn by DrawButton
 * clears them too, and SettingsChanged rebuilds brushes from the stored colors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using OBVENO.Common.Collections;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Properties;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace SyveFen.TradingModule.Columns
{
    public class InformationalColumn : BaseColumn
    {
        /// <summary>
        /// Keyed by trade price times Dombox.TickSize, the same scaling Draw applies to the best
        /// bid and ask. First holds the accumulated value for that price and Second the time it
        /// last changed, which drives the flash fade.
        /// </summary>
        private readonly SyncDictionary<decimal, Pair<int, DateTime>> _dictionary = new SyncDictionary<decimal, Pair<int, DateTime>>();
        /// <summary>
        /// Largest absolute value stored in _dictionary so far. It only grows in NewTrades and goes
        /// back to zero only on a button click; Draw divides by it to scale histogram bars.
        /// </summary>
        private int _maxValue;
        /// <summary>
        /// Set by DrawButton on each paint and read by MouseClick, so clicks are hit-tested against
        /// the button's last drawn position.
        /// </summary>
        private Rectangle _button;
        /// <summary>
        /// Starts unassigned; the ButtonColor setter builds it, and SettingsChanged runs that
        /// setter. The mouse-over and histogram brushes below work the same way with their own
        /// color properties.
        /// </summary>
        private Brush _buttonBrush;
        private MouseEventArgs _lastMousePosition;
        /// <summary>
        /// OI of the previous trade, updated after every trade whatever the Type, so OpenInterest
        /// mode adds the change between consecutive trades.
        /// </summary>
        private int _latestOI;
        private Brush _mouseOverButtonBrush;
        /// <summary>
        /// Latest bid and ask events from BestBidAskUpdates. While either is null, AboveAsks or
        /// BelowBids counts nothing.
        /// </summary>
        private OBVENOMarketDepthEventArgs _bestbid;
        private OBVENOMarketDepthEventArgs _bestask;
        private bool _resetData;
        private BestPriceType _bestPricetype;
        private Brush _histogramBrush;
        /// <summary>
        /// Moment after which NewTrades next clears the counts when UseReset is on. The default
        /// DateTime is earlier than any trade time, so the first trade after it triggers a clear.
        /// </summary>
        private DateTime _resetTime;
        private Color _buttonColor = Color.FromArgb(227, 227, 227);
        private Color _buttonfontColor = Color.Black;
        private Brush _buttonTextBrush = Brushes.Black;
        private Font _buttonTop = new Font(ResourceStrings.LookupString(-1879494864), 8f, FontStyle.Bold, GraphicsUnit.Point, (byte) 204);
        private InformationType _type = InformationType.Trades;
        private uint _resetInterval = 5u;
        private bool _showFlash = true;
        private Color _flashColor = Color.LightBlue;
        private int _flashperiod = 2000;
        private Brush _bestpricebrush = Brushes.DarkGray;
        private Color _bestPriceColor = Color.DarkGray;
        private bool _showHistogram = true;
        private Color _histogramColor = Color.Crimson;
        private bool _righttoleft = true;
        private Color _selectionColor = Color.FromArgb(238, 232, 170);

        /// <summary>
        /// Selects what NewTrades adds to a price's value: every trade's volume for Trades, volume
        /// only for matching trades for the direction-based members, and the OI change for
        /// OpenInterest.
        /// </summary>
        public enum InformationType
        {
            [LocalizedDisplayName(typeof(Resources), "OpenInterest")]
            OpenInterest = 2,
            [LocalizedDisplayName(typeof(Resources), "Volume")]
            Trades = 3,
            [LocalizedDisplayName(typeof(Resources), "Buys")]
            Buys = 4,
            [LocalizedDisplayName(typeof(Resources), "Sells")]
            Sells = 5,
            [LocalizedDisplayName(typeof(Resources), "Betweens")]
            Betweens = 6,
            [LocalizedDisplayName(typeof(Resources), "AboveAsks")]
            AboveAsks = 7,
            [LocalizedDisplayName(typeof(Resources), "BelowBids")]
            BelowBids = 8
        }

        public InformationalColumn()
        {
        }

        [LocalizedDisplayName(typeof(Resources), "UseReset")]
        [LocalizedCategory(typeof(Resources), "ResetSettings")]
        [PropertyOrder(10)]
        public bool UseReset
        {
            get
            {
                return this._resetData;
            }
            set
            {
                this._resetData = value;
                // Going back to the default DateTime makes the next trade clear the counts and
                // compute a fresh boundary, rather than waiting for one computed under the old
                // setting.
                this._resetTime = new DateTime();
                this.OnPropertyChanged("UseReset");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ResetInterval")]
        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Resources), "ResetSettings")]
        public uint ResetInterval
        {
            get
            {
                return this._resetInterval;
            }
            set
            {
                // Used as minutes per period both by GetBeginTime's rounding and by the step
                // NewTrades adds to get the next boundary.
                this._resetInterval = value;
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879476565));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Show")]
        [LocalizedCategory(typeof(Resources), "FlashSettings")]
        [PropertyOrder(10)]
        public bool ShowFlash
        {
            get
            {
                return this._showFlash;
            }
            set
            {
                this._showFlash = value;
                this.SetVisualName();
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879475676));
            }
        }

        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Resources), "FlashSettings")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color FlashColor
        {
            get
            {
                return ColorHelper.To(this._flashColor);
            }
            set
            {
                // The property grid edits WPF colors while drawing uses System.Drawing colors, so
                // ColorHelper converts in each direction.
                this._flashColor = ColorHelper.To(value);
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879495082));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "FlashPeriod")]
        [PropertyOrder(30)]
        [LocalizedCategory(typeof(Resources), "FlashSettings")]
        public int FlashPeriod
        {
            get
            {
                return this._flashperiod;
            }
            set
            {
                this._flashperiod = value;
                this.SetVisualName();
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879482174));
            }
        }

        [PropertyOrder(10)]
        [LocalizedDisplayName(typeof(Resources), "Mode")]
        [LocalizedCategory(typeof(Resources), "BestPrice")]
        public BestPriceType BestPriceMode
        {
            get
            {
                return this._bestPricetype;
            }
            set
            {
                this._bestPricetype = value;
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879495099));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [LocalizedCategory(typeof(Resources), "BestPrice")]
        [PropertyOrder(20)]
        public System.Windows.Media.Color BestPriceColor
        {
            get
            {
                return ColorHelper.To(this._bestPriceColor);
            }
            set
            {
                this._bestPriceColor = ColorHelper.To(value);
                // The brush is rebuilt here so Draw does not create a brush for every row it
                // paints.
                this._bestpricebrush = new SolidBrush(this._bestPriceColor);
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879495119));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Show")]
        [PropertyOrder(10)]
        [LocalizedCategory(typeof(Resources), "Histogram")]
        public bool ShowHistogram
        {
            get
            {
                return this._showHistogram;
            }
            set
            {
                this._showHistogram = value;
                this.SetVisualName();
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879475676));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Resources), "Histogram")]
        public System.Windows.Media.Color HistogramColor
        {
            get
            {
                return ColorHelper.To(this._histogramColor);
            }
            set
            {
                this._histogramColor = ColorHelper.To(value);
                this._histogramBrush = new SolidBrush(this._histogramColor);
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879481678));
            }
        }

        [PropertyOrder(30)]
        [LocalizedCategory(typeof(Resources), "Histogram")]
        [LocalizedDisplayName(typeof(Resources), "Righttoleft")]
        public bool RightToLeft
        {
            get
            {
                return this._righttoleft;
            }
            set
            {
                this._righttoleft = value;
                this.SetVisualName();
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879494173));
            }
        }

        [PropertyOrder(130)]
        [LocalizedCategory(typeof(Resources), "Button")]
        [LocalizedDisplayName(typeof(Resources), "MouseOver")]
        public System.Windows.Media.Color SelectionColor
        {
            get
            {
                return ColorHelper.To(this._selectionColor);
            }
            set
            {
                this._selectionColor = ColorHelper.To(value);
                this._mouseOverButtonBrush = new SolidBrush(this._selectionColor);
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879494984));
            }
        }

        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Resources), "Button")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color ButtonColor
        {
            get
            {
                return ColorHelper.To(this._buttonColor);
            }
            set
            {
                this._buttonColor = ColorHelper.To(value);
                this._buttonBrush = new SolidBrush(this._buttonColor);
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879494943));
            }
        }

        [PropertyOrder(30)]
        [LocalizedDisplayName(typeof(Resources), "Font")]
        [Editor(typeof(ChartWindows.FontEditor), typeof(UITypeEditor))]
        [LocalizedCategory(typeof(Resources), "Button")]
        public Font ButtonFont
        {
            get
            {
                return this._buttonTop;
            }
            set
            {
                this._buttonTop = value;
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879494945));
            }
        }

        [LocalizedCategory(typeof(Resources), "Button")]
        [LocalizedDisplayName(typeof(Resources), "FontColor")]
        [PropertyOrder(40)]
        public System.Windows.Media.Color ButtonFontColor
        {
            get
            {
                return ColorHelper.To(this._buttonfontColor);
            }
            set
            {
                this._buttonfontColor = ColorHelper.To(value);
                this._buttonTextBrush = new SolidBrush(this._buttonfontColor);
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879494962));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Type")]
        [PropertyOrder(5)]
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        public InformationalColumn.InformationType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                // Counts already in _dictionary stay and were gathered under the previous type
                // until something clears them.
                this._type = value;
                this.SetVisualName();
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879488157));
            }
        }

        public override void BestBidAskUpdates(OBVENOMarketDepthEventArgs obj)
        {
            // An event that is neither Bid nor Ask leaves both cached quotes unchanged.
            if (obj.type == MarketDataType.Bid)
                this._bestbid = obj;
            if (obj.type != MarketDataType.Ask)
                return;
            this._bestask = obj;
        }

        /// <summary>
        /// Runs once per trade in list order. The reset check, the OI delta and the flash timestamp
        /// all depend on that order.
        /// </summary>
        public override void NewTrades(List<Tick> ticks)
        {
            foreach (Tick trade in ticks)
            {
                if (this.UseReset)
                {
                    Tick tick = trade;
                    // With a 5 minute interval, a trade at 10:07:42 finds the period start 10:05
                    // via GetBeginTime, clears everything, and sets the next boundary to 10:10.
                    if (tick.Time > this._resetTime)
                    {
                        this._dictionary.Clear();
                        this._resetTime = this.GetBeginTime(tick.Time).AddMinutes((double) this.ResetInterval);
                    }
                }
                bool flag = false;
                // Same scale as the price Draw passes in, so Draw can look a row up directly.
                decimal key = trade.Print.Price * Dombox.TickSize;
                // Created with zero even when this trade ends up not counting. Draw skips zero
                // values, so such entries show nothing.
                if (!this._dictionary.ContainsKey(key))
                    this._dictionary.Add(key, new Pair<int, DateTime>(0, DateTime.Now));
                switch (this.Type)
                {
                    case InformationType.OpenInterest:
                        // A zero OI on either side is skipped, so the first trade only primes
                        // _latestOI. The delta can be negative, which makes the stored value
                        // negative too.
                        if (trade.OI != 0 && this._latestOI != 0)
                        {
                            int num = trade.OI - this._latestOI;
                            this._dictionary[key].First += num;
                            flag = true;
                            break;
                        }
                        break;
                    case InformationType.Trades:
                        this._dictionary[key].First += trade.Print.Volume;
                        flag = true;
                        break;
                    case InformationType.Buys:
                        if (trade.Direction == TradeDirection.Buy)
                        {
                            this._dictionary[key].First += trade.Print.Volume;
                            flag = true;
                            break;
                        }
                        break;
                    case InformationType.Sells:
                        if (trade.Direction == TradeDirection.Sell)
                        {
                            this._dictionary[key].First += trade.Print.Volume;
                            flag = true;
                            break;
                        }
                        break;
                    case InformationType.Betweens:
                        if (trade.Direction == TradeDirection.Between)
                        {
                            this._dictionary[key].First += trade.Print.Volume;
                            flag = true;
                            break;
                        }
                        break;
                    case InformationType.AboveAsks:
                        // Trade price and quote price are compared unscaled, so both are in the
                        // same units.
                        if (trade.Direction == TradeDirection.Buy && this._bestask != null && trade.Print.Price > this._bestask.price)
                        {
                            this._dictionary[key].First += trade.Print.Volume;
                            flag = true;
                            break;
                        }
                        break;
                    case InformationType.BelowBids:
                        if (trade.Direction == TradeDirection.Sell && this._bestbid != null && trade.Print.Price < this._bestbid.price)
                        {
                            this._dictionary[key].First += trade.Print.Volume;
                            flag = true;
                            break;
                        }
                        break;
                }
                // Updated for every trade, even when Type is not OpenInterest or nothing was
                // counted.
                this._latestOI = trade.OI;
                if (flag)
                {
                    // Only a counted trade restarts the flash and can raise the scale. The
                    // absolute value lets a large negative OI total widen the histogram as much as
                    // a positive one.
                    this._dictionary[key].Second = DateTime.Now;
                    if (Math.Abs(this._dictionary[key].First) > this._maxValue)
                        this._maxValue = Math.Abs(this._dictionary[key].First);
                }
            }
        }

        /// <summary>
        /// Paints one row: background, then histogram, then flash overlay, then the value text on
        /// top.
        /// </summary>
        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            Rectangle rectangle = new Rectangle(x, y, this.Width - 1, Dombox.Settings.RowHeight - 1);
            Brush brush = this.ColumnBrush;
            // Uses the best quotes from Dombox rather than the cached _bestbid and _bestask. Modes
            // other than Bid or Ask keep the column brush.
            if (this.BestPriceMode == BestPriceType.Bid && price == Dombox.GetBestBid().price * Dombox.TickSize || this.BestPriceMode == BestPriceType.Ask && price == Dombox.GetBestAsk().price * Dombox.TickSize)
                brush = this._bestpricebrush;
            g.FillRectangle(brush, rectangle);
            // A price with no entry gets a default pair, whose zero First makes the method return
            // after painting the background.
            Pair<int, DateTime> pair = new Pair<int, DateTime>();
            if (this._dictionary.ContainsKey(price))
                pair = this._dictionary[price];
            decimal num1 = pair.First;
            if (num1 == 0m)
                return;
            bool flag = false;
            Color color = Color.Transparent;
            if (this.ShowFlash)
            {
                // Example: FlashPeriod 2000 and 500 ms since the last change gives alpha 255 -
                // round(63.75) = 191. At 2000 ms or more there is no flash.
                double totalMilliseconds = (DateTime.Now - pair.Second).TotalMilliseconds;
                if (totalMilliseconds < this.FlashPeriod)
                {
                    int alpha = 255 - Convert.ToInt32(255.0 * totalMilliseconds / this.FlashPeriod);
                    color = Color.FromArgb(alpha, this._flashColor);
                    flag = true;
                }
            }
            if (this._maxValue != 0 && this.ShowHistogram)
            {
                // Example: Width 101, value 30, _maxValue 120 gives 100 * 0.25 = 25 pixels.
                // Right-to-left places the bar at x + 75 so it ends at the right edge.
                decimal num2 = Convert.ToDecimal(this.Width - 1) * Math.Abs(num1 / this._maxValue);
                Rectangle rect = !this._righttoleft ? new Rectangle(x, y, Convert.ToInt32(num2), Dombox.Settings.RowHeight - 1) : new Rectangle(x + Width - 1 - Convert.ToInt32(num2), y, Convert.ToInt32(num2), Dombox.Settings.RowHeight - 1);
                g.FillRectangle(this._histogramBrush, rect);
            }
            // Filled after the histogram, so the translucent flash tints the bar as well as the
            // background.
            if (flag)
                g.FillRectangle(new SolidBrush(color), rectangle);
            // The raw accumulated value, which may be negative in OpenInterest mode.
            g.DrawString(num1.ToString(), this._font, this.TextBrush, rectangle, ColorHelper.StringCenterFormat);
        }

        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            // Remembered in _button so MouseClick can test clicks against where the button was
            // last drawn.
            this._button = new Rectangle(x, y, this.Width - 1, height);
            Brush brush = this._buttonBrush;
            // The hover state comes from the last MouseMove, so it refreshes only on the next
            // repaint.
            if (Dombox.IsMouseInRectangle(this._button, this._lastMousePosition))
                brush = this._mouseOverButtonBrush;
            g.FillRectangle(brush, this._button);
            g.DrawString("C", this.ButtonFont, this._buttonTextBrush, this._button, ColorHelper.StringCenterFormat);
        }

        /// <summary>
        /// Assigning each property to itself runs its setter. For this class's color properties,
        /// that rebuilds the matching brush from the stored color, including brushes that start
        /// unassigned.
        /// </summary>
        public override void SettingsChanged()
        {
            this.HeaderColor = this.HeaderColor;
            this.HeaderFontColor = this.HeaderFontColor;
            this.ButtonColor = this.ButtonColor;
            this.ColumnColor = this.ColumnColor;
            this.FontColor = this.FontColor;
            this.BestPriceColor = this.BestPriceColor;
            this.ButtonFontColor = this.ButtonFontColor;
            this.SelectionColor = this.SelectionColor;
            this.HistogramColor = this.HistogramColor;
        }

        /// <summary>
        /// Stored only for DrawButton's hover check on the next paint.
        /// </summary>
        public override void MouseMove(MouseEventArgs e)
        {
            this._lastMousePosition = e;
        }

        public override void MouseClick(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !Dombox.IsMouseInRectangle(this._button, e))
                return;
            // Unlike Clear and the timed reset, this also zeroes _maxValue, so histogram scaling
            // starts over with the next counted trade.
            this._dictionary.Clear();
            this._maxValue = 0;
        }

        public override string ToString()
        {
            return Resources.Trades;
        }

        /// <summary>
        /// Rounds a time down to the start of its ResetInterval-minute period, counted from the
        /// default DateTime. Example with interval 5: 10:07:42.300 becomes 10:07:00, 607 minutes
        /// into its day leaves remainder 2, and the result is 10:05:00. Whole days are 1440
        /// minutes, so for such intervals the count of days before has no effect on the remainder.
        /// </summary>
        private DateTime GetBeginTime(DateTime tim)
        {
            DateTime dateTime = tim;
            dateTime = dateTime.AddMilliseconds((double) -dateTime.Millisecond);
            dateTime = dateTime.AddSeconds((double) -dateTime.Second);
            // ResetInterval is a divisor here, so a value of 0 skips the rounding and keeps the
            // whole minute.
            int num = this.ResetInterval == 0u ? 0 : Convert.ToInt32((dateTime - new DateTime()).TotalMinutes % (double) this.ResetInterval);
            return dateTime.AddMinutes((double) -num).AddMilliseconds((double) -dateTime.Millisecond).AddSeconds((double) -dateTime.Second);
        }

        /// <summary>
        /// Empties the counts but leaves _maxValue as it is, so later bars stay scaled to the
        /// earlier maximum until the button is clicked.
        /// </summary>
        public void Clear()
        {
            this._dictionary.Clear();
        }
    }
}
