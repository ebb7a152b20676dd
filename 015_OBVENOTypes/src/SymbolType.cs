namespace OBVENO.Types
{
	/// <summary>
	/// Kind of a symbol in the symbol list (read from the data server as an Int32).
	/// </summary>
	public enum SymbolType
	{
		Future,
		FutureOption,
		Option,
		Stock,
		Index,
		Forex,
		Spread,
		Combo,
		Continuous,
		DeferredSpread
	}
}
