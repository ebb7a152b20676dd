/*
 * Cluster value types, each tagged with a resource key for its display name. Values follow
 * declaration order, Bid 0 to Trades 3, so moving a member changes its number.
 */
namespace SyveFen
{
    [System.Serializable]
    public enum EjectoinClusterType
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Bid")]
        Bid,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Ask")]
        Ask,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
        Volume,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Trades")]
        Trades
    }
}
