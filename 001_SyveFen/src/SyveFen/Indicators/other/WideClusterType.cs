/*
 * Values a wide cluster can show, each tagged with a resource key for its display name. Delta is
 * split into two members here, so values run from Bid 0 to Time 6.
 */
namespace SyveFen.Indicators.other
{
    [System.Serializable]
    public enum WideClusterType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
        Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
        Ask,
        /// <summary>
        /// PositiveDelta is 2 and NegativeDelta is 3.
        /// </summary>
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "PositiveDelta")]
        PositiveDelta,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "NegativeDelta")]
        NegativeDelta,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
        Volume,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ticks")]
        Tick,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Time")]
        Time
    }
}
