/*
 * Moves the stop just past the entry price once profit reaches a set number of ticks, by setting
 * BreakevenPrice and letting Process rebuild the stop; an edited stop price still takes priority
 * over it.
 */
namespace OBVENO.Strategies
{
	using System;
	using OBVENO.Common.Localization;
	using OBVENO.Common.Logging;
	using OBVENO.Strategies.Properties;

	public class StopProfitBreakeven : StopProfit
	{
		// fields

		private int _breakeven;
		private int _breakevenOffset = 1;

		// public properties

		[LocalizedCategory(typeof(Resources), "BreakevenSettings")]
		[LocalizedDisplayName(typeof(Resources), "Breakeven")]
		public int Breakeven
		{
			get => _breakeven;
			// Both settings are kept at 1 or more.
			set => _breakeven = Math.Max(value, 1);
		}

		[LocalizedCategory(typeof(Resources), "BreakevenSettings")]
		[LocalizedDisplayName(typeof(Resources), "BreakevenOffset")]
		public int BreakevenOffset
		{
			get => _breakevenOffset;
			set => _breakevenOffset = Math.Max(value, 1);
		}
		
		// ctor

		public StopProfitBreakeven()
		{
			Name = StrategyNames.StopProfitBreakeven;

			// default values
			Breakeven = 5;
			BreakevenOffset = 1;
		}
		
		// protected methods

		protected override void OnPnLChanged(int ticks)
		{
			try
			{
				if (ticks >= Breakeven)
				{
					// Example: long at 100 with tick 0.25 and offset 1 gives 100.25; short gives
					// 99.75.
					var price =
						AveragePrice +
						BreakevenOffset * Security.TickSize * (CurrentPosition > 0 ? 1 : -1);

					// Process runs only when the price is new, so repeated PnL updates above the
					// threshold do not resubmit the stop.
					if (!BreakevenPrice.HasValue || BreakevenPrice.Value != price)
					{
						this.LogInfo("Set breakeven price = {0}, currentPosition = {1}, offset = {2}", price, AveragePrice, BreakevenOffset);

						BreakevenPrice = price;
						Process();
					}
				}
			}
			catch (Exception ex)
			{
				this.LogInfo("Breakeven processing error: {0}", ex);
			}
		}
	}
}
