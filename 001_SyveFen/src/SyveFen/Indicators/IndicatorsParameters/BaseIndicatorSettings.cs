/*
 * Forms the root of the data-contract settings hierarchy. Its KnownType attributes list the
 * derived settings classes so DataContractSerializer can restore them when they are stored under
 * this base type. Three public flags, which default to true, describe the charts a setting
 * supports. IsAvailableForChartBox checks these flags against the chart's instrument. Derived
 * classes clear the flags in their constructors and override GetPanel to build their own panel.
 * The base version of GetPanel returns null.
 */
using System.Runtime.Serialization;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;

namespace SyveFen.Indicators.IndicatorsParameters
{
    [KnownType(typeof(TapePatternsSettings))]
    [KnownType(typeof(MarketDivergenceSettings))]
    [KnownType(typeof(MaxLevelSettings))]
    [KnownType(typeof(IndicatorSettings))]
    [KnownType(typeof(DailyChangeIndicatorSettings))]
    [KnownType(typeof(SpreadVolumesIndicatorSettings))]
    [KnownType(typeof(VolumeIndicatorSettings))]
    [KnownType(typeof(SessionColorSettings))]
    [KnownType(typeof(ClusterStatisticSettings))]
    [KnownType(typeof(SessionDeltaIndicatorSettings))]
    [KnownType(typeof(SMASettings))]
    [KnownType(typeof(LRSSettings))]
    [KnownType(typeof(MarketDivergenceSettings))]
    [KnownType(typeof(BarTimerIndicatorSettings))]
    [KnownType(typeof(LiquidityPointsSettings))]
    [KnownType(typeof(BlackBoxSettings))]
    [KnownType(typeof(BBandsSetting))]
    [DataContract]
    [KnownType(typeof(DOMSettings))]
    [KnownType(typeof(ATRSettings))]
    [KnownType(typeof(LinRegSettings))]
    [KnownType(typeof(ExternalChartSettings))]
    [KnownType(typeof(MarketProfiliesSettings))]
    [KnownType(typeof(OIAnalyzerSettings))]
    [KnownType(typeof(MarketSpreaderSettings))]
    [KnownType(typeof(OrderFlowIndicatorSettings))]
    [KnownType(typeof(MarketInterestSettings))]
    [KnownType(typeof(MarketStopSettings))]
    [KnownType(typeof(HRangesSettings))]
    [KnownType(typeof(HighLowSettings))]
    [KnownType(typeof(TapeAnalyzerSettings))]
    [KnownType(typeof(OpenInterestIndicatorSettings))]
    [KnownType(typeof(MultiMarketPowerSettings))]
    [KnownType(typeof(IcebergIndicatorSettings))]
    [KnownType(typeof(DynamicLevelsSettings))]
    [KnownType(typeof(DOMSettings))]
    [KnownType(typeof(DeltaV2Settings))]
    [KnownType(typeof(SpeedOfTapeIndicatorSettings))]
    [KnownType(typeof(TapeAnalyzerSettings))]
    [KnownType(typeof(DOMPowerSetting))]
    [KnownType(typeof(VWAPSettings))]
    [KnownType(typeof(TickCounterIndicatorSettings))]
    [KnownType(typeof(DeltaIndicatorSettings))]
    [KnownType(typeof(ShowLegendedSettings))]
    [KnownType(typeof(RSISettings))]
    [KnownType(typeof(BidAskSettings))]
    [KnownType(typeof(adEMASettings))]
    [KnownType(typeof(StrongLevelsSettings))]
    [KnownType(typeof(EMASettings))]
    [KnownType(typeof(MCPNFSettings))]
    [KnownType(typeof(MarketPowerSettings))]
    [KnownType(typeof(AgressiveTradesSettings))]
    [KnownType(typeof(BigTradesSettings))]
    [KnownType(typeof(ClusterPatternsSettings))]
    public partial class BaseIndicatorSettings : IBaseIndicator
    {
        // These flags are plain public fields, not properties, and they start as true.
        // BidAskSettings and BigTradesSettings, for example, set IsSupportedSpreadCharts to false
        // in their constructors.
        public bool IsSupportedSpreadCharts = true;
        public bool IsSupportedRussianMarket = true;
        public bool IsSupportedAmericanMarket = true;

        public BaseIndicatorSettings()
        { }

        // Returns false at the first unsupported case and true otherwise. With a null instrument,
        // only the spread flag matters and both market checks are skipped. Example: with a
        // non-null instrument where IsRussianMarket() is true and IsSupportedRussianMarket is
        // false, it returns false. With a null instrument and IsSupportedSpreadCharts set to true,
        // it returns true.
        public virtual bool IsAvailableForChartBox(ChartCore chartBox)
        {
            // A chart with no instrument is the case controlled by IsSupportedSpreadCharts.
            if (chartBox.Data.Instrument == null && !IsSupportedSpreadCharts)
            {
                return false;
            }

            // The market checks run only when an instrument exists, so IsRussianMarket is never
            // called on null.
            if (chartBox.Data.Instrument != null)
                if (chartBox.Data.Instrument.IsRussianMarket() && !IsSupportedRussianMarket)
                {
                    return false;
                }

            // Any instrument that is not a Russian-market instrument is checked against the
            // American-market flag.
            if (chartBox.Data.Instrument != null)
                if (!chartBox.Data.Instrument.IsRussianMarket() && !IsSupportedAmericanMarket)
                {
                    return false;
                }
            return true;
        }

        // Derived settings override this to create their panel. The base gives null, so callers
        // get no panel from it.
        public virtual Panel GetPanel(ChartCore chartBox)
        {
            return null;
        }
    }

}
