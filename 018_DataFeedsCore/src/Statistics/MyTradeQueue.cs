using System;
using System.Collections.Generic;
using System.Linq;

namespace OBVENO.DataFeedsCore.Statistics
{
	/// <summary>
	/// A closed part of a position: the trade that opened it and the volume closed.
	/// </summary>
	public class ClosedTrade
	{
		public MyTrade EnterTrade { get; set; }
		public int Volume { get; set; }
	}

	/// <summary>
	/// FIFO queue of open trades of one position; each trade closes the oldest opposite lots first.
	/// </summary>
	public class MyTradeQueue
	{
		private readonly LinkedList<KeyValuePair<MyTrade, int>> _lots = new LinkedList<KeyValuePair<MyTrade, int>>();

		private static int Sign(MyTrade t) => t.OrderDirection == OrderDirections.Buy ? 1 : -1;

		/// <summary>Signed open volume (positive long).</summary>
		public decimal Volume => _lots.Sum(l => l.Value * Sign(l.Key));

		public decimal AveragePrice
		{
			get
			{
				var vol = _lots.Sum(l => l.Value);
				return vol == 0 ? 0 : _lots.Sum(l => l.Key.Price * l.Value) / vol;
			}
		}

		/// <summary>Adds the trade and returns the parts of older lots it closed.</summary>
		public IList<ClosedTrade> Process(MyTrade trade)
		{
			var closed = new List<ClosedTrade>();
			var rest = trade.Volume;
			while (rest > 0 && _lots.Count > 0 && Sign(_lots.First.Value.Key) != Sign(trade))
			{
				var lot = _lots.First.Value;
				var vol = Math.Min(lot.Value, rest);
				closed.Add(new ClosedTrade { EnterTrade = lot.Key, Volume = vol });
				rest -= vol;
				_lots.RemoveFirst();
				if (lot.Value > vol)
					_lots.AddFirst(new KeyValuePair<MyTrade, int>(lot.Key, lot.Value - vol));
			}
			if (rest > 0)
				_lots.AddLast(new KeyValuePair<MyTrade, int>(trade, rest));
			return closed;
		}
	}
}
