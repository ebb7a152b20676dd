/*
 * Tape alert kinds, each tagged with a resource key for its display name. Members with underscores
 * use keys without them, such as BestBid for Best_Bid. Values follow declaration order,
 * CumulativeTrade 0 to Ask 5.
 */
namespace SyveFen.NewTape
{
    [System.Serializable]
    public enum TapeAlertType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "CumulativeTrade")]
        CumulativeTrade,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BestBid")]
        Best_Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BestAsk")]
        Best_Ask,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BestBidAsk")]
        Best_BidAsk,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
        Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
        Ask
    }
}
