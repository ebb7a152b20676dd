/*
 * Carries a user id, a first and a last sequence number and a sequence type for a symbol message.
 * Serialize and the two-argument Deserialize use the indexed Get/Set path. ToByteArray and the
 * three-argument Deserialize lay the four values out as consecutive 4-byte integers right after
 * the parent's fixed block.
 */
namespace Garmedex.Messages
{
	using System;

	using Garmedex.Types;

	public class MsgRequestLostSequence : MsgFeedSymbolBase
	{
		protected static readonly int USERID;
		protected static readonly int FIRSTSEQ;
		protected static readonly int LASTSEQ;
		protected static readonly int SEQTYPE;

		public Property<int> UserID;
		public Property<int> FirstSeq;
		public Property<int> LastSeq;
		public Property<int> SeqType;

			static MsgRequestLostSequence()
			{
				Message.SetFieldIndex(typeof(MsgRequestLostSequence));
			}

			public MsgRequestLostSequence()
			{
			}

			public MsgRequestLostSequence(byte[] buffer, int offset) : base(buffer, offset)
			{
			}

			public MsgRequestLostSequence(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
			{
			}

			public override void Deserialize(byte[] buffer, int index)
			{
				base.Deserialize(buffer, index);

				Get(USERID, ref UserID);
				Get(FIRSTSEQ, ref FirstSeq);
				Get(LASTSEQ, ref LastSeq);
				Get(SEQTYPE, ref SeqType);
			}

			public override void Deserialize(byte[] buff, int index, bool vTable)
			{
				base.Deserialize(buff, index, vTable);
				// The parent's fixed size, counted from index, marks where this block begins
				// within buff.
				int oldIndex = index + base.OldSize(vTable);

				// Offsets 0, 4, 8 and 12 hold UserID, FirstSeq, LastSeq and SeqType. The values
				// are taken as they are, with no ordering required between FirstSeq and LastSeq.
				UserID = BitConverter.ToInt32(buff, 0 + oldIndex);
				FirstSeq = BitConverter.ToInt32(buff, 4 + oldIndex);
				LastSeq = BitConverter.ToInt32(buff, 8 + oldIndex);
				SeqType = BitConverter.ToInt32(buff, 12 + oldIndex);
			}

			public override byte[] Serialize()
			{
				base.Serialize();

				Set(USERID, UserID);
				Set(FIRSTSEQ, FirstSeq);
				Set(LASTSEQ, LastSeq);
				Set(SEQTYPE, SeqType);

				return Data;
			}

			public override byte[] ToByteArray(bool vTable)
			{
				byte[] buff = base.ToByteArray(vTable);
				// No index is added, because buff is the fresh array from base.ToByteArray and
				// this block follows the parent's bytes in it.
				int oldIndex = base.OldSize(vTable);

				OldSetInt(buff, UserID, 0 + oldIndex);
				OldSetInt(buff, FirstSeq, 4 + oldIndex);
				OldSetInt(buff, LastSeq, 8 + oldIndex);
				OldSetInt(buff, SeqType, 12 + oldIndex);

				return buff;
			}

			public override CS_MESSAGE Type { get { return CS_MESSAGE.REQUEST_LOST_SEQUENCE; } }

			public override void Clear()
			{
				base.Clear();
				UserID.Clear();
				FirstSeq.Clear();
				LastSeq.Clear();
				SeqType.Clear();
			}

			protected override int OldSize(bool vTable)
			{
				// Four 4-byte integers make 16 bytes beyond the parent's size.
				return base.OldSize(vTable) + 16;
			}
	}
}
