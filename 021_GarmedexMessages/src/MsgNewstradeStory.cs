using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
	/// <summary>
	/// A story is tied to a headline by its ResourceID. Its text has no fixed width in the old
	/// layout.
	/// </summary>
	public class MsgNewsTradeStory : Message
	{
		protected static readonly int FEEDID;
		protected static readonly int RESOURCEID;
		protected static readonly int NEWSDATA;

		public Property<FeedId> FeedID;

		public StringProperty ResourceID;

		public StringProperty NewsData;

		static MsgNewsTradeStory()
		{
			Message.SetFieldIndex( typeof( MsgNewsTradeStory ) );
		}

		public MsgNewsTradeStory()
			: base()
		{
		}

		public MsgNewsTradeStory( byte[] buffer, int offset )
			: base( buffer, offset )
		{ }

		public MsgNewsTradeStory( byte[] buffer, int index, bool vTable )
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

			Get( FEEDID, ref FeedID );
			Get( RESOURCEID, ref ResourceID );
			Get( NEWSDATA, ref NewsData );
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			int i = index + base.OldSize( vTable );

			// Old layout: a 40-byte ResourceID, then NewsData running to the end of the buffer.
			// For example, a 500-byte buffer with i = 100 gives 360 bytes of story.
			ResourceID = OldGetString( buff, i, 40 );
			NewsData = OldGetString( buff, i + 40, buff.Length - i - 40 );
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			base.Serialize();
			Set( FEEDID, FeedID );
			Set( RESOURCEID, ResourceID );
			Set( NEWSDATA, NewsData );

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );

			OldSetString( buffer, ResourceID, offset, 40 );
			// The slot width is the string's own length, so the story text gets no fixed cap here.
			OldSetString( buffer, NewsData, offset + 40, NewsData.Value.Length );

			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.NEWSTRADE_STORY; } }

		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			FeedID.Clear();
			ResourceID.Clear();
			NewsData.Clear();
		}

		protected override int OldSize( bool vTable )
		{
			// The size depends on the current story length, so it has to be worked out again after
			// NewsData changes.
			return base.OldSize( vTable ) + 40 + NewsData.Value.Length;
		}
	}

	/// <summary>
	/// Message to request a newsStory on a "headlineID" for a "feedID".
	/// </summary>
	public class MsgNewsTradeStoryRequest : Message
	{
		protected static readonly int FEEDID;
		protected static readonly int RESOURCEID;

		/// <summary>
		/// The feed ID of the headline this story is related to.
		/// </summary>
		public Property<FeedId> FeedID;

		/// <summary>
		/// The resourceID of the headline this story is presenting on.
		/// </summary>
		public StringProperty ResourceID;

		static MsgNewsTradeStoryRequest()
		{
			Message.SetFieldIndex( typeof( MsgNewsTradeStoryRequest ) );
		}

		/// <summary>
		/// Constructs a MsgNewsTradeStoryReqest message.
		/// </summary>
		public MsgNewsTradeStoryRequest()
			: base()
		{
			// A new request starts with FeedID set to TELERATE unless the caller changes it. The
			// buffer constructors do not set this default.
			FeedID = FeedId.TELERATE; //Default to telerate.
		}

		public MsgNewsTradeStoryRequest( byte[] buffer, int offset )
			: base( buffer, offset )
		{ }

		public MsgNewsTradeStoryRequest( byte[] buffer, int index, bool vTable )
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

			Get( FEEDID, ref FeedID );
			Get( RESOURCEID, ref ResourceID );
		}

		public override void Deserialize( byte[] buff, int index, bool vTable )
		{
			base.Deserialize( buff, index, vTable );
			int i = index + base.OldSize( vTable );

			// Old layout holds only the 40-byte ResourceID. FeedID comes only through the
			// field-indexed format.
			ResourceID = OldGetString( buff, i, 40 );
		}

		/// <summary>
		/// Serializes data into a buffer to be sent over the network.
		/// </summary>		
		/// <returns>A byte array to be sent over web socket</returns>
		public override byte[] Serialize()
		{
			base.Serialize();
 			Set( FEEDID, FeedID );
			Set( RESOURCEID, ResourceID );

			return Data;
		}

		public override byte[] ToByteArray( bool vTable )
		{
			byte[] buffer = base.ToByteArray( vTable );
			int offset = base.OldSize( vTable );

			OldSetString( buffer, ResourceID, offset, 40 );

			return buffer;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.NEWS_TRADE_STORY_REQUEST; } }

		/// <summary>
		/// Resets all members of this message to their default values.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			FeedID.Clear();
			ResourceID.Clear();
		}

		protected override int OldSize( bool vTable )
		{
			return base.OldSize( vTable ) + 40;
		}
	}
}
