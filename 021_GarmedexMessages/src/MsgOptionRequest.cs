using System;

namespace Garmedex.Messages
{
	/// <summary>
	/// Message to request option information for a symbol
	/// </summary>
	public class MsgOptionRequest : MsgFeedSymbolBase
	{
		protected static readonly int STRIKEPRICE;
		protected static readonly int PRICELEVELUP;
		protected static readonly int PRICELEVELDOWN;
		protected static readonly int SUBSCRIBE;
		protected static readonly int TIMEOUT;

		/// <summary>
		/// Current underlying price
		/// </summary>
		public Property<double> StrikePrice;

		/// <summary>
		/// Number of upper price levels to pull
		/// </summary>
		public Property<int> PriceLevelUp;

		/// <summary>
		/// Number of lower price levels to pull
		/// </summary>
		public Property<int> PriceLevelDown;

		/// <summary>
		/// Subscribe to be updated of new option information
		/// </summary>
		public Property<bool> Subscribe;

		/// <summary>
		/// Timeout passed to middleware to determine when to timeout when trying to resolve a price level
		/// </summary>
		public Property<int> Timeout;

		static MsgOptionRequest()
		{
			Message.SetFieldIndex( typeof( MsgOptionRequest ) );
		}

		public MsgOptionRequest()
			: base()
		{
		}

		public MsgOptionRequest( byte[] buffer, int offset )
			: base( buffer, offset )
		{ }

		public MsgOptionRequest( byte[] buffer, int index, bool vTable )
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

			Get( STRIKEPRICE, ref StrikePrice );
			Get( PRICELEVELUP, ref PriceLevelUp );
			Get( PRICELEVELDOWN, ref PriceLevelDown );
			Get( SUBSCRIBE, ref Subscribe );
			Get( TIMEOUT, ref Timeout );
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			int i = index + base.OldSize( vTable );

			// The old layout stores a 4-byte single, which is widened to double here.
			StrikePrice = System.BitConverter.ToSingle( buff, i );
			PriceLevelUp = BitConverter.ToInt32( buff, i + 4 );
			PriceLevelDown = BitConverter.ToInt32( buff, i + 8 );
			// Subscribe sits at offset 20 and reads as true for any positive int. Bytes 12 to 19
			// are not read into any field.
			Subscribe = ( BitConverter.ToInt32( buff, i + 20 ) > 0 );
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			base.Serialize();
 			Set( STRIKEPRICE, StrikePrice );
 			Set( PRICELEVELUP, PriceLevelUp );
 			Set( PRICELEVELDOWN, PriceLevelDown );
 			Set( SUBSCRIBE, Subscribe );
			Set( TIMEOUT, Timeout );

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );

			// The cast narrows to float, so a strike price sent this way can lose precision.
			OldSetFloat( buffer, ( float ) StrikePrice, offset );
			OldSetInt( buffer, PriceLevelUp, offset + 4 );
			OldSetInt( buffer, PriceLevelDown, offset + 8 );
			// Subscribe goes out as 1 or 0 at offset 20, the same place Deserialize reads it from.
			OldSetInt( buffer, Subscribe ? 1 : 0, offset + 20 );

			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.OPTION_REQUEST; } }

		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			StrikePrice.Clear();
			PriceLevelUp.Clear();
			PriceLevelDown.Clear();
			Subscribe.Clear();
			Timeout.Clear();
		}

		protected override int OldSize( bool vTable )
		{
			// 24 bytes cover the float and ints at offsets 0 to 23.
			return base.OldSize( vTable ) + 24;
		}
	}
}
