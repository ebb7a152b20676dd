/*
 * Represents one market event as built on the server: a trade print plus optional previous bid,
 * previous ask and new depth level, or an event wrapped from a ZenFire tick or from
 * ObvenoMarketData. GetBytes turns it into a tagged record that Tick's BinaryReader constructor
 * reads back, with Type written as the direction byte.
 */
namespace OBVENO.Types
{
	using System;
	using System.Collections.Generic;

	using OBVENO.Common;

	public class ServerTick
	{
		public ZenFireTick ZenFireTick;

		public MarketData Print;

		public MarketData PrevAsk;

		public MarketData PrevBid;

		public MarketData NewBidOrAsk;

		public byte Type;

		public DateTime Time;

		public bool IsPlaza2Type;

		public int OI;

		public bool NewDepthIsBid = true;
		public ObvenoMarketData ObvenoMarketData;

		/// <summary>
		/// A depth side byte of 0 means bid; GetBytes writes 0 back for a bid side.
		/// </summary>
		public ServerTick(DateTime time, byte type, int printprice, int vol, int prevBidprice, int prevBidvol, int prevAskprice, int prevAskvol, int newValueprice, int newValueVol, byte isBid)
		{
			this.Print = new MarketData { Price = printprice, Volume = vol };
			this.Type = type;
			this.Time = time;
			this.PrevBid = new MarketData { Price = prevBidprice, Volume = prevBidvol };
			this.PrevAsk = new MarketData { Price = prevAskprice, Volume = prevAskvol };
			this.NewBidOrAsk = new MarketData { Price = newValueprice, Volume = newValueVol };
			NewDepthIsBid = isBid == 0;
		}

		public ServerTick(ObvenoMarketData data)
		{
			ObvenoMarketData = data;
			this.Print = new MarketData { Price = data.Price, Volume = data.Volume };
			Time = data.Time;
			// Buy is checked first; an event that is neither a buy nor a sell gets Type 0.
			if (data.IsBuyTrade)
			{
				Type = 1;
			}
			else if (data.IsSellTrade)
			{
				Type = 2;
			}
			else
			{
				Type = 0;
			}
		}

		public ServerTick()
		{
		}

		public List<byte> GetBytes()
		{
			List<byte> bytes = new List<byte>();
			// Leading tag byte selects the layout read back by Tick(BinaryReader): 2 Plaza2, 0
			// ZenFire, 3 ObvenoMarketData, 1 full depth. Plaza2 takes precedence over the other
			// sources.
			if (IsPlaza2Type)
			{
				bytes.Add(2);
				// Plaza2 record: tag, 8-byte DateTime ticks, direction, price, volume and OI, 22
				// bytes in all, read back in that order.
				bytes.AddRange(BitConverter.GetBytes(Time.Ticks));
				bytes.Add(Type);
				bytes.AddRange(BitConverter.GetBytes(Print.Price));
				bytes.AddRange(BitConverter.GetBytes(Print.Volume));
				bytes.AddRange(BitConverter.GetBytes(OI));
				return bytes;
			}

			if (ZenFireTick != null)
			{
				// Tick reads back exactly 22 bytes for the ZenFire part, followed by the direction
				// byte.
				bytes.Add(0);
				bytes.AddRange(ZenFireTick.GetBytes());
				bytes.Add(Type);
				return bytes;
			}

			if (this.ObvenoMarketData != null)
			{
				bytes.Add(3);
				bytes.AddRange(ObvenoMarketData.GetBytes());
				return bytes;
			}

			bytes.Add(1);
			// The full-depth record needs PrevBid, PrevAsk and NewBidOrAsk to be set, as the first
			// constructor does. Its order is time, direction, three price and volume pairs after
			// the print, a reserved zero int, and the side byte.
			bytes.AddRange(BitConverter.GetBytes(Time.ToUnixTimestamp()));
			bytes.Add(Type);
			bytes.AddRange(BitConverter.GetBytes(Print.Price));
			bytes.AddRange(BitConverter.GetBytes(Print.Volume));
			bytes.AddRange(BitConverter.GetBytes(PrevBid.Price));
			bytes.AddRange(BitConverter.GetBytes(PrevBid.Volume));
			bytes.AddRange(BitConverter.GetBytes(PrevAsk.Price));
			bytes.AddRange(BitConverter.GetBytes(PrevAsk.Volume));
			bytes.AddRange(BitConverter.GetBytes(NewBidOrAsk.Price));
			bytes.AddRange(BitConverter.GetBytes(NewBidOrAsk.Volume));
			bytes.AddRange(BitConverter.GetBytes(0));
			bytes.Add(NewDepthIsBid ? (byte)0 : (byte)1);
			return bytes;
		}
	}
}
