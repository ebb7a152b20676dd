using System;
using System.IO;
using System.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using Xunit;

namespace Tests.Part015
{
	public class TickDecodingTests
	{
		private static Tick RoundTrip(ServerTick st) => new Tick(new BinaryReader(new MemoryStream(st.GetBytes().ToArray())));

		[Fact]
		public void FullDepthTickRoundTrips()
		{
			var time = new DateTime(2020, 5, 1, 10, 30, 15);
			var t = RoundTrip(new ServerTick(time, (byte)TradeDirection.Sell, 1000, 7, 999, 3, 1001, 4, 1002, 9, 1));
			Assert.Equal(time, t.Time);
			Assert.Equal(TradeDirection.Sell, t.Direction);
			Assert.Equal(new[] { 1000, 7, 999, 3, 1001, 4, 1002, 9 }, new[] { t.Print.Price, t.Print.Volume, t.PrevBid.Price, t.PrevBid.Volume, t.PrevAsk.Price, t.PrevAsk.Volume, t.NewBidOrAsk.Price, t.NewBidOrAsk.Volume });
			Assert.False(t.NewDepthIsBid);
		}

		[Fact]
		public void Plaza2TickKeepsTicksAndOI()
		{
			var time = new DateTime(2021, 1, 2, 3, 4, 5, 678);
			var t = RoundTrip(new ServerTick { IsPlaza2Type = true, Time = time, Type = (byte)TradeDirection.Buy, Print = new MarketData { Price = 50, Volume = 2 }, OI = 11 });
			Assert.Equal(time, t.Time);
			Assert.Equal(TradeDirection.Buy, t.Direction);
			Assert.Equal(50, t.Print.Price);
			Assert.Equal(2, t.Print.Volume);
			Assert.Equal(11, t.OI);
		}

		[Fact]
		public void ZenFireTickRoundTrips()
		{
			var time = new DateTime(2019, 7, 8, 9, 10, 11, DateTimeKind.Utc);
			var zen = new ZenFireTick(new byte[22]) { Time = time, Id = 7, Type = ZenFireTickType.Print, Price = 1234, Volume = 5, Orders = 2 };
			var t = RoundTrip(new ServerTick { ZenFireTick = zen, Type = (byte)TradeDirection.Buy });
			Assert.Equal(time, t.Time);
			Assert.Equal(7, t.ZenFireTick.Id);
			Assert.Equal(ZenFireTickType.Print, t.ZenFireTick.Type);
			Assert.Equal(new[] { 1234, 5, 2 }, new[] { t.Print.Price, t.Print.Volume, t.Print.Orders });
			Assert.Equal(TradeDirection.Buy, t.Direction);
		}

		[Fact]
		public void MarketDataTickTakesDirectionFromType()
		{
			var time = new DateTime(2022, 2, 3, 4, 5, 6);
			var st = new ServerTick(new ObvenoMarketData(BuildMarketData(time, 9, ObvenoMarketData.DataType.PrintSellLast, 5, 300, 4)));
			Assert.Equal(2, st.Type);
			var t = RoundTrip(st);
			Assert.Equal(time, t.Time);
			Assert.Equal(TradeDirection.Sell, t.Direction);
			Assert.Equal(300, t.Print.Price);
			Assert.Equal(4, t.Print.Volume);
			Assert.Equal(9, t.ObvenoMarketData.BigTradeId);
			Assert.Equal(5, t.ObvenoMarketData.EcnId);
		}

		internal static byte[] BuildMarketData(DateTime time, byte id, ObvenoMarketData.DataType type, int ecn, int price, int volume)
		{
			return BitConverter.GetBytes(time.Ticks).Concat(new[] { id, (byte)type }).Concat(BitConverter.GetBytes(ecn))
				.Concat(BitConverter.GetBytes(price)).Concat(BitConverter.GetBytes(volume)).ToArray();
		}

