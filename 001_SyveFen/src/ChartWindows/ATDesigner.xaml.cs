/*
 * Handles the main window's closing sequence, its menu and command handlers, and a capped log
 * list, all working through the session's feed client. On close, the user confirms active orders
 * and open positions first, then a save prompt or an exit prompt, and any refusal cancels the
 * close before state is touched. When auto-subscription is set, the workspace and a login string
 * are saved before the tray icon is disposed and every feed connection is dropped. Portfolio and
 * position commands show modal editors and pass the result back to the feed client.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Database;
using SyveFen.ViewModel.Support;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
	public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged
	{
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Both counts come from the live feed client, so they reflect orders and positions at
			// the moment of closing.
			int activeOrders = AppSession.GetFeedClient().Orders.Count(IsOrderActive);
			int openPositions = AppSession.GetFeedClient().Positions.Count(IsPositionOpen);
			if (activeOrders > 0 || openPositions > 0)
			{
				// The prompt is built from up to two count lines followed by the closing question;
				// with 3 orders and no positions it holds only the order line and the question.
				string val = string.Empty;
				if (activeOrders > 0)
				{
					val = string.Format(SyveFen.Properties.Resources.NToolTipActiveOrdersFoundQuestion, activeOrders) + Environment.NewLine;
				}
				if (openPositions > 0)
				{
					val = val + string.Format(SyveFen.Properties.Resources.NToolTipActivePositionsFoundQuestion, openPositions) + Environment.NewLine;
				}
				val += SyveFen.Properties.Resources.NBrokerLastOrderEnabledClosingQuestion;
				MessageBoxResult ordersAnswer = WPFMessageBox.Show(this, val, SyveFen.Properties.Resources.UMessageBoxInformation, MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (ordersAnswer == MessageBoxResult.No)
				{
					e.Cancel = true;
					return;
				}
			}
			// With a non-empty server name and isLoaded false, the user picks whether to save; in
			// every other case only an exit confirmation is shown. A user who already confirmed
			// orders or positions is asked again here.
			if (!isLoaded && ServerName != string.Empty)
			{
				MessageBoxResult saveAnswer = WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.NToolTipLoginLastUsedQuestion, ServerName), SyveFen.Properties.Resources.UMessageBoxInformation, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				if (saveAnswer == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				if (saveAnswer == MessageBoxResult.No)
				{
					// No and Yes set autoSubscribe, which decides below whether the workspace and
					// login are stored.
					autoSubscribe = false;
				}
				if (saveAnswer == MessageBoxResult.Yes)
				{
					autoSubscribe = true;
				}
			}
			else
			{
				MessageBoxResult exitAnswer = WPFMessageBox.Show(this, SyveFen.Properties.Resources.NBrokerLastOrderEnabledClosingQuestion, SyveFen.Properties.Resources.UMessageBoxInformation, MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (exitAnswer == MessageBoxResult.No)
				{
					e.Cancel = true;
					return;
				}
			}
			if (autoSubscribe)
			{
				// num records whether a real server name existed. When ServerName is empty a
				// substitute name is used for the workspace, but the login string is not saved.
				bool num = true;
				if (ServerName == string.Empty)
				{
					ServerName = ResourceStrings.LookupString(-1879459228);
					num = false;
				}
				SaveWorkspace(ServerName + ResourceStrings.LookupString(-1879460797), ResourceStrings.LookupString(-1879460791), true);
				// Login, password, license key and server name are combined through a looked-up
				// format string and kept in settings for later sessions.
				string value = string.Format(ResourceStrings.LookupString(-1879459235), new object[] { AppSession.Login, AppSession.Password, AppSession.GetLicenseKey(), ServerName });
				if (num)
				{
					SettingsStorage.Save(ResourceStrings.LookupString(-1879459273), value);
				}
			}
			// Runs only once every prompt has been passed, so a cancelled close leaves the tray
			// icon and connections in place.
			trayIcon.Dispose();
			AppSession.GetFeedClient().DisconnectAll();
		}

		private void AddLogItem(LogItem item)
		{
			// New entries go to the front, so the list is ordered newest first.
			logItems.Insert(0, item);
			// One removal per insert keeps the list at 500 entries by dropping the oldest, as long
			// as nothing else grows it past that.
			if (logItems.Count > 500)
			{
				logItems.RemoveAt(logItems.Count - 1);
			}
		}

		private void UpdateStatusVisibility()
		{
			trayImage.Visibility = Visibility.Hidden;
			if (AppSession.GetFeedClient().IsConnected)
			{
				trayImage.Visibility = Visibility.Visible;
			}
		}

		private void mi_AddPortfolio_Click(object sender, ExecutedRoutedEventArgs e)
		{
			Portfolio oPortfolio = new Portfolio();
			PortfolioEditorWindow window = new PortfolioEditorWindow(oPortfolio);
			window.Owner = this;
			bool? result = window.ShowDialog();
			// ShowDialog returns nullable bool, so both true and null count as accepted and the
			// portfolio is added.
			if (result != false)
			{
				AppSession.GetFeedClient().AddPortfolio(oPortfolio);
			}
		}

		private void CanEditPortfolio(object sender, CanExecuteRoutedEventArgs e)
		{
			Portfolio portfolio = e.Parameter as Portfolio;
			// Editing needs a portfolio that has at least one account; a null or non-Portfolio
			// parameter disables the command.
			e.CanExecute = portfolio != null && portfolio.Accounts.Count > 0;
		}

		private void CanRemovePortfolio(object sender, CanExecuteRoutedEventArgs e)
		{
			Portfolio portfolio = e.Parameter as Portfolio;
			e.CanExecute = portfolio != null && portfolio.Accounts.Count > 0;
		}

		private void CanClosePosition(object sender, CanExecuteRoutedEventArgs e)
		{
			Position position = e.Parameter as Position;
			e.CanExecute = position != null && position.Portfolio.Accounts.Count > 0;
		}

		private void ClosePositionCommand(object sender, ExecutedRoutedEventArgs e)
		{
			Position oPosition = (Position)e.Parameter;
			// The trade is prefilled with the position's average price and volume, and the dialog
			// edits it in place.
			MyTrade myTrade = new MyTrade
			{
				Time = DateTime.Now,
				Portfolio = oPosition.Portfolio,
				Security = oPosition.Security,
			};
			myTrade.Order = new Order
			{
				Portfolio = oPosition.Portfolio,
				Security = oPosition.Security,
			};
			myTrade.Price = oPosition.AveragePrice;
			myTrade.Volume = oPosition.Volume;
			MyTrade result = myTrade;
			TradeDialog window = new TradeDialog();
			window.Owner = this;
			window.Trade = result;
			bool? result2 = window.ShowDialog();
			// The trade is sent only for the difference between the entered volume and the
			// position volume. With a position of 10, entering 15 buys 5 and entering 4 sells 6;
			// entering 10 sends nothing.
			if (result2 != false && result.Volume != oPosition.Volume)
			{
				if (result.Volume > oPosition.Volume)
				{
					result.OrderDirection = OrderDirections.Buy;
					int num3 = result.Volume - oPosition.Volume;
					result.Volume = num3;
					result.OpenVolume = num3;
				}
				else
				{
					result.OrderDirection = OrderDirections.Sell;
					int num4 = oPosition.Volume - result.Volume;
					result.Volume = num4;
					result.OpenVolume = num4;
				}
				// The order copies the trade's time, direction, price and volume and is marked
				// fully done, so it goes through as an executed trade with no pending quantity.
				result.Order.Time = result.Time;
				result.Order.Direction = result.OrderDirection;
				result.Order.Price = result.Price;
				result.Order.QuantityToFill = result.Volume;
				result.Order.Unfilled = 0;
				result.Order.State = OrderStates.Done;
				AppSession.GetFeedClient().ProcessTrade(result);
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Order order = ((FrameworkElement)sender).DataContext as Order;
			// Orders with nothing left to fill are not cancelled.
			if (order == null || order.QuantityToFill == 0)
			{
				return;
			}
			AppSession.GetFeedClient().CancelOrder(order);
		}

		private void mi_OpenLevel2_Click(object sender, RoutedEventArgs e)
		{
			Level2Window item2 = new Level2Window();
			// These windows are kept in OpenWindows and shown without an owner, unlike the dialogs
			// below, which are owned by this window.
			OpenWindows.Add(item2);
			item2.Show();
		}

		private void mi_OpenAutofollow_Click(object sender, RoutedEventArgs e)
		{
			AutofollowWindow item2 = new AutofollowWindow();
			OpenWindows.Add(item2);
			item2.Show();
		}

		private void mi_AudioConfig_Click(object sender, RoutedEventArgs e)
		{
			SoundSettingsWindow window = new SoundSettingsWindow();
			window.Owner = this;
			window.ShowDialog();
		}

		private void mi_OpenDialogTwo_Click(object sender, RoutedEventArgs e)
		{
			OwnedDialogTwo window = new OwnedDialogTwo();
			window.Owner = this;
			window.ShowDialog();
		}

		private void mi_OpenMainSettings_Click(object sender, RoutedEventArgs e)
		{
			MainSettingsWindow window = new MainSettingsWindow();
			window.Owner = this;
			window.Show();
		}

		private void Mi_SetTapeLimit_Click(object sender, RoutedEventArgs e)
		{
			SupportWindow val = new SupportWindow(WindowType.TapeLimit);
			val.Owner = this;
			val.ShowDialog();
		}

		private void ServerStatus_MouseDown(object sender, MouseButtonEventArgs e)
		{
			trayContextMenu.IsOpen = true;
		}

		private void mi_OpenTradeList_Click(object sender, RoutedEventArgs e)
		{
			TradeListWindow window = new TradeListWindow(MyTrades);
			window.Owner = this;
			window.ShowDialog();
		}

		private static void SavePortfolioAsNew(Portfolio portfolio)
		{
			// The two portfolio save helpers differ only in the second flag passed to Cache.Save.
			Cache cache = AppSession.GetDataCache();
			cache.Save(portfolio, true, false);
		}

		private static void SavePortfolioAsExisting(Portfolio portfolio)
		{
			Cache cache = AppSession.GetDataCache();
			cache.Save(portfolio, false, false);
		}
	}
}
