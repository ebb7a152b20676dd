using System;
using System.Collections.Generic;
using System.Linq;
using ChartWindows;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen;
using Xunit;
using Candle = SyveFen.Candle;

namespace Tests.Part001
{
    // A chart's data: history reply and the bar builders. ChartWindow, TradingManager and ChartDataManager
    // (its TimeAndSalesSettings holds WPF colours, its DrawingObjects a WPF window) cannot load under Mono and are
    // followed by reading.
    public class ChartDataTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 2, 10, 0, 0);

        private static Tick T(double sec, int price, int vol, TradeDirection d = TradeDirection.Buy) =>
            new Tick(T0.AddSeconds(sec), price, vol) { Direction = d };

        private static Instrument2 Ins() => new Instrument2("ES", "ESH4", 0, 1, 2, "ES", DateTime.MinValue, false);

        private static List<Candle> Feed(CandleCreator c, params Tick[] ticks)
        {
            foreach (var t in ticks) c.AddTick(t);
            return c.RawCandles;
        }

        // The data server's reply (Instrument2.SetHistoryCandles with the request's sequence) reaches only the
        // chart hub whose TrackedIndex asked; the progress report goes the same way.
        [Fact]
        public void HistoryReplyReachesTheRequestingChartOnly()
        {
            var ins = Ins();
            var mine = new MarketEventHub(ins);
            var other = new MarketEventHub(ins);
            List<Candle> got = null, wrong = null;
            DateTime? progress = null;
            mine.SubscribeCandlesUpdated((c, i) => got = c);
            mine.SubscribeBarTimeChanged((t, i) => progress = t);
            other.SubscribeCandlesUpdated((c, i) => wrong = c);
            var bars = new List<Candle> { new Candle(T0) };

            ins.ReportHistoryProgress(T0, mine.TrackedIndex);
            ins.SetHistoryCandles(bars, mine.TrackedIndex);

            Assert.Same(bars, got);
            Assert.Null(wrong);
            Assert.Equal(T0, progress);
        }

        // Live trades of ESH4 (tick 0.25) in two batches, the last on the next day, reach each builder as
        // CreateCandleCreator makes it from the chart's settings and ChartDataManager.OnNewTicks hands them
        // on: what indicators read (Candles) is the bar the chart draws, the first trade counts, and the next day opens a
        // bar announced to the updating handler OnCandleAdded hangs on.
        [Fact]
        public void LiveTradesBuildTheSameBarsForChartAndIndicators()
        {
            var ins = Ins();
            ins.TickSize = 0.25;
            var runs = new (CandleCreator, int[], int)[]
            {
                (new PriceStepCandleBuilder(4, 0.25m, ins), new[] { 0, 6, -3, 0 }, 4),
                (new CandleAggregator(4, 2, 6, 0.25m, ins), new[] { 0, 2, 4, -2, 0 }, 3),
                (new RenkoCandleBuilder(4, 7, 0.25m, ins), new[] { 0, 2, 0 }, 6),
                (new PointAndFigureCandleBuilder(4, 0.25m, ins), new[] { 0, 6, -3, 0 }, 4)
            };
            Tick P(double sec, int off, int vol, TradeDirection d) => T(sec, 19200 + off, vol, d);
            foreach (var (c, opens, firstVolume) in runs)
            {
                Candle announced = null;
                c.AddCandleUpdatingHandler(b => announced = b);
                Instrument2.HandlerWrapper onNewTicks = t => t.ForEach(c.AddTick);
                ins.AddTicksHandler(onNewTicks);
                ins.ApplyTicks(new List<Tick> { P(0, 0, 2, TradeDirection.Buy), P(1, 1, 1, TradeDirection.Buy),
                    P(2, 3, 1, TradeDirection.Sell), P(3, 6, 2, TradeDirection.Buy), P(4, 2, 1, TradeDirection.Sell) });
                ins.ApplyTicks(new List<Tick> { P(5, -3, 1, TradeDirection.Buy), P(6, -1, 1, TradeDirection.Sell),
                    P(86400, 0, 1, TradeDirection.Buy) });
                ins.RemoveTicksHandler(onNewTicks);

                var bars = c.RawCandles;
                Assert.Equal(opens, bars.Select(b => b.Open - 19200));
                Assert.Equal(firstVolume, bars[0].Volume);
                Assert.Same(bars[bars.Count - 1], announced);
                Assert.Equal(bars.Select(b => new[] { b.Open * 0.25m, b.High * 0.25m, b.Low * 0.25m, b.Close * 0.25m, b.Volume, b.Delta }),
                    c.Candles.Select(b => new[] { b.Open, b.High, b.Low, b.Close, b.Volume, b.Delta }));
            }
        }

        // Time frames (the chart's standard periods) roll on the period end (5-minute bars start on multiples of
        // 5), daily bars on a new day. A live tick opening a bar raises the updating event the chart's
        // OnCandleAdded hangs on; a tick inside the bar only the changing one.
        [Fact]
        public void TimeFrameBarsRollOnPeriodEndAndNewDay()
        {
            var c = new TimeFrameCandleCreator(TF.M5, 1m, null);
            c.AddCandles(new List<Candle> { new Candle(T0.AddMinutes(-5)) { Open = 100, High = 100, Low = 100, Close = 100 } });
            int opened = 0, changed = 0;
            c.AddCandleUpdatingHandler(b => opened++);
            c.AddCandleChangingHandler(b => changed++);
            Feed(c, T(-60, 100, 1));
            Assert.Equal(new[] { 0, 1 }, new[] { opened, changed });
            var bars = Feed(c, T(60, 100, 1), T(240, 101, 2), T(300, 99, 1), T(1000, 98, 1)).Skip(1).ToList();
            Assert.Equal(new[] { 3, 2 }, new[] { opened, changed });
            Assert.Equal(4, c.Candles.Count);
            Assert.Equal(new[] { T0, T0.AddMinutes(5), T0.AddMinutes(15) }, bars.Select(b => b.BeginTime));
            Assert.Equal(new[] { 100, 101, 100, 101 }, new[] { bars[0].Open, bars[0].High, bars[0].Low, bars[0].Close });
            Assert.Equal(new[] { 3, 1, 1 }, bars.Select(b => b.Volume));
            bars = Feed(new TimeFrameCandleCreator(TF.Day, 1m, null), T(0, 100, 1), T(7200, 105, 1), T(86400, 103, 1));
            Assert.Equal(2, bars.Count);
            Assert.Equal(105, bars[0].Close);
            Assert.Equal(103, bars[1].Open);
        }

        [Fact]
        public void SecondsBarsAlignToThePeriod()
        {
            var bars = Feed(new SecondsCandleCreator(10, 1m, null), T(3, 100, 1), T(9.5, 102, 2), T(10, 101, 1), T(47, 99, 4));
            Assert.Equal(new[] { T0, T0.AddSeconds(10), T0.AddSeconds(40) }, bars.Select(b => b.BeginTime));
            Assert.Equal(new[] { 3, 1, 4 }, bars.Select(b => b.Volume));
            Assert.Equal(102, bars[0].High);
        }

        // RangeUS: starts on a round price, closes a bar past a limit at the limit; same-way limits use the short
        // distance, reversals the long one. The first bar counts its first trade and a second tick does not fail.
        [Fact]
        public void RangeUsBarsFromTheFirstRoundPrice()
        {
            var c = new CandleAggregator(4, 2, 6, 1m, null);
            var bars = Feed(c, T(0, 99, 5), T(1, 100, 1), T(2, 101, 2), T(3, 103, 1), T(4, 97, 1));
            Assert.Equal(2, bars.Count);
            Assert.Equal(new[] { 100, 102, 100, 102 }, new[] { bars[0].Open, bars[0].High, bars[0].Low, bars[0].Close });
            Assert.Equal(3, bars[0].Volume);
            // Up close at 102: limits 104 and 96, so 97 stays in the bar and 95 would close it at 96.
            Assert.Equal(102, bars[1].Open);
            Feed(c, T(6, 95, 1));
            Assert.Equal(96, bars[1].Close);
            Assert.Equal(3, bars.Count);
        }

        // Order flow: a bar is kept only once one price reaches the threshold volume; others are replaced.
        [Fact]
        public void OrderFlowKeepsOnlyBarsReachingTheThreshold()
        {
            var bars = Feed(new TickCandleBuilder2(5, 1m), T(0, 100, 1), T(1, 100, 5), T(2, 101, 1), T(3, 102, 1),
                T(4, 102, 2, TradeDirection.Sell), T(5, 100, 1, TradeDirection.Between));
            Assert.Equal(2, bars.Count);
            Assert.Equal(6, bars[0].Volume);
            Assert.Equal(2, bars[1].Volume);
            Assert.Equal(2, bars[1].Bid);
        }

        // Cumulative trades: one bar per big trade within [min, max); an update of the same trade replaces it,
        // and reaching max drops it, telling the chart which bar went.
        [Fact]
        public void CumulativeTradeBarsFollowTradeUpdates()
        {
            BigTrade Trade(byte id, params int[] vols) => new BigTrade
            { ID = id, CumulativeVol = vols.Sum(), Prints = vols.Select((v, i) => T(id, 100 + i, v)).ToList() };
            var c = new BigTradeCandleBuilder(5, 20, 1m);
            c.OnBigTrade(Trade(1, 3));
            Assert.Empty(c.RawCandles);
            c.OnBigTrade(Trade(2, 6));
            c.OnBigTrade(Trade(3, 7));
            c.OnBigTradeUpdate(Trade(3, 7, 4));
            Assert.Equal(new[] { 6, 11 }, c.RawCandles.Select(b => b.Volume));
            Assert.Equal(101, c.RawCandles[1].High);
            Candle removed = null;
            c.AddCandleRemovingHandler(b => removed = b);
            var last = c.RawCandles[1];
            c.OnBigTradeUpdate(Trade(3, 7, 4, 12));
            Assert.Same(last, removed);
            Assert.Equal(6, Assert.Single(c.RawCandles).Volume);
            // A trade listed before its prints makes no bar; its update adds its own, leaving the earlier bar be.
            var unprinted = new BigTrade { ID = 4, CumulativeVol = 8 };
            c.OnBigTrade(unprinted);
            unprinted.Prints.Add(T(4, 103, 8));
            c.OnBigTradeUpdate(unprinted);
            Assert.Equal(new[] { 6, 8 }, c.RawCandles.Select(b => b.Volume));
        }

        // A chart scale of 5 rounding up (not by the lower value): a loaded bar's levels land on the rows the live
        // ticks land on (a spread's price can be negative).
        [Fact]
        public void ScaledBarLevelsMatchScaledTicks()
        {
            foreach (var price in new[] { 16, 18, -17 })
            {
                var bar = new Candle();
                bar.CalculateTick(T(0, price, 1));
                Assert.Equal(new[] { T(0, price, 1).ScaleIt(5, false).Print.Price }, bar.ScaleIt(5, false).AllPrices.Keys);
            }
        }
    }
}
