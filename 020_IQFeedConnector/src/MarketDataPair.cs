/*
 * Holds two market data records side by side in public, mutable fields.
 */
using OBVENO.DataFeedsCore;

internal sealed class MarketDataPair
{
  public UniversalMarketData Primary;
  public UniversalMarketData Secondary;
}
