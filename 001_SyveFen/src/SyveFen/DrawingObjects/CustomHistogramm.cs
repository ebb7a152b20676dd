/*
 * Builds a price profile over a chart rectangle and draws it. The profile can show volume, trades,
 * time or delta per price row. UpdateCandle merges every candle between FirstPos and SecondPos
 * into one Candle, `_candle`. Mouse clicks, mouse moves, Recalculate and scale changes call
 * UpdateCandle, and in RealTimeMode incoming ticks are added to the same object. Draw reads
 * `_candle` and `_valueArea` to paint the rectangle, bars or a filled outline, value-area rows,
 * the max level, filter highlights, a grid and price labels. Most setters clamp opacities to
 * 0..10, fold opacity into the stored colors, and copy values into static Default* fields while
 * SetDefaults is true.
 */
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SyveFen.Chartingg;
using SyveFen.Properties;
using ColorHelper = OBVENO.Types.ColorHelper;
using Point = System.Drawing.Point;

namespace SyveFen.DrawingObjects
{
    [DataContract]
    public partial class CustomHistogramm : RectangleObj
    {
        /// <summary>
        /// Only passes the chart to the base. No setter runs here, so ints stay 0, bools stay false
        /// and colors keep their default value until settings are applied.
        /// </summary>
        public CustomHistogramm(SyveFen.Chartingg.ChartCore chart) : base(chart) { }

        /// <summary>
        /// `new` hides the base Width only for code typed as CustomHistogramm; code that uses the
        /// base type still reads the base value. Browsable(false) keeps it out of the property
        /// grid.
        /// </summary>
        [Browsable(false)] public new int Width => 1;

        /// <summary>
        /// Hides the base Style in the same way, fixing it to a solid dash for references typed as
        /// this class.
        /// </summary>
        [Browsable(false)] public new DashStyle Style => DashStyle.Solid;

        /// <summary>
        /// Read-only mirror of `_rate`. ApplySettings reads it to copy the area opacity directly
        /// after Opacility has clamped it.
        /// </summary>
        [Browsable(false)]
        public int AreaOpacility
        {
            get => _rate;
        }

