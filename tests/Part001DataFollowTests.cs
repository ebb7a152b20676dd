using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using Xunit;

namespace Tests.Part001
{
    public class Part001DataFollowTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 2, 10, 0, 0);

        private static Tick T(int sec, int price, int vol, int prevAsk, int newLevel) => new Tick(T0.AddSeconds(sec), price, vol)
        {
            Direction = TradeDirection.Buy, PrevBid = new MarketData { Price = prevAsk - 1 },
            PrevAsk = new MarketData { Price = prevAsk }, NewBidOrAsk = new MarketData { Price = newLevel }
        };

        // Live ticks from the feed: kept in the tick buffer, handed on, and grouped into big trades,
        // a trade started in one batch being completed by the next.
        [Fact]
        public void LiveTicksAreKeptAndBuildBigTradesAcrossBatches()
        {
            var ins = new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false);
            var handed = new List<Tick>();
            var trades = new List<BigTrade>();
            ins.AddTicksHandler(t => handed.AddRange(t));
            ins.AddBigTradesHandler(t => trades.AddRange(t));

            ins.ApplyTicks(new List<Tick> { T(1, 100, 2, 100, 0) });
            Assert.Empty(trades);
            ins.ApplyTicks(new List<Tick> { T(2, 101, 3, 0, 102) });

            Assert.Equal(2, handed.Count);
            Assert.Equal(2, ins.GetHistory(T0).Count);
            Assert.Equal(101, ins.LastPrice);
            Assert.Equal(T0.AddSeconds(2), ins.LastTickTime);
            var bt = Assert.Single(trades);
            Assert.Equal(5, bt.CumulativeVol);
            Assert.Equal(100, bt.FirstPrice);
            Assert.Equal(101, bt.LastPrice);
        }

        // A connector's trades and best bid/ask followed from the hub (TradingCore's trade handler, as AddConnection
        // subscribes it, and its best bid/ask handler) through Instrument2 into the cumulative-trades chart, joined as
        // ChartDataManager joins it: each big trade is listed once and is one bar; a Russian trade's growth, in its own
        // batch or a later one, reaches the update handlers and replaces its bar.
        [Fact]
        public void ConnectorTradesBuildBigTradesThroughTheHub()
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var hub = new TradingCore();
            var newTrades = typeof(TradingCore).GetMethods(Any).Single(m => m.Name.StartsWith("<AddConnection>") && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(IEnumerable<Trade>));
            var bestBidAsk = typeof(TradingCore).GetMethod("HandleMarketDepth", Any);
            (List<BigTrade>, List<BigTrade>, BigTradeCandleBuilder, Security) Join(Instrument2 ins)
            {
                var s = new Security { Code = ins.Name };
                hub.SecurityStates[s] = ins;
                var (listed, updated, bars) = (new List<BigTrade>(), new List<BigTrade>(), new BigTradeCandleBuilder(1, 0, 1m));
                ins.AddBigTradesHandler(ts => { listed.AddRange(ts); ts.ForEach(bars.OnBigTrade); });
                ins.AddTradeHandler(t => { updated.Add(t); bars.OnBigTradeUpdate(t); });
                return (listed, updated, bars, s);
            }
            void Trades(Security s, params (int sec, decimal price, int vol, TradeDirection dir)[] ts) => newTrades.Invoke(hub, new object[]
            { ts.Select(t => new Trade { Security = s, Time = T0.AddSeconds(t.sec), Price = t.price, Volume = t.vol, OrderDirection = t.dir }).ToList() });
            void Quote(Security s, MarketDataType side, decimal price, int vol) =>
                bestBidAsk.Invoke(hub, new object[] { new MarketDepth { Security = s, Type = side, Price = price, Volume = vol, Time = T0 } });

            var es = new Instrument2("ES", "ESH4", 2, 50, 2, "ES", DateTime.MinValue, false) { TickSize = 0.25 };
            var (esListed, esUpdated, esBars, esSec) = Join(es);
            Quote(esSec, MarketDataType.Ask, 100.25m, 150);
            Quote(esSec, MarketDataType.Bid, 100m, 200);
            Trades(esSec, (1, 100.25m, 2, TradeDirection.Buy), (1, 100.5m, 3, TradeDirection.Buy));
            Quote(esSec, MarketDataType.Ask, 100.75m, 40);
            Trades(esSec, (2, 100m, 4, TradeDirection.Sell));
            Quote(esSec, MarketDataType.Bid, 99.75m, 10);
            Assert.Equal(new[] { 5, 4 }, esListed.Select(t => t.CumulativeVol));
            Assert.Equal(new[] { (401, 402, TradeDirection.Buy), (400, 400, TradeDirection.Sell) }, esListed.Select(t => (t.FirstPrice, t.LastPrice, t.Direction)));
            Assert.Equal(2, esListed.Select(t => t.ID).Distinct().Count());
            Assert.Empty(esUpdated);
            Assert.Equal(new[] { 5, 4 }, esBars.RawCandles.Select(b => b.Volume));

            var si = new Instrument2("Si", "SiH4", 0, 1, 3, "Si", DateTime.MinValue, false) { TickSize = 1, ExchangeInfo = new Exchange { TimeZone = "Russian Standard Time" } };
            var (siListed, siUpdated, siBars, siSec) = Join(si);
            Quote(siSec, MarketDataType.Ask, 90000m, 5);
            Trades(siSec, (1, 90000m, 3, TradeDirection.Buy), (1, 90001m, 9, TradeDirection.Buy));
            Trades(siSec, (1, 90001m, 4, TradeDirection.Buy));
            Trades(siSec, (2, 89999m, 2, TradeDirection.Sell));
            Assert.Equal(new[] { 3, 2 }, siListed.Select(t => t.CumulativeVol));
            Assert.Equal(new[] { (siListed[0].ID, siListed[0].Time, 12), (siListed[0].ID, siListed[0].Time, 16) }, siUpdated.Select(t => (t.ID, t.Time, t.CumulativeVol)));
            Assert.NotEqual(siListed[0].ID, siListed[1].ID);
            Assert.Equal(new[] { 16, 2 }, siBars.RawCandles.Select(b => b.Volume));
            Assert.Equal(new[] { 90000, 90001, 90001, 89999 }, si.GetHistory(DateTime.MinValue).Select(t => t.Print.Price));
        }
    }
}
