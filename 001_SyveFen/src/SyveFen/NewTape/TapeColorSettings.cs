/*
 * Holds a tape display's settings: which columns show, how wide they are, the colors, the font
 * size and two timing intervals. Each is a property whose attributes group and order it in a
 * property grid. Every setter that accepts a value stores it and then calls the base class's
 * OnChangeProperty, and some setters clamp or reject input first. SetSettings copies all values
 * from another instance. SetStartingState and ResetDefault pass it an instance deserialized from
 * JSON in settings storage, and SetAsDefault writes this instance back as JSON. GetTruthTotalWidth
 * sums the widths of the shown columns, and GetTotalWidth adds a fixed margin to that sum.
 */
namespace SyveFen.NewTape
{
    using OBVENO.Common;
    using OBVENO.Common.Localization;
    using OBVENO.Common.Logging;
    using SyveFen;
    using SyveFen.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Media;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// DisplayName gives the class a fixed caption, while every member below takes its caption and
    /// category from Resources by key.
    /// </summary>
    [DisplayName("Color Settings")]
    public class TapeColorSettings : SyveFen.Settings
    {
        /// <summary>
        /// Backing fields for the properties below; their initializers are the values a newly
        /// constructed instance shows until a setter or SetSettings replaces them.
        /// </summary>
        private Color _aboveAskBelowBelowBidColor = Colors.MidnightBlue;

        /// <summary>
        /// Opaque (alpha 255) gray with each channel at 42, darker than the Gray default used for
        /// header text.
        /// </summary>
        private Color _headerColor = Color.FromArgb(byte.MaxValue, 42, 42, 42);

        private Color _headerTextColor = Colors.Gray;

        private Color _buyColor = Colors.Lime;

        private Color _sellColor = Colors.Red;

        private Color _betweenColor = Colors.Gray;

        private Color _backGroundColor = Colors.Black;

        /// <summary>
        /// Opaque gray at 20 per channel, a little lighter than the Black main background; exposed
        /// as BackGround2.
        /// </summary>
        private Color _backGroundColor2 = Color.FromArgb(byte.MaxValue, 20, 20, 20);

        private Color _speedColor = Colors.CornflowerBlue;

        /// <summary>
        /// The FontSize setter refuses values of zero or below, so this initializer supplies the
        /// starting size and it stays positive unless written here directly.
        /// </summary>
        private double _fontSize = 9;

        /// <summary>
        /// Bool fields without an initializer start false, so the MM column, millisecond display
        /// and ShowLevelI are off in a new instance; _priceDigits likewise starts at 0.
        /// </summary>
        private bool _showMM;

        private int _rowHeight = 15;

        private int _priceDigits;

        private bool _showTime = true;

        private bool _showPrice = true;

        private bool _showUpDown = true;

        private bool _showVolume = true;

        private bool _showBidAskPrice = true;

        private bool _showIcebergs = true;

        private bool _showAverage = true;

        private bool _showBuySell = true;

        /// <summary>
        /// Width fields read by GetTruthTotalWidth; _priceWidth is also counted twice more there
        /// when the bid/ask price column is shown.
        /// </summary>
        private int _timeWidth = 60;

        private int _priceWidth = 60;

        private int _mmWidth = 40;

        private int _upDownWidth = 30;

        private int _volumeWidth = 40;

        private int _bidAskWidth = 60;

        private int _icebergsWidth = 40;

        private int _averageWidth = 40;

        private bool _showSpeed = true;

        /// <summary>
        /// When the speed column is shown, GetTotalWidth adds a further 5 on top of this width.
        /// </summary>
        private int _speedWidth = 8;

        /// <summary>
        /// The SpeedInterval setter keeps this at 1 or more, but SetSettings writes it directly.
        /// </summary>
        private int _speedInterval = 5000;

        /// <summary>
        /// The BuySellInterval setter keeps this at 1 or more, but SetSettings writes it directly.
        /// </summary>
        private int _buySellInterval = 20;

        private bool _showmillisecinds;

        private int _buySellWidth = 16;

        private bool _showLevelI;

        /// <summary>
        /// A public field, not a property, so changing it or its contents runs no setter and does
        /// not call OnChangeProperty.
        /// </summary>
        public List<string> DisabledMarkets = new List<string>();

        /// <summary>
        /// Backing field for FShowBidAskSizesColumn; when true, GetTruthTotalWidth adds
        /// EBidAskColumnWidth.
        /// </summary>
        private bool _showBidAskSizes = true;

