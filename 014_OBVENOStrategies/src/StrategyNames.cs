namespace OBVENO.Strategies
{
	/// <summary>
	/// Names of the built-in strategies, also written as the comment of their orders.
	/// </summary>
	public static class StrategyNames
	{
		public const string StopProfit = "Stop/Profit";
		public const string StopProfitBreakeven = "Stop/Profit (Breakeven)";
		public const string StopProfitTrailing = "Stop/Profit (Trailing)";
	}
}