		[Fact]
		public void MarketDataLayouts()
		{
			var time = new DateTime(2022, 3, 4, 5, 6, 7);
			// Plaza2: the volume's sign is the side, zero counting as a sell.
			var plaza = BitConverter.GetBytes(time.Ticks).Concat(BitConverter.GetBytes(77)).Concat(BitConverter.GetBytes(-6)).Concat(BitConverter.GetBytes(3)).ToArray();
			var p = new ObvenoMarketData(new BinaryReader(new MemoryStream(plaza)), ObvenoMarketData.ProtocolType.Plaza2);
			Assert.Equal(new[] { 77, 6, 3 }, new[] { p.Price, p.Volume, p.OI });
			Assert.Equal(TradeDirection.Sell, p.GetDirection());
			// Old ZenFire layout: compact code 3 is NewAsk, bytes 18..21 are the order count.
			var old = BitConverter.GetBytes(time.ToBinary()).Concat(new byte[] { 1, 3 }).Concat(BitConverter.GetBytes(10)).Concat(BitConverter.GetBytes(20)).Concat(BitConverter.GetBytes(30)).ToArray();
			var z = new ObvenoMarketData(new BinaryReader(new MemoryStream(old)), ObvenoMarketData.ProtocolType.ZenFire);
			Assert.Equal(ObvenoMarketData.DataType.NewAsk, z.Type);
			Assert.Equal(new[] { 10, 20, 30 }, new[] { z.Price, z.Volume, z.Orders });
			Assert.False(z.IsPrint);
			Assert.Equal(TradeDirection.Between, z.GetDirection());
		}

		[Fact]
		public void DepthMessageDecodes()
		{
			var time = new DateTime(2023, 4, 5, 6, 7, 8);
			byte[] Msg(byte side) => new byte[] { 0xFF }.Concat(BitConverter.GetBytes(time.ToBinary())).Concat(new[] { side })
				.Concat(BitConverter.GetBytes(4321)).Concat(BitConverter.GetBytes(12)).ToArray();
			var ask = new OBVENOMarketDepthEventArgs(new BinaryReader(new MemoryStream(Msg(1))));
			Assert.Equal(time, ask.time);
			Assert.Equal(MarketDataType.Ask, ask.type);
			Assert.Equal(4321, ask.price);
			Assert.Equal(12, ask.Volume);
			var bid = new OBVENOMarketDepthEventArgs(new BinaryReader(new MemoryStream(Msg(0))));
			Assert.Equal(MarketDataType.Bid, bid.type);
		}

		[Fact]
		public void PriceInfoRecordsRoundTripInBothLayouts()
		{
			foreach (var isNew in new[] { true, false })
			{
				var a = new PriceInfo(new byte[36], 0, isNew) { Price = 10, Ticks = 2, Bid = 3, Ask = 5, Between = 1, Time = 100 };
				var b = new PriceInfo(new byte[36], 0, isNew) { Price = 11, Ticks = 4, Bid = 6, Ask = 2, Between = 0, Time = 200 };
				var bytes = a.GetBytes(isNew).Concat(b.GetBytes(isNew)).ToArray();
				var r = new PriceInfo(bytes, 1, isNew);
				Assert.Equal(new[] { 11, 4, 6, 2, 0, 8, -4 }, new[] { r.Price, r.Ticks, r.Bid, r.Ask, r.Between, r.Vol, r.Delta });
				Assert.Equal(200u, r.Time);
				// A zero time decodes as 1.
				Assert.Equal(1u, new PriceInfo(new byte[36], 0, isNew).Time);
			}
		}
	}

	public class BigTradeTests
	{
		private static Tick T(int sec, int price, int vol, int newLevel = 0, bool newIsBid = true, TradeDirection dir = TradeDirection.Buy) => new Tick
		{
			Time = new DateTime(2020, 1, 1, 10, 0, sec), Print = new MarketData { Price = price, Volume = vol }, Direction = dir,
			PrevBid = new MarketData { Price = 99, Volume = 5 }, PrevAsk = new MarketData { Price = 100, Volume = 6 },
			NewBidOrAsk = new MarketData { Price = newLevel, Volume = 8 }, NewDepthIsBid = newIsBid
		};

