/*
 * Small state holders whose methods act on the owning ChartWindow as callbacks. They keep the
 * strategy selector, the space toggle and the order placer in step, bind a new strategy to the
 * chart's trading context, and defer a callback until the chart surface has a handle.
 */
using System;
using System.Threading;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using OBVENO.Types;

namespace ChartWindows
{
	public sealed partial class ChartWindow
	{
		private sealed partial class StrategyChangeContext
		{
			public void SyncStrategyList()
			{
				// With no strategy the first entry is selected; otherwise the strategy is added
				// once, then selected.
				if (Strategy == null)
					Owner.StrategyBox.SelectedIndex = 0;
				else
				{
					if (!Owner.StrategyBox.Items.Contains(Strategy))
						Owner.StrategyBox.Items.Add(Strategy);
					Owner.StrategyBox.SelectedItem = Strategy;
				}
			}
		}

		private sealed class DispatchState
		{
			public ChartWindow Owner;
			public bool IsSpacePressed;

			public void SyncSpaceToggle()
			{
				var toggle = Owner.enableToggle;
				var orderPlacer = Owner.Chart.TradingManager.OrderPlacer;
				// Order placer and checkbox get the same flag, so the toggle matches placement
				// state.
				orderPlacer.SpaceIsPressed = IsSpacePressed;
				toggle.IsChecked = IsSpacePressed;
			}
		}

		private sealed class StrategyAddHandler
		{
			public IStrategy Strategy;
			public ChartWindow Owner;

			public void AddStrategyToList()
			{
				if (Strategy == null)
					return;
				// Security, portfolio, connector and current orders come from this chart's trading
				// manager before registration.
				Strategy.Security = Owner.Chart.TradingManager.Security;
				Strategy.Portfolio = Owner.Chart.TradingManager.SelectedPortfolio;
				Strategy.SetConnector((IDataFeedConnector)AppSession.GetFeedClient());
				Strategy.Activated += HandleActivated;
				Strategy.SetActiveOrders(Owner.Chart.TradingManager.GetOrders());
				// The hub's list is what RebuildStrategyList and other charts read.
				Owner.RegisterStrategy(Strategy);
				if (!Owner.StrategyBox.Items.Contains(Strategy))
					Owner.StrategyBox.Items.Add(Strategy);
				Owner.StrategyBox.SelectedItem = Strategy;
			}

			public void HandleActivated()
			{
				Owner.OnStrategiesChanged();
			}
		}

		private sealed class LoadContext
		{
			public Action Callback;
			public ChartWindow Owner;

			public void InvokeOnHandle()
			{
				// Blocks the calling thread, polling every 50 ms; BeginInvoke then queues the
				// callback without waiting.
				while (!Owner.chartRefresher.IsHandleCreated)
					Thread.Sleep(50);
				Owner.Dispatcher.BeginInvoke(Callback);
			}
		}

		private sealed class DepthLabelUpdater
		{
			public OBVENOMarketDepthEventArgs FirstDepthArgs;
			public OBVENOMarketDepthEventArgs SecondDepthArgs;
			public ChartWindow Owner;

			public void UpdateFirstPrice()
			{
				// Depth prices are in ticks: price 1234 with tick size 0.25 gives 308.5, then the
				// instrument's price format applies.
				Owner.subtitleLabel.Content = string.Format(ResourceStrings.LookupString(-1879443478), string.Format(Owner.Chart.Data.Instrument.PriceFormat, FirstDepthArgs.price * Owner.Chart.Data.Instrument.TickSize), Owner.dragStartY);
			}

			public void UpdateSecondPrice()
			{
				Owner.titleLabel.Content = string.Format(ResourceStrings.LookupString(-1879443494), string.Format(Owner.Chart.Data.Instrument.PriceFormat, SecondDepthArgs.price * Owner.Chart.Data.Instrument.TickSize), Owner.lastMouseY);
			}
		}
	}
}
