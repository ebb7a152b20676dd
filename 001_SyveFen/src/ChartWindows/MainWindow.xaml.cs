/*
 * Window that shows the order book (bids and asks) of one security, the open position in it and an
 * order ticket, with its state held in an OrderTicketViewModel that is also the data context. The
 * constructor subscribes to feed-client events and OnClosed unsubscribes them, and each callback
 * hands its work to the UI thread through Dispatcher.GuiAsync. A symbol lookup runs from
 * SearchSecurity, which records the filter, to OnSearchSecuritiesResult, which ignores results for
 * any other filter and on a single match reloads routes, depth and position. Portfolios arrive on
 * load and later, and picking one can start the search. Each window belongs to a named layout and
 * is shown only while that layout is current.
 */
using SyveFen.Level2;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using OBVENO.View.WPFMessageBox;
using System.Windows.Input;
using System.Windows.Controls;

namespace ChartWindows
{
	[Guid("AD69FC2C-82B2-4375-915E-C7E4A03CCC91")]
	public sealed partial class Level2Window : StyledWindow, ILayoutItem
	{
		public Level2Window()
		{
			this.InitializeComponent();
			// Bindings in the XAML read from the view model, so it must be set before any update
			// arrives.
			base.DataContext = this.viewModel;
			// A new window joins whichever layout is active, and LoadSettings may later replace
			// it.
			this.LayoutName = MainWindow.CurrentLayout;
			AppSession.GetFeedClient().MarketDepthsUpdate += this.OnMarketDepthsUpdate;
			AppSession.GetFeedClient().NewPositions += this.OnPositionsChanged;
			AppSession.GetFeedClient().PositionsChanged += this.OnPositionsChanged;
			AppSession.GetFeedClient().SearchSecuritiesResult += this.OnSearchSecuritiesResult;
		}

		public string LayoutName
		{
			get
			{
				return this.layoutName;
			}
			set
			{
				this.layoutName = value;
			}
		}

