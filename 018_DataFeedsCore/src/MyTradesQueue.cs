namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Represents trades queue for positions calculation.
	/// </summary>
	public class MyTradesQueue
	{
		/// <summary>
		/// One open lot in the queue; the volume is always positive, and IsBuy gives the side.
		/// </summary>
		private sealed class TradeLot
		{
			private bool _isBuy;
			private decimal _price;
			private int _volume;

			public bool IsBuy()
			{
				return _isBuy;
			}

			public void SetBuy(bool isBuy)
			{
				_isBuy = isBuy;
			}

			public decimal GetPrice()
			{
				return _price;
			}

			public void SetPrice(decimal price)
			{
				_price = price;
			}

			public int GetVolume()
			{
				return _volume;
			}

			public void SetVolume(int volume)
			{
				_volume = volume;
			}
		}

		private readonly Queue<TradeLot> _myTradesQueue = new Queue<TradeLot>();
		private int _position;
		private bool _firstPositionCalculated;

		/// <summary>
		/// Represents trades queue for positions calculation.
		/// </summary>
		/// <param name="initialPosition">Initial position or zero, if necessary calculate the first position in the queue.</param>
		public MyTradesQueue(int initialPosition = 0)
		{
			_position = initialPosition;
			// A nonzero starting position means trades are first counted against it; no lots are
			// queued until it closes or flips.
			_firstPositionCalculated = initialPosition == 0;
		}

		/// <summary>
		/// Queue total volume.
		/// </summary>
		public decimal Volume => _myTradesQueue.Sum(trade => trade.GetVolume() * (trade.IsBuy() ? 1 : -1));

		/// <summary>
		/// Queue mid price.
		/// </summary>
		public decimal AveragePrice
		{
			get
			{
				decimal averagePrice = 0;
				decimal allVolume = 0;

				foreach (var trade in _myTradesQueue)
				{
					// Weighted by volume alone, ignoring side. Because closing trades drain the
					// opposite lots first, the queue holds lots of one side only.
					averagePrice += trade.GetPrice() * trade.GetVolume();
					allVolume += trade.GetVolume();
				}

				return allVolume == 0 ? 0 : averagePrice / allVolume;
			}
		}

		/// <summary>
		/// Queue full closed P&L.
		/// </summary>
		/// <param name="newTrade">New trade.</param>
		/// <returns>P&L realized by closing queued trades with the new trade.</returns>
		public decimal Process(MyTrade newTrade)
		{
			TradeLot newItem = null;

			if (!_firstPositionCalculated)
			{
				// While the initial position is open, trades only move the counter and return no
				// P&L.
				var newPosition = _position + newTrade.Volume * (newTrade.OrderDirection == OrderDirections.Buy ? 1 : -1);

				// Flat or flipped: the counter resets, and only the surplus past zero becomes the
				// first lot, at this trade's price. With a position of 5 and a sale of 8, a sell
				// lot of 3 is queued.
				if (newPosition == 0 || Math.Sign(newPosition) != Math.Sign(_position))
				{
					_position = 0;
					_firstPositionCalculated = true;

					var itemVolume = Math.Abs(newPosition);
					if (itemVolume > 0)
					{
						newItem = new TradeLot();
						newItem.SetBuy(newTrade.OrderDirection == OrderDirections.Buy);
						newItem.SetPrice(newTrade.Price);
						newItem.SetVolume(itemVolume);
					}
				}
				else
					_position = newPosition;
			}
			else
			{
				newItem = new TradeLot();
				newItem.SetBuy(newTrade.OrderDirection == OrderDirections.Buy);
				newItem.SetPrice(newTrade.Price);
				newItem.SetVolume(newTrade.Volume);
			}

			if (newItem == null)
				return 0;

			var result = 0M;

			if (_myTradesQueue.Count > 0)
			{
				var item = _myTradesQueue.Peek();
				// Same-side trades just add a lot; opposite trades close the oldest lots first, in
				// FIFO order.
				if (item.IsBuy() != newItem.IsBuy())
				{
					while (newItem.GetVolume() > 0)
					{
						var itemVolume = Math.Min(item.GetVolume(), newItem.GetVolume());
						// For example, if a buy lot at 100 is closed by a sell at 105 for 2 units,
						// that gives (100-105)*2*-1 = 10.
						result += (item.GetPrice() - newItem.GetPrice()) * itemVolume * (item.IsBuy() ? -1 : 1);
						newItem.SetVolume(newItem.GetVolume() - itemVolume);
						item.SetVolume(item.GetVolume() - itemVolume);

						if (item.GetVolume() == 0)
						{
							_myTradesQueue.Dequeue();
							if (_myTradesQueue.Count == 0)
								break;
							item = _myTradesQueue.Peek();
						}
					}
				}
			}

			if (newItem.GetVolume() > 0)
				_myTradesQueue.Enqueue(newItem);

			return result;
		}

		/// <summary>
		/// Queue full P&L of closed contracts with provided price.
		/// </summary>
		/// <param name="price">MarkPrice.</param>
		/// <returns>Potential P&L. Based on the volume and mid price of the queue and provided price.</returns>
		public decimal Process(decimal price)
		{
			// A zero price is taken as no quote and yields 0 rather than a loss on the whole
			// position.
			if (price == 0)
				return 0;

			var volume = Volume;
			if (volume == 0)
				return 0;

			var volumeAbs = Math.Abs(volume);
			var averagePrice = AveragePrice;

			// Long and short cases; for example, short 3 at an average of 50 marked at 48 gives
			// (50-48)*3 = 6.
			return volume > 0
				? (price - averagePrice) * volumeAbs
				: (averagePrice - price) * volumeAbs;
		}
	}
}
