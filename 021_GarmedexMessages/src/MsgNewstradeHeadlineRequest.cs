using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
	public class MsgNewstradeHeadlineRequest : MsgFeedSymbolBase
	{
		protected static readonly int USERID;
		protected static readonly int SUBSCRIBE;

		public Property<uint> UserID;

		public Property<bool> Subscribe;

		/// <summary>
		/// Registers the field indices held in USERID and SUBSCRIBE before any Get or Set runs.
		/// </summary>
		static MsgNewstradeHeadlineRequest()
		{
			Message.SetFieldIndex( typeof( MsgNewstradeHeadlineRequest ) );
		}

		public MsgNewstradeHeadlineRequest()
			: base()
		{
		}

		public MsgNewstradeHeadlineRequest( byte[] buffer, int offset )
			: base( buffer, offset )
		{ }

		public MsgNewstradeHeadlineRequest( byte[] buffer, int index, bool vTable )
			: base( buffer, index, vTable )
		{ }

		/// <summary>
		/// Deserializes data from a serialized buffer.
		/// </summary>	
		/// <param name="buffer">Buffer containing serialized data.</param>
		/// <param name="index">The index of the buffer where the data starts.</param>
		/// <exception>
		/// <cref>ArgumentException</cref>
		/// <cref>ArgumentNullException</cref>
		/// </exception>
		public override void Deserialize( byte[] buffer, int index )
		{
			base.Deserialize( buffer, index );

			Get( USERID, ref UserID );
			Get( SUBSCRIBE, ref Subscribe );
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			int i = index + base.OldSize( vTable );

			// Old layout: Subscribe as an int at 0, where any positive value reads as true, then
			// UserID at 4.
			Subscribe = ( BitConverter.ToInt32( buff, i ) > 0 );
			UserID = BitConverter.ToUInt32( buff, i + 4 );
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			base.Serialize();
 			Set( USERID, UserID );
			Set( SUBSCRIBE, Subscribe );

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );

			// Subscribe goes out as 1 or 0 so the positive test on read gives the same value back.
			OldSetInt( buffer, Subscribe ? 1 : 0, offset );
			OldSetUInt( buffer, UserID, offset + 4 );

			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.NEWSTRADE_HEADLINE_REQUEST; } }

		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			UserID.Clear();
			Subscribe.Clear();
		}

		protected override int OldSize( bool vTable )
		{
			// Two 4-byte ints after the base fields.
			return base.OldSize( vTable ) + 4 + 4;
		}
	}
}
