using System;
using System.Collections.Concurrent;
using System.Linq;
using IBApi;
using IBConnector;
using OBVENO.DataFeedsCore;
using Xunit;
using Order = OBVENO.DataFeedsCore.Order;

namespace Tests.Part019
{
	// Each test talks to its own stand-in TWS (its own port), so tests do not share orders or books.
	public class IBConnectorTests
	{
		internal static T Wait<T>(BlockingCollection<T> q, Func<T, bool> match)
		{
			var end = DateTime.UtcNow.AddSeconds(5);
			while (q.TryTake(out var item, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
				if (match(item))
					return item;
			throw new TimeoutException("expected event did not arrive");
		}

		/// <summary>Gives the port's TWS account DU100001 and products ES and CL, connects and waits for the start-up load to end with the account balance.</summary>
		internal static IBConnector.IBConnector Connect(int port, int clientId = 1)
		{
			var tws = Tws.At(port);
			tws.Accounts["DU100001"] = 100000;
			tws.Products["ES"] = Tuple.Create("GLOBEX", 0.25, "50");
			tws.Products["CL"] = Tuple.Create("NYMEX", 0.01, "1000");
			var c = new IBConnector.IBConnector { Port = port, ClientId = clientId, MarketDataStreamEnabled = true };
			var balances = new BlockingCollection<Portfolio>();
			c.PortfoliosChanged += p => { foreach (var x in p) balances.Add(x); };
			c.Connect();
			Wait(balances, p => p.Balance == 100000m);
			Assert.True(c.IsConnected);
			return c;
		}

		internal static Security Find(IBConnector.IBConnector c, string code)
		{
			var results = new BlockingCollection<Tuple<Exception, Security[]>>();
			c.SearchSecuritiesResult += (f, e, s) => results.Add(Tuple.Create(e, s.ToArray()));
			c.SearchSecurities(new SecurityFilter { Code = code, Type = SecType.Future });
			var r = Wait(results, x => true);
			return r.Item2.SingleOrDefault();
		}

		internal static Order Limit(IBConnector.IBConnector c, Security s, OrderDirections d, decimal price, int qty, string oca = "") =>
			new Order { Security = s, Portfolio = c.Portfolios.First(p => p.AccountID == "DU100001"), Direction = d, Type = OrderTypes.Limit, Price = price, QuantityToFill = qty, OCOGroup = oca };

		[Fact]
		public void ContractQuoteDepthAndOrderPlacedThenCancelled()
		{
			var c = Connect(17101);
			var es = Find(c, "ESZ5");
			Assert.Equal("GLOBEX", es.Exchange);
			Assert.Equal(0.25m, es.TickSize);
			Assert.Equal(12.5m, es.TickCost);
			Assert.Equal(new[] { "GLOBEX" }, c.GetRoutes(es));

			var depth = new BlockingCollection<MarketDepth>();
			var best = new BlockingCollection<MarketDepth>();
			var changes = new BlockingCollection<Order>();
			c.MarketDepthsUpdate += d => { foreach (var x in d) depth.Add(x); };
			c.BestBidAskUpdates += best.Add;
			c.NewOrders += o => { foreach (var x in o) changes.Add(x); };
			c.OrderChanged += changes.Add;
			c.SubscribeToMarketData(es, SubscriptionType.All);

			var order = Limit(c, es, OrderDirections.Buy, 4000m, 2);
			c.RegisterOrder(order);
			Wait(changes, o => o == order && o.State == OrderStates.Active);
			Wait(depth, d => d.Type == MarketDataType.Bid && d.Price == 4000m && d.Volume == 2);
			Wait(best, d => d.Type == MarketDataType.Bid && d.Price == 4000m);
			Assert.Contains(order, c.Orders);

			c.CancelOrder(order);
			Wait(changes, o => o == order && o.State == OrderStates.Done);
			Assert.Equal(4000m, es.BestBidPrice);
			Wait(depth, d => d.Price == 4000m && d.Volume == 0);
			c.Disconnect();
		}

		[Fact]
		public void UnknownContractGivesEmptyResultWithError()
		{
			var c = Connect(17102);
			var results = new BlockingCollection<Tuple<Exception, Security[]>>();
			c.SearchSecuritiesResult += (f, e, s) => results.Add(Tuple.Create(e, s.ToArray()));
			c.SearchSecurities(new SecurityFilter { Code = "ZZZZ9", Type = SecType.Future });
			var r = Wait(results, x => true);
			Assert.NotNull(r.Item1);
			Assert.Empty(r.Item2);
			c.Disconnect();
		}

		[Fact]
		public void CrudeQuotesTradesAndDepthShareOneScale()
		{
			var c = Connect(17103);
			var cl = Find(c, "CLZ5");
			Assert.Equal(1m, cl.TickSize);
			var depth = new BlockingCollection<MarketDepth>();
			var best = new BlockingCollection<MarketDepth>();
			var trades = new BlockingCollection<Trade>();
			c.MarketDepthsUpdate += d => { foreach (var x in d) depth.Add(x); };
			c.BestBidAskUpdates += best.Add;
			c.NewTrades += t => { foreach (var x in t) trades.Add(x); };
			c.SubscribeToMarketData(cl, SubscriptionType.All);
			c.RegisterOrder(Limit(c, cl, OrderDirections.Sell, 7350m, 1));
			Wait(depth, d => d.Type == MarketDataType.Ask && d.Price == 7350m);
			// The quote ticks carry the exchange; the depth's top row does not.
			Assert.Equal(7350m, Wait(best, d => d.ECN != null).Price);
			c.RegisterOrder(Limit(c, cl, OrderDirections.Buy, 7350m, 1));
			Assert.Equal(7350m, Wait(trades, t => true).Price);
			// An order on another security object of the same instrument, whose contract details are not stored, goes out on the stored contract, scaled.
			c.RegisterOrder(Limit(c, new Security { Code = cl.Code, Instrument = cl.Instrument }, OrderDirections.Sell, 7360m, 1));
			Wait(depth, d => d.Type == MarketDataType.Ask && d.Price == 7360m);
			c.Disconnect();
		}

		// The order's OCO group goes to TWS as its OCA group, which TWS cancels the rest of when one fills.
		[Fact]
		public void OcoGroupGoesOutAsTheOcaGroup()
		{
			var c = Connect(17104);
			var es = Find(c, "ESH6");
			var changes = new BlockingCollection<Order>();
			var fills = new BlockingCollection<MyTrade>();
			c.OrderChanged += changes.Add;
			c.NewMyTrades += t => { foreach (var x in t) fills.Add(x); };
			var target = Limit(c, es, OrderDirections.Sell, 4010m, 1, "bracket");
			var stop = Limit(c, es, OrderDirections.Sell, 3990m, 1, "bracket");
			stop.Type = OrderTypes.Stop;
			stop.TriggerPrice = 3990m;
			c.RegisterOrders(new[] { target, stop });
			c.RegisterOrder(Limit(c, es, OrderDirections.Buy, 4010m, 1));
			Wait(fills, t => t.Order == target);
			Wait(changes, o => o == stop && o.State == OrderStates.Done);
			c.Disconnect();
		}

		[Fact]
		public void FillsCarryTheirOwnSizesAndPositionsFollowThem()
		{
			Tws.At(17106).Accounts["DU100002"] = 5000;
			var c = Connect(17106);
			var es = Find(c, "ESU6");
			var fills = new BlockingCollection<MyTrade>();
			var positions = new BlockingCollection<Position>();
			c.NewMyTrades += t => { foreach (var x in t) fills.Add(x); };
			c.NewPositions += p => { foreach (var x in p) positions.Add(x); };
			c.PositionsChanged += p => { foreach (var x in p) positions.Add(x); };
			var sell = Limit(c, es, OrderDirections.Sell, 4000m, 3);
			sell.Portfolio = c.Portfolios.First(p => p.AccountID == "DU100002");
			c.RegisterOrder(sell);
			c.RegisterOrder(Limit(c, es, OrderDirections.Buy, 4000m, 1));
			c.RegisterOrder(Limit(c, es, OrderDirections.Buy, 4000m, 2));
			Assert.Equal(1, Wait(fills, t => t.Order == sell).Volume);
			Assert.Equal(2, Wait(fills, t => t.Order == sell).Volume);
			Wait(positions, p => p.Portfolio.AccountID == "DU100001" && p.Volume == 3);
			Wait(positions, p => p.Portfolio == sell.Portfolio && p.Volume == -3);
			c.Disconnect();
		}

		[Fact]
		public void AllocationAmountIsWrittenWithAPointInAnyCulture()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal("<Allocation><Acct>DU100001</Acct><Amount>12.5</Amount></Allocation>", new Allocation("DU100001", 12.5).ToXmlString());
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void StartUpLoadsAdviserProfilesPositionsOpenOrdersAndFills()
		{
			var tws = Tws.At(17105);
			var profile = new AllocationProfile("Group1", 1);
			profile.Allocations.Add(new Allocation("DU100001", 100));
			tws.FaXml = "<ListOfAllocationProfiles>" + profile.ToXmlString() + "</ListOfAllocationProfiles>";
			tws.Accounts["DU100002"] = 5000;
			var first = Connect(17105);
			var es = Find(first, "ESM6");
			var sell = Limit(first, es, OrderDirections.Sell, 4000m, 3);
			sell.Portfolio = first.Portfolios.First(p => p.AccountID == "DU100002");
			first.RegisterOrder(sell);
			first.RegisterOrder(Limit(first, es, OrderDirections.Buy, 4000m, 2));
			var stop = Limit(first, es, OrderDirections.Sell, 0m, 1);
			stop.Type = OrderTypes.Stop;
			stop.TriggerPrice = 3990m;
			first.RegisterOrder(stop);
			first.Disconnect();

			var c = new IBConnector.IBConnector { Port = 17105, ClientId = 2 };
			var portfolios = new BlockingCollection<Portfolio>();
			var positions = new BlockingCollection<Position>();
			var orders = new BlockingCollection<Order>();
			var fills = new BlockingCollection<MyTrade>();
			c.NewPortfolios += p => { foreach (var x in p) portfolios.Add(x); };
			c.NewPositions += p => { foreach (var x in p) positions.Add(x); };
			c.NewOrders += o => { foreach (var x in o) orders.Add(x); };
			c.NewMyTrades += t => { foreach (var x in t) fills.Add(x); };
			c.Connect();
			var adviser = Wait(portfolios, p => p.IsAdviserPortfolio);
			Assert.Equal("Group1", adviser.AccountID);
			var sub = ((AllocationSubAccounts)adviser.Data).subaccounts.Single();
			Assert.Equal("DU100001", sub.Key.AccountID);
			Assert.Equal(100, sub.Value);
			var pos = Wait(positions, p => p.Portfolio.AccountID == "DU100001");
			Assert.Equal("ESM6", pos.Security.Code);
			Assert.Equal(2, pos.Volume);
			var open = Wait(orders, o => o.Direction == OrderDirections.Sell);
			Assert.Equal("DU100002", open.Portfolio.AccountID);
			Assert.Equal((OrderTypes.Limit, 4000m), (open.Type, open.Price));
			Assert.Equal(OrderTypes.Stop, Wait(orders, o => o.TriggerPrice == 3990m).Type);
			Assert.Equal(2, Wait(fills, t => t.OrderDirection == OrderDirections.Buy).Volume);
			c.Disconnect();
		}
	}
}
