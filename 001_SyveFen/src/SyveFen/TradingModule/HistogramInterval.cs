/*
 * Histogram periods, each tagged with a resource key for its display name. CurrentDay is 0 and
 * Contract is 6. APInterval holds the same names in another order, for example CurrentWeek is 2
 * here but 1 there, so converting by number gives a different period.
 */
namespace SyveFen.TradingModule
{
    public enum HistogramInterval
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CurrentDay")]
        CurrentDay,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "LastDay")]
        LastDay,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CurrentWeek")]
        CurrentWeek,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "LastWeek")]
        LastWeek,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CurrentMonth")]
        CurrentMonth,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "LastMonth")]
        LastMonth,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Contract")]
        Contract
    }
}
