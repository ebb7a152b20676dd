using OBVENO.DataFeedsCore;
using ChartWindows;

public sealed class OrderSummary
{
	public Instrument2 Symbol;

	public int Quantity;

	public OrderDirections Direction;

	public string FallbackName = string.Empty;

	public double Multiplier = 1d;

	public override string ToString()
	{
		// A null Symbol falls back to FallbackName, which defaults to empty.
		return string.Format(ResourceStrings.LookupString(-1879483151), Direction, Quantity, Symbol != null ? Symbol.Name : FallbackName);
	}
}
