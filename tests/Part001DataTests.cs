using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OBVENO.DataFeedsCore.Statistics;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Spreads;
using Xunit;
using Candle = SyveFen.Candle;

namespace Tests.Part001
{
    public class Part001DataTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 2, 10, 0, 0);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p001d_" + Guid.NewGuid().ToString("N"));
        private readonly string _oldRoot = SettingsStorage.RootFolder;

        public Part001DataTests() => SettingsStorage.RootFolder = _root;

        public void Dispose()
        {
            SettingsStorage.RootFolder = _oldRoot;
            try { Directory.Delete(_root, true); } catch { }
        }

        private static Tick T(int sec, int price, int vol, TradeDirection dir) => new Tick(T0.AddSeconds(sec), price, vol) { Direction = dir };

        // One tick sequence for every builder: (seconds, price, volume, side).
        private static readonly Tick[] Seq =
        {
            T(0, 100, 2, TradeDirection.Buy), T(20, 103, 1, TradeDirection.Sell), T(50, 99, 3, TradeDirection.Buy),
            T(70, 101, 4, TradeDirection.Sell), T(80, 106, 2, TradeDirection.Buy), T(130, 105, 1, TradeDirection.Buy),
        };

        private static List<Candle> Build(CandleCreator c, params Tick[] ticks)
        {
            foreach (var t in ticks.Length == 0 ? Seq : ticks) c.AddTick(t);
            Assert.Equal(c.RawCandles.Count, c.Candles.Count);
            return c.RawCandles;
        }

        private static void Ohlc(Candle c, int o, int h, int l, int cl) => Assert.Equal(new[] { o, h, l, cl }, new[] { c.Open, c.High, c.Low, c.Close });

        [Fact]
        public void MinuteBars()
        {
            var bars = Build(new MinuteCandleBuilder(1, 1m, null));
            Assert.Equal(new[] { T0, T0.AddMinutes(1), T0.AddMinutes(2) }, bars.Select(b => b.BeginTime));
            Ohlc(bars[0], 100, 103, 99, 99);
            Assert.Equal(new[] { 6, 6, 1 }, bars.Select(b => b.Volume));
            Assert.Equal(new[] { 4, -2, 1 }, bars.Select(b => b.Delta));
            Assert.Equal(3, bars[0].Ticks);
            // 5-minute bars start on multiples of 5 and a gap leaves no empty bar.
            bars = Build(new MinuteCandleBuilder(5, 1m, null), T(190, 1, 1, TradeDirection.Buy), T(299, 2, 1, TradeDirection.Buy), T(300, 3, 1, TradeDirection.Buy), T(1020, 4, 1, TradeDirection.Buy));
            Assert.Equal(new[] { T0, T0.AddMinutes(5), T0.AddMinutes(15) }, bars.Select(b => b.BeginTime));
        }

        [Fact]
        public void TickCountBars()
        {
            var bars = Build(new TickCountCandleBuilder(2, 1m, null));
            Assert.Equal(new[] { 2, 2, 2 }, bars.Select(b => b.Ticks));
            Ohlc(bars[1], 99, 101, 99, 101);
            Assert.Equal(new[] { 3, 7, 3 }, bars.Select(b => b.Volume));
            Assert.Equal(new[] { 1, -1, 3 }, bars.Select(b => b.Delta));
        }

        [Fact]
        public void VolumeAndDeltaBars()
        {
            var bars = Build(new VolumeCandleBuilder(4, 1m, null));
            Assert.Equal(new[] { 6, 4, 3 }, bars.Select(b => b.Volume));
            Ohlc(bars[2], 106, 106, 105, 105);
            bars = Build(new TickRangeCandleBuilder(3, 1m, null));
            Assert.Equal(new[] { 4, -4, 3 }, bars.Select(b => b.Delta));
            Assert.Equal(new[] { 6, 4, 3 }, bars.Select(b => b.Volume));
        }

        [Fact]
        public void RangeBars()
        {
            var bars = Build(new TickCandleBuilder(4, 1m, null));
            Assert.Equal(2, bars.Count);
            Ohlc(bars[0], 100, 103, 99, 101);
            Ohlc(bars[1], 106, 106, 105, 105);
            Assert.Equal(new[] { 10, 3 }, bars.Select(b => b.Volume));
        }

        [Fact]
        public void NewSessionOpensNewBar()
        {
            var next = new Tick(T0.AddDays(1), 104, 1) { Direction = TradeDirection.Sell };
            var bars = Build(new VolumeCandleBuilder(100, 1m, null), Seq.Concat(new[] { next }).ToArray());
            Assert.Equal(2, bars.Count);
            Assert.Equal(13, bars[0].Volume);
            Assert.Equal(T0.AddDays(1), bars[1].BeginTime);
            Assert.Equal(-1, bars[1].Delta);
        }

        private static SerializedBar Bar(int minute, double close)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(TimeHelper.ConvertTime(T0.AddMinutes(minute)));
            foreach (var v in new[] { 10.0, 12.0, 9.0, close }) w.Write(v);
            ms.Position = 0;
            return new SerializedBar(new BinaryReader(ms));
        }

        [Fact]
        public void TickCache_WrittenAndReadBack()
        {
            var cache = new TickCache();
            Assert.Equal(3, cache.MergeRecords("ES|1", new List<SerializedBar> { Bar(2, 11), Bar(0, 11), Bar(1, 11) }).Count);
            // The newest bar is not stored.
            var info = cache.ReadCacheInfo("ES|1");
            Assert.True(info.IsEnabled);
            Assert.Equal(new[] { Bar(0, 0).Time, Bar(1, 0).Time }, new[] { info.StartTime, info.EndTime });
            // Stored bars win; only bars outside the stored span are taken.
            var merged = cache.MergeRecords("ES|1", new List<SerializedBar> { Bar(1, 99), Bar(2, 11), Bar(3, 11) });
            Assert.Equal(new[] { 0, 1, 2, 3 }, merged.Select(b => (int)(b.Time - Bar(0, 0).Time).TotalMinutes));
            Assert.Equal(new[] { 10.0, 12.0, 9.0, 11.0 }, new[] { merged[1].Open, merged[1].High, merged[1].Low, merged[1].Close });
            cache.DeleteCache("ES|1");
            Assert.False(cache.ReadCacheInfo("ES|1").IsEnabled);
        }

        [Fact]
        public void SpreadFormula_OverTwoPrices()
        {
            var calc = new SpreadCalculator(new SpreadSettings { Formula = "ES-2*NQ" });
            Assert.Equal("es-2*nq", calc.LowerFormula);
            var parser = new FormulaParser();
            Assert.Equal(new[] { "es", "nq" }, parser.GetVariableNames(calc.LowerFormula));
            var prices = new Dictionary<string, PriceTimeEntry>
            {
                { "es", new PriceTimeEntry { Price = 4500.25m, Time = T0 } }, { "nq", new PriceTimeEntry { Price = 1500m, Time = T0.AddSeconds(5) } },
            };
            var r = parser.Substitute(parser.ParseFormula(calc.LowerFormula).Names, prices);
            Assert.Equal(1500.25m, r.Price);
            Assert.Equal(T0.AddSeconds(5), r.Time);
            decimal Eval(string f) => parser.Substitute(parser.ParseFormula(f).Names, prices).Price;
            Assert.Equal(1500.125m, Eval("(es-nq)/2"));
            Assert.Equal(2000.25m, Eval("es-nq-1000"));
            Assert.Equal(0m, Eval("es/0"));
        }

        // The statistics panel's export of a manager holding one closed trade and its two executions, written and read back
        // (the manager's SQLite cache can't run under Mono, so the test fills its lists).
        [Fact]
        public void StatisticsWorkbook_ThreeSheets()
        {
            Directory.CreateDirectory(_root);
            var db = new DbStatisticsManager(null);
            db.MyTrades.Add(new MyTrade { Id = "1", AccountID = "A", SecurityId = "ES", OrderDirection = OrderDirections.Buy, Price = 100m, Volume = 2, Time = T0 });
            db.MyTrades.Add(new MyTrade { Id = "2", AccountID = "A", SecurityId = "ES", OrderDirection = OrderDirections.Sell, Price = 103m, Volume = 2, Time = T0.AddMinutes(1) });
            db.HistoryMyTrades.Add(new HistoryMyTrade { AccountID = "A", SecurityId = "ES", OpenTime = T0, OpenPrice = 100m, OpenVolume = 2, CloseTime = T0.AddMinutes(1), ClosePrice = 103m, CloseVolume = 2, PricePnL = 3m, PnL = 6m, IsLong = true });
            db.Statistics.Refresh();
            string file = Path.Combine(_root, "s.xml");
            File.WriteAllText(file, (string)typeof(SyveFen.Properties.Resources).Assembly.GetType("StatisticsExporter").GetMethod("ExportToXml").Invoke(null, new object[] { db }));
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            var sheets = XDocument.Load(file).Root.Elements(ss + "Worksheet").ToList();
            Assert.Equal(new[] { "Statistics", "Journal", "Executions" }, sheets.Select(w => (string)w.Attribute(ss + "Name")));
            string[] Row(int sheet, int row) => sheets[sheet].Descendants(ss + "Row").ElementAt(row).Elements(ss + "Cell").Select(c => c.Value).ToArray();
            Assert.Equal(new[] { "A", "ES", "02.01.2024 10:00:00", "100", "2", "02.01.2024 10:01:00", "103", "2", "3", "0", "6", "" }, Row(1, 1));
            Assert.Equal(new[] { "Net profit", "6", "6", "0" }, Row(0, 1));
            Assert.Equal(new[] { "Largest losing trade", "0", "0", "0" }, Row(0, 10));
            Assert.Equal(new[] { "A", "ES", "02.01.2024 10:01:00", "2", "Sell", "103", "2", "", "0" }, Row(2, 2));
        }
    }
}
