/*
 * Turns a tick stream into range-style candles, with every update done under one lock. A candle
 * grows until its high-low spread reaches maxRange minus one, when a tick at the high or low arms
 * a reversal in _prevSplitType. An armed candle closes once price pulls back brickSize minus one
 * from that extreme, or at a new session, and a fresh candle opens at that price. Opened candles
 * go to UpdateLastCandle, extended ones to ChangeLastCandle.
 */
using SyveFen;

public sealed class RenkoCandleBuilder : CandleCreator
{
	/// <summary>
	/// Zero while the candle is still growing; 1 after its range was reached at the high, -1 at the
	/// low.
	/// </summary>
	private int _prevSplitType;
	public int brickSize = 4;
	public int maxRange = 7;
	private readonly object _locker = new object();

	public RenkoCandleBuilder(int min, int max, decimal tickSize, ChartWindows.Instrument2 settings) : base(tickSize, settings)
	{
		brickSize = min;
		maxRange = max;
	}

	public override void AddTick(OBVENO.Types.Tick time)
	{
		try
		{
			lock (_locker)
			{
				if (RawCandles.Count == 0)
				{
					AddCandle(new Candle(time.Time));

					var newPrice = time.Print.Price;
					RawCandles[RawCandles.Count - 1].Open = newPrice;
					RawCandles[RawCandles.Count - 1].Close = newPrice;
					RawCandles[RawCandles.Count - 1].High = newPrice;
					RawCandles[RawCandles.Count - 1].Low = newPrice;
					RawCandles[RawCandles.Count - 1].CalculateTick(time);

					UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
					return;
				}

				// A new session forces a split whatever the armed state, so no candle spans two
				// sessions.
				var isTomorrow = IsNewSession(RawCandles[RawCandles.Count - 1].BeginTime, time.Time, true);

				if (_prevSplitType == 1 || isTomorrow)
				{
					// Example with brickSize 4: High 106 and a tick at 103 gives 3, which meets 4
					// - 1, so a new candle opens at 103.
					if (isTomorrow || RawCandles[RawCandles.Count - 1].High - time.Print.Price >= brickSize - 1)
					{
						RawCandles[RawCandles.Count - 1].LastTime = time.Time;
						AddCandle(new Candle(time.Time));
						
						RawCandles[RawCandles.Count - 1].Low = RawCandles[RawCandles.Count - 1].High = RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Open = time.Print.Price;
						RawCandles[RawCandles.Count - 1].CalculateTick(time);
						_prevSplitType = 0;

						UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
						return;
					}
					else
					{
						RawCandles[RawCandles.Count - 1].CalculateTick(time);
					}
				}
				else if (_prevSplitType == -1)
				{
					if (isTomorrow || time.Print.Price - RawCandles[RawCandles.Count - 1].Low >= brickSize - 1)
					{
						RawCandles[RawCandles.Count - 1].LastTime = time.Time;
						AddCandle(new Candle(time.Time));
						
						RawCandles[RawCandles.Count - 1].Low = RawCandles[RawCandles.Count - 1].High = RawCandles[RawCandles.Count - 1].Close = RawCandles[RawCandles.Count - 1].Open = time.Print.Price;
						RawCandles[RawCandles.Count - 1].CalculateTick(time);
						_prevSplitType = 0;

						UpdateLastCandle(RawCandles[RawCandles.Count - 1]);
						return;
					}
					else
					{
						RawCandles[RawCandles.Count - 1].CalculateTick(time);
					}
				}
				else
				{
					RawCandles[RawCandles.Count - 1].CalculateTick(time);
					if (RawCandles[RawCandles.Count - 1].High - RawCandles[RawCandles.Count - 1].Low >= maxRange - 1)
					{
						// Example with maxRange 7: Low 100 and High 106 give 6, which meets 7 - 1.
						// Only a tick equal to the current High or Low arms a direction; otherwise
						// the state stays 0.
						if (time.Print.Price == RawCandles[RawCandles.Count - 1].High)
							_prevSplitType = 1;
						else if (time.Print.Price == RawCandles[RawCandles.Count - 1].Low)
							_prevSplitType = -1;
					}
				}

				ChangeLastCandle(RawCandles[RawCandles.Count - 1]);
			}
		}
		catch
		{
		}
	}
}
