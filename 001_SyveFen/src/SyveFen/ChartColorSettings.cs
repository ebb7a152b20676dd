/*
 * Holds a chart's visual options (colors, grid and candle or bar drawing flags, histogram colors,
 * session hours and a few offsets) as a settings object whose localized category and display-name
 * attributes let a property grid show and edit it. Nearly every setter stores its value and then
 * calls OnChangeProperty from the Settings base. A stored default is kept as JSON: SetAsDefault
 * serializes the whole object under one storage key, the caption constructor reads that key back
 * through SetStartingState, and SetSettings copies a fixed subset of properties from the loaded
 * instance. ResetDefault copies the same subset from a fresh parameterless instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.Script.Serialization;
using System.Windows.Media;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using Color = System.Windows.Media.Color;

namespace SyveFen
{
    [DisplayName("Chart Visual Settings")]
    public partial class ChartColorSettings : Settings
    {
        /// <summary>
        /// These initializers are the factory defaults: a parameterless instance keeps them, and
        /// ResetDefault copies them back. The price line is white at alpha 63 of 255, so it draws
        /// semi-transparent, and the value area and POC start with the same ARGB value.
        /// </summary>
        private Color _stateColor = Color.FromArgb(255, 207, 162, 70);
        private Color _priceLine = Color.FromArgb(63, 255, 255, 255);
        private Color _valuearea = Color.FromArgb(255, 200, 216, 255);
        private Color _poc = Color.FromArgb(255, 200, 216, 255);
        private Color _buyColor = Colors.Lime;
        private Color _sellColor = Colors.Red;
        private Color _backGroundColor = Colors.Black;
        private Color _axisColor = Colors.Black;
        private Color _axisTextColor = Colors.Gray;
        private Color _axisCurrentBackColor = Colors.Gray;
        private Color _cellBorderColor = Colors.Gray;
        private Color _histogramColor = Colors.Gray;
        private Color _histogramLinesColor = Color.FromArgb(200, 173, 216, 230);
        private Color _texthistogramColor = Colors.White;
        private Color _bidColor = Colors.Red;
        private Color _askColor = Colors.Lime;
        private Color _hostogramTextColor = Colors.White;
        private Color _clCrosshair = Colors.Gray;
        private Color _axisCurrentForeColor = Colors.Black;
        /// <summary>
        /// The pen is a reference object. SetSettings clones it, so the instance it fills does not
        /// share the source's pen.
        /// </summary>
        private PenSettings _gridPen = new PenSettings() { Color = Colors.Gray };
        private bool _showVericalGrid = true;
        private bool _showHorizontalGrid = true;
        private Color _newSessionLineColor = Colors.Gray;
        private bool _drawcandleborder = true;
        private int _candleBorderWidth = 1;
        private int _barsWidth = 1;
        private bool _showOpen = true;
        private bool _showClose = true;
        private bool showCumulativevalues = true;
        /// <summary>
        /// The default session runs from 00:00:00 to 23:59:59, one second short of a full day.
        /// </summary>
        private TimeSpan _sessionStart = new TimeSpan(0, 0, 0);
        private TimeSpan _sessionEnd = new TimeSpan(23, 59, 59);
        private bool _useSmoothing = true;
        private bool _autotransformCandles = true;
        private int _priceoffset = 100;
        private int _chartoffset = 30;
        /// <summary>
        /// Fields without an initializer start at zero or false, so both custom grid steps are 0
        /// and the extend, session and auto-transform line flags are off until set.
        /// </summary>
        private int _customGridStep;
        private int _customVertGridStep;
        private int _redrawInterval = 100;
        private TimeVisualType _timeFormat;
        private bool _extendPoc;
        private bool _extendValueArea;
        private bool _useSessionTime;
        private bool _showIndicatorsValueOnMouseOver = true;
        private bool _autoTransformVerticalLines;
        /// <summary>
        /// Only the BackGround setter assigns this. The initializer for _backGroundColor bypasses
        /// that setter, so the brush stays null until BackGround is assigned, for example by
        /// SetSettings.
        /// </summary>
        private SolidBrush _backGroundBrush;
        private bool _autoTransformLines;
        private bool _priceBorder;

        /// <summary>
        /// The caption is set first and then the stored default is applied. If nothing is stored or
        /// loading fails, the field defaults remain and BackGroundBrush is still null.
        /// </summary>
        public ChartColorSettings(string caption)
        {
            Caption = caption;
            SetStartingState();
        }

        /// <summary>
        /// Runs only the field initializers and never reads storage. ResetDefault relies on this to
        /// obtain factory values instead of the stored ones.
        /// </summary>
        public ChartColorSettings()
        {
        }

        /// <summary>
        /// Copies through the public setters, so each assignment runs OnChangeProperty and
        /// BackGround also rebuilds its brush. Only the properties listed here are copied.
        /// StateColor, PocColor, AxisCurrentForeColor, CustomVertGridStep, the session values, the
        /// widths, the offsets, RedrawInterval and the bool flags keep this instance's values. The
        /// source and its GridPen must be non-null, because Clone is called on the pen.
        /// </summary>
        public void SetSettings(ChartColorSettings settings)
        {
            BackGround = settings.BackGround;
            BuyColor = settings.BuyColor;
            SellColor = settings.SellColor;
            AxisColor = settings.AxisColor;
            AxisTextColor = settings.AxisTextColor;
            AxisCurrentBackColor = settings.AxisCurrentBackColor;
            CellBorderColor = settings.CellBorderColor;
            HistogramColor = settings.HistogramColor;
            TextHistogramColor = settings.TextHistogramColor;
            Сl_crosshair = settings.Сl_crosshair;
            // Cloning gives this instance its own pen object, so later edits to the source's pen
            // do not show up here.
            GridPen = settings.GridPen.Clone();
            // TextHistogramColor is assigned here a second time with the same source value, and
            // HistogramColor is repeated further down. Each repeat runs OnChangeProperty once more
            // without changing the stored value.
            TextHistogramColor = settings.TextHistogramColor;
            BidColor = settings.BidColor;
            AskColor = settings.AskColor;
            HistogramColor = settings.HistogramColor;
            ValueAreaColor = settings.ValueAreaColor;
            HistogramTextColor = settings.HistogramTextColor;
            CustomGridStep = settings.CustomGridStep;
            PriceLineColor = settings.PriceLineColor;
            HistogramLinesColor = settings.HistogramLinesColor;
        }

        /// <summary>
        /// Reads the JSON stored under the same resource-looked-up key that SetAsDefault writes to,
        /// so a saved default reaches every instance built with the caption constructor.
        /// </summary>
        private void SetStartingState()
        {
            try
            {
                var json = SettingsStorage.Load(ResourceStrings.LookupString(-1879447003), string.Empty);
                // A null, empty or whitespace-only result means no default has been saved, and the
                // field initializer values stay in place.
                if (!string.IsNullOrWhiteSpace(json))
                {
                    // The whole object is deserialized, but only the subset handled by SetSettings
                    // is applied. A null result is skipped.
                    var settings = JSONHelper.Deserialize<ChartColorSettings>(json);
                    if (settings != null)
                        SetSettings(settings);
                }
            }
            catch (Exception exception)
            {
                // Any exception from loading, deserializing or copying is logged at debug level
                // and swallowed, so the constructor does not fail here. If the failure happens
                // partway through SetSettings, the properties copied before it keep their new
                // values.
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }

        /// <summary>
        /// Serializes this entire object, including properties that SetSettings later does not copy
        /// back. A failure is only logged, so the caller gets no sign that the save did not happen.
        /// </summary>
        public override void SetAsDefault()
        {
            try
            {
                // BackGroundBrush carries ScriptIgnore, which keeps the System.Drawing brush out
                // of the JSON. The brush is rebuilt from BackGround when the saved values are
                // applied.
                var json = JSONHelper.Serialize(this);
                // Overwrites the single stored default under the key that SetStartingState reads.
                // Earlier saved values are replaced, not merged.
                SettingsStorage.Save(ResourceStrings.LookupString(-1879447003), string.Empty, json);
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }

        /// <summary>
        /// Restores factory values, not the stored JSON, and leaves the stored default untouched.
        /// Only the subset copied by SetSettings is reset; properties outside it keep their current
        /// values.
        /// </summary>
        public override void ResetDefault()
        {
            try
            {
                SetSettings(new ChartColorSettings());
            }
            catch (Exception e)
            {
                LoggerHelper.LogDebug(this, e.Message);
            }
        }

        /// <summary>
        /// Like most properties below, the setter stores the value and then calls OnChangeProperty.
        /// The two attributes take their category and label text from resource keys.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        [LocalizedDisplayName(typeof(Properties.Resources), "ShowHorGrid")]
        public bool ShowVHorizontalGrid
        {
            get => _showHorizontalGrid;
            set
            {
                _showHorizontalGrid = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// With no initializer, the default is the enum's zero value.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "GridTimeFormat")]
        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        public TimeVisualType TimeFormat
        {
            get => _timeFormat;
            set
            {
                _timeFormat = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "ShowVertGrid")]
        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        public bool ShowVericalGrid
        {
            get => _showVericalGrid;
            set
            {
                _showVericalGrid = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// This is the only grid step that SetSettings copies; CustomVertGridStep is not copied.
        /// Both start at 0 and are stored as given, with no range check.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        [LocalizedDisplayName(typeof(Properties.Resources), "CustomHorGridStep")]
        public int CustomGridStep
        {
            get => _customGridStep;
            set
            {
                _customGridStep = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        [LocalizedDisplayName(typeof(Properties.Resources), "CustomVertGridStep")]
        public int CustomVertGridStep
        {
            get => _customVertGridStep;
            set
            {
                _customVertGridStep = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The setter keeps the reference it is given, unlike SetSettings, which clones. Changing
        /// the pen's Color through GridColor does not pass through this setter, so it makes no
        /// OnChangeProperty call from this class.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        [LocalizedDisplayName(typeof(Properties.Resources), "GridColor")]
        public PenSettings GridPen
        {
            get => _gridPen;
            set
            {
                _gridPen = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "NewSessionLineColor")]
        [LocalizedCategory(typeof(Properties.Resources), "Grid")]
        public Color NewSessionLineColor
        {
            get => _newSessionLineColor;
            set
            {
                _newSessionLineColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Besides storing the WPF color, the setter converts it with ColorHelper.To and caches a
        /// new System.Drawing SolidBrush. This setter is the only place that keeps the brush in
        /// step with the color.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "BackGround")]
        [LocalizedCategory(typeof(Properties.Resources), "Main")]
        public Color BackGround
        {
            get => _backGroundColor;
            set
            {
                _backGroundColor = value;
                BackGroundBrush = new SolidBrush(ColorHelper.To(_backGroundColor));
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Hidden from the property grid and from JSON. The private setter means only the
        /// BackGround setter replaces it, and each BackGround assignment creates a new brush
        /// instance.
        /// </summary>
        [ScriptIgnore]
        [Browsable(false)]
        public SolidBrush BackGroundBrush
        {
            get => _backGroundBrush;
            private set => _backGroundBrush = value;
        }

        /// <summary>
        /// Copied by SetSettings, so a stored or reset price line color reaches this instance.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "PriceLineColor")]
        [LocalizedCategory(typeof(Properties.Resources), "Main")]
        public Color PriceLineColor
        {
            get => _priceLine;
            set
            {
                _priceLine = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Copied by SetSettings together with the other main colors.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "CrossHair")]
        [LocalizedCategory(typeof(Properties.Resources), "Main")]
        public Color Сl_crosshair
        {
            get => _clCrosshair;
            set
            {
                _clCrosshair = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Not copied by SetSettings, so neither a stored default nor ResetDefault changes this
        /// value on an existing instance.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "Main")]
        [LocalizedDisplayName(typeof(Properties.Resources), "StateColor")]
        public Color StateColor
        {
            get => _stateColor;
            set
            {
                _stateColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Shown under the LabelsColor resource key even though the property is named
        /// TextHistogramColor.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "Main")]
        [LocalizedDisplayName(typeof(Properties.Resources), "LabelsColor")]
        public Color TextHistogramColor
        {
            get => _texthistogramColor;
            set
            {
                _texthistogramColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// AxisCurrentBackColor is copied by SetSettings, but its partner AxisCurrentForeColor is
        /// not.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "CurrentPriceColorBackGround")]
        [LocalizedCategory(typeof(Properties.Resources), "Axis")]
        public Color AxisCurrentBackColor
        {
            get => _axisCurrentBackColor;
            set
            {
                _axisCurrentBackColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "CurrentPriceColorFG")]
        [LocalizedCategory(typeof(Properties.Resources), "Axis")]
        public Color AxisCurrentForeColor
        {
            get => _axisCurrentForeColor;
            set
            {
                _axisCurrentForeColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "AxisColor")]
        [LocalizedCategory(typeof(Properties.Resources), "Axis")]
        public Color AxisColor
        {
            get => _axisColor;
            set
            {
                _axisColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "Axis")]
        [LocalizedDisplayName(typeof(Properties.Resources), "AxisTextColor")]
        public Color AxisTextColor
        {
            get => _axisTextColor;
            set
            {
                _axisTextColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// BuyColor and SellColor appear under the up and down bar labels. They default to lime and
        /// red and are both copied by SetSettings.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "UpBarColor")]
        [LocalizedCategory(typeof(Properties.Resources), "CandlesParameter")]
        public Color BuyColor
        {
            get => _buyColor;
            set
            {
                _buyColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "CandlesParameter")]
        [LocalizedDisplayName(typeof(Properties.Resources), "DownBarColor")]
        public Color SellColor
        {
            get => _sellColor;
            set
            {
                _sellColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Shown under the CandleBorder label. It is copied by SetSettings, while the
        /// DrawCandleBorder flag below is not.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "CandlesParameter")]
        [LocalizedDisplayName(typeof(Properties.Resources), "CandleBorder")]
        public Color CellBorderColor
        {
            get => _cellBorderColor;
            set
            {
                _cellBorderColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "Drawcandleborder")]
        [LocalizedCategory(typeof(Properties.Resources), "CandlesParameter")]
        public bool DrawCandleBorder
        {
            get => _drawcandleborder;
            set
            {
                _drawcandleborder = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The setter clamps values to at least 1: for example, 0 becomes 1, -5 becomes 1 and 3
        /// stays 3. The default is also 1.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "CandlesParameter")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Candlesborderwidth")]
        public int CandleBorderWidth
        {
            get => _candleBorderWidth;
            set
            {
                _candleBorderWidth = Math.Max(1, value);
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Uses the same lower bound of 1 as CandleBorderWidth, so 0 or a negative value is stored
        /// as 1.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "BarsParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "Barswidth")]
        public int BarsWidth
        {
            get => _barsWidth;
            set
            {
                _barsWidth = Math.Max(1, value);
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "ShowOpen")]
        [LocalizedCategory(typeof(Properties.Resources), "BarsParameters")]
        public bool ShowOpenOfBar
        {
            get => _showOpen;
            set
            {
                _showOpen = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "ShowClose")]
        [LocalizedCategory(typeof(Properties.Resources), "BarsParameters")]
        public bool ShowCloseOfBar
        {
            get => _showClose;
            set
            {
                _showClose = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The default is light blue at alpha 200 of 255, partly transparent. It is copied by
        /// SetSettings.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "HistogramLinesColor")]
        public Color HistogramLinesColor
        {
            get => _histogramLinesColor;
            set
            {
                _histogramLinesColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "HistogramColor")]
        public Color HistogramColor
        {
            get => _histogramColor;
            set
            {
                _histogramColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// On by default. Not copied by SetSettings, so it keeps its value through a load or a
        /// reset.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "ShowCumulativeValues")]
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        public bool ShowCumulativeValues
        {
            get => showCumulativevalues;
            set
            {
                showCumulativevalues = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "BidColor")]
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        public Color BidColor
        {
            get => _bidColor;
            set
            {
                _bidColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "AskColor")]
        public Color AskColor
        {
            get => _askColor;
            set
            {
                _askColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// ValueAreaColor is copied by SetSettings but PocColor is not. Both start equal, but after
        /// a load or reset they can differ.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "ValueAreaColor")]
        public Color ValueAreaColor
        {
            get => _valuearea;
            set
            {
                _valuearea = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "PocColor")]
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        public Color PocColor
        {
            get => _poc;
            set
            {
                _poc = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "HistTextColor")]
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        public Color HistogramTextColor
        {
            get => _hostogramTextColor;
            set
            {
                _hostogramTextColor = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Both extend flags start false and are not copied by SetSettings.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "ExtPoc")]
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        public bool ExtendPoc
        {
            get => _extendPoc;
            set
            {
                _extendPoc = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "ExtValArea")]
        [LocalizedCategory(typeof(Properties.Resources), "HistogramsParameters")]
        public bool ExtendValueArea
        {
            get => _extendValueArea;
            set
            {
                _extendValueArea = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// None of the three session properties is copied by SetSettings. The start and end setters
        /// store any TimeSpan as given.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "UseSessionTime")]
        [LocalizedCategory(typeof(Properties.Resources), "SessionTime")]
        public bool UseSessionTime
        {
            get => _useSessionTime;
            set
            {
                _useSessionTime = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "SessionTime")]
        [LocalizedDisplayName(typeof(Properties.Resources), "SessionStart")]
        public TimeSpan SessionStart
        {
            get => _sessionStart;
            set
            {
                _sessionStart = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "SessionEnd")]
        [LocalizedCategory(typeof(Properties.Resources), "SessionTime")]
        public TimeSpan SessionEnd
        {
            get => _sessionEnd;
            set
            {
                _sessionEnd = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The flags in this group are not copied by SetSettings, so only the serialized JSON holds
        /// their saved state.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "Smoothing")]
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        public bool UseSmoothing
        {
            get => _useSmoothing;
            set
            {
                _useSmoothing = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Starts true, unlike the horizontal and vertical line auto-transform flags, which start
        /// false.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "AutoTransformCandlesToClusters")]
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        public bool AutoTransFormCandles
        {
            get => _autotransformCandles;
            set
            {
                _autotransformCandles = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "AutoTransformHorizontalLines")]
        public bool AutoTransformHorizontalLines
        {
            get => _autoTransformLines;
            set
            {
                _autoTransformLines = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "AutoTransformVerticalLines")]
        public bool AutoTransformVerticalLines
        {
            get => _autoTransformVerticalLines;
            set
            {
                _autoTransformVerticalLines = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Unlike the other setters, this one stores the value without calling OnChangeProperty, so
        /// changing it makes no change call from this class. It is shown under the
        /// CrosshairBorderMode label.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "CrosshairBorderMode")]
        public bool PriceBorder
        {
            get => _priceBorder;
            set => _priceBorder = value;
        }

        /// <summary>
        /// The default is 100. The value is stored as given, with no clamping, and it is not copied
        /// by SetSettings.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "PriceOffset")]
        public int PriceOffset
        {
            get => _priceoffset;
            set
            {
                _priceoffset = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The default is 30. Like PriceOffset, it accepts any int and is left alone by
        /// SetSettings.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "ChartOffset")]
        public int ChartOffset
        {
            get => _chartoffset;
            set
            {
                _chartoffset = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The default is 100. There is no lower bound here, so 0 or a negative value is stored as
        /// given.
        /// </summary>
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        [LocalizedDisplayName(typeof(Properties.Resources), "RedrawInterval")]
        public int RedrawInterval
        {
            get => _redrawInterval;
            set
            {
                _redrawInterval = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// On by default and not copied by SetSettings.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "ShowIndicatorsValueOnMouseOver")]
        [LocalizedCategory(typeof(Properties.Resources), "OtherParameters")]
        public bool ShowIndicatorsValuesOnMouseOver
        {
            get => _showIndicatorsValueOnMouseOver;
            set
            {
                _showIndicatorsValueOnMouseOver = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Returns localized text looked up by a resource id other than the storage key. That text
        /// is what appears wherever this object is shown as a string.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879447027);

        /// <summary>
        /// Kept for older callers and hidden from the grid. It reads and writes the Color of
        /// whatever pen GridPen currently holds, so a write changes that shared pen directly and
        /// does not call OnChangeProperty through the GridPen setter.
        /// </summary>
        [Obsolete]
        [Browsable(false)]
        public Color GridColor
        {
            get => GridPen.Color;
            set => GridPen.Color = value;
        }
    }
}
