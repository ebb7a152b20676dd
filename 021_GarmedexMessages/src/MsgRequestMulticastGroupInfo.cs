/*
 * Carries one Level2 flag for a symbol message. The flag travels either through the indexed
 * Get/Set path or as a 4-byte integer after the parent's fixed block.
 */
namespace Garmedex.Messages
{
	using System;

	using Garmedex.Types;

	public class MsgRequestMulticastGroupInfo : MsgFeedSymbolBase
	{
		protected static readonly int LEVEL2;

		public Property<bool> Level2;

		static MsgRequestMulticastGroupInfo()
		{
			Message.SetFieldIndex(typeof(MsgRequestMulticastGroupInfo));
		}

		public MsgRequestMulticastGroupInfo()
		{
		}

		public MsgRequestMulticastGroupInfo(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		public MsgRequestMulticastGroupInfo(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
		{
		}

		public override void Deserialize(byte[] buffer, int index)
		{
			base.Deserialize(buffer, index);

			Get(LEVEL2, ref Level2);
		}

		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			int oldIndex = index + base.OldSize(vTable);

			// Any positive stored value reads as true, while zero and negative values read as
			// false, so a stored -1 becomes false.
			Level2 = (BitConverter.ToInt32(buff, 0 + oldIndex) > 0);
		}

		public override byte[] Serialize()
		{
			base.Serialize();

			Set(LEVEL2, Level2);

			return Data;
		}

		public override byte[] ToByteArray(bool vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			int oldIndex = base.OldSize(vTable);

			// Writes 1 for true and 0 for false, which the read above maps back to the same flag.
			OldSetInt(buff, (Level2 ? 1 : 0), 0 + oldIndex);

			return buff;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.REQUEST_MULTICAST_GROUP_INFO; } }

		public override void Clear()
		{
			base.Clear();
			Level2.Clear();
		}

		protected override int OldSize(bool vTable)
		{
			// The flag takes a full 4-byte integer slot.
			return base.OldSize(vTable) + 4;
		}
	}
}
