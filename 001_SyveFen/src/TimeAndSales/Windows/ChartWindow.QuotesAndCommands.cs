/*
 * Keeps a chart window's quotes and commands in step with the data feed, separate from drawing.
 * The best bid and ask come from a spread instrument or from the order book, and UpdateDepthLabels
 * caches the last values and posts label updates to the UI thread only when they change. The
 * trader's own trades are filtered to this window's instrument before reaching the chart. Keyboard
 * or menu commands are sent to the same handlers the buttons use, and the saved window position is
 * restored once the native handle exists. Every method here swallows exceptions, so a failure
 * leaves the previous state or a zero result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using SyveFen;
using SyveFen.other;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.DataFeedsCore;

namespace TimeAndSales.Windows
{
	public sealed partial class ChartWindow : Window, IChartHost, ILoggerSource, IChartHost2, SyveFen.Chartingg.IChart
	{
		/// <summary>
		/// Returns the best ask as an integer price. The depth labels multiply such prices by
		/// TickSize, so they count ticks. A spread window reads the spread instrument; otherwise
		/// the order book's best ask is used. The result is 0 when the book has no ask or any
		/// lookup throws, so callers must treat 0 as "no price".
		/// </summary>
		private int GetBestAskPrice()
		{
			try
			{
				if (this.isSpread)
				{
					return this.spreadInstrument.Ask;
				}
				if (this.instrument.Dom.BestAsk != null)
				{
					return this.instrument.Dom.BestAsk.price;
				}
			}
			catch
			{
			}
			return 0;
		}

		/// <summary>
		/// Mirror of GetBestAskPrice for the bid side, with the same 0 result when there is no bid
		/// or a lookup fails.
		/// </summary>
		private int GetBestBidPrice()
		{
			try
			{
				if (this.isSpread)
				{
					return this.spreadInstrument.Bid;
				}
				if (this.instrument.Dom.BestBid != null)
				{
					return this.instrument.Dom.BestBid.price;
				}
			}
			catch
			{
			}
			return 0;
		}

		public override string ToString()
		{
			return this.displayName;
		}

		/// <summary>
		/// Rebuilds the own-trades overlay from scratch. The chart is cleared first, then every
		/// trade the feed registry returns for this instrument is reloaded. Without the clear,
		/// trades already shown would be added a second time.
		/// </summary>
		public void RefreshMyTrades()
		{
			try
			{
				if (this.security != null)
				{
					this.chartBox.ClearMyTrades();
					this.chartBox.ReceiveMyTrades(AppState.FeedRegistry.gpf().Where(delegate(MyTrade x)
					{
						// Trades with no security can't be matched to an instrument, so they are
						// dropped rather than dereferenced.
						if (x.Security != null)
						{
							return x.Security.Instrument == this.security.Instrument;
						}
						return false;
					}).ToList<MyTrade>());
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Incremental form of RefreshMyTrades. It adds only the given batch without clearing, so
		/// each trade should arrive here once. Nothing happens until the window has resolved its
		/// security.
		/// </summary>
		private void FilterMyTrades(IEnumerable<MyTrade> trades)
		{
			try
			{
				if (this.security != null)
				{
					this.chartBox.ReceiveMyTrades(trades.Where(delegate(MyTrade x)
					{
						if (x.Security != null)
						{
							return x.Security.Instrument == this.security.Instrument;
						}
						return false;
					}).ToList<MyTrade>());
				}
			}
			catch
			{
			}
		}

		private void UpdateDepthLabels(List<OBVENOMarketDepthEventArgs> e)
		{
			try
			{
				// The label is updated only when price or volume differs from the cached values.
				// Repeated depth events with the same top of book then cause no UI work.
				if (this.instrument.Dom.BestAsk != null && (this.instrument.Dom.BestAsk.price != this.lastAskPrice || this.instrument.Dom.BestAsk.Volume != this.lastAskVolume))
				{
					this.lastAskPrice = this.instrument.Dom.BestAsk.price;
					this.lastAskVolume = this.instrument.Dom.BestAsk.Volume;
					Dispatcher dispatcher = base.Dispatcher;
					dispatcher.GuiAsync(delegate
					{
						// Runs later on the UI thread. The tick price is turned into a real price,
						// for example 1234 ticks × 0.25 = 308.5, formatted with the instrument's
						// PriceFormat, and shown with the cached volume.
						this.askLabel.Content = string.Format(StringTable.aba(-1745235848), string.Format(this.instrument.PriceFormat, this.instrument.Dom.BestAsk.price * this.instrument.TickSize), this.lastAskVolume);
					});
				}
				if (this.instrument.Dom.BestBid.price != this.lastBidPrice || this.instrument.Dom.BestBid.Volume != this.lastBidVolume)
				{
					this.lastBidPrice = this.instrument.Dom.BestBid.price;
					this.lastBidVolume = this.instrument.Dom.BestBid.Volume;
					Dispatcher dispatcher2 = base.Dispatcher;
					dispatcher2.GuiAsync(delegate
					{
						this.bidLabel.Content = string.Format(StringTable.aba(-1745235960), string.Format(this.instrument.PriceFormat, this.instrument.Dom.BestBid.price * this.instrument.TickSize), this.lastBidVolume);
					});
				}
			}
			catch
			{
			}
		}

		private void OnSecuritiesChanged(IEnumerable<OBVENO.DataFeedsCore.Security> securities)
		{
			try
			{
				// Securities are reloaded only while the window has not yet resolved its own
				// security. Once one is bound, later list changes are ignored.
				if (this.security == null)
				{
					this.ReloadInstrumentState(this.instrument);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Turns off both fast entry and the chart's trading state, whatever command is passed.
		/// </summary>
		private void DisableFastOrderEntry(OrderCommand command)
		{
			try
			{
				this.chartBox.FastOrderEntryEnabled = false;
				this.chartBox.SetTradingState(false);
			}
			catch
			{
			}
		}

		private void EnableFastOrderEntry(OrderCommand command)
		{
			try
			{
				// Only the FastOrderEntry command enables it; other commands leave the current
				// state unchanged.
				if (command == OrderCommand.FastOrderEntry)
				{
					this.chartBox.FastOrderEntryEnabled = true;
					this.chartBox.SetTradingState(true);
				}
			}
			catch
			{
			}
		}

		private void ExecuteCommand(OrderCommand command)
		{
			try
			{
				// Each command calls the same handler as its button, with null sender and
				// arguments, so those handlers must not depend on either.
				switch (command)
				{
				case OrderCommand.BuyVolume:
					this.OnBuyVolumeClick(null, null);
					break;
				case OrderCommand.BuyLots:
					this.OnBuyLotsClick(null, null);
					break;
				case OrderCommand.BuyMarket:
					this.OnBuyMarketClick(null, null);
					break;
				case OrderCommand.SellVolume:
					this.OnSellVolumeClick(null, null);
					break;
				case OrderCommand.SellLots:
					this.OnSellLotsClick(null, null);
					break;
				case OrderCommand.SellMarket:
					this.OnSellMarketClick(null, null);
					break;
				case OrderCommand.CancelSellOrders:
					this.CancelSellOrders(null, null);
					break;
				case OrderCommand.CancelBuyOrders:
					this.CancelBuyOrders(null, null);
					break;
				case OrderCommand.CancelOrdersForSecurity:
					this.CancelOrdersForSecurity(null, null);
					break;
				case OrderCommand.CancelAccountOrders:
					this.CancelAccountOrders(null, null);
					break;
				case OrderCommand.ClosePosition:
					this.ClosePosition2(null, null);
					break;
				// FastOrderEntry is handled by Enable/DisableFastOrderEntry, so here it falls
				// through to the default and does nothing.
				case OrderCommand.FastOrderEntry:
				default:
					break;
				case OrderCommand.ShowSettings:
					this.OnShowSettingsDialogClicked(null, null);
					break;
				case OrderCommand.TogglePropertyPanel:
					this.OnTogglePropertyPanelClicked(null, null);
					break;
				case OrderCommand.PageUp:
					this.chartBox.PageUp();
					break;
				case OrderCommand.PageDown:
					this.chartBox.PageDown();
					break;
				case OrderCommand.DeleteSelected:
					this.chartBox.DelSelected();
					break;
				case OrderCommand.AddTrendLine:
					this.OnAddTrendLineClicked(null, null);
					break;
				case OrderCommand.AddVerticalLine:
					this.OnAddVerticalLineClicked(null, null);
					break;
				case OrderCommand.AddHorizontalLine:
					this.OnAddHorizontalLineClicked(null, null);
					break;
				case OrderCommand.AddFiboRetracement:
					this.OnAddFiboRetracementClicked(null, null);
					break;
				case OrderCommand.AddRuler:
					this.OnAddRulerClicked(null, null);
					break;
				case OrderCommand.AddTriangle:
					this.OnAddTriangleClicked(null, null);
					break;
				case OrderCommand.AddRectangle:
					this.OnAddRectangleClicked(null, null);
					break;
				case OrderCommand.AddHistogram:
					this.OnAddHistogramClicked(null, null);
					break;
				case OrderCommand.AddTextMetka:
					this.OnAddTextMetkaClicked(null, null);
					break;
				case OrderCommand.AddLabel:
					this.OnAddLabelClicked(null, null);
					break;
				case OrderCommand.AddRightPriceMetka:
					this.OnAddRightPriceMetkaClicked(null, null);
					break;
				case OrderCommand.AddLeftPriceMetka:
					this.OnAddLeftPriceMetkaClicked(null, null);
					break;
				case OrderCommand.AddDot:
					this.OnAddDotClicked(null, null);
					break;
				case OrderCommand.AddDiamond:
					this.OnAddDiamondClicked(null, null);
					break;
				case OrderCommand.AddSquare:
					this.OnAddSquareClicked(null, null);
					break;
				case OrderCommand.AddUpArrow:
					this.OnAddUpArrowClicked(null, null);
					break;
				case OrderCommand.AddDownArrow:
					this.OnAddDownArrowClicked(null, null);
					break;
				case OrderCommand.DeleteAll:
					this.OnDeleteAllClicked(null, null);
					break;
				case OrderCommand.CopyAll:
					this.OnCopyAllClicked(null, null);
					break;
				case OrderCommand.CopySelected:
					this.OnCopySelectedClicked(null, null);
					break;
				case OrderCommand.Paste:
					this.OnPasteClicked(null, null);
					break;
				case OrderCommand.Undo:
					this.OnUndoClicked(null, null);
					break;
				case OrderCommand.SelectAll:
					this.OnSelectAllClicked(null, null);
					break;
				}
				// The chart is redrawn after every command, including ones with no effect. If a
				// handler throws, the redraw is skipped.
				this.chartBox.DrawNow(false);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The saved placement can only be applied here, once the native window handle exists. base
		/// is called first, and nothing is restored when no placement was saved.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			WINDOWPLACEMENT placement = default(WINDOWPLACEMENT);
			try
			{
				base.OnSourceInitialized(e);
				if (this.placementPosition == null)
				{
					return;
				}
				try
				{
					WINDOWPLACEMENT placement2 = this.placementPosition.Placement;
					placement = placement2;
					int length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
					// SetWindowPlacement requires length to equal the struct's size. Flags are
					// cleared so no special restore behaviour from the saved copy carries over.
					placement.length = length;
					placement.flags = 0;
					// A saved minimized state (2, SW_SHOWMINIMIZED) is replaced by normal (1,
					// SW_SHOWNORMAL), so the window never reopens minimized. Other show states are
					// kept.
					placement.showCmd = ((placement.showCmd == 2) ? 1 : placement.showCmd);
					IntPtr hWnd = new WindowInteropHelper(this).Handle;
					SetWindowPlacement(hWnd, ref placement);
				}
				catch
				{
				}
			}
			catch
			{
			}
		}
	}
}