        /// <summary>
        /// Nothing to set up: every default comes from the field initializers.
        /// </summary>
        public TapeColorSettings()
        {
        }

        /// <summary>
        /// Copies every setting from settings into this instance. Some lines write backing fields
        /// directly and skip the matching setter, which means no OnChangeProperty call and no
        /// clamp. The rest go through properties, so each calls OnChangeProperty and applies its
        /// rule; a source RowsHeight of -4 would become 0 here.
        /// </summary>
        public void SetSettings(TapeColorSettings settings)
        {
            // Null is rejected before anything is assigned, so this instance is left unchanged.
            if (settings == null)
            {
                throw new ArgumentNullException(ResourceStrings.LookupString(-1879457902));
            }
            // Written straight to the field, bypassing the IbuySellWidth setter and its
            // OnChangeProperty call.
            _buySellWidth = settings.IbuySellWidth;
            // Skips the BuySellInterval setter's floor of 1, so a source value of 0 would be
            // stored as 0.
            _buySellInterval = settings.BuySellInterval;
            IshowBuySell = settings.IshowBuySell;
            _showSpeed = settings.HShowSpeedColumn;
            _speedWidth = settings.HSpeedColumnWidth;
            _speedColor = settings.SpeedColor;
            // Skips the SpeedInterval floor of 1 in the same way.
            _speedInterval = settings.SpeedInterval;
            _timeWidth = settings.ATimeColumnWidth;
            // From here most values go through property setters, each calling OnChangeProperty
            // once, so a single SetSettings call produces a run of change calls.
            BPriceColumnWidth = settings.BPriceColumnWidth;
            CUpDownColumnWidth = settings.CUpDownColumnWidth;
            DVolumeColumnWidth = settings.DVolumeColumnWidth;
            EBidAskColumnWidth = settings.EBidAskColumnWidth;
            FIcebergsColumnWidth = settings.FIcebergsColumnWidth;
            GAverageColumnWidth = settings.GAverageColumnWidth;
            G1MMColumnWidth = settings.G1MMColumnWidth;
            H1ShowMMColumn = settings.H1ShowMMColumn;
            PriceDigits = settings.PriceDigits;
            ShowMilliseconds = settings.ShowMilliseconds;
            ShowLevelI = settings.ShowLevelI;
            EShowBidAskPriceColumn = settings.EShowBidAskPriceColumn;
            FShowBidAskSizesColumn = settings.FShowBidAskSizesColumn;
            GShowIcebergsColumn = settings.GShowIcebergsColumn;
            HShowAverageColumn = settings.HShowAverageColumn;
            // Time and price visibility are written to their fields, so neither one calls
            // OnChangeProperty.
            _showTime = settings.AShowTimeColumn;
            _showPrice = settings.BShowPriceColumn;
            CShowUpDownColumn = settings.CShowUpDownColumn;
            DShowVolumeColumn = settings.DShowVolumeColumn;
            AboveAskBelowBid = settings.AboveAskBelowBid;
            HeaderColor = settings.HeaderColor;
            HeaderTextColor = settings.HeaderTextColor;
            // Goes through the setter, which clamps negative heights to 0.
            RowsHeight = settings.RowsHeight;
            BackGround = settings.BackGround;
            BackGround2 = settings.BackGround2;
            BuyColor = settings.BuyColor;
            SellColor = settings.SellColor;
            BetweenColor = settings.BetweenColor;
            // The FontSize setter ignores values of zero or below, so such a source value leaves
            // this instance's current size in place.
            FontSize = settings.FontSize;
            // Reference assignment: afterwards both instances hold the same list object, so adding
            // or removing an item through one is seen through the other.
            DisabledMarkets = settings.DisabledMarkets;
        }

        /// <summary>
        /// Loads this type's JSON from settings storage under the same key that SetAsDefault writes
        /// and applies it through SetSettings.
        /// </summary>
        public void SetStartingState()
        {
            string value;
            TapeColorSettings startingState;
            try
            {
                value = SettingsStorage.Load(ResourceStrings.LookupString(-1879457913), string.Empty);
                startingState = JSONHelper.Deserialize<TapeColorSettings>(value);
                // When Deserialize returns null, no setting changes.
                if (startingState != null)
                {
                    SetSettings(startingState);
                }
            }
            catch (Exception e)
            {
                // A failure in loading, parsing or applying is logged at debug level and
                // swallowed, so the caller sees no exception and keeps the values already in
                // place.
                LoggerHelper.LogDebug(this, e.Message);
            }
        }

