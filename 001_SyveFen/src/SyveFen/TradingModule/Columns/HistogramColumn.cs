/*
 * Draws one row of a price ladder for each price level: the row gets a bar sized by that level's
 * volume, tick count, bid or ask within a candle obtained from Dombox for the chosen interval. It
 * also highlights the value area and the largest level, shades the best bid or ask row and adds a
 * strip showing the candle's open-to-close direction. The Interval setter fetches the candle and
 * recomputes the cached value area. NewTrades feeds live ticks into that candle, and Draw reads
 * the candle and the cached bounds row by row. Most brushes are built only inside the colour
 * setters, so SettingsChanged must run before Draw uses them.
 */
using System.Drawing;
using OBVENO.Common.Localization;
using OBVENO.Types;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using Color=System.Drawing.Color;

namespace SyveFen.TradingModule.Columns
{
    public class HistogramColumn:BaseColumn
    {
        #region Fields
        private HistogramInterval _interval;
        private Brush _histogramBrush;
        private Brush _maxValueBrush;
        private Brush _VABrush;
        private BestPriceType _bestPricetype;
        private TextAlignment _alignment;
        private Brush _positivebarBrush;
        private Brush _negativebarBrush;
        /// <summary>
        /// Value-area high and low as prices, not tick indexes; UpdateValueArea refreshes them
        /// after each candle change or tick batch.
        /// </summary>
        private decimal _vah;
        private decimal _val;
        /// <summary>
        /// Starts empty and is replaced by Dombox.GetCandle once an Interval is set while Dombox
        /// exists.
        /// </summary>
        private Candle candle = new Candle();
        private SimpleClusterType _type = SimpleClusterType.Volume;
        private bool _showHistogram = true;
        private Color _histogramColor = Color.SkyBlue;
        private Color _maxValueColor = System.Drawing.Color.FromArgb(63, 137, 167);
        private bool _selectMaxValue = true;
        private Color _vaColor = System.Drawing.Color.FromArgb(72, 165, 203);
        private bool _showVA = true;
        private Brush _bestpricebrush = Brushes.DarkGray;
        private Color _bestPriceColor = Color.DarkGray;
        private bool _righttoleft = true;
        /// <summary>
        /// Replaced by the TextAlignment setter and used by Draw to place the number in each row.
        /// </summary>
        private StringFormat _format = ColorHelper.StringCenterFormat;
        private bool _showbarDirection = true;
        private Color _positivebarColor = System.Drawing.Color.Green;
        private Color _negativebarColor = System.Drawing.Color.Red;

        #endregion
        #region Properties

