using System;
using System.Windows;

namespace TimeAndSales.Windows
{
	/// <summary>One row of the spread tape: best bid/ask and the volumes traded at and between them.</summary>
	public sealed class item
	{
		public readonly Window Owner;
		public item(Window owner) { Owner = owner; }
		public DateTime Time { get; set; }
		public string Bid { get; set; }
		public string TradesBid { get; set; }
		public string Between { get; set; }
		public string TradesAsk { get; set; }
		public string Ask { get; set; }
		public string Delta { get; set; }
		public int DeltaKK { get; set; }
	}

	/// <summary>One row of the limit tape: the best prices and sizes around a big trade and their changes.</summary>
	public sealed class PrintRow
	{
		public readonly Window Owner;
		public PrintRow(Window owner) { Owner = owner; }
		public DateTime Time { get; set; }
		public int OpDir { get; set; }
		public string Bid { get; set; }
		public string Ask { get; set; }
		public string Sizes { get; set; }
		public string GG { get; set; }
		public string Result { get; set; }
		public string Ostatok { get; set; }
		public string dBid { get; set; }
		public string dAsk { get; set; }
		public string Price { get; set; }
		public string Vol { get; set; }
		// Marks a closed bid or ask level and a row that shows the volume left there.
		public bool addDacuBid { get; set; }
		public bool addDacuAsk { get; set; }
		public bool addOstatok { get; set; }
	}
}
