using System;

namespace Garmedex.Messages
{
	/// <summary>
	/// Booth list message built on MsgUserBase rather than on the feed-symbol base.
	/// </summary>
	public class MsgNYSEBooths : MsgUserBase
	{
		protected static readonly int BOOTHS;

		/// <summary>
		/// A pipe delimited string of NYSE booths.
		/// </summary>
		public StringProperty Booths;

		static MsgNYSEBooths()
		{
			Message.SetFieldIndex( typeof( MsgNYSEBooths ) );
		}

		public MsgNYSEBooths()
			: base()
		{
		}

		public MsgNYSEBooths( byte[] buffer, int offset )
			: base( buffer, offset )
		{ }

		public MsgNYSEBooths( byte[] buffer, int index, bool vTable )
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

			Get( BOOTHS, ref Booths );
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			int i = index + base.OldSize( vTable );

			// The booth string takes a fixed 512-byte slot, so a longer pipe-delimited list cannot
			// fit in the old layout.
			Booths = OldGetString( buff, i, 512 );
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			base.Serialize();
			Set( BOOTHS, Booths );

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );
			// Must use the same 512 width as Deserialize and OldSize.
			OldSetString( buffer, Booths, offset, 512 );

			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.NYSE_BOOTHS; } }

		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			Booths.Clear();
		}

		protected override int OldSize( bool vTable )
		{
			return base.OldSize( vTable ) + 512;
		}
	}
}
