using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using OBVENO.DataFeedsCore;
using Xunit;

namespace Tests.Part025
{
	public class TransaqConnectorTests
	{
		private static T Take<T>(BlockingCollection<T> items)
		{
			Assert.True(items.TryTake(out var item, 5000), "timed out");
			return item;
		}

		/// <summary>
		/// The callback XML reaches the connector through the handler it gives the library loader (Enqueue);
		/// the TXML library itself is loaded through kernel32 and needs Windows.
		/// </summary>
		[Fact]
		public void CallbackMessagesConnectAndLoadPortfolioAndSecurities()
		{
			var c = new TransaqConnector.TransaqConnector();
			var callback = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), c,
				c.GetType().GetMethod("Enqueue", BindingFlags.NonPublic | BindingFlags.Instance));
			var connected = new BlockingCollection<bool>();
			var portfolios = new BlockingCollection<Portfolio>();
			var securities = new BlockingCollection<Security>();
			c.Connected += () => connected.Add(true);
			c.NewPortfolios += p => { foreach (var x in p) portfolios.Add(x); };
			c.NewSecurities += s => { foreach (var x in s) securities.Add(x); };

			callback("<server_status connected=\"true\"/>");
			callback("<client id=\"C1\"><currency>SUR</currency><market>1</market></client>");
			callback("<securities>" +
				"<security secid=\"7\" active=\"true\"><seccode>SBER</seccode><board>TQBR</board><market>2</market><decimals>2</decimals><minstep>0.01</minstep><point_cost>1</point_cost><lotsize>10</lotsize></security>" +
				"<security secid=\"8\" active=\"false\"><seccode>OLD</seccode><board>TQBR</board><market>2</market></security>" +
				"<security secid=\"9\" active=\"true\"><seccode>SiZ5</seccode><board>FUT</board><market>4</market><decimals>0</decimals><minstep>1</minstep><point_cost>100</point_cost><lotsize>1</lotsize></security>" +
				"<security secid=\"10\" active=\"true\"><seccode>GAZP</seccode><board>TQBR</board><market>1</market><decimals>2</decimals><minstep>0.01</minstep><point_cost>1</point_cost><lotsize>10</lotsize></security>" +
				"</securities>");

			Assert.True(Take(connected));
			Assert.True(c.IsConnected);
			Assert.Equal(("C1", "1"), (Take(portfolios).AccountID, c.Portfolios.Single().DepoName));
			var secs = new[] { Take(securities), Take(securities), Take(securities) };
			var sber = secs.Single(s => s.Code == "SBER");
			// Point cost 1, step 0.01, 2 decimals: 1 * 0.01 * 100 / 100.
			Assert.Equal(("SBER@TQBR", SecType.Stock, 10, 0.01m), (sber.SecurityId, sber.Type, sber.LotSize, sber.TickCost));
			var si = secs.Single(s => s.Code == "SiZ5");
			Assert.Equal(("SiZ5@FORTS", "FORTS", SecType.Future), (si.SecurityId, si.Exchange, si.Type));
			// Market 1 is the stock market, as 2 is; only 4 is futures.
			Assert.Equal(SecType.Stock, secs.Single(s => s.Code == "GAZP").Type);
			Assert.Equal(3, c.Securities.Count());
		}

		/// <summary>A level's removal is sent as a new zero-volume entry; the entry sent before keeps its volume.</summary>
		[Fact]
		public void RemovedLevelLeavesTheEarlierReportAlone()
		{
			var c = new TransaqConnector.TransaqConnector();
			var callback = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), c,
				c.GetType().GetMethod("Enqueue", BindingFlags.NonPublic | BindingFlags.Instance));
			var depths = new BlockingCollection<MarketDepth>();
			c.MarketDepthsUpdate += d => { foreach (var x in d) depths.Add(x); };

			callback("<securities><security secid=\"7\" active=\"true\"><seccode>SBER</seccode><board>TQBR</board><market>2</market><decimals>2</decimals><minstep>0.01</minstep></security></securities>");
			callback("<quotes><quote secid=\"7\"><price>100</price><buy>5</buy></quote></quotes>");
			var set = Take(depths);
			callback("<quotes><quote secid=\"7\"><price>100</price><buy>-1</buy></quote></quotes>");
			var removed = Take(depths);
			Assert.Equal((MarketDataType.Bid, 100m, 0), (removed.Type, removed.Price, removed.Volume));
			Assert.Equal(5, set.Volume);
		}
	}
}
