/*
 * Represents a market event on the reading side: a print with direction, optional depth levels, OI
 * and iceberg volume. It can be built from a ZenFire tick, from ObvenoMarketData, from raw price
 * and volume, or by reading the tagged record that ServerTick.GetBytes writes. ScaleIt makes a
 * scaled copy.
 */
namespace OBVENO.Types
{
	using System;
	using System.IO;

	using OBVENO.DataFeedsCore;

	public class Tick
	{
		public ZenFireTick ZenFireTick;

		public MarketData Print;

		public MarketData PrevAsk;

		public MarketData PrevBid;

		public MarketData NewBidOrAsk;

		public TradeDirection Direction;

		public int OI;

		// Hidden volume met by this print (set from its big trade).
		public int Iceberg;

		public DateTime Time;

		public bool NewDepthIsBid = true;
		public ObvenoMarketData ObvenoMarketData;

		public Tick()
		{
		}

		public Tick(ZenFireTick zenFireTick, TradeDirection type)
		{
			this.ZenFireTick = zenFireTick;
			this.Time = this.ZenFireTick.Time;
			this.Print = new MarketData() { Price = this.ZenFireTick.Price, Volume = this.ZenFireTick.Volume, Orders = this.ZenFireTick.Orders };

			this.Direction = type;
		}

		/// <summary>
		/// The tag byte selects the layout. Only one tag check can match, and an unknown tag
		/// consumes just that byte, leaving every field except NewDepthIsBid unset.
		/// </summary>
		public Tick(BinaryReader reader)
		{
			this.NewDepthIsBid = true;

			byte tag = reader.ReadByte();
			if (tag == 3)
			{
				// Tag 3 records are always parsed with the AtasmarketData protocol.
				ObvenoMarketData data = new ObvenoMarketData(reader, ObvenoMarketData.ProtocolType.AtasmarketData);
				FromObvenoMarketData(data);
			}

			if (tag == 0)
			{
				// The ZenFire payload is a fixed 22 bytes, followed by the direction byte.
				ZenFireTick = new ZenFireTick(reader.ReadBytes(22));
				Time = ZenFireTick.Time;
				Print = new MarketData() { Price = ZenFireTick.Price, Volume = ZenFireTick.Volume, Orders = ZenFireTick.Orders };

				this.Direction = (TradeDirection)reader.ReadByte();
			}

			if (tag == 2)
			{
				// Tag 2 time is raw DateTime ticks, the same value ServerTick writes from
				// Time.Ticks.
				this.Time = new DateTime(reader.ReadInt64());
				this.Direction = (TradeDirection)reader.ReadByte();
				this.Print = new MarketData() { Price = reader.ReadInt32(), Volume = reader.ReadInt32() };
				this.OI = reader.ReadInt32();
			}

			if (tag == 1)
			{
				// Tag 1 time is a 4-byte value converted by TimeHelper.
				Time = TimeHelper.ConvertTime(reader.ReadInt32());
				this.Direction = (TradeDirection)reader.ReadByte();
				this.Print = new MarketData() { Price = reader.ReadInt32(), Volume = reader.ReadInt32() };
				PrevBid = new MarketData() { Price = reader.ReadInt32(), Volume = reader.ReadInt32() };
				PrevAsk = new MarketData() { Price = reader.ReadInt32(), Volume = reader.ReadInt32() };
				NewBidOrAsk = new MarketData() { Price = reader.ReadInt32(), Volume = reader.ReadInt32() };

				// Skips the reserved int. The last byte is then 1 when the new depth level is on
				// the ask side.
				reader.ReadInt32();
				byte num = reader.ReadByte();
				if (num == 1)
				{
					NewDepthIsBid = false;
				}
			}
		}

		public Tick(DateTime time, int printprice, int vol)
		{
			Print = new MarketData { Price = printprice, Volume = vol } ;
			Time = time;
		}

		/// <summary>
		/// Returns a new tick with each present price part scaled; missing parts stay null, and
		/// ObvenoMarketData is not carried over.
		/// </summary>
		public Tick ScaleIt(int scale, bool scaleByLowerValue)
		{
			// Time, direction, OI, iceberg volume and depth side are copied unscaled; each price
			// part does its own scaling.
			Tick tick = new Tick
			            {
				            NewDepthIsBid = this.NewDepthIsBid,
				            OI = this.OI,
				            Iceberg = this.Iceberg,
				            Direction = this.Direction,
				            Time = this.Time
			            };

			Tick tickToReturn = tick;

			if (Print != null)
			{
				tickToReturn.Print = Print.ScaleIt(scale, scaleByLowerValue);
			}

			if (PrevAsk != null)
			{
				tickToReturn.PrevAsk = PrevAsk.ScaleIt(scale, scaleByLowerValue);
			}

			if (PrevBid != null)
			{
				tickToReturn.PrevBid = PrevBid.ScaleIt(scale, scaleByLowerValue);
			}

			if (NewBidOrAsk != null)
			{
				tickToReturn.NewBidOrAsk = NewBidOrAsk.ScaleIt(scale, scaleByLowerValue);
			}

			if (this.ZenFireTick != null)
			{
				tickToReturn.ZenFireTick = ZenFireTick.ScaleIt(scale, scaleByLowerValue);
			}

			return tickToReturn;
		}

		public void FromObvenoMarketData(ObvenoMarketData data)
		{
			ObvenoMarketData = data;
			this.Print = new MarketData { Price = data.Price, Volume = data.Volume };
			Time = data.Time;
			// Direction comes from data.GetDirection, and the depth levels keep whatever they
			// already held.
			Direction = data.GetDirection();
		}

		public override string ToString()
		{
			// Print must be set, which ticks from the parameterless constructor are not.
			return string.Format("{0} Direction: {1} Print: {2} x {3}", this.Time, this.Direction, this.Print.Price, this.Print.Volume);
		}
	}
}
