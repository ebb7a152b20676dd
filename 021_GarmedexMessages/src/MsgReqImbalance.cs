/*
 * Holds an imbalance record for a symbol message: a user id, two times, three volumes, several
 * prices and a short string. It converts the record in two ways. Serialize and the two-argument
 * Deserialize move each field through Set and Get, keyed by a static field index. ToByteArray and
 * the three-argument Deserialize use a fixed byte layout that starts right after the parent's
 * block, whose length OldSize reports. Every method calls its base version first, so the inherited
 * fields are handled before this class's own.
 */
namespace Garmedex.Messages
{
	using System;

	using Garmedex.Types;

	public class MsgReqImbalance : MsgFeedSymbolBase
	{
		/// <summary>
		/// These are the keys that Get and Set use to find each field in the indexed form; the code
		/// here only reads them through those calls.
		/// </summary>
		protected static readonly int USERID;
		protected static readonly int TIME;
		protected static readonly int IMBALANCEVOLUME;
		protected static readonly int TOTALVOLUME;
		protected static readonly int PAIREDVOLUME;
		protected static readonly int REFERENCEPRICE;
		protected static readonly int INITTIME; 
		protected static readonly int INITIMBALANCEVOLUME;
		protected static readonly int CLEARINGPRICE;
		protected static readonly int CLOSINGONLYCLEARINGPRICE;
		protected static readonly int REGIMBALANCE;
		protected static readonly int PREVDAYCLOSE;

		//1
		public Property<Int32> UserID;

		//2
		public Property<DateTime> Time;	 
		//3
		public Property<Int32> ImbalanceVolume;	
		//4	
		public Property<Int32> TotalVolume;	
		//5	
		public Property<Int32> PairedVolume;
		//6		
		public Property<double> ReferencePrice;
		//7				
		public Property<DateTime> InitTime;	 
		//8		
		public Property<Int32> InitImbalanceVolume;	
		//9		
		public Property<double> ClearingPrice;
		//10		
		public Property<double> ClosingOnlyClearingPrice;
		//11
		public StringProperty RegImbalance;


		//12
		public Property<double> PrevDayClose;

		/// <summary>
		/// Runs once, before the first instance is made or a static member is read, so
		/// SetFieldIndex has seen this type before any Get or Set call.
		/// </summary>
		static MsgReqImbalance()
		{
			Message.SetFieldIndex(typeof(MsgReqImbalance));
		}

		public MsgReqImbalance()
		{
		}

