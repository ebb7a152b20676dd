using OBVENO.DataFeedsCore;

/// <summary>
/// Price checks for orders sent to QUIK.
/// </summary>
internal static class OrderPriceExtensions
{
    /// <summary>
    /// A market order gets the opposite best price moved by the given number of ticks; any price is
    /// then kept inside the security's limits (MinPrice/MaxPrice, where set).
    /// </summary>
    public static void CheckPriceLimits(this Order order, int ticks)
    {
        var security = order.Security;

        if (order.Type == OrderTypes.Market)
            order.Price = order.Direction == OrderDirections.Buy
                ? security.BestAskPrice + ticks * security.TickSize
                : security.BestBidPrice - ticks * security.TickSize;

        if (security.MaxPrice > 0 && order.Price > security.MaxPrice)
            order.Price = security.MaxPrice;

        if (security.MinPrice > 0 && order.Price < security.MinPrice)
            order.Price = security.MinPrice;
    }
}
