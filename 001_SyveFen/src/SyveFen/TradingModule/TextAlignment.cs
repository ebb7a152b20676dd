/*
 * Text alignment choices, each tagged with a resource key; Center is 0 and so the default.
 */
namespace SyveFen.TradingModule
{
    public enum TextAlignment
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Center")]
        Center,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Left")]
        Left,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Right")]
        Right
    }
}
