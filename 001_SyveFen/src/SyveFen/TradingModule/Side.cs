/*
 * Order side, with Bid as 0 and Offer as 1.
 */
namespace SyveFen.TradingModule
{
    public enum Side
    {
        Bid, Offer
    }
}
