/*
 * Holds bid, ask and close prices on top of the user message fields and converts them in two ways.
 * Serialize and the two-argument Deserialize use the indexed Get/Set path. ToByteArray and the
 * three-argument Deserialize use a fixed 12-byte block placed after the parent's bytes.
 */
namespace Garmedex.Messages
{
	using System;

	using Garmedex.Types;

	public class MsgReqIndication : MsgUserBase
	{
		protected static readonly int BID;
		protected static readonly int ASK;
		protected static readonly int CLOSE;


		public Property<double> Bid;

		public Property<double> Ask;
		public Property<double> Close;

		static MsgReqIndication()
		{
			Message.SetFieldIndex(typeof(MsgReqIndication));
		}

		public MsgReqIndication()
		{
		}

		public MsgReqIndication(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		public MsgReqIndication(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
		{
		}

		public override void Deserialize(byte[] buffer, int index)
		{
			base.Deserialize(buffer, index);

			Get(BID, ref Bid);
			Get(ASK, ref Ask);
			Get(CLOSE, ref Close);
		}

		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			// The parent's fixed size, counted from index, marks the first byte of this block.
			int oldIndex = index + base.OldSize(vTable);

			// Three 4-byte floats at offsets 0, 4 and 8 are widened to double.
			Bid = BitConverter.ToSingle(buff, 0 + oldIndex);	
			Ask = BitConverter.ToSingle(buff, 4 + oldIndex);	
			Close = BitConverter.ToSingle(buff, 8 + oldIndex);

			
		}

		public override byte[] Serialize()
		{
			base.Serialize();

			Set(BID, Bid);
			Set(ASK, Ask);
			Set(CLOSE, Close);
	
			
			return Data;
		}

		public override byte[] ToByteArray(bool vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			int oldIndex = base.OldSize(vTable);

			// Each double is cast to float, so digits beyond float precision are lost; 10.1
			// becomes about 10.100000381.
			OldSetFloat(buff, (float)Bid.Value, 0 + oldIndex);
			OldSetFloat(buff, (float)Ask.Value, 4 + oldIndex);
			OldSetFloat(buff, (float)Close.Value, 8 + oldIndex);
			

			return buff;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.REQUEST_MARKET_INDICATION; } }

		public override void Clear() {
			base.Clear();
			Bid.Clear();
			Ask.Clear();
			Close.Clear();
		}

		protected override int OldSize(bool vTable)
		{
			// Bid, Ask and Close take 4 bytes each: 3 × 4 = 12.
			return base.OldSize(vTable) + 12;
		}
	}
}
