/*
 * Wraps a single RequestType value on top of the user message fields. It sends that value either
 * through the indexed Get/Set path or as one 4-byte integer after the parent's fixed block.
 */
namespace Garmedex.Messages
{
	using System;

	using Garmedex.Types;

	public class MsgRequest : MsgUserBase
	{
		protected static readonly int REQUEST;

		public Property<RequestType> Request;

		static MsgRequest()
		{
			Message.SetFieldIndex(typeof(MsgRequest));
		}

		public MsgRequest()
		{
		}

		public MsgRequest(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		public MsgRequest(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
		{
		}

		public override void Deserialize(byte[] buffer, int index)
		{
			base.Deserialize(buffer, index);

			Get(REQUEST, ref Request);
		}

		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			int oldIndex = index + base.OldSize(vTable);

			// Any 32-bit value casts to RequestType, including values with no named member, so no
			// range check happens here.
			Request = (RequestType)BitConverter.ToInt32(buff, 0 + oldIndex);
		}

		public override byte[] Serialize()
		{
			base.Serialize();

			Set(REQUEST, Request);

			return Data;
		}

		public override byte[] ToByteArray(bool vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			int oldIndex = base.OldSize(vTable);

			// The enum is written as its underlying integer, which is the form the read above
			// casts back.
			OldSetInt(buff, (int)Request.Value, 0 + oldIndex);

			return buff;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.REQUEST; } }

		public override string ToString()
		{
			// Produces text such as REQUEST|<request name>|<user id>, with UserID coming from the
			// parent.
			return "REQUEST|" + Request + "|" + UserID;
		}

		public override void Clear() {
			base.Clear();
			Request.Clear();
		}

		protected override int OldSize(bool vTable)
		{
			// The single enum value takes 4 bytes beyond the parent's size.
			return base.OldSize(vTable) + 4;
		}
	}
}
