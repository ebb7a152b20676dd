using System;

namespace Garmedex.Messages
{
	/// <summary>
	/// Message to respond with option information
	/// </summary>
	public class MsgOptionResponse : MsgFeedSymbolBase
	{
		protected static readonly int STRIKEPRICE;
		protected static readonly int PRICELEVELUP;
		protected static readonly int PRICELEVELDOWN;
		protected static readonly int MAXITEMLENGTH;
		protected static readonly int CURRITEMSCOUNT;
		protected static readonly int MAXITEMSCOUNT;
		protected static readonly int OPTIONDATA;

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
		/// Max size of a single options symbol
		/// </summary>
		public Property<int> MaxItemLength;

		/// <summary>
		/// Current number of options connected to the server
		/// </summary>
		public Property<int> CurrItemsCount;

		/// <summary>
		/// Maximum number of options available from server
		/// </summary>
		public Property<int> MaxItemsCount;

		/// <summary>
		/// The option symbols travel as one blob of fixed-width slots. OptionSymbols is rebuilt
		/// from it on every deserialize.
		/// </summary>
		BinaryProperty m_optionData;

		/// <summary>
		/// The option symbols return within the response messages
		/// </summary>
		public String[] OptionSymbols;
		
		static MsgOptionResponse()
		{
			Message.SetFieldIndex( typeof( MsgOptionResponse ) );
		}

		public MsgOptionResponse()
			: base()
		{
		}

		public MsgOptionResponse( byte[] buffer, int offset )
			: base( buffer, offset )
		{
		}

		public MsgOptionResponse( byte[] buffer, int index, bool vTable )
			: base( buffer, index, vTable )
		{
		}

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
			Get( MAXITEMLENGTH, ref MaxItemLength );
			Get( CURRITEMSCOUNT, ref CurrItemsCount );
			Get( MAXITEMSCOUNT, ref MaxItemsCount );
			Get( OPTIONDATA, ref m_optionData );

			DeserializeHelper();
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			int i = index + base.OldSize( vTable );

			StrikePrice = System.BitConverter.ToSingle( buff, i );
			PriceLevelUp = BitConverter.ToInt32( buff, i + 4 );
			PriceLevelDown = BitConverter.ToInt32( buff, i + 8 );
			MaxItemsCount = BitConverter.ToInt32( buff, i + 20 );
			CurrItemsCount = BitConverter.ToInt32( buff, i + 24 );
			MaxItemLength = BitConverter.ToInt32( buff, i + 28 );

			// Validation runs before the allocation, so bad counts throw ArgumentException.
			// Without it they would cause a negative size or an out-of-range copy. For example, 3
			// items of 10 bytes need 30 bytes after i + 36.
			ValidateItemLayout( ( long ) buff.Length - i - 36 );

			byte[] binary = new byte[MaxItemLength * CurrItemsCount];
			Array.Copy( buff, i + 36, binary, 0, MaxItemLength * CurrItemsCount );

			m_optionData = (BinaryProperty)binary;
		
			DeserializeHelper();
		}

		private void ValidateItemLayout( long available )
		{
			int count = CurrItemsCount;
			int length = MaxItemLength;

			// The long cast stops count * length from overflowing int. A zero count passes with
			// any length, but a positive count needs a positive length.
			if ( count < 0 || length < 0 || ( count > 0 && length == 0 ) || ( long ) count * length > available )
			{
				throw new ArgumentException( "Option item count and length do not fit the option data." );
			}
		}

		private void DeserializeHelper()
		{
			// The field-indexed path reaches here without the earlier check, so the blob's real
			// size is validated here too.
			ValidateItemLayout( m_optionData.Size() );

			// The array is sized to CurrItemsCount, so a count of zero leaves an empty array
			// rather than null.
			OptionSymbols = new String[CurrItemsCount];

			for ( int j = 0; j < CurrItemsCount; j++ )
			{
				// Symbol j takes bytes j*MaxItemLength up to (j+1)*MaxItemLength. For example,
				// with a length of 8, the third symbol is bytes 16 to 23.
				OptionSymbols[j] = OldGetString( m_optionData, j * MaxItemLength, MaxItemLength );
			}
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			// The lock covers the whole run of Set calls, so another thread locking this instance
			// cannot interleave with them.
			lock ( this )
			{
				base.Serialize();
				Set( STRIKEPRICE, StrikePrice );
				Set( PRICELEVELUP, PriceLevelUp );
				Set( PRICELEVELDOWN, PriceLevelDown );
				Set( MAXITEMSCOUNT, MaxItemsCount );
				Set( CURRITEMSCOUNT, CurrItemsCount );
				Set( MAXITEMLENGTH, MaxItemLength );

				// An empty blob is left out of the message rather than sent as an empty field.
				if ( m_optionData.Size() > 0 )
				{
					Set( OPTIONDATA, m_optionData );
				}
			}

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );

			OldSetFloat( buffer, ( float ) StrikePrice, offset );
			OldSetInt( buffer, PriceLevelUp, offset + 4 );
			OldSetInt( buffer, PriceLevelDown, offset + 8 );
			OldSetInt( buffer, MaxItemsCount, offset + 20 );
			OldSetInt( buffer, CurrItemsCount, offset + 24 );
			OldSetInt( buffer, MaxItemLength, offset + 28 );

			if ( m_optionData.Size() > 0 )
			{
				System.Array.Copy( ( byte[] ) m_optionData, 0, buffer, offset + 36, m_optionData.Size() );
			}
				
			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.OPTION_RESPONSE; } }


		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			StrikePrice.Clear();
			PriceLevelUp.Clear();
			PriceLevelDown.Clear();
			MaxItemsCount.Clear();
			CurrItemsCount.Clear();
			MaxItemLength.Clear();
			m_optionData.Clear();
		}

		protected override int OldSize( bool vTable )
		{
			return base.OldSize( vTable ) + Math.Max( 48, 36 + m_optionData.Size() );
		}
	}
}
