using System;
using System.Windows;

namespace TimeAndSales.Windows
{
	/// <summary>One row of the spread tape: best bid/ask and the volumes traded at and between them.</summary>
	public sealed class TapeRow
	{
		public TapeRow(Window owner) { }
		public DateTime Time { get; set; }
		public string Bid { get; set; }
		public string TradesBid { get; set; }
		public string Between { get; set; }
		public string TradesAsk { get; set; }
		public string Ask { get; set; }
		public string Delta { get; set; }
		public int DeltaKK { get; set; }
	}
}