        [LocalizedCategory(typeof(Resources), "Histogram"),
         LocalizedDisplayName(typeof(Resources), "HistogramInterval"), PropertyOrder(5)]
        public HistogramInterval Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                // Before the column is attached to a Dombox, only the interval is stored, and the
                // candle and value area keep their old values.
                if (Dombox!=null)
                {
                    candle = Dombox.GetCandle(_interval);
                    UpdateValueArea();
                }
                SetVisualName();
                OnPropertyChanged("Interval");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Type"), PropertyOrder(6)]
        [LocalizedCategory(typeof(Resources), "Histogram")]
        public SimpleClusterType HistogramType
        {
            get { return _type; }
            set
            {
                _type = value; SetVisualName(); OnPropertyChanged("HistogramType");
            }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
         LocalizedDisplayName(typeof(Resources), "ShowHistogram"), PropertyOrder(1)]
        public bool ShowHistogram
        {
            get { return _showHistogram; }
            set { _showHistogram = value; SetVisualName(); OnPropertyChanged("ShowHistogram"); }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
         LocalizedDisplayName(typeof(Resources), "Color"), PropertyOrder(20)]
        public System.Windows.Media.Color HistogramColor
        {
            // Each colour is kept as a System.Drawing colour for GDI drawing and converted with
            // To() in both directions for the WPF property grid.
            get { return _histogramColor.To(); }
            set
            {
                _histogramColor = value.To();
                // The brush is rebuilt on every set; Draw never builds brushes itself.
                _histogramBrush = new SolidBrush(_histogramColor);
                OnPropertyChanged("HistogramColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
         LocalizedDisplayName(typeof(Resources), "MaxValueColor"), PropertyOrder(22)]
        public System.Windows.Media.Color MaxValueColor
        {
            get { return _maxValueColor.To(); }
            set
            {
                _maxValueColor = value.To();
                _maxValueBrush = new System.Drawing.SolidBrush(_maxValueColor);
                OnPropertyChanged("MaxValueColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
        LocalizedDisplayName(typeof(Resources), "SelectMaxValue"), PropertyOrder(21)]
        public bool SelectMaxValue
        {
            get { return _selectMaxValue; }
            set
            {
                _selectMaxValue = value; OnPropertyChanged("SelectMaxValue");
            }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
        LocalizedDisplayName(typeof(Resources), "ValueAreaColor"), PropertyOrder(24)]
        public System.Windows.Media.Color ValueAreaColor
        {
            get { return _vaColor.To(); }
            set
            {
                _vaColor = value.To();
                _VABrush = new System.Drawing.SolidBrush(_vaColor);
                OnPropertyChanged("ValueAreaColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
         LocalizedDisplayName(typeof(Resources), "ShowValueArea"), PropertyOrder(23)]
        public bool ShowValueArea
        {
            get { return _showVA; }
            set { _showVA = value; OnPropertyChanged("ShowValueArea"); }
        }

        [LocalizedCategory(typeof(Resources), "Histogram"),
        LocalizedDisplayName(typeof(Resources), "Righttoleft"), PropertyOrder(30)]
        public bool RightToLeft
        {
            get { return _righttoleft; }
            set { _righttoleft = value; SetVisualName(); OnPropertyChanged("RightToLeft"); }
        }

        [LocalizedCategory(typeof(Resources), "BestPrice"),
       LocalizedDisplayName(typeof(Resources), "Mode"),PropertyOrder(10)]
        public BestPriceType BestPriceMode
        {
            get { return _bestPricetype; }
            set { _bestPricetype = value; OnPropertyChanged("BestPriceMode"); }
        }

        [LocalizedDisplayName(typeof(Resources), "Color"), PropertyOrder(20),
        LocalizedCategory(typeof(Resources), "BestPrice")]
        public System.Windows.Media.Color BestPriceColor
        {
            get { return _bestPriceColor.To(); }
            set
            {
                _bestPriceColor = value.To();
                _bestpricebrush = new SolidBrush(_bestPriceColor);
                OnPropertyChanged("BestPriceColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "CommonSettings"),
        LocalizedDisplayName(typeof(Resources), "TextAlignment"),PropertyOrder(5)]
        public TextAlignment TextAlignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                if (_alignment == TextAlignment.Center)
                {
                    _format = ColorHelper.StringCenterFormat;
                }
                else if (_alignment == TextAlignment.Left)
                {
                    _format = ColorHelper.StringLeftFormat;
                }
                else
                {
                    // Any alignment other than Center or Left falls back to the right-aligned
                    // format.
                    _format = ColorHelper.StringRightFormat;
                }
                OnPropertyChanged("TextAlignment");
            }
        }

        [LocalizedCategory(typeof(Resources), "HistogramDirection"),
        LocalizedDisplayName(typeof(Resources), "Show"), PropertyOrder(23)]
        public bool ShowBarDirection
        {
            get { return _showbarDirection; }
            set { _showbarDirection = value; OnPropertyChanged("ShowBarDirection"); }
        }

        [LocalizedCategory(typeof(Resources), "HistogramDirection"),
         LocalizedDisplayName(typeof(Resources), "PositivebarColor"), PropertyOrder(24)]
        public System.Windows.Media.Color PositivebarColor
        {
            get { return _positivebarColor.To(); }
            set
            {
                _positivebarColor = value.To();
                _positivebarBrush = new SolidBrush(_positivebarColor);
                OnPropertyChanged("PositivebarColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "HistogramDirection"),
        LocalizedDisplayName(typeof(Resources), "NegativebarColor"), PropertyOrder(24)]
        public System.Windows.Media.Color NegativebarColor
        {
            get { return _negativebarColor.To(); }
            set
            {
                _negativebarColor = value.To();
                _negativebarBrush = new SolidBrush(_negativebarColor);
                OnPropertyChanged("NegativebarColor");
            }
        }

        #endregion

        public HistogramColumn()
        {
        }

        public override void OnChangeInstrument()
        {
            // Self-assignment re-runs the setter, so the candle is fetched again for the new
            // instrument and the value area is recomputed.
            Interval = Interval;
        }

        public override void NewTrades(System.Collections.Generic.List<OBVENO.Types.Tick> ticks)
        {
            OBVENO.Types.Tick _oldtick = default(OBVENO.Types.Tick);
            // For the three "Last" intervals the candle is not fed live ticks, so it stays as
            // returned by GetCandle.
            if (_interval == HistogramInterval.LastWeek || _interval == HistogramInterval.LastDay
                || _interval==HistogramInterval.LastMonth)
            {
               return;
            }
            
            foreach (var tick in ticks)
            {
                _oldtick = tick;
                // Each tick in the batch is added to the shared candle in list order.
                candle.CalculateTick(_oldtick);
            }

            // The value area is recomputed once per batch, not per tick; an empty list still
            // triggers it.
            UpdateValueArea();
        }

        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            // One pixel is taken off the width and height, so neighbouring rows and columns keep a
            // visible gap.
            var rect = new System.Drawing.Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            var background = ColumnBrush;
            if (BestPriceMode == BestPriceType.Bid)
            {
                // Best bid and ask are kept as tick indexes, so they are scaled by TickSize before
                // comparing with the row price. For example, a tick size of 0.25 and best bid
                // index 405 match the row priced 101.25.
                if (price == Dombox.GetBestBid().price * Dombox.TickSize)
                {
                    background = _bestpricebrush;
                }
            }
            else if (BestPriceMode == BestPriceType.Ask)
            {
                if (price == Dombox.GetBestAsk().price * Dombox.TickSize)
                {
                    background = _bestpricebrush;
                }
            }
            g.FillRectangle(background, rect);

            // The candle is indexed by tick index, so a price of 101.25 with tick size 0.25 reads
            // level 405; the cast truncates any fraction.
            var m = candle[(int)(price / Dombox.TickSize)];
            if (m==null)
            {
                // A level with no data returns here, leaving only the background, with no bar,
                // direction strip or number.
                return;
            }
            var max = 0;
            var currenr = 0;
            if (_type == SimpleClusterType.Volume)
            {
                max = candle.MaxVolLevel.Vol;
                currenr = m.Vol;
            }
            else if (_type == SimpleClusterType.Tick)
            {
                max = candle.MaxTickLevel.Ticks;
                currenr = m.Ticks;
            }
            else
            {
                // Bid and Ask share one scale, the larger of the biggest bid and the biggest ask,
                // so bars of both types are comparable. A type that is neither Ask nor Bid leaves
                // the current value at zero.
                max = System.Math.Max(candle.MaxBidLevel.Bid, candle.MaxAskLevel.Ask);
                if (_type == SimpleClusterType.Ask)
                {
                    currenr = m.Ask;
                }
                else if (_type == SimpleClusterType.Bid)
                {
                    currenr = m.Bid;
                }
            }

            // A zero maximum means an empty candle, and the check also prevents a division by zero
            // below.
            if (max != 0 && ShowHistogram)
            {
                // Integer arithmetic: with Width 101, current 30 and max 120, the bar is
                // 100*30/120 = 25 pixels, and the largest level fills the full 100.
                var width = ((Width - 1) * currenr) / max;
                System.Drawing.Rectangle r;
                 // Right-to-left anchors the bar to the column's right edge so it grows leftward.
                 if (_righttoleft)
                     r = new System.Drawing.Rectangle(x + Width - 1 - width, y, width, Dombox.Settings.RowHeight - 1);
                else
                     r = new System.Drawing.Rectangle(x, y, width, Dombox.Settings.RowHeight - 1);

                var br = _histogramBrush;
                // The value area is inclusive at both bounds.
                if (_showVA && price <= _vah && price >= _val)
                {
                    br = _VABrush;
                }

                // The max-level brush takes priority over the value-area brush, and every level
                // that ties the maximum is highlighted.
                if (max == currenr && _selectMaxValue)
                {
                    br = _maxValueBrush;
                }

                g.FillRectangle(br, r);
                 
            }

            // Open and Close are tick indexes, scaled by TickSize into prices, and a candle with
            // equal open and close draws no strip.
            if (ShowBarDirection && candle.Open != candle.Close)
            {
                decimal top = System.Math.Max(candle.Open, candle.Close) * Dombox.TickSize;
                decimal bot = System.Math.Min(candle.Open, candle.Close) * Dombox.TickSize;

                if (price >= bot && price <= top)
                {
                    System.Drawing.Rectangle r;
                    // The 5-pixel strip sits on the same side as the bar's anchor, so
                    // right-to-left puts it at the right edge.
                    if (RightToLeft)
                        r = new System.Drawing.Rectangle(x +Width - 5, y, 5, Dombox.Settings.RowHeight - 1);
                    else
                        r = new System.Drawing.Rectangle(x, y, 5, Dombox.Settings.RowHeight - 1);

                    var posbar = _positivebarBrush;
                    // Close below open uses the negative brush; otherwise the positive brush is
                    // used.
                    if (candle.Close < candle.Open)
                    {
                        posbar = _negativebarBrush;
                    }

                    g.FillRectangle(posbar, r);
                }
            }
            // The number is drawn even when the histogram is hidden, aligned within the full row
            // rectangle by the format chosen in TextAlignment.
            g.DrawString(currenr.ToString(), _font, TextBrush, rect, _format);


        }

        public override void SettingsChanged()
        {
            // Each property is assigned to itself so its setter runs again. This refetches the
            // candle and value area and rebuilds every brush from the stored colours.
            Interval = Interval;
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ColumnColor = ColumnColor;
            FontColor = FontColor;
            BestPriceColor = BestPriceColor;
            
            HistogramColor = HistogramColor;
            MaxValueColor = MaxValueColor;
            ValueAreaColor = ValueAreaColor;
            PositivebarColor = PositivebarColor;
            NegativebarColor = NegativebarColor;
        }

        private void UpdateValueArea()
        {
            var va = candle.GetValueArea();
            // Index 0 is used as the upper bound and index 1 as the lower bound, both converted
            // from tick indexes to prices.
            _vah = va[0] * Dombox.TickSize;
            _val = va[1] * Dombox.TickSize;
        }

        public override string ToString()
        {
            // The column presents itself by the localized VolumeProfile resource string rather
            // than by its type name.
            var s = Resources.VolumeProfile;
            return s;
        }
    }
   
}
