/*
 * Holds the user-editable display options for drawing clusters: font and text, base colors and
 * borders, proportional histogram shading, highlighting of the maximum level, six filter slots and
 * a bid/ask imbalance rate. Each public property setter stores its value, clamping some numbers
 * into a range, and then calls OnChangeProperty inherited from Settings, so one assignment gives
 * exactly one notification. The localized category and display-name attributes group the
 * properties for a property grid and look up their labels in SyveFen.Properties.Resources. The two
 * Font objects are derived state: FontSize alone feeds them, and they are kept out of both the
 * grid and JavaScriptSerializer output.
 */
using OBVENO.Common.Localization;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace SyveFen
{
    /// <summary>
    /// The class label is a plain literal, while each member label is a resource key passed to the
    /// localized attributes. The keys are looked up exactly as written, odd spellings included, so
    /// a key is renamed only together with its resource entry.
    /// </summary>
    [DisplayName("Cluster Settings")]
    public class ClusterSettings : Settings
    {
        /// <summary>
        /// Only Caption is set here, and every other option starts from its field initializer.
        /// Caption is a literal rather than a resource lookup, so it does not change with the UI
        /// language.
        /// </summary>
        public ClusterSettings()
        {
            Caption = "Clusters";
        }

        #region Font

        /// <summary>
        /// Browsable(false) hides this from a property grid and ScriptIgnore makes
        /// JavaScriptSerializer skip it. It is assigned only inside the FontSize setter, so it
        /// stays null until FontSize is set through the property. The initializer of _fontSize does
        /// not run that setter.
        /// </summary>
        [Browsable(false)]
        [ScriptIgnore]
        public Font ClustersFont { get; private set; }
       
        /// <summary>
        /// Built in the same setter and from the same size as ClustersFont, only with
        /// FontStyle.Bold, so after any FontSize assignment the regular and bold fonts always have
        /// equal sizes.
        /// </summary>
        [Browsable(false)]
        [ScriptIgnore]
        public Font ClustersBoldFont { get; private set; }

        /// <summary>
        /// This is the only persisted source for the two fonts. Any path that restores settings
        /// must assign it through the property, not the field, or ClustersFont and ClustersBoldFont
        /// are not rebuilt.
        /// </summary>
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Font1")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FontSize")]
        public double FontSize
        {
            get { return _fontSize; }
            set
            {
                // The field is stored before the fonts are built. The Font constructor throws
                // ArgumentException for a size of zero or less, so an input like 0 leaves
                // _fontSize at 0 with the previous fonts still in place, and OnChangeProperty is
                // never reached.
                _fontSize = value;
                // The double is narrowed to float for the em-size, GraphicsUnit.Point makes that
                // size count in points, and 204 is passed through as the gdiCharSet argument. For
                // example, FontSize = 9 gives a 9-point regular Arial.
                ClustersFont = new Font("Arial", (float)FontSize, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 204);
                ClustersBoldFont = new Font("Arial", (float)FontSize, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, 204);
                // The notification comes after both fonts have been replaced, so a handler reading
                // them sees a matching pair.
                OnChangeProperty();
            }
        }

        /// <summary>
        /// A default of 9 written straight to the field. It bypasses the setter, which is why the
        /// fonts start out null.
        /// </summary>
        private double _fontSize = 9;

        /// <summary>
        /// Color here is System.Windows.Media.Color through the alias at the top of the file, not
        /// System.Drawing.Color, even though the fonts come from System.Drawing. The default is
        /// Colors.White.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Font1")]
        public Color Foreground
        {
            get { return _foreground; }
            set
            {
                _foreground = value;
                OnChangeProperty();
            }
        }

        private Color _foreground = Colors.White;

        /// <summary>
        /// A plain flag with no link to FontSize. Setting it does not rebuild the fonts, and it
        /// defaults to true.
        /// </summary>
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Font1")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "AutoFontSize")]
        public bool AutoSize
        {
            get { return _autoSize; }
            set
            {
                _autoSize = value;
                OnChangeProperty();
            }
        }

        private bool _autoSize = true;

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Font1")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowText")]
        public bool Showtext
        {
            get { return _showText; }
            set
            {
                _showText = value;
                OnChangeProperty();
            }
        }

        private bool _showText = true;

        /// <summary>
        /// A plain flag, defaulting to true. Nothing in this class truncates any text itself.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Cuttoolongtext")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Font1")]
        public bool CutLongText
        {
            get { return _cutLongText; }
            set
            {
                _cutLongText = value;
                OnChangeProperty();
            }
        }

        private bool _cutLongText = true;

        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Widthtoshowtext")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Font1")]
        public int MinimumClusterWidthToShowText
        {
            get { return _minclusterwidth; }
            set
            {
                // Values below 10 are raised to 10, so 4 is stored as 10 and 25 stays 25. The
                // default of 10 is also the lowest value the setter can store.
                _minclusterwidth = Math.Max(value, 10);
                OnChangeProperty();
            }
        }

        private int _minclusterwidth = 10;
        #endregion

        #region Filter 1

        /// <summary>
        /// Defaults to false, because the field has no initializer.
        /// </summary>
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "ProportionSettings2")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "UseProportion")]
        public bool ProportionalHistogram
        {
            get
            {
                return _proportionalHist;
            }
            set
            {
                _proportionalHist = value;
                OnChangeProperty();
            }
        }

        private bool _proportionalHist;

        /// <summary>
        /// A public field rather than a property. A property grid, which lists only properties,
        /// does not show it, and assigning it calls no OnChangeProperty. JavaScriptSerializer still
        /// reads and writes public fields.
        /// </summary>
        public bool UseGradient;

        /// <summary>
        /// Defaults to false. It is stored independently of ProportionalHistogram, and neither
        /// setter changes the other.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Proportionbyallbars")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "ProportionSettings2")]
        public bool ProportionByAllBars
        {
            get
            {
                return _proportionByAllBars;
            }
            set
            {
                _proportionByAllBars = value;
                OnChangeProperty();
            }
        }

        private bool _proportionByAllBars;

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "ProportionSettings2")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ProportoinGradientRate")]
        public int GradientRate
        {
            get { return _gradientRate; }
            set
            {
                // Clamped into the range 1 to 100: 150 becomes 100, 0 and -5 become 1, and 40
                // stays 40. The default of 100 is the upper bound.
                _gradientRate = Math.Max(1, Math.Min(value, 100));
                OnChangeProperty();
            }
        }

        private int _gradientRate = 100;

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "ProportionSettings2")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Customproportionhistogramvolume")]
        [LocalizedDescription(typeof(SyveFen.Properties.Resources), "Customproportionhistogramvolumedesc")]
        public int CustomproportionVolume
        {
            get {
                return _customproportionVolume;               
            }
            set {
                // Negative input is raised to 0, so -20 is stored as 0. There is no upper bound,
                // and the default is 0, because the field has no initializer.
                _customproportionVolume = Math.Max(0, value);
                OnChangeProperty();
            }
        }

        private int _customproportionVolume;

        /// <summary>
        /// The main color for volume, defaulting to Colors.Gray. Bid defaults to red and Ask to
        /// green in the fields below.
        /// </summary>
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "MainColor")]
        public Color Volumes
        {
            get { return _volumes; }
            set
            {
                _volumes = value;
                OnChangeProperty();
            }
        }

        private Color _volumes = Colors.Gray;

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BidsColor")]
        public Color Bid
        {
            get { return _bid; }
            set
            {
                _bid = value;
                OnChangeProperty();
            }
        }

        private Color _bid = Colors.Red;

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Backgroundofclusters")]
        public Color ClusterBG
        {
            get { return _background; }
            set
            {
                _background = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// An explicit ARGB value with alpha 255, so the default background is fully opaque.
        /// </summary>
        private Color _background = Color.FromArgb(255, 0, 20, 50);

        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "AsksColor")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public Color Ask
        {
            get { return _ask; }
            set
            {
                _ask = value;
                OnChangeProperty();
            }
        }

        private Color _ask = Colors.Green;

        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Borderwidth")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public int ClusterBorderWidth
        {
            get
            {
                return _clusterBorderWidth;
            }
            set
            {
                // Raised to at least 1, so 0 or -3 are stored as 1. A border cannot be set to zero
                // width through this property, unlike MaxVolSelectionWidth, which allows 0.
                _clusterBorderWidth = Math.Max(1, value);
                OnChangeProperty();
            }
        }

        private int _clusterBorderWidth = 1;

        /// <summary>
        /// Defaults to false, because the field has no initializer.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bordercolorbydirection")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public bool BorderColorByDirection
        {
            get
            {
                return _borderColorByDirection;
            }
            set
            {
                _borderColorByDirection = value;
                OnChangeProperty();
            }
        }

        private bool _borderColorByDirection;

        /// <summary>
        /// Defaults to false, while ShowDirectionMarker below defaults to true.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowValueArea")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public bool ShowValueArea
        {
            get { return _showValueArea; }
            set
            {
                _showValueArea = value;
                OnChangeProperty();
            }
        }

        private bool _showValueArea;

        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowDirectionMarker")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public bool ShowDirectionMarker
        {
            get { return _showDirectionMarker; }
            set
            {
                _showDirectionMarker = value;
                OnChangeProperty();
            }
        }

        private bool _showDirectionMarker = true;

        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "DirectionMakerWidth")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public int DirectionMakerWidth
        {
            get { return _directionMakerWidth; }
            set
            {
                // Stored as given, with no clamping, so negative widths are kept. The field has no
                // initializer, so the default width is 0 even though ShowDirectionMarker defaults
                // to true.
                _directionMakerWidth = value;
                OnChangeProperty();
            }
        }

        private int _directionMakerWidth;

        #region BorderType

        /// <summary>
        /// Three members. Body is first, with the value 0, so it is the default for any field of
        /// this type without an initializer.
        /// </summary>
        public enum ClusterBorderType
        {
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Body")]
            Body,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Candle")]
            Candle,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "None")]
            None
        }

        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BorderType")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Main0")]
        public ClusterBorderType BorderType
        {
            get { return _borderType; }
            set
            {
                _borderType = value;
                OnChangeProperty();
            }

        }


        /// <summary>
        /// No initializer, so the default border type is Body.
        /// </summary>
        private ClusterBorderType _borderType;

        #endregion

        #endregion

        #region MaxVolSelection

        /// <summary>
        /// Seven members. Volume is first, so _maxVolType starts as Volume.
        /// </summary>
        public enum MaxVolSelectionType
        {
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
            Volume,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Trades")]
            Trades,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
            Bid,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
            Ask,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "NegativeDelta")]
            NegativeDelta,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "PositiveDelta")]
            PositiveDelta,
            [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Time")]
            Time
        }

        private MaxVolSelectionType _maxVolType;

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "MaxVolSelection3")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "MaximumVolumeType")]
        public MaxVolSelectionType MaxVolType
        {
            get { return _maxVolType; }
            set
            {
                _maxVolType = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// The default is the explicit opaque ARGB value in _maxVolColor below.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "MaximumVolumeColor")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "MaxVolSelection3")]
        public Color MaxVolColor
        {
            get { return _maxVolColor; }
            set
            {
                _maxVolColor = value;
                OnChangeProperty();
            }
        }

        private Color _maxVolColor = Color.FromArgb(255, 209, 210, 212);

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "MaxVolSelection3")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "MaximumVolumeSelectionWidth")]
        public int MaxVolSelectionWidth
        {
            get { return _maxVolSelectionWidth; }
            set
            {
                // Negative input is raised to 0, for example -3 to 0. Unlike the border width, 0
                // is allowed here, and the default is 1.
                _maxVolSelectionWidth = Math.Max(value, 0);
                OnChangeProperty();
            }
        }

        private int _maxVolSelectionWidth = 1;

        /// <summary>
        /// Defaults to true. This flag does not touch ClustersBoldFont, which is built regardless
        /// of this setting.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BoldText")]
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "MaxVolSelection3")]
        public bool MaxLevelBold
        {
            get { return _maxLevelIsBold; }
            set
            {
                _maxLevelIsBold = value;
                OnChangeProperty();
            }
        }

        private bool _maxLevelIsBold = true;

        #endregion

        #region Filter1_4

        /// <summary>
        /// Each of the six filter slots repeats the same four properties: type, threshold value,
        /// background and text color. Each has its own fields and its own resource category.
        /// </summary>
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter1_4")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FilterType")]
        public EjectoinClusterType Type1
        {
            get { return _type1; }
            set
            {
                _type1 = value;
                OnChangeProperty();
            }
        }
        /// <summary>
        /// The threshold is stored as given, with no clamping, so negative values are kept. Every
        /// slot's value starts at 0.
        /// </summary>
        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter1_4")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Value")]
        public int Filter1
        {
            get { return _filter1; }
            set
            {
                _filter1 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter1_4")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
        public Color BackGround1
        {
            get { return _backGround1; }
            set
            {
                _backGround1 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter1_4")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        public Color ForeGround1
        {
            get { return _foreGround1; }
            set
            {
                _foreGround1 = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Slot 1 defaults to Volume, with red background and black text.
        /// </summary>
        private EjectoinClusterType _type1 = EjectoinClusterType.Volume;
        private int _filter1;
        private Color _backGround1 = Colors.Red;
        private Color _foreGround1 = Colors.Black;
        #endregion

        #region Filter2_5

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter2_5")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FilterType")]
        public EjectoinClusterType Type2
        {
            get { return _type2; }
            set
            {
                _type2 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter2_5")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Value")]
        public int Filter2
        {
            get { return _filter2; }
            set
            {
                _filter2 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter2_5")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
        public Color BackGround2
        {
            get { return _backGround2; }
            set
            {
                _backGround2 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter2_5")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        public Color ForeGround2
        {
            get { return _foreGround2; }
            set
            {
                _foreGround2 = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Slot 2 defaults to Trades, with light-blue background and black text.
        /// </summary>
        private EjectoinClusterType _type2 = EjectoinClusterType.Trades;
        private int _filter2;
        private Color _backGround2 = Colors.LightBlue;
        private Color _foreGround2 = Colors.Black;
        #endregion

        #region Filter3_6

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter3_6")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FilterType")]
        public EjectoinClusterType Type3
        {
            get { return _type3; }
            set
            {
                _type3 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter3_6")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Value")]
        public int Filter3
        {
            get { return _filter3; }
            set
            {
                _filter3 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter3_6")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
        public Color BackGround3
        {
            get { return _backGround3; }
            set
            {
                _backGround3 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter3_6")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        public Color ForeGround3
        {
            get { return _foreGround3; }
            set
            {
                _foreGround3 = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Slot 3 defaults to Ask, with orange background and black text.
        /// </summary>
        private EjectoinClusterType _type3 = EjectoinClusterType.Ask;
        private int _filter3;
        private Color _backGround3 = Colors.Orange;
        private Color _foreGround3 = Colors.Black;
        #endregion

        #region Filter4_7

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter4_7")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FilterType")]
        public EjectoinClusterType Type4
        {
            get { return _type4; }
            set
            {
                _type4 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter4_7")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Value")]
        public int Filter4
        {
            get { return _filter4; }
            set
            {
                _filter4 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter4_7")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
        public Color BackGround4
        {
            get { return _backGround4; }
            set
            {
                _backGround4 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter4_7")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        public Color ForeGround4
        {
            get { return _foreGround4; }
            set
            {
                _foreGround4 = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// No initializer, so slot 4's type starts at the zero value of EjectoinClusterType. Its
        /// background is lime.
        /// </summary>
        private EjectoinClusterType _type4;
        private int _filter4;
        private Color _backGround4 = Colors.Lime;
        private Color _foreGround4 = Colors.Black;
        #endregion

        #region Filter5_8

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter5_8")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FilterType")]
        public EjectoinClusterType Type5
        {
            get { return _type5; }
            set
            {
                _type5 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter5_8")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Value")]
        public int Filter5
        {
            get { return _filter5; }
            set
            {
                _filter5 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter5_8")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
        public Color BackGround5
        {
            get { return _backGround5; }
            set
            {
                _backGround5 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter5_8")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        public Color ForeGround5
        {
            get { return _foreGround5; }
            set
            {
                _foreGround5 = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Like slot 4, the type starts at the enum's zero value. The background is sky blue.
        /// </summary>
        private EjectoinClusterType _type5;
        private int _filter5;
        private Color _backGround5 = Colors.SkyBlue;
        private Color _foreGround5 = Colors.Black;
        #endregion

        #region Filter6_9

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter6_9")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FilterType")]
        public EjectoinClusterType Type6
        {
            get { return _type6; }
            set
            {
                _type6 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter6_9")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Value")]
        public int Filter6
        {
            get { return _filter6; }
            set
            {
                _filter6 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter6_9")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
        public Color BackGround6
        {
            get { return _backGround6; }
            set
            {
                _backGround6 = value;
                OnChangeProperty();
            }
        }

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "Filter6_9")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextColor")]
        public Color ForeGround6
        {
            get { return _foreGround6; }
            set
            {
                _foreGround6 = value;
                OnChangeProperty();
            }
        }

        /// <summary>
        /// Slot 6 shares Ask as its default type with slot 3 but uses a yellow background.
        /// </summary>
        private EjectoinClusterType _type6 = EjectoinClusterType.Ask;
        private int _filter6;
        private Color _backGround6 = Colors.Yellow;
        private Color _foreGround6 = Colors.Black;
        #endregion

        #region Imbalance

        [LocalizedCategory(typeof(SyveFen.Properties.Resources), "BidAskImbalancesettings")]
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ImbalanceRate")]
        public int ImbalanceRate
        {
            get { return _imbalanceRate; }
            set
            {
                // Stored without clamping, so zero or negative values are kept exactly as given.
                // The default is 150, from the field initializer.
                _imbalanceRate = value;
                OnChangeProperty();
            }
        }

        private int _imbalanceRate = 150;

        #endregion
    }
}
