/*
 * Holds one chart's template as public, mutable fields that start with the defaults set here, so a
 * new instance describes a usable chart before any value is changed. Display switches, cluster and
 * histogram modes and row sizing are single fields. The panel, trading, cluster, DOM and colour
 * settings are each one object created with the template. Each indicator family has its own list
 * of settings, and every list starts empty rather than null.
 */
using System.Collections.Generic;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using OBVENO.Types;
using Color = System.Drawing.Color;

namespace SyveFen
{
    public partial class ChartTemplate
    {
        /// <summary>
        /// A plain string that each new template starts with; no member here reads or checks it.
        /// </summary>
        public string TemplateType = "DefaultChartTemplate";
        /// <summary>
        /// An int rather than a fraction, starting at 1.
        /// </summary>
        public int ChartScale = 1;
        public bool ShowHistogram = true;
        public bool ShowTxtMouse = true;
        public bool VisibleCrossHair = true;
        public bool ScaleByLowerValue;
        public bool ShowDOM;
        public bool ShowValueArea = true;
        /// <summary>
        /// Starts at 5; the int type allows only whole values.
        /// </summary>
        public int ClusterWidth = 5;
        public bool ShowingDigital;
        /// <summary>
        /// Starts as Delta, the same starting value as typeHistogram further down, but the two
        /// fields are separate and changing one leaves the other as it is.
        /// </summary>
        public ClusterType TypeCluster = ClusterType.Delta;
        /// <summary>
        /// Fields with no initializer, such as this enum and the bools above it, start at the
        /// language default: false, or the enum member whose value is zero.
        /// </summary>
        public PaintingMode PaintingMode;
        public bool UseOpacility;
        public bool ShowPoc;
        public bool AlwaysOnTop;
        /// <summary>
        /// Starts at 10; it is a double, so fractional heights can be stored.
        /// </summary>
        public double RowHeight = 10;
        public BarsType BarsType;
        /// <summary>
        /// The list is created with the template, so items can be added at once without a null
        /// check; being a public field, it can still be replaced or set to null later.
        /// </summary>
        public List<PanelSettings> Panels = new List<PanelSettings>();
        public ChartTradingSettings TradingSettings = new ChartTradingSettings();
        /// <summary>
        /// Holds general indicator settings next to the typed lists below; one template can hold
        /// any number of entries in each list, duplicates included.
        /// </summary>
        public List<BaseIndicatorSettings> Indicators = new List<BaseIndicatorSettings>();
        public List<OpenInterestIndicatorSettings> OpenInterests = new List<OpenInterestIndicatorSettings>();
        public List<MultiMarketPowerSettings> MultiMarketPowers = new List<MultiMarketPowerSettings>();
        public List<ExternalChartSettings> ExternalCharts = new List<ExternalChartSettings>();
        public List<MarketProfiliesSettings> PeriodicalHistograms = new List<MarketProfiliesSettings>();
        public List<BBandsSetting> BBands = new List<BBandsSetting>();
        /// <summary>
        /// Starts false; nothing in this class links it to RowHeight.
        /// </summary>
        public bool ChangeHeightmanualy = false;
        public ClusterVisualizationType ClusterVisualizationType = ClusterVisualizationType.BidAskLadder;
        public List<MarketSpreaderSettings> MarketSpreaders = new List<MarketSpreaderSettings>();
        public List<MarketPowerSettings> MarketPowerSettings = new List<MarketPowerSettings>();
        /// <summary>
        /// One object per template, created eagerly like domSettings and colorsettings below, so
        /// they are never shared between instances unless assigned.
        /// </summary>
        public ClusterSettings clusterSettings = new ClusterSettings();
        public DOMSettings domSettings = new DOMSettings();
        public ChartColorSettings colorsettings = new ChartColorSettings();
        public List<BigTradesSettings> bigtradesSettings = new List<BigTradesSettings>();
        public List<AgressiveTradesSettings> agressiveTrades = new List<AgressiveTradesSettings>();
        public List<LiquidityPointsSettings> liquidityPoints = new List<LiquidityPointsSettings>();
        public List<VolumeIndicatorSettings> volumeIndicators = new List<VolumeIndicatorSettings>();
        public List<DeltaV2Settings> deltaIndicators = new List<DeltaV2Settings>();
        public List<SessionDeltaIndicatorSettings> sessiondeltaIndicators = new List<SessionDeltaIndicatorSettings>();
        public List<SpeedOfTapeIndicatorSettings> SpeedTapeIndicators = new List<SpeedOfTapeIndicatorSettings>();
        public List<TickCounterIndicatorSettings> TickCounterIndicators = new List<TickCounterIndicatorSettings>();
        public List<MaxLevelSettings> hLines = new List<MaxLevelSettings>();
        /// <summary>
        /// Starts on CurrentDay and is kept apart from typeHistogram, which chooses the cluster
        /// type.
        /// </summary>
        public AllPriceInterval histogramInterval = AllPriceInterval.CurrentDay;
        public ClusterType typeHistogram = ClusterType.Delta;
        public List<DOMPowerSetting> DOMPowerIndicators = new List<DOMPowerSetting>();
        public List<EMASettings> EMAIndicators = new List<EMASettings>();
        public List<SMASettings> SMAIndicators = new List<SMASettings>();
        public List<LinRegSettings> LinRegIndicators = new List<LinRegSettings>();
        public List<RSISettings> RSIIndicators = new List<RSISettings>();
        public List<BlackBoxSettings> RTIndicators = new List<BlackBoxSettings>();
        public List<ClusterPatternsSettings> ClusterSearches = new List<ClusterPatternsSettings>();
        public List<DynamicLevelsSettings> DynamicLevels = new List<DynamicLevelsSettings>();
        public List<BidAskSettings> BidAsks = new List<BidAskSettings>();
        public List<HRangesSettings> Ranges = new List<HRangesSettings>();
        public List<HighLowSettings> HighLow = new List<HighLowSettings>();
        public List<ATRSettings> ATRs = new List<ATRSettings>();
        public List<OrderFlowIndicatorSettings> OrderFlowIndicatorSettingses = new List<OrderFlowIndicatorSettings>();
        public List<SpreadVolumesIndicatorSettings> SpreadVolumeIndicatorSettingses = new List<SpreadVolumesIndicatorSettings>();
        public List<VWAPSettings> VWAPs = new List<VWAPSettings>();
        public List<ClusterStatisticSettings> ClusterStatistics= new List<ClusterStatisticSettings>();
        public List<MarketDivergenceSettings> MarketDivergences = new List<MarketDivergenceSettings>();
        public List<MarketInterestSettings> MarketInterests= new List<MarketInterestSettings>();
        public List<MarketStopSettings> MarketStopSettingses = new List<MarketStopSettings>();
        /// <summary>
        /// The last indicator list; like the others it starts empty and has no size limit here.
        /// </summary>
        public List<DailyChangeIndicatorSettings> DailyChanges = new List<DailyChangeIndicatorSettings>();
    }
}
