/*
 * Builds OrderSummary records from a name, a quantity and an up flag, and renders them all as one
 * string by concatenating each entry's text followed by a resource string.
 */
using System.Collections.Generic;
using System.Linq;
using OBVENO.DataFeedsCore;

public sealed class OrderCollection
{
    #region Fields

    public List<OrderSummary> Entries = new List<OrderSummary>();

    #endregion

    #region Constructor

    public OrderCollection()
    {
    }

    #endregion

    #region Public methods

    public void AddEntry(string name, int quantity, bool up)
    {
        // Zero quantities and empty names are dropped. A null name passes this check, and a
        // negative quantity is stored as given.
        if (quantity == 0 || name == string.Empty) return;

        OrderSummary summary = new OrderSummary();

        // True means Buy and false means Sell.
        summary.Direction = up ? OrderDirections.Buy : OrderDirections.Sell;
        summary.FallbackName = name;
        summary.Quantity = quantity;

        Entries.Add(summary);
    }

    public override string ToString()
    {
        return Entries.Aggregate(string.Empty, (current, entry) => current + (entry + ResourceStrings.LookupString(-1879445204)));
    }

    #endregion
}