        /// <summary>
        /// Serializes the whole instance to JSON and stores it under the key SetStartingState
        /// reads, so later SetStartingState calls pick these values up.
        /// </summary>
        public override void SetAsDefault()
        {
            string strSettings;
            try
            {
                strSettings = JSONHelper.Serialize(this);
                SettingsStorage.Save(ResourceStrings.LookupString(-1879457913), string.Empty, strSettings);
            }
            catch (Exception e)
            {
                // Serialization or storage errors are only logged at debug level, so the caller
                // has no signal that nothing was saved.
                LoggerHelper.LogDebug(this, e.Message);
            }
        }

        /// <summary>
        /// Same load-and-apply steps as SetStartingState, but under a different storage key from
        /// the one SetAsDefault writes, so saving through SetAsDefault does not change what this
        /// restores.
        /// </summary>
        public override void ResetDefault()
        {
            string value;
            TapeColorSettings startingState;
            try
            {
                value = SettingsStorage.Load(ResourceStrings.LookupString(-1879457937), string.Empty);
                startingState = JSONHelper.Deserialize<TapeColorSettings>(value);
                if (startingState != null)
                {
                    SetSettings(startingState);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed exactly as in SetStartingState.
                LoggerHelper.LogDebug(this, e.Message);
            }
        }

        /// <summary>
        /// PropertyOrder sets the position within the entry's LocalizedCategory, and the numbering
        /// starts again at 1 in each category.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [PropertyOrder(1)]
        [LocalizedDisplayName(typeof(Resources), "ShowTimeColumn")]
        public bool AShowTimeColumn
        {
            get
            {
                return _showTime;
            }
            set
            {
                // Each setter stores the value before calling OnChangeProperty, so code reached
                // from that call already sees the new value.
                _showTime = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(2)]
        [LocalizedDisplayName(typeof(Resources), "ShowPriceColumn")]
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        public bool BShowPriceColumn
        {
            get
            {
                return _showPrice;
            }
            set
            {
                _showPrice = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [PropertyOrder(3)]
        [LocalizedDisplayName(typeof(Resources), "ShowUpDownTickColumn")]
        public bool CShowUpDownColumn
        {
            get
            {
                return _showUpDown;
            }
            set
            {
                _showUpDown = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [PropertyOrder(4)]
        [LocalizedDisplayName(typeof(Resources), "ShowVolumeColumn")]
        public bool DShowVolumeColumn
        {
            get
            {
                return _showVolume;
            }
            set
            {
                _showVolume = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(5)]
        [LocalizedDisplayName(typeof(Resources), "ShowBidAskPriceColumn")]
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        public bool EShowBidAskPriceColumn
        {
            get
            {
                return _showBidAskPrice;
            }
            set
            {
                _showBidAskPrice = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(6)]
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [LocalizedDisplayName(typeof(Resources), "ShowBidAskSizesColumn")]
        public bool FShowBidAskSizesColumn
        {
            get
            {
                return _showBidAskSizes;
            }
            set
            {
                _showBidAskSizes = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(7)]
        [LocalizedDisplayName(typeof(Resources), "ShowIcebergsColumn")]
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        public bool GShowIcebergsColumn
        {
            get
            {
                return _showIcebergs;
            }
            set
            {
                _showIcebergs = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [LocalizedDisplayName(typeof(Resources), "ShowAverageColumn")]
        [PropertyOrder(8)]
        public bool HShowAverageColumn
        {
            get
            {
                return _showAverage;
            }
            set
            {
                _showAverage = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Off by default; when on, GetTruthTotalWidth adds G1MMColumnWidth.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [PropertyOrder(9)]
        [LocalizedDisplayName(typeof(Resources), "ShowMMColumn")]
        public bool H1ShowMMColumn
        {
            get
            {
                return _showMM;
            }
            set
            {
                _showMM = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        [PropertyOrder(10)]
        [LocalizedDisplayName(typeof(Resources), "ShowSpeedColumn")]
        public bool HShowSpeedColumn
        {
            get
            {
                return _showSpeed;
            }
            set
            {
                _showSpeed = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(11)]
        [LocalizedDisplayName(typeof(Resources), "ShowBuySellIndicator")]
        [LocalizedCategory(typeof(Resources), "TapeColumns")]
        public bool IshowBuySell
        {
            get
            {
                return _showBuySell;
            }
            set
            {
                _showBuySell = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Width setters accept any int, including zero and negatives, with no clamp; the values go
        /// straight into GetTruthTotalWidth.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "TimeColumnWidth")]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        [PropertyOrder(1)]
        public int ATimeColumnWidth
        {
            get
            {
                return _timeWidth;
            }
            set
            {
                _timeWidth = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "PriceColumnWidth")]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        [PropertyOrder(2)]
        public int BPriceColumnWidth
        {
            get
            {
                return _priceWidth;
            }
            set
            {
                _priceWidth = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(3)]
        [LocalizedDisplayName(typeof(Resources), "UpDownColWidth")]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        public int CUpDownColumnWidth
        {
            get
            {
                return _upDownWidth;
            }
            set
            {
                _upDownWidth = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "VolumeColumnWidth")]
        [PropertyOrder(4)]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        public int DVolumeColumnWidth
        {
            get
            {
                return _volumeWidth;
            }
            set
            {
                _volumeWidth = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// GetTruthTotalWidth counts this width under the bid/ask sizes flag, not under the bid/ask
        /// price flag.
        /// </summary>
        [PropertyOrder(5)]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        [LocalizedDisplayName(typeof(Resources), "BidAskColWidth")]
        public int EBidAskColumnWidth
        {
            get
            {
                return _bidAskWidth;
            }
            set
            {
                _bidAskWidth = value;
                OnChangeProperty();
            }
        }

        [PropertyOrder(6)]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        [LocalizedDisplayName(typeof(Resources), "IceColWidth")]
        public int FIcebergsColumnWidth
        {
            get
            {
                return _icebergsWidth;
            }
            set
            {
                _icebergsWidth = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "AvgColWidth")]
        [PropertyOrder(7)]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        public int GAverageColumnWidth
        {
            get
            {
                return _averageWidth;
            }
            set
            {
                _averageWidth = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        [PropertyOrder(8)]
        [LocalizedDisplayName(typeof(Resources), "MMColWidth")]
        public int G1MMColumnWidth
        {
            get
            {
                return _mmWidth;
            }
            set
            {
                _mmWidth = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        [LocalizedDisplayName(typeof(Resources), "SpeedColumnWidth")]
        [PropertyOrder(9)]
        public int HSpeedColumnWidth
        {
            get
            {
                return _speedWidth;
            }
            set
            {
                _speedWidth = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "BuySellWidth")]
        [PropertyOrder(10)]
        [LocalizedCategory(typeof(Resources), "ColumsWidth")]
        public int IbuySellWidth
        {
            get
            {
                return _buySellWidth;
            }
            set
            {
                _buySellWidth = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Color is the System.Windows.Media struct, so each assignment replaces the whole ARGB
        /// value, and no channel is checked.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "TapeColors")]
        [LocalizedDisplayName(typeof(Resources), "SpeedColor")]
        public Color SpeedColor
        {
            get
            {
                return _speedColor;
            }
            set
            {
                _speedColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "HeaderColor")]
        [LocalizedCategory(typeof(Resources), "TapeColors")]
        public Color HeaderColor
        {
            get
            {
                return _headerColor;
            }
            set
            {
                _headerColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColors")]
        [LocalizedDisplayName(typeof(Resources), "HeaderTextColor")]
        public Color HeaderTextColor
        {
            get
            {
                return _headerTextColor;
            }
            set
            {
                _headerTextColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "AboveAskandBelowBid")]
        [LocalizedCategory(typeof(Resources), "TapeColors")]
        public Color AboveAskBelowBid
        {
            get
            {
                return _aboveAskBelowBelowBidColor;
            }
            set
            {
                _aboveAskBelowBelowBidColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "BackGround")]
        [LocalizedCategory(typeof(Resources), "TapeColors")]
        public Color BackGround
        {
            get
            {
                return _backGroundColor;
            }
            set
            {
                _backGroundColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "AlternativeBackGroundColor")]
        [LocalizedCategory(typeof(Resources), "TapeColors")]
        public Color BackGround2
        {
            get
            {
                return _backGroundColor2;
            }
            set
            {
                _backGroundColor2 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColors")]
        [LocalizedDisplayName(typeof(Resources), "BuyColor")]
        public Color BuyColor
        {
            get
            {
                return _buyColor;
            }
            set
            {
                _buyColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeColors")]
        [LocalizedDisplayName(typeof(Resources), "SellColor")]
        public Color SellColor
        {
            get
            {
                return _sellColor;
            }
            set
            {
                _sellColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Betweencolor")]
        [LocalizedCategory(typeof(Resources), "TapeColors")]
        public Color BetweenColor
        {
            get
            {
                return _betweenColor;
            }
            set
            {
                _betweenColor = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeFont")]
        [LocalizedDisplayName(typeof(Resources), "FontSize")]
        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                // Zero, negatives and NaN fail this test and are dropped without calling
                // OnChangeProperty; setting 0 on a new instance leaves 9.
                if (value > 0d)
                {
                    _fontSize = value;
                    OnChangeProperty();
                }
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeOtherParameters")]
        [LocalizedDisplayName(typeof(Resources), "PriceDigits")]
        public int PriceDigits
        {
            get
            {
                return _priceDigits;
            }
            set
            {
                // Negatives become 0 (for example -2 becomes 0); OnChangeProperty runs even when
                // the clamp leaves the stored value unchanged.
                _priceDigits = Math.Max(0, value);
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ShowMilliseconds")]
        [LocalizedCategory(typeof(Resources), "TapeOtherParameters")]
        public bool ShowMilliseconds
        {
            get
            {
                return _showmillisecinds;
            }
            set
            {
                _showmillisecinds = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeOtherParameters")]
        [LocalizedDisplayName(typeof(Resources), "RowsHeight")]
        public int RowsHeight
        {
            get
            {
                return _rowHeight;
            }
            set
            {
                // Same clamp as PriceDigits; a height of 0 is allowed.
                _rowHeight = Math.Max(0, value);
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(Resources), "TapeOtherParameters")]
        [LocalizedDisplayName(typeof(Resources), "ShowPrevL1Data")]
        public bool ShowLevelI
        {
            get
            {
                return _showLevelI;
            }
            set
            {
                _showLevelI = value;
                OnChangeProperty();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "SpeedInterval")]
        [LocalizedDescription(typeof(Resources), "InMilliseconds")]
        [LocalizedCategory(typeof(Resources), "TapeOtherParameters")]
        public int SpeedInterval
        {
            get
            {
                return _speedInterval;
            }
            set
            {
                // Floor of 1, so 0 or -100 stores 1.
                _speedInterval = Math.Max(1, value);
                OnChangeProperty();
            }
        }

        [LocalizedDescription(typeof(Resources), "InSeconds")]
        [LocalizedCategory(typeof(Resources), "TapeOtherParameters")]
        [LocalizedDisplayName(typeof(Resources), "BuySellInterval")]
        public int BuySellInterval
        {
            get
            {
                return _buySellInterval;
            }
            set
            {
                // Same floor of 1 as SpeedInterval; this property's description key is InSeconds,
                // while SpeedInterval's is InMilliseconds.
                _buySellInterval = Math.Max(1, value);
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Sums the widths of the shown columns. With the defaults: time 60 + price 60 + volume 40
        /// + up/down 30 + bid/ask price 2×60 + sizes 60 + icebergs 40 + average 40 + speed 8 +
        /// buy/sell 16 = 474; MM is off, so its 40 is left out.
        /// </summary>
        public int GetTruthTotalWidth()
        {
            int num = 0;
            // Time and price are read through their properties and the rest through fields; the
            // getters return the fields unchanged, so the result is the same.
            if (AShowTimeColumn)
            {
                num += _timeWidth;
            }
            if (BShowPriceColumn)
            {
                num += _priceWidth;
            }
            if (_showVolume)
            {
                num += _volumeWidth;
            }
            if (_showUpDown)
            {
                num += _upDownWidth;
            }
            if (_showBidAskPrice)
            {
                // The bid/ask price column adds twice the price width rather than a width of its
                // own. With price and bid/ask price both shown, raising BPriceColumnWidth by 10
                // raises the total by 30.
                num += 2 * _priceWidth;
            }
            if (_showBidAskSizes)
            {
                num += EBidAskColumnWidth;
            }
            if (_showIcebergs)
            {
                num += _icebergsWidth;
            }
            if (_showAverage)
            {
                num += _averageWidth;
            }
            if (_showSpeed)
            {
                num += _speedWidth;
            }
            if (_showBuySell)
            {
                num += _buySellWidth;
            }
            if (_showMM)
            {
                num += _mmWidth;
            }
            return num;
        }

        public int GetTotalWidth()
        {
            // Adds a fixed 5 when the speed column is shown, so the defaults give 474 + 5 = 479;
            // with speed hidden the result is 474 - 8 = 466.
            return GetTruthTotalWidth() + (_showSpeed ? 5 : 0);
        }
    }


}
