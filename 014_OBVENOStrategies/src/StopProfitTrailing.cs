/*
 * Trails the stop behind the market. Each PnL update computes a stop a fixed number of ticks from
 * the best bid when long, or the best ask when short. Once that stop has moved far enough in the
 * position's favour, it is stored in BreakevenPrice and Process replaces the stop order; an edited
 * stop price still takes priority.
 */
namespace OBVENO.Strategies
{
	using System;
	using System.Diagnostics;
	using OBVENO.Common.Localization;
	using OBVENO.Strategies.Properties;

	public class StopProfitTrailing : StopProfit
	{
		// fields

		private int _trailingStep;
		private int _trailingStop = 1;

		// public properties

		[LocalizedDisplayName(typeof(Resources), "TrailingStep")]
		[LocalizedCategory(typeof(Resources), "TrailingSettings")]
		public int TrailingStep
		{
			get => _trailingStep;
			set => _trailingStep = Math.Max(value, 1);
		}

		[LocalizedCategory(typeof(Resources), "TrailingSettings")]
		[LocalizedDisplayName(typeof(Resources), "TrailingStop")]
		public int TrailingStop
		{
			get => _trailingStop;
			set => _trailingStop = Math.Max(value, 1);
		}

		// ctor

		public StopProfitTrailing()
		{
			Name = StrategyNames.StopProfitTrailing;

			// default values
			TrailingStop = 10;
			TrailingStep = 5;
		}

		// protected methods

		protected override void OnPnLChanged(int ticks)
		{
			try
			{
				// Trailing starts only when both quotes are present.
				if (BestBid == null || BestAsk == null)
					return;

				if (CurrentPosition > 0)
				{
					var currStop = BestBid.Price - TrailingStop * Security.TickSize;
					var currStopLoss = AveragePrice - StopLoss * Security.TickSize;
					// The reference is the better of the initial stop and the last trailed stop,
					// so here the stop only moves toward profit.
					var prevStop = BreakevenPrice != null ? Math.Max(currStopLoss, BreakevenPrice.Value) : currStopLoss;

					if (currStop < prevStop)
						return;

					// Example: AveragePrice 100, TickSize 0.25, StopLoss 10, TrailingStop 10 and
					// TrailingStep 5 give a reference of 97.5; the stop moves only once the bid
					// reaches 101.25, which sets it to 98.75.
					if (currStop >= prevStop + TrailingStep * Security.TickSize)
					{
						BreakevenPrice = currStop;
						Process();
					}
				}

				if (CurrentPosition < 0)
				{
					var currStop = BestAsk.Price + TrailingStop * Security.TickSize;
					var currStopLoss = AveragePrice + StopLoss * Security.TickSize;
					// The short side mirrors this with the best ask, the lower of the two levels,
					// and downward moves.
					var prevStop = BreakevenPrice != null ? Math.Min(currStopLoss, BreakevenPrice.Value) : currStopLoss;

					if (currStop > prevStop)
						return;

					if (currStop <= prevStop - TrailingStep * Security.TickSize)
					{
						BreakevenPrice = currStop;
						Process();
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("StopProfitTrailing: trailing stop update failed: {0}", ex);
			}
		}
	}
}
