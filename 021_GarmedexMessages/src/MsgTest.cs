/*
 * A four-field message of two ints and two strings, typed as USER_START, written through the
 * base's indexed Set in declaration order. Clear resets all four values.
 */
using System;

namespace Garmedex.Messages
{
	public class MsgTest : Message
	{
		protected static readonly int INT1;
		protected static readonly int STRING1;
		protected static readonly int INT2;
		protected static readonly int STRING2;

		public Property <Int32> Int1;
		public StringProperty String1;
		public Property <Int32> Int2;
		public StringProperty String2;

		public override CS_MESSAGE Type
		{
			get { return CS_MESSAGE.USER_START; }
		}

		/// <summary>
		/// Method prepares all properties for next deserialization.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			Int1.Clear();
			String1.Clear();
			Int2.Clear();
			String2.Clear();
		}


		static MsgTest()
		{
			SetFieldIndex(typeof (MsgTest));
		}

		public override byte[] Serialize()
		{
			// The base fields are written before this class's four, in the same sequence a
			// reader's Get calls must follow.
			base.Serialize();

			Set(INT1, Int1);
			Set(STRING1, String1);
			Set(INT2, Int2);
			Set(STRING2, String2);

			return Data;
		}
	}
}
