/*
 * Visible or hidden state, with Visible as 0 and so as the default.
 */
namespace SyveFen.Layouts
{
    public enum ElementVisibility
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Visible")]
        Visible,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Hidden")]
        Hidden
    }
}