		public MsgReqImbalance(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		public MsgReqImbalance(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
		{
		}

		public override void Deserialize(byte[] buffer, int index)
		{
			// The base call reads the inherited fields first; the Get calls then fill each
			// Property from its indexed slot.
			base.Deserialize(buffer, index);

			Get(USERID, ref UserID);
			Get(TIME, ref Time);
			Get(IMBALANCEVOLUME, ref ImbalanceVolume);
			Get(TOTALVOLUME, ref TotalVolume);
			Get(PAIREDVOLUME, ref PairedVolume);
			Get(REFERENCEPRICE, ref ReferencePrice);
			Get(INITTIME, ref InitTime);
			Get(INITIMBALANCEVOLUME, ref InitImbalanceVolume);
			Get(CLEARINGPRICE, ref ClearingPrice);	
			Get(CLOSINGONLYCLEARINGPRICE, ref ClosingOnlyClearingPrice);
			Get(REGIMBALANCE, ref RegImbalance);
			Get(PREVDAYCLOSE, ref PrevDayClose);
		}

		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			// This is where this class's block starts: the parent's fixed size, counted from
			// index. base.OldSize is used because the overridden OldSize would add this class's
			// own 196 bytes and point past the block. With a parent size of 40 and index 0, the
			// block spans 40 to 235.
			int oldIndex = index + base.OldSize(vTable);

			// UserID takes offset 0. Offsets 4 through 155 are neither read nor written here, so
			// Time starts at 156.
			UserID = BitConverter.ToInt32(buff, 0 + oldIndex);
			Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, 156 + oldIndex));
			ImbalanceVolume = BitConverter.ToInt32(buff, 160 + oldIndex);
			TotalVolume = BitConverter.ToInt32(buff, 164 + oldIndex);
			PairedVolume = BitConverter.ToInt32(buff, 168 + oldIndex);
			// Prices are stored as 4-byte floats and widened to double on read, so they carry only
			// float precision.
			ReferencePrice = BitConverter.ToSingle(buff, 172 + oldIndex);	
			InitTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, 176 + oldIndex));
			InitImbalanceVolume = BitConverter.ToInt32(buff, 180 + oldIndex);
			ClearingPrice = BitConverter.ToSingle(buff, 184 + oldIndex);	
			ClosingOnlyClearingPrice = BitConverter.ToSingle(buff, 188 + oldIndex);
			// RegImbalance fills a fixed 4-byte slot ending at 195. PrevDayClose has no place in
			// this layout and keeps whatever value it already had.
			RegImbalance = OldGetString(buff, 192 + oldIndex, 4);
		}

		public override byte[] Serialize()
		{
			// The value that base.Serialize returns is ignored; the result is the Data buffer
			// after every Set.
			base.Serialize();

			Set(USERID, UserID);
			Set(TIME, Time);
			Set(IMBALANCEVOLUME, ImbalanceVolume);
			Set(TOTALVOLUME, TotalVolume);
			Set(PAIREDVOLUME, PairedVolume);
			Set(REFERENCEPRICE, ReferencePrice);
			Set(INITTIME, InitTime);
			Set(INITIMBALANCEVOLUME, InitImbalanceVolume);
			Set(CLEARINGPRICE, ClearingPrice);
			Set(CLOSINGONLYCLEARINGPRICE, ClosingOnlyClearingPrice);
			Set(REGIMBALANCE, RegImbalance);
			Set(PREVDAYCLOSE, PrevDayClose);

			return Data;
		}

		public override byte[] ToByteArray(bool vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			// No index is added here, because buff is the array that base.ToByteArray returned and
			// this block sits right after the parent's bytes in it.
			int oldIndex = base.OldSize(vTable);

			OldSetInt(buff, UserID, 0 + oldIndex);
			OldSetDateTime(buff, Time, 156 + oldIndex);
			OldSetInt(buff, ImbalanceVolume, 160 + oldIndex);
			OldSetInt(buff, TotalVolume, 164 + oldIndex);
			OldSetInt(buff, PairedVolume, 168 + oldIndex);
			// The cast to float drops precision: a price of 10.1 is written as about 10.100000381,
			// and the matching Deserialize reads it back that way.
			OldSetFloat(buff, (float)ReferencePrice.Value, 172 + oldIndex);
			OldSetDateTime(buff, InitTime, 176 + oldIndex);
			OldSetInt(buff, InitImbalanceVolume, 180 + oldIndex);
			OldSetFloat(buff, (float)ClearingPrice.Value, 184 + oldIndex);
			OldSetFloat(buff, (float)ClosingOnlyClearingPrice.Value, 188 + oldIndex);
			OldSetString(buff, RegImbalance, 192 + oldIndex, 4);

			return buff;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.REQUEST_NYSE_MARKET_IMBALANCE; } }

		public override void Clear()
		{
			// Clears the parent's fields and then every property here, including PrevDayClose,
			// which the fixed layout does not carry.
			base.Clear();
			UserID.Clear();
			Time.Clear();
			ImbalanceVolume.Clear();
			TotalVolume.Clear();
			PairedVolume.Clear();
			ReferencePrice.Clear();
			InitTime.Clear();
			InitImbalanceVolume.Clear();
			ClearingPrice.Clear();
			ClosingOnlyClearingPrice.Clear();
			RegImbalance.Clear();
			PrevDayClose.Clear();
		}

		protected override int OldSize(bool vTable)
		{
			// The block is 196 bytes long: RegImbalance starts at 192, is 4 bytes wide and is the
			// last field in the layout.
			return base.OldSize(vTable) + 196;
		}
	}
}
