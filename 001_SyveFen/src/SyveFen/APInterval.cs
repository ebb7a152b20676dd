/*
 * Periods for an interval setting, each tagged with a resource key for its display name. Values
 * follow declaration order, so Contract is 0 and LastMonth is 6. HistogramInterval holds the same
 * names in another order, so casting one enum to the other by number does not map by name.
 */
namespace SyveFen
{
    [System.Serializable]
    public enum APInterval
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Contract")]
        Contract,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CurrentWeek")]
        CurrentWeek,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CurrentDay")]
        CurrentDay,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CurrentMonth")]
        CurrentMonth,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "LastWeek")]
        LastWeek,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "LastDay")]
        LastDay,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "LastMonth")]
        LastMonth,
    }
}
