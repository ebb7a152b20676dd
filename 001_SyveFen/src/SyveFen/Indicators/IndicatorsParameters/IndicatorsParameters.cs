using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OBVENO.Common.Localization;
using SyveFen.Chartingg;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
    /// <summary>
    /// Settings object for the liquidity points indicator, which is drawn over price. Its setters
    /// store the value before calling CreateEvent, so whatever CreateEvent triggers sees the new
    /// state.
    /// </summary>
    public sealed class LiquidityPointsSettings : IndicatorSettings
    {
        /// <summary>
        /// Backing value for Filter; outside this class it can be changed only through SetFilter.
        /// </summary>
        private int filter;

        /// <summary>
        /// Colors are stored as System.Drawing.Color, while the property grid works with the
        /// WPF-typed properties below that convert to and from these fields.
        /// </summary>
        public Color BuyColor = Color.Green;
        public Color SellColor = Color.Red;
        public Color NeutralColor = Color.Gray;

        private bool showNeutralVolume = true;
        private int minVolPercent = 5;
        private ObjectType visualType = ObjectType.FilledSquare;
        /// <summary>
        /// Both transparency values are kept in the range 0 to 100 by their setters; the defaults
        /// 70 and 20 already lie in that range.
        /// </summary>
        private int visualObjectsTransparency = 70;
        private int transparency = 20;
        private int minSize = 5;
        private int maxSize = 40;

        /// <summary>
        /// The default window runs from 00:00:00 to 23:59:59, so a new instance spans the whole
        /// day.
        /// </summary>
        private TimeSpan timeFrom = new TimeSpan(0, 0, 0);
        private TimeSpan timeTo = new TimeSpan(23, 59, 59);

        /// <summary>
        /// This settings type switches spread chart support off for itself.
        /// </summary>
        public LiquidityPointsSettings()
        {
            this.IsSupportedSpreadCharts = false;
            // The field already starts at 5, but assigning through the property also runs
            // CreateEvent during construction.
            this.MinVolPercent = 5;
        }

        /// <summary>
        /// The indicator is offered only when AppSession reports offline mode; otherwise the base
        /// class is never consulted.
        /// </summary>
        public override bool IsAvailableForChartBox(ChartCore e)
        {
            if (!AppSession.IsOffline())
                return false;

            return base.IsAvailableForChartBox(e);
        }

        /// <summary>
        /// Builds a new indicator on every call, bound to this same settings instance, and flags
        /// the panel to overlay price.
        /// </summary>
        public override Panel GetPanel(ChartCore e)
        {
            return new Panel() { Indicator = new LiquidityPointsIndicator(e, this), OverlayOnPrice = true };
        }

        [DisplayName("Show Neutral Volume")]
        public bool ShowNeutralVolume
        {
            get
            {
                return this.showNeutralVolume;
            }
            set
            {
                showNeutralVolume = value;
                CreateEvent();
            }
        }

        [DisplayName("Min vol percent")]
        public int MinVolPercent
        {
            get
            {
                return this.minVolPercent;
            }
            set
            {
                minVolPercent = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// The setter is private, so external code has to call SetFilter, which assigns through
        /// this property; unlike the other setters it does not call CreateEvent.
        /// </summary>
        public int Filter
        {
            get
            {
                return this.filter;
            }
            private set
            {
                this.filter = value;
            }
        }

        /// <summary>
        /// The lowercase name is what binds this property; it converts the stored drawing color to
        /// a WPF color on read and back again on write.
        /// </summary>
        [DisplayName("Buy Volume")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public System.Windows.Media.Color buycolor
        {
            get
            {
                return this.BuyColor.To();
            }
            set
            {
                BuyColor = value.To();
                CreateEvent();
            }
        }


        [LocalizedCategory(typeof(Resources), "Colors")]
        [DisplayName("Sell Volume")]
        public System.Windows.Media.Color sellcolor
        {
            get
            {
                return this.SellColor.To();
            }

            set
            {
                SellColor = value.To();
                CreateEvent();
            }
        }

        [DisplayName("Neutral Volume")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public System.Windows.Media.Color neutralcolor
        {
            get
            {
                return this.NeutralColor.To();
            }

            set
            {
                NeutralColor = value.To();
                CreateEvent();
            }
        }

        /// <summary>
        /// The value is clamped rather than rejected.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualObjectsTransparency")]
        public int VisualObjectsTransparency
        {
            get
            {
                return this.visualObjectsTransparency;
            }
            set
            {
                // Clamps to 0..100: for example 150 becomes 100 and -10 becomes 0.
                visualObjectsTransparency = Math.Min(Math.Max(0, value), 100);

                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ClusterSelectionTransparency")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int Transparency
        {
            get
            {
                return this.transparency;
            }
            set
            {
                // Uses the same clamp as VisualObjectsTransparency, so 0..100 always holds.
                transparency = Math.Min(Math.Max(0, value), 100);

                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "MinimumSize")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int MinSize
        {
            get
            {
                return this.minSize;
            }

            // No range check is made here or in MaxSize, so MinSize may end up larger than
            // MaxSize.
            set
            {
                minSize = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "MinimumSize")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int MaxSize
        {
            get
            {
                return this.maxSize;
            }

            set
            {
                maxSize = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public ObjectType VisualType
        {
            get
            {
                return this.visualType;
            }
            set
            {
                visualType = value;
                CreateEvent();
            }
        }

        public override string ToString()
        {
            return "Liquidity Level Settings";
        }

        /// <summary>
        /// PropertyOrder 20 and 30 put TimeFrom ahead of TimeTo in the grid.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "TimeFrom")]
        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        [PropertyOrder(20)]
        public TimeSpan TimeFrom
        {
            get { return this.timeFrom; }
            // No check is made that TimeFrom stays before TimeTo, and neither setter checks
            // against the other.
            set
            {
                this.timeFrom = value;
                CreateEvent();
            }
        }

        [PropertyOrder(30)]
        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        [LocalizedDisplayName(typeof(Resources), "TimeTo")]
        public TimeSpan TimeTo
        {
            get { return this.timeTo; }
            set
            {
                this.timeTo = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// Only public path to Filter, since its setter is private.
        /// </summary>
        public void SetFilter(int e)
        {
            this.Filter = e;
        }

    }


    /// <summary>
    /// Settings for the point and figure style indicator, which gets its own panel rather than
    /// overlaying price. Its Period, Gran, Factor and Multiplier are each kept at 1 or more.
    /// </summary>
    public sealed class MCPNFSettings : IndicatorSettings
    {

        /// <summary>
        /// The alert settings below are plain get and set properties that never call CreateEvent,
        /// unlike the chart settings.
        /// </summary>
        private bool useAlerts = false;
        private string alertFile = "Levels";
        private Color alertBackgroundColor = Color.Black;

        /// <summary>
        /// LineColor and Width are public fields; only LineColor has a wrapper property, the
        /// lineColor property below.
        /// </summary>
        public Color LineColor = Color.Firebrick;
        public int Width = 1;

        /// <summary>
        /// Defaults: period 13, gran 15, factor 1000 and multiplier 3.
        /// </summary>
        private int period = 13;
        private int gran = 15;
        public int factorValue = 1000;
        public int multiplierValue = 3;

        private InputType inputType = InputType.Close;

        public MCPNFSettings()
        {
        }

        public override bool IsAvailableForChartBox(ChartCore e)
        {
            // Available only for FullFunctional or Limited accounts, whatever other state the
            // chart box is in; the permission is read twice.
            return AppSession.GetAccountPermission() == AccountPermission.FullFunctional || AppSession.GetAccountPermission() == AccountPermission.Limited;
        }

        /// <summary>
        /// The indicator gets the chart's candle creator, a fixed name string, this settings object
        /// and the chart.
        /// </summary>
        public override Panel GetPanel(ChartCore e)
        {
            return new Panel()
            {
                Indicator = new PointAndFigureIndicator(e.Data.CandleCreator,  "MCPNF Indicator", this, e),
                OverlayOnPrice = false
            };
        }

        /// <summary>
        /// UseAlerts, AlertFile and AlertBGColor share the Alerts4 category.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "Alerts4")]
        [LocalizedDisplayName(typeof(Resources), "UseAlerts")]
        public bool UseAlerts
        {
            get { return this.useAlerts; }
            // Storing the value does not call CreateEvent.
            set { this.useAlerts = value; }
        }

        [LocalizedDisplayName(typeof(Resources), "AlertFile")]
        [LocalizedCategory(typeof(Resources), "Alerts4")]
        public string AlertFile
        {
            get { return this.alertFile; }
            set { this.alertFile = value; }
        }

        /// <summary>
        /// Converts between the stored drawing color and the WPF color the grid edits.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "BackGround")]
        [LocalizedCategory(typeof(Resources), "Alerts4")]
        public System.Windows.Media.Color AlertBGColor
        {
            get { return this.alertBackgroundColor.To(); }
            set { this.alertBackgroundColor = value.To(); }
        }

        /// <summary>
        /// The lowercase property wraps the public LineColor field and calls CreateEvent after each
        /// change.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "Color")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public System.Windows.Media.Color lineColor
        {
            get { return this.LineColor.To(); }
            set
            {
                LineColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Period")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public int Period
        {
            get
            {
                return this.period;
            }
            set
            {
                // Values under 1 are raised to 1, so 0 or -5 becomes 1; larger values pass through
                // unchanged.
                period = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [DisplayName("Gran")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public int Gran
        {
            get
            {
                return this.gran;
            }
            set
            {
                // The same lower bound applies, so Gran is never 0 or negative.
                gran = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [DisplayName("Kf")]
        public int Factor
        {
            get
            {
                return this.factorValue;
            }
            set
            {
                // Factor and Multiplier are bounded the same way, raising 0 to 1.
                factorValue = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [DisplayName("Mv")]
        public int Multiplier
        {
            get
            {
                return this.multiplierValue;
            }
            set
            {
                multiplierValue = Math.Max(value, 1);
                CreateEvent();
            }
        }

        public override string ToString()
        {
            return "MCPNF Settings";
        }

    }
}
