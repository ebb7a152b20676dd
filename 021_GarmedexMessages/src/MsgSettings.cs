/*
 * Holds client settings in two encodings: a multicast switch, a message-format switch, an
 * application name and ID, and an ExDestinations string. Serialize and the two-argument
 * Deserialize move all five values through the base's indexed Set and Get. ToByteArray and the
 * vTable Deserialize use a fixed 4-byte block after the base block that holds UseMulticast alone,
 * so when read that way the other four keep their earlier or cleared values. ToString renders the
 * state as a one-line summary.
 */
#region Using Directives

using System;

#endregion

namespace Garmedex.Messages
{
	public class MsgSettings : Message
	{
		protected static readonly int USEMULTICAST;
		protected static readonly int	USENEWMESSAGES;
		protected static readonly int	APPNAME;
		protected static readonly int	APPID;
		protected static readonly int	EXDESTINATIONS;

		public Property<bool>	UseMulticast;
		public Property<bool> UseNewMessages;
		public StringProperty  AppName;
		public Property<int> AppID;
		public StringProperty ExDestinations;

		/// <summary>
		/// Runs once before the type is first used. The index constants passed to Get and Set are
		/// not assigned anywhere else in this class.
		/// </summary>
		static MsgSettings()
		{
			SetFieldIndex(typeof(MsgSettings));
		}

		#region Constructor / Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		public MsgSettings()
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		public MsgSettings(Byte[] buffer, Int32 offset) : base(buffer, offset)
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		public MsgSettings(Byte[] buffer, Int32 index, Boolean vTable)
			:base (buffer, index, vTable) { }

		#endregion // Constructor / Destructor

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		public override void Deserialize(Byte[] buffer, Int32 index)
		{
			base.Deserialize(buffer, index);

			Get(USEMULTICAST, ref UseMulticast);
			Get(USENEWMESSAGES, ref UseNewMessages);
			Get(APPNAME, ref AppName);
			Get(APPID, ref AppID);
			Get(EXDESTINATIONS, ref ExDestinations);
		}

		/// <summary>
		/// Deserialize
		/// </summary>
		/// <param name="buff"></param>
		/// <param name="index"></param>
		public override void Deserialize(Byte[] buff, Int32 index, Boolean vTable)
		{
			base.Deserialize(buff, index, vTable);

			Int32 i = index + base.OldSize(vTable);

			// Any positive int reads as true, and zero or negative values read as false.
			// ToByteArray only ever writes 1 or 0.
			UseMulticast = BitConverter.ToInt32(buff, i) > 0;
		}

		/// <summary>
		/// Serialize to C# format
		/// </summary>
		/// <returns></returns>
		public override byte[] Serialize()
		{
			base.Serialize();

			Set(USEMULTICAST, UseMulticast);
			Set(USENEWMESSAGES, UseNewMessages);
			Set(APPNAME, AppName);
			Set(APPID, AppID);
			Set(EXDESTINATIONS, ExDestinations);

			return Data;
		}

		/// <summary>
		/// Stream serialization
		/// </summary>
		/// <returns></returns>
		public override byte[] ToByteArray(Boolean vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			Int32 i = base.OldSize(vTable);

			OldSetInt(buff, UseMulticast ? 1 : 0, i);

			return buff;
		}

		public override CS_MESSAGE Type
		{
			get{ return CS_MESSAGE.SETTINGS; }
		}

		/// <summary>
		/// Method prepares all properties for next deserialization.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			UseMulticast.Clear();
			UseNewMessages.Clear();
			AppName.Clear();
			AppID.Clear();
			ExDestinations.Clear();
		}

		public override string ToString()
		{
			// AppID prints as empty when it is not set. For example, multicast on, new format,
			// AppID unset and name Feed give SETTINGS|MULTICAST:ON|FORMAT:NEW|APP:|NAME:Feed.
			return "SETTINGS|MULTICAST:" + (UseMulticast ? "ON" : "OFF") + "|FORMAT:" +
				(UseNewMessages ? "NEW" : "OLD") + "|APP:" + (AppID.IsSet ? AppID.ToString() : "")
				+ "|NAME:" + (string) AppName;
		}

		protected override Int32 OldSize(Boolean vTable)
		{
			// The 4 bytes are the UseMulticast int, so any subclass's fixed fields would begin
			// after them.
			return base.OldSize(vTable) + 4;
		}

	}


}