		[Fact]
		public void TicksGroupIntoOneTradeUntilTheBookMoves()
		{
			var bt = new BigTrade();
			bt.AddTick(T(0, 100, 2));
			bt.AddTick(T(0, 101, 3));
			Assert.False(bt.Calculated);
			bt.AddTick(T(1, 102, 4, newLevel: 103, newIsBid: false));
			Assert.True(bt.Calculated);
			Assert.Equal(9, bt.CumulativeVol);
			Assert.Equal(3, bt.TradesCount);
			Assert.Equal(new[] { 100, 102, 100, 102, 3 }, new[] { bt.FirstPrice, bt.LastPrice, bt.Minprice, bt.Maxprice, bt.PriceCount });
			Assert.Equal(103, bt.NewAsk.Price);
			Assert.Equal(99, bt.NewBid.Price);
			Assert.Equal(TradeDirection.Buy, bt.Direction);
			Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 0), bt.Time);
			Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 1), bt.LastTime);
			Assert.Equal("Volume : 9\r\nBid Volume : " + bt.NewBid.Volume + "\r\nAsk Volume : " + bt.NewAsk.Volume + "\r\nBig Trade Prints", bt.GetToolTip());
		}

		[Fact]
		public void SimpleBigTradeSumsAndConverts()
		{
			var s = new SimpleBigTrade(T(0, 105, 2, dir: TradeDirection.Sell), 4);
			s.AddTick(T(1, 103, 5, dir: TradeDirection.Sell));
			s.AddTick(T(2, 104, 1, dir: TradeDirection.Sell));
			Assert.Equal(8, s.Volume);
			var bt = new BigTrade(s);
			Assert.Equal(4, bt.ID);
			Assert.Equal(new[] { 105, 104, 104, 105, 2, 3, 8 }, new[] { bt.FirstPrice, bt.LastPrice, bt.Minprice, bt.Maxprice, bt.PriceCount, bt.TradesCount, bt.CumulativeVol });
			Assert.Equal(TradeDirection.Sell, bt.Direction);
		}

		[Fact]
		public void BetweenPrintsAreClassifiedAgainstThePreviousBook()
		{
			var bt = new BigTrade();
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.PrevAsk, Price = 100, Volume = 3 });
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.PrevBid, Price = 98, Volume = 3 });
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.Print, Price = 100, Volume = 2 });
			Assert.Equal(TradeDirection.Buy, bt.Direction);
			bt = new BigTrade();
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.PrevAsk, Price = 100 });
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.PrevBid, Price = 98 });
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.Print, Price = 99, Volume = 1 });
			Assert.Equal(TradeDirection.Between, bt.Direction);
			bt.AddZenFireTick(new ZenFireTick(new byte[22]) { Type = ZenFireTickType.Print, Price = 97, Volume = 1 });
			Assert.Equal(TradeDirection.Sell, bt.Direction);
			Assert.Equal(2, bt.CumulativeVol);
		}

		[Fact]
		public void ScalingDividesPricesWithoutTouchingTheParent()
		{
			var bt = new BigTrade();
			bt.AddTick(T(0, 1003, 1));
			bt.AddTick(T(0, 1007, 1, newLevel: 1008, newIsBid: true));
			var scaled = bt.ScaleIt(5, true);
			Assert.Equal(new[] { 200, 201, 2 }, new[] { scaled.Minprice, scaled.Maxprice, scaled.PriceCount });
			Assert.Equal(201, scaled.NewBid.Price);
			Assert.Equal(2, scaled.TradesCount);
			Assert.Equal(1008, bt.NewBid.Price);
			Assert.Equal(1003, bt.Prints[0].Print.Price);
		}
	}

	public class SymbolInfoTests
	{
		[Fact]
		public void NearestContractsRollIntoNextYear()
		{
			var info = new SymbolInfo { Code = "ES", Exchange = "CME", TickSize = 0.25m, Expiration = Enumerable.Range(1, 12).ToList() };
			var list = info.GetNearestContracts(14);
			Assert.Equal(14, list.Count);
			var now = DateTime.Now;
			var first = Enumerable.Range(now.Month - 1, 3).Select(m => new DateTime(now.Year, 1, 1).AddMonths(m)).First(d => d.AddDays(30) >= now);
			Assert.Equal(new DateTime(first.Year, first.Month, 15), list[0].Expiration);
			Assert.Equal("ES" + "FGHJKMNQUVXZ"[first.Month - 1] + "-" + first.Year.ToString()[3], list[0].Code);
			Assert.Equal(list[0].Code + "@CME", list[0].SecurityId);
			Assert.True(list.Select(s => s.Expiration).SequenceEqual(list.Select(s => s.Expiration).OrderBy(d => d)));
			Assert.Equal(SecType.Future, list[0].Type);
		}
	}
}
