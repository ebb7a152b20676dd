using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
	/// <summary>
	/// Message to send a NewsTrade headline.
	/// </summary>
	public class MsgNewsTradeHeadline : MsgFeedSymbolBase
	{
		protected static readonly int USERID;
		protected static readonly int ISUPDATE;
		protected static readonly int BASEWIRE;
		protected static readonly int EXCHANGE;
		protected static readonly int NEWSTIME;
		protected static readonly int RESOURCEID;
		protected static readonly int HEADLINETEXT;
		protected static readonly int SYNOPSIS;

		/// <summary>
		/// The UserID being connected to the news publisher.
		/// </summary>
		public Property<uint> UserID;

		/// <summary>
		/// The header description being sent was updated from a previous header.
		/// </summary>
		public Property<bool> IsUpdate;
		public Property<NT_BASEWIRE> BaseWire;

		public Property<NT_EXCHANGE> Exchange;

		public StringProperty NewsTime;

		public StringProperty ResourceID;

		public StringProperty HeadlineText;
		public StringProperty Synopsis;

		/// <summary>
		/// Registers the field indices held in the static readonly ints below, so this must run
		/// before any Get or Set uses them.
		/// </summary>
		static MsgNewsTradeHeadline()
		{
			Message.SetFieldIndex( typeof( MsgNewsTradeHeadline ) );
		}

		public MsgNewsTradeHeadline()
			: base()
		{
		}

		public MsgNewsTradeHeadline( byte[] buffer, int offset )
			: base( buffer, offset )
		{ }

		public MsgNewsTradeHeadline( byte[] buffer, int index, bool vTable )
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
			Get( ISUPDATE, ref IsUpdate );
			Get( BASEWIRE, ref BaseWire );
			Get( EXCHANGE, ref Exchange );
			Get( NEWSTIME, ref NewsTime );
			Get( RESOURCEID, ref ResourceID );
			Get( HEADLINETEXT, ref HeadlineText );
			Get( SYNOPSIS, ref Synopsis );
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			// Old-layout offsets count from the end of the base class's fixed fields, not from the
			// start of the buffer.
			int i = index + base.OldSize( vTable );

			// Any positive int reads as true, so zero and negative values both give false.
			IsUpdate = ( BitConverter.ToInt32( buff, i ) > 0 );
			BaseWire = ( NT_BASEWIRE ) BitConverter.ToInt32( buff, i + 4 );
			Exchange = ( NT_EXCHANGE ) BitConverter.ToInt32( buff, i + 8 );
			// Fixed layout after the base fields: NewsTime at 12 (20 bytes), ResourceID at 32
			// (40), HeadlineText at 72 (260), Synopsis at 332 (260), UserID at 592.
			NewsTime = OldGetString( buff, i + 12, 20 );
			ResourceID = OldGetString( buff, i + 32, 40 );
			HeadlineText = OldGetString( buff, i + 72, 260 );
			Synopsis = OldGetString( buff, i + 332, 260 );
			UserID = BitConverter.ToUInt32( buff, i + 592 );
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			base.Serialize();
 			Set( USERID, UserID );
 			Set( ISUPDATE, IsUpdate );
 			Set( BASEWIRE, BaseWire );
 			Set( EXCHANGE, Exchange );
 			Set( NEWSTIME, NewsTime );
 			Set( RESOURCEID, ResourceID );
 			Set( HEADLINETEXT, HeadlineText );
			Set( SYNOPSIS, Synopsis );

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );
			// Booleans go out as 1 or 0, which the old-layout reader turns back into the same
			// value.
			OldSetInt( buffer, IsUpdate ? 1 : 0, offset );
			OldSetInt( buffer, ( int ) BaseWire.Value, offset + 4 );
			OldSetInt( buffer, ( int ) Exchange.Value, offset + 8 );
			OldSetString( buffer, NewsTime, offset + 12, 20 );
			OldSetString( buffer, ResourceID, offset + 32, 40 );
			// Each string takes a fixed-width slot, so these offsets must stay in step with the
			// ones in Deserialize.
			OldSetString( buffer, HeadlineText, offset + 72, 260 );
			OldSetString( buffer, Synopsis, offset + 332, 260 );
			OldSetUInt( buffer, UserID, offset + 592 );

			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.NEWSTRADE_HEADLINE; } }

		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			UserID.Clear();
			IsUpdate.Clear();
			BaseWire.Clear();
			Exchange.Clear();
			NewsTime.Clear();
			ResourceID.Clear();
			HeadlineText.Clear();
			Synopsis.Clear();

		}

		protected override int OldSize( bool vTable )
		{
			return base.OldSize( vTable ) + 4 + 4 + 4 + 4 + 20 + 40 + 260 + 260;
		}
	}
}
