/*
 * Holds the candles built from one trade session, together with closed and locked flags; ToString
 * formats the session period and the closed flag.
 */
using System.Collections.Generic;
using SyveFen;

public sealed class CandleGroup
{
	public TradeSession Source;

	public bool IsClosed;

	public List<Candle> CandleList = new List<Candle>();

	public bool IsLocked;

	public CandleGroup(TradeSession source, bool isClosed)
	{
		Source = source;
		IsClosed = isClosed;
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.LookupString(-1879486552), Source.period, IsClosed);
	}
}