		private void OnSearchSecuritiesResult(SecurityFilter securityFilter, Exception exception, IEnumerable<Security> securities)
		{
			// Only the latest search counts; a late answer to an earlier symbol is dropped here.
			if (securityFilter != this.currentFilter)
			{
				return;
			}
			if (exception != null)
			{
				base.Dispatcher.GuiAsync(delegate
				{
					WPFMessageBox.Show(this, exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					// Restores the symbol box to the security still shown, so a failed lookup does
					// not leave the typed text behind.
					if (this.viewModel.SelectedSecurity != null)
					{
						this.SymbolBox.Text = this.viewModel.SelectedSecurity.Code;
					}
				});
				return;
			}
			if (!Enumerable.Any<Security>(securities))
			{
				base.Dispatcher.GuiAsync(delegate
				{
					WPFMessageBox.Show(this, "Security not found", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					if (this.viewModel.SelectedSecurity != null)
					{
						this.SymbolBox.Text = this.viewModel.SelectedSecurity.Code;
					}
				});
			}
			// More than one match changes nothing: routes, depth and position stay as they were.
			if (Enumerable.Count<Security>(securities) == 1)
			{
				base.Dispatcher.GuiAsync(delegate
				{
					this.viewModel.SelectedSecurity = Enumerable.First<Security>(securities);
					// Rebuilds the id as code or code@exchange, the same form SearchSecurity
					// parses, so a saved SecurityId can be searched again on load.
					this.viewModel.SecurityId = securityFilter.Exchange.Length == 0 ? securityFilter.Code : securityFilter.Code + "@" + securityFilter.Exchange;
					var routes = AppSession.GetFeedClient().GetRoutes(this.viewModel.SelectedSecurity, this.viewModel.SelectedPortfolio);
					this.viewModel.Routes.Clear();
					// Routes depend on security and portfolio, so the old list and choice are
					// cleared before the new routes are added.
					this.viewModel.SelectedRoute = string.Empty;
					foreach (var route in routes)
					{
						this.viewModel.Routes.Add(route);
					}
					this.viewModel.Bids.Clear();
					this.viewModel.Asks.Clear();
					// Seeds the book from the client's current depth snapshot; later changes come
					// through OnMarketDepthsUpdate.
					var depths = AppSession.GetFeedClient().GetMarketDepths(this.viewModel.SelectedSecurity);
					foreach (var depth in depths)
					{
						this.viewModel.AddMarketDepth(depth);
					}
					// Refreshes the position boxes for the new security from the client's current
					// positions.
					this.OnPositionsChanged(AppSession.GetFeedClient().Positions);
				});
			}
		}

		private void OnMarketDepthsUpdate(IEnumerable<MarketDepth> obj)
		{
			// Keeps only updates for the shown security and filters them before dispatching, so
			// other symbols never reach the UI thread.
			var marketDepths = Enumerable.ToArray<MarketDepth>(Enumerable.Where<MarketDepth>(obj, (MarketDepth d) => d.Security == this.viewModel.SelectedSecurity));
			if (marketDepths.Length == 0)
			{
				return;
			}
			base.Dispatcher.GuiAsync(delegate
			{
				this.viewModel.AddMarketDepths(marketDepths);
			});
		}

		private void OnListSizeChanged(object sender, SizeChangedEventArgs e)
		{
			var previousSize = e.PreviousSize;
			// A zero previous width means the first layout pass; it is skipped, which also avoids
			// dividing by zero below.
			if (previousSize.Width != 0.0)
			{
				var listView = (GridView)((ListView)sender).View;
				var newSize = e.NewSize;
				// Spreads the width change over the columns in proportion to their share. Example:
				// 400 to 500 gives dr 100, so a 100-wide column (share 0.25) becomes 125.
				double dr = newSize.Width - e.PreviousSize.Width;
				foreach (GridViewColumn column in listView.Columns)
				{
					var pr = column.ActualWidth / e.PreviousSize.Width;
					column.Width = column.ActualWidth + pr * dr;
				}
			}
		}

		private void AddPortfolios(IEnumerable<Portfolio> result)
		{
			Portfolio initPortfolio = default;

			foreach (Portfolio portfolio in result)
			{
				initPortfolio = portfolio;
				this.viewModel.PortfoliosCollection.Add(portfolio);
				// Only the first matching portfolio is selected; later ones are only added to the
				// list.
				if (this.viewModel.SelectedPortfolio == null)
				{
					// With no saved AccountId the first portfolio wins; otherwise only one whose
					// AccountID matches.
					if (string.IsNullOrWhiteSpace(this.viewModel.AccountId) || initPortfolio.AccountID == this.viewModel.AccountId)
					{
						this.viewModel.SelectedPortfolio = initPortfolio;
						if (!string.IsNullOrWhiteSpace(this.viewModel.SecurityId))
						{
							// The saved symbol can only be searched once a portfolio exists, so
							// the search starts here.
							this.SearchSecurity(this.viewModel.SecurityId);
						}
					}
				}
			}
		}

		public void OnPositionsChanged(IEnumerable<Position> obj)
		{
			// Picks the position for the selected portfolio and security; null when there is none.
			var position = Enumerable.FirstOrDefault<Position>(obj, (Position candidate) => candidate.Portfolio == this.viewModel.SelectedPortfolio && candidate.Security == this.viewModel.SelectedSecurity);
			base.Dispatcher.GuiAsync(delegate
			{
				if (position != null)
				{
					this.PnlBox.Prefix = position.GetCurrencyString();
				}
				// A flat or absent position blanks all three boxes rather than showing zeros.
				if (position == null || position.Volume == 0)
				{
					this.PnlBox.Value = null;
					this.AveragePriceBox.Value = null;
					this.VolumeBox.Value = null;
				}
				else
				{
					this.PnlBox.Value = new decimal?(position.UnrealizedPnL);
					this.AveragePriceBox.Value = new decimal?(position.AveragePrice);
					this.VolumeBox.Value = new decimal?((decimal)position.Volume);
				}
			});
		}

		private void OnBuyClick(object sender, RoutedEventArgs e)
		{
			this.viewModel.SelectedOrderDirection = OrderDirections.Buy;
			this.viewModel.SubmitOrder();
		}

		private void OnSellClick(object sender, RoutedEventArgs e)
		{
			this.viewModel.SelectedOrderDirection = OrderDirections.Sell;
			this.viewModel.SubmitOrder();
		}

		private void OnListPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Marking the wheel event handled in the preview phase keeps the list from scrolling.
			e.Handled = true;
		}

		private void OnLevelMouseDown(object sender, MouseButtonEventArgs e)
		{
			PriceLevel2 item;
			try
			{
				// A failed cast or a failure in SetPriceFromLevel is swallowed, so a click outside
				// a price row does nothing.
				item = (PriceLevel2)((ListViewItem)sender).Content;
				this.viewModel.SetPriceFromLevel(item);
			}
			catch
			{
				return;
			}
		}

		private void SearchSecurity(string text)
		{
			// Without a selected portfolio nothing is searched and currentFilter keeps its old
			// value.
			if (this.viewModel.SelectedPortfolio != null)
			{
				// Example: "ABC@XYZ" gives code ABC, exchange XYZ; "ABC" gives an empty exchange;
				// "@" leaves no entries and returns.
				string[] array = text.Split(new char[]
				{
					'@'
				}, StringSplitOptions.RemoveEmptyEntries);
				if (array.Length == 0)
				{
					return;
				}
				this.currentFilter = new SecurityFilter
				{
					Code = array[0],
					Exchange = ((array.Length == 1) ? string.Empty : array[1]),
					IsCustomInstrument = true
				};
				// The answer comes back asynchronously through the SearchSecuritiesResult event.
				AppSession.GetFeedClient().SearchSecurities(this.currentFilter, this.viewModel.SelectedPortfolio);
			}
		}

		protected override void LoadSettings(IStyledWindowSettings settingsBase)
		{
			var settings = (Level2Settings)settingsBase;

			if (settings.BidColumns != null)
			{
				this.BidsList.Load(
					settings.BidColumns);
			}
			if (settings.AskColumns != null)
			{
				this.AsksList.Load(
					settings.AskColumns);
			}
			// This search runs only if a portfolio is already selected; otherwise AddPortfolios
			// starts it later from the SecurityId set below.
			if (!string.IsNullOrWhiteSpace(settings.SecurityId))
			{
				this.SearchSecurity(settings.SecurityId);
			}
			this.viewModel.AccountId = settings.AccountId;
			this.viewModel.SecurityId = settings.SecurityId;
			this.viewModel.Qty = settings.Qty;
			this.viewModel.Price = settings.Price;
			this.viewModel.StopPrice = settings.StopPrice;
			this.viewModel.SelectedRoute = settings.Route;
			this.viewModel.SelectedOrderType = settings.OrderType;
			this.viewModel.SelectedOrderDirection = settings.OrderDirection;
			this.viewModel.SelectedTIF = settings.Tif;
			if (!string.IsNullOrWhiteSpace(settings.Layout))
			{
				this.LayoutName = settings.Layout;
				// Registers a layout name read from settings so it can be chosen in the layout
				// list.
				if (!MainWindow.Layouts.Contains(this.LayoutName))
				{
					MainWindow.Layouts.Add(this.LayoutName);
				}
			}
		}

		protected override IStyledWindowSettings SaveSettings()
		{
			var settings = new Level2Settings();
			settings.BidColumns = this.BidsList.Save();
			settings.AskColumns = this.AsksList.Save();
			settings.AccountId = this.viewModel.AccountId;
			settings.SecurityId = this.viewModel.SecurityId;
			settings.Layout = this.LayoutName;
			settings.Qty = this.viewModel.Qty;
			settings.Price = this.viewModel.Price;
			settings.StopPrice = this.viewModel.StopPrice;
			settings.Route = this.viewModel.SelectedRoute;
			settings.OrderType = this.viewModel.SelectedOrderType;
			settings.OrderDirection = this.viewModel.SelectedOrderDirection;
			settings.Tif = this.viewModel.SelectedTIF;
			return settings;
		}

		public void UpdateVisibility()
		{
			// Hidden windows also leave the taskbar, so only windows of the current layout appear
			// there.
			if (this.LayoutName != MainWindow.CurrentLayout)
			{
				base.ShowInTaskbar = false;
				base.Hide();
			}
			else
			{
				base.ShowInTaskbar = true;
				base.Show();
			}
		}

		public void SetLayout(string layout)
		{
			this.LayoutName = layout;
			this.UpdateVisibility();
		}

		public void OpenLayoutWindow(string layout)
		{
			// Copies this window's settings into a new window, then moves that copy to the given
			// layout; SetLayout hides it unless that layout is current.
			var list = base.Save();
			var newtab = new Level2Window();
			MainWindow.OpenWindows.Add(newtab);
			newtab.Load(list);
			newtab.Show();
			newtab.SetLayout(layout);
			this.UpdateVisibility();
		}

		/// <summary>
		/// For this window, saving a layout only refreshes its visibility.
		/// </summary>
		void ILayoutItem.Save()
		{
			this.UpdateVisibility();
		}

		void ILayoutItem.RenameLayout(string layout)
		{
			this.SetLayout(layout);
		}

		void ILayoutItem.ApplyLayout(string layout)
		{
			this.OpenLayoutWindow(layout);
		}

		private void OnDuplicateClick(object sender, RoutedEventArgs e)
		{
			var savew = base.Save();
			var duplitab = new Level2Window();
			MainWindow.OpenWindows.Add(duplitab);
			duplitab.Load(savew);
			duplitab.Show();
			// The copy is offset by 20 units so it does not sit exactly on top of the original.
			duplitab.Top += 20.0;
			duplitab.Left += 20.0;
			this.UpdateVisibility();
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			// Existing portfolios are added first, then later ones arrive through OnNewPortfolios.
			this.AddPortfolios(AppSession.GetFeedClient().Portfolios);
			AppSession.GetFeedClient().NewPortfolios += this.OnNewPortfolios;
			this.UpdateVisibility();
		}

		private void OnLayoutsClick(object sender, RoutedEventArgs e)
		{
			var layoutPicker = new LayoutPickerWindow(this);
			layoutPicker.Owner = this;
			layoutPicker.ShowDialog();
		}

		private void OnSymbolKeyUp(object sender, KeyEventArgs e)
		{
			// The search runs only when Enter is released, not on each keystroke.
			if (e.Key != Key.Return)
			{
				return;
			}
			this.SearchSecurity(((TextBox)sender).Text);
		}

		/// <summary>
		/// Unsubscribing releases this window from the feed client's events, including the
		/// NewPortfolios handler added on load.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			AppSession.GetFeedClient().MarketDepthsUpdate -= this.OnMarketDepthsUpdate;
			AppSession.GetFeedClient().NewPositions -= this.OnPositionsChanged;
			AppSession.GetFeedClient().PositionsChanged -= this.OnPositionsChanged;
			AppSession.GetFeedClient().SearchSecuritiesResult -= this.OnSearchSecuritiesResult;
			AppSession.GetFeedClient().NewPortfolios -= this.OnNewPortfolios;
			base.OnClosed(e);
		}

		private void OnNewPortfolios(IEnumerable<Portfolio> portfolios)
		{
			// Portfolio events come from the feed client, so the collection is changed on the UI
			// thread.
			base.Dispatcher.GuiAsync(delegate
			{
				this.AddPortfolios(portfolios);
			});
		}

		/// <summary>
		/// Filter of the latest search, compared with each result to drop stale ones.
		/// </summary>
		private SecurityFilter currentFilter;

		private readonly OrderTicketViewModel viewModel = new OrderTicketViewModel();

		private string layoutName;
	}
}
