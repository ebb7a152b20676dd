/*
 * Lists trades by account and exports the selected account's trades to a text file. The
 * constructor fills the account list with distinct account IDs and selects the first. Export
 * writes a header, then one formatted line per matching trade, and opens the file. The window
 * closes after export, whether saved or cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using Microsoft.Win32;

namespace ChartWindows
{
    public sealed partial class TradeListWindow : StyledWindow
    {
		private List<MyTrade> allTrades;

		public TradeListWindow(IEnumerable<MyTrade> trades)
		{
			InitializeComponent();
			// Tracks IDs already added so each account appears once: trades on A, B, A give the
			// items A, B. Trades without a portfolio are skipped.
			List<string> list = new List<string>();
			foreach (MyTrade trade in trades)
			{
				if (trade.Portfolio != null && !list.Contains(trade.Portfolio.AccountID))
				{
					list.Add(trade.Portfolio.AccountID);
					AccountList.Items.Add(trade.Portfolio.AccountID);
				}
			}
			if (CollectionChecks.HasItems(list))
			{
				AccountList.SelectedIndex = 0;
			}
			// The trades are copied into a list because the sequence was already enumerated once
			// and export needs it again later.
			allTrades = trades.ToList();
		}

		private void OnExportClick(object o, RoutedEventArgs e)
		{
			// With no selection, for example when no trade has a portfolio, nothing happens and
			// the window stays open.
			if (AccountList.SelectedItem == null)
			{
				return;
			}
			string account = AccountList.SelectedItem.ToString();
			// The suggested file name combines the account, looked-up strings and today's short
			// date.
			string text = account + ResourceStrings.LookupString(-1879445204) + DateTime.Now.ToShortDateString() + ResourceStrings.LookupString(-1879442219);
			string filter = ResourceStrings.LookupString(-1879490741);
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				FileName = text,
				DefaultExt = ResourceStrings.LookupString(-1879442219),
				Filter = filter
			};
			// A null dialog result counts as cancel.
			if (saveFileDialog.ShowDialog().GetValueOrDefault())
			{
				List<string> list = new List<string>();
				list.Add(string.Format(ResourceStrings.LookupString(-1879490769), new object[0]));
				foreach (MyTrade trade in allTrades)
				{
					Instrument2 instrument = AppSession.GetFeedClient().FindSecurityBinding(trade.Security);
					// Trades whose security has no instrument binding, or whose account differs,
					// are left out of the file.
					if (instrument != null && trade.Portfolio != null && trade.Portfolio.AccountID == account)
					{
						list.Add(string.Format(ResourceStrings.LookupString(-1879490858), trade.Time.ToString(ResourceStrings.LookupString(-1879446732)), trade.Time.ToString(ResourceStrings.LookupString(-1879447212)), instrument.Name, instrument.ExchangeName, trade.OrderDirection, trade.Volume, trade.Price, trade.Commission, trade.Id));
					}
				}
				text = saveFileDialog.FileName;
				File.WriteAllLines(text, list);
				// Passes the saved path to Process.Start so the file opens straight after writing.
				Process.Start(text);
			}
			Close();
		}

		private void OnCloseClick(object o, RoutedEventArgs e)
		{
			Close();
		}
	}
}
