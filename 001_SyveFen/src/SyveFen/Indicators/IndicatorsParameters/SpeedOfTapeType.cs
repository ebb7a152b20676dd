/*
 * Tape measures for an indicator setting, each tagged with a resource key for its display name.
 * Because the values are implicit, Volume is 0 and Delta is 4, and reordering the members changes
 * their numbers.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
    [System.Serializable]
    public enum SpeedOfTapeType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
        Volume,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ticks")]
        Ticks,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Buys")]
        Buys,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Sells")]
        Sells,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Delta")]
        Delta
    }
}
