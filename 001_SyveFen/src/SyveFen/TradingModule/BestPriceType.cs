/*
 * Best price display choices: Hide is 0 and so the default, followed by Bid and Ask.
 */
namespace SyveFen.TradingModule
{
    public enum BestPriceType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Hide")]
        Hide,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
        Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
        Ask
    }
}
