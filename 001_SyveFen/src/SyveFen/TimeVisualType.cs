/*
 * Time label formats, each tagged with a resource key for its display name. Auto is 0 and so the
 * default. Values follow declaration order up to HourMinSecMillisec at 5, so inserting a member
 * moves the ones after it.
 */
namespace SyveFen
{
    public enum TimeVisualType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Auto")]
        Auto,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "YearMonthDay")]
        YearMonthDay,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "DayMonthYearHourMinSec")]
        DayMonthYearHourMinSec,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "HourMin")]
        HourMin,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "HourMinSec")]
        HourMinSec,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "HourMinSecMillisec")]
        HourMinSecMillisec
    }
}