        [LocalizedDisplayName(typeof(Resources), "AreaColor")]
        public System.Windows.Media.Color AreaColor
        {
            // Applies the current `_rate` again when reading, then converts the System.Drawing
            // color to a WPF color for the property grid.
            get => ColorHelper.To(ColorHelper.GetOpailityColor(_areaColor, _rate));
            set
            {
                // Stores the color with `_rate` already applied. While SetDefaults is on, it also
                // becomes the area color that ProcessMouseClick gives later profiles.
                _areaColor = ColorHelper.GetOpailityColor(value, _rate);
                if (SetDefaults)
                    DefaultareaColor = _areaColor;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ProfileColor")]
        public System.Windows.Media.Color Color
        {
            // Same round trip as AreaColor, but with the profile opacity `_rateHist`; `_color`
            // fills the histogram bars and the solid outline.
            get => ColorHelper.To(ColorHelper.GetOpailityColor(_color, _rateHist));
            set
            {
                // Folds `_rateHist` into the stored bar color, so Draw can build its brush
                // straight from `_color`.
                _color = ColorHelper.GetOpailityColor(value, _rateHist);
                if (SetDefaults)
                    Defaultcolor = _color;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ValuesColor")]
        public System.Windows.Media.Color ValuesColor
        {
            // No opacity is applied. `_textcolor` paints the per-row values, the high/low prices
            // and the cumulative total.
            get => ColorHelper.To(_textcolor);
            set
            {
                _textcolor = ColorHelper.To(value);
                if (SetDefaults)
                    Defaulttextcolor = _textcolor;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Realtimemode")]
        [DataMember]
        public bool RealTimeMode
        {
            // Gates Instrument_OnNewTick. When false, live ticks are ignored and the profile only
            // changes when UpdateCandle rebuilds it from Data.Candles.
            get { return _realTimeMode; }
            set { _realTimeMode = value; }
        }

        [LocalizedDisplayName(typeof(Resources), "AreaTransparency")]
        [DataMember]
        public int Opacility
        {
            get => _rate;
            set
            {
                // Clamps to 0..10, so 15 becomes 10 and -3 becomes 0.
                _rate = Math.Min(Math.Max(value, 0), 10);
                if (SetDefaults)
                    DefaultRate = _rate;
                // Re-derives the stored area color so `_areaColor` always matches the clamped
                // `_rate`.
                _areaColor = ColorHelper.GetOpailityColor(_areaColor, _rate);
            }
        }

        [LocalizedDisplayName(typeof(Resources), "WidthFactor")]
        [DataMember]
        public int WidthFactor
        {
            get => _widthFactor;
            set
            {
                // Percentage of the rectangle width given to bars, clamped to 0..1000. Draw
                // computes |StartX-EndX|*WidthFactor/100, so a 200 px rectangle at 150 gets 300 px
                // of bar room, which reaches past the rectangle.
                _widthFactor = Math.Min(Math.Max(value, 0), 1000);
                if (SetDefaults)
                    DefaultWidthFactor = _widthFactor;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ProfileTransparency")]
        [DataMember]
        public int ProfileOpacility
        {
            get => _rateHist;
            set
            {
                // Clamped to 0..10 like the other opacities.
                _rateHist = Math.Min(Math.Max(value, 0), 10);
                if (SetDefaults)
                    DefaultrateHist = _rateHist;
                // Applies the new opacity to the bar color. Under SetDefaults both the rate and
                // the resulting color are written to the statics.
                _color = ColorHelper.GetOpailityColor(_color, _rateHist);
                if (SetDefaults)
                    Defaultcolor = _color;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "VisualizationMode")]
        [DataMember]
        public VisualMode VisualizationMode
        {
            get => _visualMode;
            set
            {
                // Bars fills one rectangle per row. Solid collects the bar tips into a polygon
                // that Draw fills after the row loop.
                _visualMode = value;
                if (SetDefaults)
                    DefaultvisualMode = value;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Type")]
        public ProfileType Type
        {
            get => _type;
            set
            {
                // Selects which per-row field sets bar length and the printed value, and which
                // total the cumulative label shows.
                _type = value;
                if (SetDefaults)
                    Defaulttype = value;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ShowText")]
        public bool ShowValues
        {
            get => _showValues;
            set
            {
                _showValues = value;
                if (SetDefaults)
                    DefaultshowValues = value;
            }
        }

        [Category("Value Area")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ShowValueArea")]
        public bool ShowValueArea
        {
            get => _showValueArea;
            set
            {
                // Stored before anything else, so the check below sees the new state.
                _showValueArea = value;

                if (SetDefaults)
                    DeaultshowValueArea = value;

                // Recomputes the value area at once when a profile exists, so the next Draw does
                // not read stale bounds. With no `_candle` yet, UpdateCandle computes it later.
                if (_showValueArea && _candle != null)
                    _valueArea = _candle.GetValueArea();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [Category("Value Area")]
        public System.Windows.Media.Color ValueAreaColor
        {
            // Unlike AreaColor, the getter returns the stored color as is; the opacity was already
            // folded in by the setters.
            get => ColorHelper.To(_valueAreaColor);
            set
            {
                // Bakes the current `_valueAreaOpacility` into the color. Setting the opacity
                // first and then the color keeps both consistent.
                _valueAreaColor = ColorHelper.GetOpailityColor(value, _valueAreaOpacility);
                if (SetDefaults)
                    DefaultValueAreaColor = _valueAreaColor;
            }
        }

        [Category("Value Area")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ValueAreaTransparency")]
        public int ValueAreaOpacility
        {
            get => _valueAreaOpacility;
            set
            {
                // Clamps to 0..10, for example 12 becomes 10.
                _valueAreaOpacility = Math.Min(Math.Max(value, 0), 10);
                // Re-derives the stored value-area color from the clamped opacity.
                _valueAreaColor = ColorHelper.GetOpailityColor(_valueAreaColor, _valueAreaOpacility);

                if (SetDefaults)
                    ValueAreaOpacilitydefault = _valueAreaOpacility;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ShowMaximumLevel")]
        [DataMember]
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        public bool ShowMaximumLevel
        {
            get => _showMaxLevel;
            set
            {
                // Controls only the number printed at the max level. DrawMaxLevel fills that row
                // whether or not this is set.
                _showMaxLevel = value;
                if (SetDefaults)
                    DeaultshowMaxLevel = value;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "TextColor")]
        [DataMember]
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        public System.Windows.Media.Color MaxLevelColor
        {
            get => ColorHelper.To(_maxLevelColor);
            set
            {
                // Brush color for the max-level number; no opacity is applied.
                _maxLevelColor = ColorHelper.To(value);
                if (SetDefaults)
                    DefaultMaxLevelColor = _maxLevelColor;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "MaxLevelColor")]
        [DataMember]
        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        public System.Windows.Media.Color LinesColor
        {
            get => ColorHelper.To(_linesColor);
            set
            {
                // Fill color of the max-level row, with `_maxlevelopacility` folded in. Draw also
                // passes it to DrawValueArea as its extra brush.
                _linesColor = ColorHelper.GetOpailityColor(value, _maxlevelopacility);
                if (SetDefaults)
                    DefaultlinesColor = _linesColor;
            }
        }

        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Transparency")]
        public int MaxLevelOpacility
        {
            get => _maxlevelopacility;
            set
            {
                // Clamp first, then re-derive `_linesColor`, so the stored color never carries an
                // out-of-range opacity.
                _maxlevelopacility = Math.Min(Math.Max(value, 0), 10);
                _linesColor = ColorHelper.GetOpailityColor(_linesColor, _maxlevelopacility);
                if (SetDefaults)
                    MaxLevelOpacilitydefault = _maxlevelopacility;
            }
        }

        [LocalizedCategory(typeof(Resources), "MaxLevel")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Type")]
        public MaxLevelType MaxLeveltype
        {
            get => _maxLevelType;
            // Read only by GetMaxLevel. There is no default tracking, and ApplySettings does not
            // copy it.
            set => _maxLevelType = value;
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ExtendLines")]
        [LocalizedCategory(typeof(Resources), "Lines")]
        public bool ExtendLines
        {
            get => _extendLines;
            set
            {
                // When true, value-area and max-level rows stretch to the right edge of the plot
                // area and get price labels on the axis. They are drawn even while the rectangle
                // is scrolled off the page.
                _extendLines = value;
                if (SetDefaults)
                    DeaultextendLines = value;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ShowHighLowPrices")]
        public bool ShowHighLowPrices
        {
            get => _showHighLowPrices;
            // Unlike most setters, this chained assignment writes the static default on every set,
            // whatever SetDefaults is.
            set => DefaultShowHLowPrices = _showHighLowPrices = value;
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ShowCumulativeValues")]
        public bool ShowCumulativeVaues
        {
            get => _showcumulativeValues;
            // Same chained assignment: every set also overwrites DefaultshowcumulativeValues.
            set => DefaultshowcumulativeValues = _showcumulativeValues = value;
        }

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [LocalizedCategory(typeof(Resources), "Filter")]
        [DataMember]
        public System.Windows.Media.Color FilterColor
        {
            get => ColorHelper.To(_filterColor);
            // Converted without any opacity; it fills the filter highlight rectangles.
            set => _filterColor = ColorHelper.To(value);
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "Minimum")]
        [DataMember]
        public int MinFilter
        {
            // Lower bound of the filter, inclusive. A row is highlighted when value >= MinFilter.
            get => _minFilter;
            set => _minFilter = value;
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Maximum")]
        public int MaxFilter
        {
            // Upper bound, exclusive; 0 means no upper bound. With Min 100: at Max 0 a row of 250
            // is highlighted, at Max 200 it is not.
            get => _maxFilter;
            set => _maxFilter = value;
        }

        [DataMember]
        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "Enabled")]
        public bool UseFilter
        {
            // While false, no rows are collected for highlighting, whatever MinFilter and
            // MaxFilter hold.
            get => useFilter;
            set => useFilter = value;
        }

        [LocalizedCategory(typeof(Resources), "Filter")]
        [LocalizedDisplayName(typeof(Resources), "FullLines")]
        [DataMember]
        public bool FullLine
        {
            // When true, a matched row is highlighted across the whole bar area starting at the
            // left edge. When false, only its own bar is covered.
            get => fullLines;
            set => fullLines = value;
        }

        /// <summary>
        /// Does nothing more when the base rejects the click. When `_first` is set, it copies the
        /// static defaults into this instance and clears the flag so this happens once. It then
        /// rebuilds the profile for the current positions.
        /// </summary>
        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            if (!base.ProcessMouseClick(e))
                return false;

            if (_first)
            {
                _first = false;
                _areaColor = DefaultareaColor;
                _color = Defaultcolor;
                _valueAreaOpacility = ValueAreaOpacilitydefault;
                // Runs after `_valueAreaOpacility` is assigned, so the setter bakes the default
                // opacity into the default color.
                ValueAreaColor = ColorHelper.To(DefaultValueAreaColor);
                _widthFactor = DefaultWidthFactor;
                // A stored default of 0 would give bars no width; 100 means the full rectangle
                // width.
                if (_widthFactor == 0)
                    _widthFactor = 100;
                _maxlevelopacility = MaxLevelOpacilitydefault;
                // Like ValueAreaColor, this is set after `_maxlevelopacility` so the line color
                // picks up the default opacity.
                LinesColor = ColorHelper.To(DefaultlinesColor);
                ShowHighLowPrices = DefaultShowHLowPrices;
                // `_rate` is assigned first, then the Opacility setter clamps it again and
                // re-derives `_areaColor` from the default copied above.
                Opacility = _rate = DefaultRate;
                ProfileOpacility = DefaultrateHist;
                ExtendLines = DeaultextendLines;
                ShowMaximumLevel = DeaultshowMaxLevel;
                MaxLevelColor = ColorHelper.To(DefaultMaxLevelColor);
                _showValueArea = DeaultshowValueArea;
                _showValues = DefaultshowValues;
                _textcolor = Defaulttextcolor;
                _type = Defaulttype;
                _visualMode = DefaultvisualMode;
            }

            UpdateCandle();

            return true;
        }

        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            if (!base.ProcessMouseMove(e))
                return false;

            // Records the current scale before UpdateCandle, so the rescale step there is skipped
            // while dragging.
            _lastScale = Parameters.ChartScale;

            UpdateCandle();

            return true;
        }

        /// <summary>
        /// Rebuilds the profile from scratch, so ticks added earlier through OnNewTicks or AddTick
        /// are dropped in favour of Data.Candles.
        /// </summary>
        public void UpdateCandle()
        {
            // If the chart scale changed since the last rebuild, both prices are multiplied by
            // old/new. For example, scale 2 to 4 gives mult 0.5, so a price of 200 becomes 100.
            if (_lastScale != Parameters.ChartScale)
            {
                var mult = _lastScale / (double) Parameters.ChartScale;
                _lastScale = Parameters.ChartScale;
                FirstPrice *= mult;
                SecondPrice *= mult;
                _lastScale = Parameters.ChartScale;
            }
            _candle = new Candle();
            // Walks the inclusive range in either drag direction. FirstPos 12 and SecondPos 8
            // visit 8..12.
            for (int i = Math.Min(FirstPos, SecondPos); i <= Math.Max(FirstPos, SecondPos); i++)
            {
                // Skips indexes outside Data.Candles. With 10 candles, the range 8..12 adds only 8
                // and 9.
                if (i < 0 || i > Data.Candles.Count - 1)
                    continue;

                _candle.AddCandle(Data.Candles[i]);
            }
            // Value-area bounds are only kept up to date while the option is shown.
            if (ShowValueArea)
            {
                _valueArea = _candle.GetValueArea();
            }
        }

        #region Public Methods

        /// <summary>
        /// Live ticks go through Instrument_OnNewTick, which applies RealTimeMode and the chart
        /// scale.
        /// </summary>
        public override void OnNewTicks(List<Tick> list)
        {
            Instrument_OnNewTick(list);
        }
        #region Private Methods

        /// <summary>
        /// Skips drawing while IsUnderCursor is set or before UpdateCandle has built `_candle`.
        /// </summary>
        public override void Draw(Graphics g)
        {
            if (IsUnderCursor)
                return;

            if (_candle == null)
            {
                return;
            }

            var areaBrush = new SolidBrush(ColorHelper.ColorWithoutTransparency(_areaColor));
            // When the later bar position is below Parameters.НомерПоследнейСвечки minus
            // BarsPerPage, only the extended lines are drawn and the method returns.
            if (Math.Max(FirstPos, SecondPos) < Parameters.НомерПоследнейСвечки - (int)Parameters.BarsPerPage)
            {
                if (ExtendLines)
                {
                    double maxprice0 = Math.Max(FirstPrice, SecondPrice);
                    double minprice0 = Math.Min(FirstPrice, SecondPrice);
                    Brush axisBrush0 = ColorHelper.Brush(Parameters.Settings.AxisColor);
                    SolidBrush linesBrush = new SolidBrush(_linesColor);
                    // x, width and realWidth are 0, so with ExtendLines each row spans
                    // plotArea.Width from x 0.
                    DrawValueArea(g, maxprice0, minprice0, 0, 0, 0, axisBrush0, linesBrush);
                    SolidBrush br = new SolidBrush(_linesColor);
                    // Passes the full plot width; dx1 is 0, so any max-level number is
                    // right-aligned at x 0.
                    DrawMaxLevel(g, maxprice0, minprice0, 0, Coordinates.plotArea.Width, br, 0, axisBrush0);
                }

                return;
            }

            // EndX uses the column after SecondPos, so the last bar is inside the rectangle.
            StartX = Coordinates.FindColumnAt(FirstPos, true);
            EndX = Coordinates.FindColumnAt(SecondPos + 1, true);

            if (UseAdditionalProportion)
            {
                int w = EndX - StartX;
                // Stretches the width by 100/PercentComplete. With w 120 and PercentComplete 60,
                // EndX moves to StartX+200.
                int w1 = System.Convert.ToInt32(w * 100 / PercentComplete);
                EndX = StartX + w1;
            }

            // Bar room in pixels. StartX 100, EndX 300 and WidthFactor 50 give 100.
            int width = Math.Abs(StartX - EndX) * WidthFactor / 100;

            // True when drawn left to right. Bars then grow rightwards from the left edge;
            // otherwise leftwards from the right edge.
            bool dir = EndX > StartX;
            System.Drawing.Point p1 = ПравыйНижнийУгол;
            // `pane` is the X of ПравыйНижнийУгол; anything past it is clipped or skipped below.
            int pane = p1.X;
            // In clusters mode the bottom edge and the grid start one row lower.
            bool on = Parameters.barsType == BarsType.Clusters;

            double maxprice = Math.Max(FirstPrice, SecondPrice);
            double minprice = Math.Min(FirstPrice, SecondPrice);


            int xx = Math.Min(StartX, EndX);
            // The low price sets StartY and the high price sets EndY, both as clamped row
            // coordinates.
            StartY = Coordinates.GetRowYClamped(System.Convert.ToInt32(minprice - (on ? 1 : 0)), on, false);
            EndY = Coordinates.GetRowYClamped(System.Convert.ToInt32(maxprice), on, false);
            int height = ОбластьОтрисовкиКластеров.Height;

            if (Selected)
            {
                // Each corner handle is drawn only when its X is left of `pane` and its Y lies
                // within 0..height. Otherwise it is reset to an empty rectangle so a corner from
                // an earlier frame does not remain.
                if (StartX < pane && StartY >= 0 && StartY <= height)
                {
                    Rect1 = new Rectangle(new Point(StartX - 4, StartY - 4), Sizerect);
                    g.FillRectangle(areaBrush, Rect1);
                }
                else
                {
                    Rect1 = new Rectangle();
                }

                if (EndX < pane && EndY >= 0 && EndY <= height)
                {
                    Rect2 = new Rectangle(new Point(EndX - 4, EndY - 4), Sizerect);
                    g.FillRectangle(areaBrush, Rect2);
                }
                else
                {
                    Rect2 = new Rectangle();
                }

                if (StartX < pane && EndY >= 0 && EndY <= height)
                {
                    Rect3 = new Rectangle(new Point(StartX - 4, EndY - 4), Sizerect);
                    g.FillRectangle(areaBrush, Rect3);
                }
                else
                {
                    Rect3 = new Rectangle();
                }

                if (EndX < pane && StartY >= 0 && StartY <= height)
                {
                    Rect4 = new Rectangle(new Point(EndX - 4, StartY - 4), Sizerect);
                    g.FillRectangle(areaBrush, Rect4);
                }
                else
                {
                    Rect4 = new Rectangle();
                }
            }

            // Nothing is drawn when the rectangle is entirely right of `pane`, below the area or
            // above it.
            if (StartX > pane && EndX > pane)
            {
                return;
            }

            if (StartY > height && EndY > height)
            {
                return;
            }

            if (StartY < 0 && EndY < 0)
            {
                return;
            }

            // These flags are taken before clamping; they later decide whether the two horizontal
            // border lines are drawn, so a clamped edge gets no border.
            bool isrectvisible = StartY <= height;
            bool isrectvisible1 = EndY <= height;


            // Clamp both edges to the area height, so the fill stops at the bottom.
            if (EndY > height)
            {
                EndY = height;
            }

            if (StartY > height)
            {
                StartY = height;
            }


            // PosCL is the bar baseline: the left edge when `dir` is true, the right edge
            // otherwise.
            int PosCL = Math.Min(EndX, StartX);
            if (!dir)
            {
                PosCL = Math.Max(EndX, StartX);
            }

            // PosCLD is the baseline plus or minus `width`. StartX 100, EndX 300 and width 100
            // give PosCL 100 and PosCLD 200; reversed, 300 and 200.
            int PosCLD = 0;
            if (dir)
            {
                PosCLD = PosCL + width;
            }

            if (!dir)
            {
                PosCLD = PosCL - width;
            }

            // While selected, a vertical guide marks where the bar room ends if it differs from
            // the rectangle width.
            if (Selected && WidthFactor != 100)
            {
                g.DrawLine(new Pen(areaBrush), PosCLD, StartY, PosCLD, EndY);
            }


            SolidBrush histBrush = new SolidBrush(_color);
            // posHists is the longest bar a row can get; it equals `width`.
            int posHists = Math.Abs(PosCLD - PosCL);
            int x = Math.Min(Math.Min(StartX, EndX), pane);

            // Left and right edges are clipped to `pane`. x 100, span 200 and pane 250 give endpos
            // 250 and deltaW -150, so only 150 px show.
            int endpos = Math.Min(x + Math.Abs(EndX - StartX), pane);
            int deltaW = x - endpos;

            Rectangle rectangle = new Rectangle(x, Math.Min(StartY, EndY), Math.Abs(deltaW), Math.Abs(EndY - StartY));

            g.FillRectangle(new SolidBrush(_areaColor), rectangle);
            double maxprice1 = Math.Max(FirstPrice, SecondPrice);
            double minprice1 = Math.Min(FirstPrice, SecondPrice);

            SolidBrush txtBrush = new SolidBrush(_textcolor);

            // Max price goes 15 px above the rectangle and min price 2 px below it, both at x.
            if (ShowHighLowPrices)
            {
                g.DrawString(GetPriceString(maxprice1), Parameters.Font, txtBrush, x, rectangle.Y - 15);
                g.DrawString(GetPriceString(minprice1), Parameters.Font, txtBrush, x, rectangle.Y + rectangle.Height + 2);
            }


            // The total follows `_type`: Time shows the same `_candle.Volume` total as Volume. Any
            // other type leaves the text empty.
            if (ShowCumulativeVaues)
            {
                string txt = string.Empty;
                if (_type == ProfileType.Trades)
                    txt = _candle.Ticks + ResourceStrings.LookupString(-1879453429);
                else if (_type == ProfileType.Volume || _type == ProfileType.Time)
                    txt = _candle.Volume + ResourceStrings.LookupString(-1879453442);
                else if (_type == ProfileType.Delta)
                    txt = ResourceStrings.LookupString(-1879444663) + _candle.Delta;

                var size = g.MeasureString(txt, Parameters.Font);
                // Right-aligned 2 px inside the visible right edge `endpos`, on the same line as
                // the low price.
                g.DrawString(txt, Parameters.Font, txtBrush, (endpos) - size.Width - 2, rectangle.Y + rectangle.Height + 2);
            }

            // The two vertical borders are always drawn while selected; each horizontal border
            // only when its edge was not clamped.
            if (Selected)
            {
                var areaPen = new Pen(areaBrush);

                if (isrectvisible1)
                {
                    g.DrawLine(areaPen, rectangle.X, rectangle.Y,
                        rectangle.X + rectangle.Width, rectangle.Y);
                }

                g.DrawLine(areaPen, rectangle.X, rectangle.Y,
                    rectangle.X, rectangle.Y + rectangle.Height);
                g.DrawLine(areaPen, rectangle.X + rectangle.Width,
                    rectangle.Y, rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height);

                if (isrectvisible)
                {
                    g.DrawLine(areaPen, rectangle.X, rectangle.Y + rectangle.Height,
                        rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height);
                }
            }

            Brush axisBrush = ColorHelper.Brush(Parameters.Settings.AxisColor);

            Brush fil = new SolidBrush(_linesColor);

            // Value-area and max-level rows start at the left end of the bar room: PosCL when left
            // to right, PosCLD otherwise.
            int axisX = PosCL;
            if (!dir)
                axisX = PosCLD;
            DrawValueArea(g, maxprice1, minprice1, axisX, deltaW, posHists , axisBrush, fil);



            // Row lines never run past the bar room or the visible width. realwidth1 keeps that
            // length, so the max-level number stays at its end even when ExtendLines widens the
            // fill.
            int realwidth = Math.Min(posHists - 1, Math.Abs(deltaW));
            int realwidth1 = realwidth;
            if (ExtendLines)
                realwidth = Coordinates.plotArea.Width - axisX;
            DrawMaxLevel(g, maxprice1, minprice1, axisX, realwidth, fil, realwidth1, axisBrush);


            // Convert.ToInt32 rounds half to even, so a price of 100.5 starts at row 100.
            int miny = System.Convert.ToInt32(minprice1);
            int maxy = System.Convert.ToInt32(maxprice1);
            // Row height in pixels, at least 1. It sizes the font, and values are printed only
            // when it exceeds 12.
            int y2 = Parameters.ВысотаСтрок > 1 ? System.Convert.ToInt32(Parameters.ВысотаСтрок) : 1;
            // Each type scales against its own largest row. Delta uses the larger magnitude of the
            // positive and negative extremes.
            int maxvolume = _candle.MaxVolLevel.Vol;
            int maxtrades = _candle.MaxTickLevel.Ticks;
            int maxtime = (int)_candle.MaxTimeLevel.Time;
            int maxdelta = Math.Max(Math.Abs(_candle.MaxPositiveDeltaLevel.Delta),
                Math.Abs(_candle.MaxNegativeDeltaLevel.Delta));

            // A nonzero CustomProportion replaces the volume, trades and time maxima, but not
            // delta. With 1000, a volume of 250 and posHists 101, the bar is 250*100/1000 = 25 px.
            if (CustomProportion != 0)
            {
                int max22 = CustomProportion;
                maxtime = max22;
                maxtrades = max22;
                maxvolume = max22;
            }

            Font font = SettingsStorage.FitFont(Parameters.Font, y2, g);

            List<Point> lines = new List<Point>();
            List<Rectangle> filteredValues = new List<Rectangle>();
            // Rows below GetCurrentRow are skipped, and the loop stops past GetCurrentRow plus
            // BarsPerPage, so only visible rows are walked.
            for (int bar1 = miny; bar1 <= maxy; bar1++)
            {
                if (bar1 < Coordinates.GetCurrentRow())
                {
                    continue;
                }

                if (bar1 > Coordinates.GetCurrentRow() + (int)Parameters.BarsPerPage)
                {
                    break;
                }

                var index = _candle[bar1];

                // Rows without data get no bar, no outline point and no filter highlight.
                if (index == null)
                    continue;

                int line, line2;
                // A row spans from its own Y to the Y of the row below. One pixel is taken off the
                // height to leave a gap.
                line = Coordinates.GetRowY(bar1, true) + 1;
                line2 = Coordinates.GetRowY(bar1 - 1, true) + 1;
                int height1 = Math.Abs(line - line2) - 1;

                int width2 = 1;
                int value = 0;
                if (_type == ProfileType.Volume)
                {
                    value = index.Vol;
                    // Integer math. Vol 30, posHists 101 and maxvolume 60 give 30*100/60 = 50.
                    width2 = System.Convert.ToInt32(index.Vol * (posHists - 1) / maxvolume);
                }
                else if (_type == ProfileType.Trades)
                {
                    value = index.Ticks;
                    width2 = System.Convert.ToInt32(index.Ticks * (posHists - 1) / maxtrades);
                }
                else if (_type == ProfileType.Time)
                {
                    value = (int)index.Time;
                    // The time value is cast to long before the product.
                    width2 = System.Convert.ToInt32((long)index.Time * (posHists - 1) / maxtime);
                }
                else if (_type == ProfileType.Delta)
                {
                    value = index.Delta;
                    // Delta uses half the room per side. Delta -40, posHists 101 and maxdelta 80
                    // give -40*49/80 = -24, truncated toward zero.
                    width2 = System.Convert.ToInt32(index.Delta * (posHists / 2 - 1) / maxdelta);
                }

                // Caps positive lengths, for example when CustomProportion is smaller than the
                // row's value; negative delta lengths are not capped here.
                if (width2 > posHists)
                {
                    width2 = posHists;
                }

                Rectangle rect = new Rectangle();
                Size size = new Size(Math.Abs(width2), height1);
                Rectangle histRect;

                int realvalue1 = 0;

                if (_type == ProfileType.Delta)
                {
                    // The delta axis sits in the middle of the bar room. It is offset right of
                    // PosCL when left to right and left of it otherwise.
                    int deltaAxisX = PosCL + posHists / 2;
                    if (!dir)
                        deltaAxisX = PosCL - posHists / 2;
                    
                    realvalue1 = deltaAxisX + size.Width;

                    if (width2 < 0)
                        realvalue1 = deltaAxisX - size.Width;


                    // Positive delta extends right from the axis with left-aligned text. Negative
                    // delta is flipped to a positive width and ends at the axis, with its text
                    // right-aligned in the left half.
                    if (width2 >= 0)
                    {
                        _format = StringLeftFormat;
                        rect = new Rectangle(deltaAxisX, line, width2, height1);
                        histRect = new Rectangle(new Point(deltaAxisX, line), size);
                    }
                    else
                    {
                        width2 = -width2;
                        _format = StringRightFormat;
                        rect = new Rectangle(deltaAxisX - posHists / 2, line, posHists / 2, height1);
                        histRect = new Rectangle(new Point(deltaAxisX - width2, line), size);
                    }
                }
                else
                {
                    // Other types grow from PosCL: rightwards when left to right, or ending at
                    // PosCL when drawn leftwards. The text box covers the whole bar room.
                    if (dir)
                    {
                        _format = StringLeftFormat;
                        rect = new Rectangle(PosCL, line, posHists, height1);
                        realvalue1 = PosCL + size.Width;
                        histRect = new Rectangle(new Point(PosCL, line), size);
                    }
                    else
                    {
                        _format = StringRightFormat;
                        rect = new Rectangle(PosCLD, line, posHists, height1);
                        realvalue1 = PosCL - width2;
                        histRect = new Rectangle(new Point(PosCL - width2, line), size);
                    }
                }

                int realvalue = histRect.X + histRect.Width;

                // A bar is cut at `pane` so it never draws over the area to its right.
                if (realvalue > pane)
                {
                    histRect.Width = pane - histRect.X;
                }

                // Outline points for Solid mode sit at the bar tip, clipped to `pane`. A row adds
                // two points, at its lower and upper Y, or one when both are equal.
                lines.Add(new Point(Math.Min(realvalue1, pane), line2));
                if (line != line2)
                    lines.Add(new Point(Math.Min(realvalue1, pane), line));

                // Filter match: value >= MinFilter and, unless MaxFilter is 0, value < MaxFilter.
                if ((this.UseFilter && value >= this.MinFilter && (value < MaxFilter || MaxFilter == 0)))
                {
                    if (FullLine)
                    {
                        // The full-line highlight is clipped to Coordinates.anchorPoint.X; the
                        // shortened posHists carries on into later rows.
                        if (xx + posHists > Coordinates.anchorPoint.X)
                        {
                            posHists = Coordinates.anchorPoint.X - xx;
                        }

                        if (posHists > 0)
                        {
                            Rectangle FilteredArea = new Rectangle(xx, line, posHists, height1);
                            filteredValues.Add(FilteredArea);
                        }
                    }
                    else
                    {
                        filteredValues.Add(histRect);
                    }
                }

                // Rows with real height get a filled bar in Bars mode, and their value when rows
                // are taller than 12 px.
                if (height1 > 0)
                {
                    if (VisualizationMode == VisualMode.Bars)
                    {
                        g.FillRectangle(histBrush, histRect);
                    }

                    if (ShowValues && y2 > 12)
                    {
                        string text = value.ToString(CultureInfo.InvariantCulture);
                        g.DrawString(text, font, new SolidBrush(_textcolor), rect, _format);
                    }
                }
                else
                {
                    // Rows with no height are drawn as a 1 px line from PosCL, no longer than the
                    // visible width.
                    if (VisualizationMode == VisualMode.Bars)
                    {
                        g.DrawLine(new Pen(histBrush), PosCL, line, PosCL + Math.Min(width2, Math.Abs(deltaW)), line);
                    }
                }
            }

            // Closes the outline on the baseline, or on the delta axis, at the first and last Y,
            // so the polygon fills back to where the bars start.
            if (VisualizationMode == VisualMode.Solid && lines.Count > 0)
            {
                if (_type == ProfileType.Delta)
                {
                    if (dir)
                    {
                        lines.Insert(0, new Point(Math.Min(PosCL + posHists / 2, pane), lines[0].Y));
                        lines.Add(new Point(Math.Min(PosCL + posHists / 2, pane), lines[lines.Count - 1].Y));
                    }
                    else
                    {
                        lines.Insert(0, new Point(Math.Min(PosCL - posHists / 2, pane), lines[0].Y));
                        lines.Add(new Point(Math.Min(PosCL - posHists / 2, pane), lines[lines.Count - 1].Y));
                    }
                }
                else
                {
                    lines.Insert(0, new Point(Math.Min(PosCL, pane), lines[0].Y));
                    lines.Add(new Point(Math.Min(PosCL, pane), lines[lines.Count - 1].Y));
                }

                var points = lines.ToArray();
                g.DrawPolygon(new Pen(histBrush), points);
                g.FillPolygon(histBrush, points);
            }

            // Filter highlights are painted after the bars so they sit on top.
            var filterBrush = new SolidBrush(_filterColor);
            foreach (var area in filteredValues)
            {
                g.FillRectangle(filterBrush, area);
            }
            // The grid is drawn only when both row height and BarWidth are above 4, so the
            // lines do not crowd together.
            if (ShowGrid && Parameters.BarWidth > 4 && Parameters.ВысотаСтрок > 4)
            {
                Pen gridPen = new Pen(this.GridColor);

                // Horizontal grid lines go one per row across the visible rectangle; rows below
                // the area are skipped.
                for (int bar = miny - (on ? 1 : 0); bar <= maxy; bar++)
                {
                    int barHeight = Coordinates.GetRowYClamped(bar, on, false);

                    if (barHeight > height)
                        continue;

                    g.DrawLine(gridPen, x, barHeight, x + rectangle.Width, barHeight);
                }

                // Vertical lines go one per column, including the closing column. The first column
                // past `pane` ends Draw, since this loop is the last step.
                for (int bar = Math.Min(FirstPos, SecondPos); bar <= Math.Max(FirstPos, SecondPos) + 1; bar++)
                {
                    int barHeight = Coordinates.FindColumnAt(bar, true);

                    if (barHeight > pane)
                        return;

                    g.DrawLine(gridPen, barHeight, StartY, barHeight, EndY);
                }
            }
        }

        /// <summary>
        /// Fills one row band at the chosen max-level price when that price lies between minprice
        /// and maxprice. It also prints the level value right-aligned at xx+dx1 and, with
        /// ExtendLines, labels the price on the axis for rows at or above the current row.
        /// </summary>
        private void DrawMaxLevel(Graphics g, double maxprice, double minprice, int xx, int dx, Brush fil, int dx1, Brush txtBrush)
        {
            Tuple<int, PriceInfo> maxlevel = GetMaxLevel();
            PriceInfo mlevel = maxlevel.Item2;
            int realvalue = mlevel.Price;
            int pos2 = Coordinates.GetRowY(realvalue, true) + 1;
            int pos1 = Coordinates.GetRowY(realvalue - 1, true) + 1;
            // The band is at least 1 px tall, so a collapsed row still shows.
            int realheight = Math.Max(1, Math.Abs(pos1 - pos2));
            bool inarea = realvalue <= maxprice && realvalue >= minprice;
            Rectangle rect = new Rectangle(xx, pos2, dx, realheight);
            if (inarea)
                g.FillRectangle(fil, rect);
            int val = maxlevel.Item1;
            string txt = val.ToString();
            // The font family comes from ResourceStrings at size 10; the text is measured so its
            // right edge lands at xx+dx1.
            Font fontValue1 = new Font(ResourceStrings.LookupString(-1879445717), 10);
            var size = g.MeasureString(txt, fontValue1);
            if (_showMaxLevel)
            {
                if (inarea)
                    g.DrawString(txt, fontValue1, new SolidBrush(_maxLevelColor), xx + dx1 - size.Width, pos2 - size.Height + 3);
            }

            if (ExtendLines && realvalue >= Coordinates.GetCurrentRow())
            {
                if(inarea)
                    НарисоватьЦенуНаОси(GetPriceString(realvalue), pos2 + Math.Abs(pos1 - pos2) / 2, new Pen(fil), txtBrush, fil, g, Coordinates.offsetPoint.X, StringAxisFormat, false, 0, false, DashStyle.Dot);
            }
        }

        /// <summary>
        /// Returns the value to print and the level whose price is drawn, chosen by
        /// `_maxLevelType`. The volume maximum is the starting choice; each later check overrides
        /// it for its type.
        /// </summary>
        private Tuple<int, PriceInfo> GetMaxLevel()
        {
            var maxlevel = _candle.MaxVolLevel;
            int val = maxlevel.Vol;
            if (_maxLevelType == MaxLevelType.Bid)
            {
                maxlevel = _candle.MaxBidLevel;
                val = maxlevel.Bid;
            }

            if (_maxLevelType == MaxLevelType.Ask)
            {
                maxlevel = _candle.MaxAskLevel;
                val = maxlevel.Ask;
            }

            if (_maxLevelType == MaxLevelType.Time)
            {
                maxlevel = _candle.MaxTimeLevel;
                val = (int)maxlevel.Time;
            }

            if (_maxLevelType == MaxLevelType.Delta)
            {
                // For Delta the larger magnitude wins; on a tie the negative level is used.
                if (Math.Abs(_candle.MaxPositiveDeltaLevel.Delta) > Math.Abs(_candle.MaxNegativeDeltaLevel.Delta))
                {
                    maxlevel = _candle.MaxPositiveDeltaLevel;
                }
                else
                {
                    maxlevel = _candle.MaxNegativeDeltaLevel;
                }

                val = maxlevel.Delta;
            }

            if (_maxLevelType == MaxLevelType.NegativeDelta)
            {
                maxlevel = _candle.MaxNegativeDeltaLevel;
                val = maxlevel.Delta;
            }

            if (_maxLevelType == MaxLevelType.PositiveDelta)
            {
                maxlevel = _candle.MaxPositiveDeltaLevel;
                val = maxlevel.Delta;
            }

            if (_maxLevelType == MaxLevelType.Trades)
            {
                maxlevel = _candle.MaxTickLevel;
                val = maxlevel.Ticks;
            }

            return new Tuple<int, PriceInfo>(val, maxlevel);
        }

        /// <summary>
        /// Draws nothing unless ShowValueArea is on. Otherwise it fills a one-row band at each of
        /// the first two entries of `_valueArea`, each only when that price lies between minprice
        /// and maxprice. With ExtendLines it also labels them on the axis.
        /// </summary>
        private void DrawValueArea(Graphics g, double maxprice, double minprice, int xx, int width, int realWidth, Brush txtBrush, Brush fil)
        {
            if (ShowValueArea)
            {
                int vah = this._valueArea[0];
                int val = this._valueArea[1];

                bool inareah = vah <= maxprice && vah >= minprice;
                bool inareal = val <= maxprice && val >= minprice;

                int pos2 = Coordinates.GetRowY(vah, true) + 1;
                int pos1 = Coordinates.GetRowY(vah - 1, true) + 1;
                int pos4 = Coordinates.GetRowY(val, true) + 1;
                int pos3 = Coordinates.GetRowY(val - 1, true) + 1;

                // Bands are limited to the bar room less one and the visible width. With
                // ExtendLines they run from xx to the right edge of the plot area.
                int realwidth = Math.Min(realWidth - 1, Math.Abs(width));
                if (ExtendLines)
                    realwidth = Coordinates.plotArea.Width - xx;
                Rectangle rectif1 = new Rectangle(xx, pos2, realwidth, Math.Max(1, Math.Abs(pos2 - pos1)));
                Rectangle rectif2 = new Rectangle(xx, pos4, realwidth, Math.Max(1, Math.Abs(pos4 - pos3)));

                Brush fil2 = new SolidBrush(_valueAreaColor);

                if (inareah)
                    g.FillRectangle(fil2, rectif1);
                if (inareal)
                    g.FillRectangle(fil2, rectif2);
                if (ExtendLines)
                {
                    // Axis labels are only drawn for prices at or above the current row.
                    if (vah >= Coordinates.GetCurrentRow())
                    {
                        if (inareah)
                            НарисоватьЦенуНаОси(GetPriceString(vah), pos2 + Math.Abs(pos2 - pos1) / 2, new Pen(fil2), txtBrush, fil, g, Coordinates.offsetPoint.X, StringAxisFormat, false, 0, false, DashStyle.Dot);
                    }

                    if (val >= Coordinates.GetCurrentRow())
                    {
                        if (inareal)
                            НарисоватьЦенуНаОси(GetPriceString(val), pos4 + Math.Abs(pos4 - pos3) / 2, new Pen(fil2), txtBrush, fil, g, Coordinates.offsetPoint.X, StringAxisFormat, false, 0, false, DashStyle.Dot);
                    }
                }
            }
        }

        /// <summary>
        /// Adds ticks as given, with no scale conversion, and ignores RealTimeMode. `_candle` must
        /// already exist.
        /// </summary>
        public void AddTick(List<Tick> list)
        {
            foreach (var trade in list)
            {
                _candle.CalculateTick(trade);
            }

            if (ShowValueArea)
            {
                _valueArea = _candle.GetValueArea();
            }
        }


        #endregion

        /// <summary>
        /// Only runs in RealTimeMode. Each tick is rescaled when ChartScale is not 1, so it lands
        /// in the same row units as the candles.
        /// </summary>
        private void Instrument_OnNewTick(List<Tick> list)
        {
            try
            {
                if (this.RealTimeMode)
                {
                    foreach (var tick in list)
                    {
                        var newPrice = Parameters.ChartScale == 1
                            ? tick
                            : tick.ScaleIt(Parameters.ChartScale, Parameters.ScaleByLowerValue);
                        _candle.CalculateTick(newPrice);
                    }
                    if (ShowValueArea)
                    {
                        _valueArea = _candle.GetValueArea();
                    }
                }
            }
            catch (Exception e1)
            {
                // Errors are logged, not rethrown. Ticks applied before the failure stay in the
                // profile.
                this.LogError(String.Empty, e1.Message);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The base runs first so positions are current before the profile is rebuilt.
        /// </summary>
        public override void Recalculate(ChartCore box)
        {
            base.Recalculate(box);
            UpdateCandle();
        }

        /// <summary>
        /// Copies the settings of a freshly constructed instance, on which no setter has run,
        /// through the setters. So opacities fall back to 0.
        /// </summary>
        public override void Reset()
        {
            CustomHistogramm histogramm = new CustomHistogramm(this.ChartCore);
            ApplySettings(histogramm);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes this object with JSONHelper and stores the text via SettingsStorage under a
        /// folder and file name from ResourceStrings. Failures are only logged at debug level.
        /// </summary>
        public override void SaveAsDefault()
        {
            try
            {
                var folder = ResourceStrings.LookupString(-1879453470);
                var filename = ResourceStrings.LookupString(-1879453476);
                string text = JSONHelper.Serialize(this);
                SettingsStorage.Save(folder, filename, text);
            }
            catch (Exception e)
            {
                this.LogDebug(e.Message);
            }
        }

        /// <summary>
        /// Reads the same folder and file as SaveAsDefault, deserializes a CustomHistogramm and
        /// copies its settings; any failure is logged and the current settings remain.
        /// </summary>
        public override void LoadDefault()
        {

            try
            {
                var folder = ResourceStrings.LookupString(-1879453470);
                var filename = ResourceStrings.LookupString(-1879453476);
                string text = SettingsStorage.Load(folder, filename);

                var saved = JSONHelper.Deserialize<CustomHistogramm>(text);
                ApplySettings(saved);
            }
            catch (Exception e)
            {
                this.LogDebug(e.Message);
            }
        }

        /// <summary>
        /// Order matters: each opacity is set either before its color or again after it, so the
        /// final stored color carries the copied opacity. Setters run normally, so SetDefaults also
        /// updates the statics, and ShowValueArea may recompute the value area. MaxLeveltype and
        /// CustomProportion are not copied.
        /// </summary>
        private void ApplySettings(CustomHistogramm settings)
        {
            ExtendLines = settings.ExtendLines;
            MaxLevelOpacility = settings.MaxLevelOpacility;
            LinesColor = settings.LinesColor;
            ShowValueArea = settings.ShowValueArea;
            ValueAreaColor = settings.ValueAreaColor;
            ValueAreaOpacility = settings.ValueAreaOpacility;
            Opacility = settings.Opacility;
            // Overwrites `_rate` again after Opacility, so the following AreaColor setter bakes in
            // exactly the source's rate.
            _rate = settings.AreaOpacility;
            AreaColor = settings.AreaColor;
            ShowCumulativeVaues = settings.ShowCumulativeVaues;
            Color = settings.Color;
            ProfileOpacility = settings.ProfileOpacility;
            RealTimeMode = settings.RealTimeMode;
            ShowHighLowPrices = settings.ShowHighLowPrices;
            ShowValues = settings.ShowValues;
            Type = settings.Type;
            ValuesColor = settings.ValuesColor;
            VisualizationMode = settings.VisualizationMode;
            WidthFactor = settings.WidthFactor;
            MaxLevelColor = settings.MaxLevelColor;
            ShowMaximumLevel = settings.ShowMaximumLevel;
            FilterColor = settings.FilterColor;
            MinFilter = settings.MinFilter;
            MaxFilter = settings.MaxFilter;
            UseFilter = settings.UseFilter;
            FullLine = settings.FullLine;
            ShowBelowChart = settings.ShowBelowChart;
        }

        /// <summary>
        /// The display name comes from the resource table.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879453491);
        #endregion

        #region Fields

        /// <summary>
        /// Static defaults are shared by every instance. ProcessMouseClick copies them in, and
        /// setters overwrite them while SetDefaults is true.
        /// </summary>
        [DataMember] public static Color Defaultcolor = System.Drawing.Color.FromArgb(255, 59, 59, 254);

        [DataMember] public static Color DefaultareaColor = System.Drawing.Color.DodgerBlue;

        [DataMember] public static Color Defaulttextcolor = System.Drawing.Color.Gray;

        [DataMember] public static int DefaultRate = 9;

        [DataMember] public static int DefaultWidthFactor = 100;

        [DataMember] public static int DefaultrateHist = 5;

        /// <summary>
        /// Zero keeps each profile scaled to its own largest row; any other value fixes the volume,
        /// trades and time scale. It is not serialized.
        /// </summary>
        public int CustomProportion;

        [DataMember] public static VisualMode DefaultvisualMode = VisualMode.Solid;

        [DataMember] public static ProfileType Defaulttype = ProfileType.Volume;

        [DataMember] public int Clicks;

        /// <summary>
        /// Shared by all instances; Draw swaps it between StringLeftFormat and StringRightFormat
        /// row by row before printing values.
        /// </summary>
        [DataMember] public static StringFormat _format = new StringFormat()
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center
        };

        [DataMember] public static bool DefaultshowValues = true;

        [DataMember] public static bool DeaultshowValueArea = true;

        [DataMember] public static Color DefaultValueAreaColor = System.Drawing.Color.Gray;

        [DataMember] public static int ValueAreaOpacilitydefault = 9;

        [DataMember] public static bool DeaultshowMaxLevel = true;

        [DataMember] public static Color DefaultMaxLevelColor = System.Drawing.Color.Black;

        [DataMember] public static bool DeaultextendLines = false;

        [DataMember] public static Color DefaultlinesColor = System.Drawing.Color.CornflowerBlue;

        [DataMember] public static int MaxLevelOpacilitydefault = 5;

        /// <summary>
        /// These colors are stored with their opacity already applied, which is why Draw can use
        /// them directly.
        /// </summary>
        [DataMember] public Color _color;

        [DataMember] public Color _areaColor;

        [DataMember] public Color _textcolor;

        public static bool DefaultShowHLowPrices = false;

        public static bool DefaultshowcumulativeValues = false;

        /// <summary>
        /// While true, setters mirror their values into the static defaults.
        /// </summary>
        public bool SetDefaults;

        /// <summary>
        /// Null until UpdateCandle runs; Draw returns early while it is null.
        /// </summary>
        private Candle _candle;

        /// <summary>
        /// Filled by GetValueArea; DrawValueArea reads indexes 0 and 1 as row prices.
        /// </summary>
        private int[] _valueArea;

        #endregion

        #region Enums

        /// <summary>
        /// Chooses between per-row rectangles and one filled outline in Draw.
        /// </summary>
        [Serializable]
        public enum VisualMode
        {
            [LocalizedDisplayName(typeof(Resources), "Bars")]
            Bars,
            [LocalizedDisplayName(typeof(Resources), "Solid")]
            Solid
        }

        /// <summary>
        /// Also decides how bar lengths are scaled; Delta splits the room around a middle axis.
        /// </summary>
        [Serializable]
        public enum ProfileType
        {
            [LocalizedDisplayName(typeof(Resources), "Volume")]
            Volume,
            [LocalizedDisplayName(typeof(Resources), "Trades")]
            Trades,
            [LocalizedDisplayName(typeof(Resources), "Time")]
            Time,
            [LocalizedDisplayName(typeof(Resources), "Delta")]
            Delta
        }

        #endregion

        #region Field

        private int _widthFactor;
        /// <summary>
        /// Opacity fields hold 0..10 once set through their properties.
        /// </summary>
        private int _rate;
        private int _rateHist;
        private VisualMode _visualMode;
        private ProfileType _type;
        private bool _showValueArea;
        [DataMember] public Color _valueAreaColor;
        private int _valueAreaOpacility;
        private bool _showMaxLevel;
        [DataMember] public Color _maxLevelColor;

        private MaxLevelType _maxLevelType;
        private bool _extendLines;
        [DataMember] public Color _linesColor;
        private int _maxlevelopacility;
        private bool _showHighLowPrices;
        private bool _showcumulativeValues;
        private Color _filterColor;
        private int _minFilter;
        private int _maxFilter;
        private bool useFilter;
        private bool fullLines;
        private bool _showValues;

        /// <summary>
        /// Checked in ProcessMouseClick; defaults are copied only while it is true.
        /// </summary>
        private bool _first = false;
        private bool _realTimeMode = false;

        #endregion

        /// <summary>
        /// Read by GetMaxLevel; Volume is also what that method uses before any other type matches.
        /// </summary>
        [Serializable]
        public enum MaxLevelType
        {
            [LocalizedDisplayName(typeof(Resources), "Volume")]
            Volume,
            [LocalizedDisplayName(typeof(Resources), "Trades")]
            Trades,
            [LocalizedDisplayName(typeof(Resources), "Time")]
            Time,
            [LocalizedDisplayName(typeof(Resources), "Delta")]
            Delta,
            [LocalizedDisplayName(typeof(Resources), "PositiveDelta")]
            PositiveDelta,
            [LocalizedDisplayName(typeof(Resources), "NegativeDelta")]
            NegativeDelta,
            [LocalizedDisplayName(typeof(Resources), "Bid")]
            Bid,
            [LocalizedDisplayName(typeof(Resources), "Ask")]
            Ask
        }
    }
}
