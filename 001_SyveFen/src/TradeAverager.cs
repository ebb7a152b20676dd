/// <summary>
/// Collects trades and, on each AddTrade, recomputes the average price as the running sum of volume
/// times price over total volume.
/// </summary>
internal sealed class TradeAverager
{
	public void AddTrade(OBVENO.DataFeedsCore.MyTrade e)
	{
		Trades.Add(e);
		TotalVolume += e.Volume;
		weightedSum += e.Volume * e.Price;
		AveragePrice = weightedSum / TotalVolume;
	}

	public System.Collections.Generic.List<OBVENO.DataFeedsCore.MyTrade> Trades = new System.Collections.Generic.List<OBVENO.DataFeedsCore.MyTrade>();
	public int TotalVolume;
	public decimal AveragePrice;
	private decimal weightedSum;
}
