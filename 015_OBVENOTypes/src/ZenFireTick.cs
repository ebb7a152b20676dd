using System;
using System.Collections.Generic;

namespace OBVENO.Types
{
	/// <summary>
	/// Codes match the compact type byte of the old 22-byte layout (see ObvenoMarketData).
	/// </summary>
	public enum ZenFireTickType : byte
	{
		PrevAsk = 0,
		PrevBid = 1,
		Print = 2,
		Transaction = Print,
		Passive = Print,
		NewAsk = 3,
		NewBid = 4
	}

	/// <summary>
	/// A ZenFire feed record in 22 bytes: time (DateTime binary), trade id, type, price, volume,
	/// orders.
	/// </summary>
	public class ZenFireTick
	{
		public DateTime Time;

		public byte Id;

		public ZenFireTickType Type;

		public int Price;

		public int Volume;

		public int Orders;

		public ZenFireTick(byte[] bytes)
		{
			Time = DateTime.FromBinary(BitConverter.ToInt64(bytes, 0));
			Id = bytes[8];
			Type = (ZenFireTickType)bytes[9];
			Price = BitConverter.ToInt32(bytes, 10);
			Volume = BitConverter.ToInt32(bytes, 14);
			Orders = BitConverter.ToInt32(bytes, 18);
		}

		public List<byte> GetBytes()
		{
			List<byte> bytes = new List<byte>(22);
			bytes.AddRange(BitConverter.GetBytes(Time.ToBinary()));
			bytes.Add(Id);
			bytes.Add((byte)Type);
			bytes.AddRange(BitConverter.GetBytes(Price));
			bytes.AddRange(BitConverter.GetBytes(Volume));
			bytes.AddRange(BitConverter.GetBytes(Orders));
			return bytes;
		}

		public ZenFireTick ScaleIt(int scale, bool scaleByLowerValue)
		{
			ZenFireTick copy = (ZenFireTick)MemberwiseClone();
			copy.Price = TimeHelper.ScalePrice(Price, scale, scaleByLowerValue);
			return copy;
		}
	}
}
