/*
 * Accumulates volume traded at one price level: bid, ask and between volume, tick count, elapsed
 * time and hidden volume on each side. It reads and writes that level as a fixed binary record in
 * one of two layouts. The new layout is 24 bytes (six 4-byte fields) and the old one is 36 bytes
 * (nine). Time is exposed in whole seconds but kept in Milliseconds, so merging levels with
 * AddPriceInfo sums their times.
 */
namespace OBVENO.Types
{
	using System;
	using System.Collections.Generic;

	public class PriceInfo
	{
		public int Price;

		public int Bid;

		public int Ask;

		public int Ticks;

		public int Between;

		public double Milliseconds;

		// Hidden (iceberg) volume met at this level on the ask and bid side.
		public int AskIcebergs;

		public int BidIcebergs;

		public PriceInfo() { }

		/// <summary>
		/// number is the record index within bytes; record 2 starts at byte 48 in the new layout
		/// and at byte 72 in the old one. The old layout skips offsets 4–7 and 24–31, which
		/// GetBytes fills with 0 and OI.
		/// </summary>
		public PriceInfo(byte[] bytes, int number, bool isNewVersion)
		{
			if (isNewVersion)
			{
				this.Price = BitConverter.ToInt32(bytes, number * 24 + 0);
				this.Ticks = BitConverter.ToInt32(bytes, number * 24 + 4);
				this.Bid = BitConverter.ToInt32(bytes, number * 24 + 8);
				this.Ask = BitConverter.ToInt32(bytes, number * 24 + 12);
				this.Between = BitConverter.ToInt32(bytes, number * 24 + 16);
				this.Time = BitConverter.ToUInt32(bytes, number * 24 + 20);
				// A stored time of 0 is raised to 1 second, so a record read from bytes never has
				// Time 0.
				if (Time == 0U)
				{
					this.Time = 1U;
				}
			}
			else
			{
				this.Price = BitConverter.ToInt32(bytes, number * 36 + 0);
				this.Ticks = BitConverter.ToInt32(bytes, number * 36 + 8);
				this.Bid = BitConverter.ToInt32(bytes, number * 36 + 12);
				this.Ask = BitConverter.ToInt32(bytes, number * 36 + 16);
				this.Between = BitConverter.ToInt32(bytes, number * 36 + 20);
				this.Time = BitConverter.ToUInt32(bytes, number * 36 + 32);
				if (Time == 0U)
				{
					this.Time = 1U;
				}
			}
		}

		public uint Time
		{
			get
			{
				try
				{
					// Convert.ToUInt32 rounds half to even: 1500 ms gives 2 and 2500 ms also gives
					// 2. A negative or too-large value throws OverflowException, and the getter
					// then returns 0.
					return Convert.ToUInt32(this.Milliseconds / 1000d);
				}
				catch (Exception)
				{
				}

				return 0U;
			}

			set
			{
				this.Milliseconds = value * 1000U;
			}
		}

		public int Vol
		{
			get
			{
				// Vol counts all three sides, while Delta leaves out Between: Bid 3, Ask 5,
				// Between 2 gives Vol 10 and Delta 2.
				return this.Bid + this.Ask + this.Between;
			}
		}

		public int Delta
		{
			get
			{
				return this.Ask - this.Bid;
			}
		}

		/// <summary>
		/// Price is left unchanged, so this only makes sense for levels at the same price. Every
		/// counter, including time and iceberg volume, is summed.
		/// </summary>
		public void AddPriceInfo(PriceInfo inf)
		{
			this.Ticks += inf.Ticks;
			this.Ask += inf.Ask;
			this.Between += inf.Between;
			this.Bid += inf.Bid;
			this.Milliseconds += inf.Milliseconds;
			this.AskIcebergs += inf.AskIcebergs;
			this.BidIcebergs += inf.BidIcebergs;
		}

		public PriceInfo GetCopy()
		{
			// All fields are value types, so the shallow clone shares no state with the original.
			return (PriceInfo)this.MemberwiseClone();
		}

		/// <summary>
		/// Mirrors the reading constructor's offsets. Time is written through its getter, so
		/// sub-second Milliseconds are rounded to whole seconds. In the old layout, OI fills both
		/// slots the constructor skips, and the slot after Price is written as 0.
		/// </summary>
		public List<byte> GetBytes(bool isNewVersion, int OI = 0)
		{
			List<byte> bytes = new List<byte>();
			if (isNewVersion)
			{
				bytes.AddRange(BitConverter.GetBytes(Price));
				bytes.AddRange(BitConverter.GetBytes(Ticks));
				bytes.AddRange(BitConverter.GetBytes(Bid));
				bytes.AddRange(BitConverter.GetBytes(Ask));
				bytes.AddRange(BitConverter.GetBytes(this.Between));
				bytes.AddRange(BitConverter.GetBytes(this.Time));
			}
			else
			{
				bytes.AddRange(BitConverter.GetBytes(Price));
				bytes.AddRange(BitConverter.GetBytes(0));
				bytes.AddRange(BitConverter.GetBytes(Ticks));
				bytes.AddRange(BitConverter.GetBytes(Bid));
				bytes.AddRange(BitConverter.GetBytes(Ask));
				bytes.AddRange(BitConverter.GetBytes(Between));
				bytes.AddRange(BitConverter.GetBytes(OI));
				bytes.AddRange(BitConverter.GetBytes(OI));
				bytes.AddRange(BitConverter.GetBytes(Time));
			}

			return bytes;
		}

		public override string ToString()
		{
			return string.Format(
				"Price:{0} Vol:{1} Ticks:{2} Ask:{3} Bid:{4} Between:{5} Delta:{6}",
				this.Price,
				this.Vol,
				this.Ticks,
				this.Ask,
				this.Bid,
				this.Between,
				this.Delta);
		}
	}
}
