/*
 * Carries a security's status code, halt condition and time on top of the feed and symbol fields
 * of MsgFeedSymbolBase, in two encodings. Serialize and the two-argument Deserialize move the
 * three values through the base's indexed Set and Get. ToByteArray and the vTable Deserialize
 * instead use a fixed 12-byte block placed right after the base class's own block, whose size
 * OldSize reports. Each encoding must be read back by its own counterpart, and Clear resets the
 * three values before the instance is reused.
 */
#region Using Directives

using System;
using Garmedex.Types;

#endregion

namespace Garmedex.Messages
{
	public class MsgSecurityStatus : MsgFeedSymbolBase
	{

		protected static readonly int SECURITYSTATUS;
		protected static readonly int HALTCONDITION;
		protected static readonly int TIME;

		public Property<int> SecurityStatus;
		public Property<int> HaltCondition;
		public Property<DateTime>	Time;

		static MsgSecurityStatus()
		{
			SetFieldIndex(typeof(MsgSecurityStatus));
		}

		public MsgSecurityStatus()
		{
		}

		public MsgSecurityStatus(Byte[] buffer, Int32 offset) : base(buffer, offset)
		{
		}


		public MsgSecurityStatus(Byte[] buffer, Int32 index, Boolean vTable)
			:base (buffer, index, vTable) { }

		public override void Deserialize(Byte[] buffer, Int32 index)
		{
			base.Deserialize(buffer, index);

			Get(SECURITYSTATUS, ref SecurityStatus);
			Get(HALTCONDITION, ref HaltCondition);
			Get(TIME, ref Time);
		}

		public override void Deserialize(Byte[] buff, Int32 index, Boolean vTable)
		{
			base.Deserialize(buff, index, vTable);

			// The fields start after the base block. With index 100 and a base block of B bytes,
			// SecurityStatus is read at 100+B, HaltCondition at 104+B and the 32-bit time value at
			// 108+B.
			Int32 i = index + base.OldSize(vTable);

			SecurityStatus = BitConverter.ToInt32(buff, i);
			HaltCondition = BitConverter.ToInt32(buff, i + 4);
			Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, i + 8));
		}

		public override byte[] Serialize()
		{
			base.Serialize();

			Set(SECURITYSTATUS, SecurityStatus);
			Set(HALTCONDITION, HaltCondition);
			Set(TIME, Time);
			
			return Data;
		}

		/// <summary>
		/// Stream serialization
		/// </summary>
		/// <returns></returns>
		public override byte[] ToByteArray(Boolean vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			// No index is added here because base.ToByteArray returns a buffer that starts at
			// zero. These offsets must stay in step with the vTable Deserialize above.
			Int32 i = base.OldSize(vTable);

			OldSetInt(buff, SecurityStatus, i);
			OldSetInt(buff, HaltCondition, i + 4);
			OldSetDateTime(buff, Time, i + 8);

			return buff;
		}

		public override CS_MESSAGE Type
		{
			get { return CS_MESSAGE.SECURITY_STATUS;}
		}

		/// <summary>
		/// Method prepares all properties for next deserialization.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			SecurityStatus.Clear();
			HaltCondition.Clear();
			Time.Clear();
		}

		protected override Int32 OldSize(Boolean vTable)
		{
			return base.OldSize(vTable) + 12;
		}

	}
}
