/*
 * Asks for trade data about an entity, optionally narrowed to a sub-entity, with a bit mask of
 * data kinds. It also carries switches for subscribing, including child entities and requesting
 * history. Only the indexed encoding exists here: Serialize writes the nine values through Set in
 * the same order Deserialize reads them with Get. Clear resets them so one instance can be
 * deserialized again.
 */
#region Using Directives

using System;
using System.Text;

using Garmedex.Types;

#endregion

namespace Garmedex.Messages
{
	public class MsgSubscribeTradeData : Message
	{
		protected static readonly int	USERID;
		protected static readonly int	ENTITYID;
		protected static readonly int	ENTITYTYPE;
		protected static readonly int	SUBENTITYID;
		protected static readonly int	SUBENTITYTYPE;
		protected static readonly int	SUBSCRIBE;
		protected static readonly int	SUBSCRIBEMASK;
		protected static readonly int	SUBSCRIBECHILDREN;
		protected static readonly int	REQUESTHISTORY;

		public Property<int> UserID;
		public Property<int> EntityID;
		public Property<EntityType> EntityType;
		public Property<int> SubEntityID;
		public Property<EntityType> SubEntityType;
		public Property<bool> Subscribe;
		public Property<SubscribeTradeDataType> SubscribeMask;
		public Property<bool>	SubscribeChildren;
		public Property<bool> RequestHistory;

		public override CS_MESSAGE	Type
		{
			get { return CS_MESSAGE.SUBSCRIBE_TRADE_DATA; }
		}

		public override string ToString()
		{
			StringBuilder ret = new StringBuilder();

			ret.Append("SUB_TRADE_DATA|");
			// The properties are appended through string concatenation, which uses their ToString.
			// RequestHistory is the one field cast to bool first.
			ret.Append(UserID + "|");
			ret.Append(EntityID + "|");
			ret.Append(EntityType + "|");
			ret.Append(SubEntityID + "|");
			ret.Append(SubEntityType + "|");
			ret.Append(Subscribe + "|");
			// The mask prints in base 2 so each requested kind shows as one bit. For example, a
			// mask of 5 prints as 101.
			ret.Append(Convert.ToString((int)SubscribeMask.Value, 2) + "|");
			ret.Append(SubscribeChildren + "|");
			ret.Append((bool) RequestHistory);

			return ret.ToString();
		}
		
		static MsgSubscribeTradeData()
		{
			SetFieldIndex(typeof(MsgSubscribeTradeData));
		}

		public MsgSubscribeTradeData()
		{
		}

		public MsgSubscribeTradeData(Byte[] data, Int32 index) : base(data, index)
		{
		}

		/// <summary>
		/// Performs deserialization from C#
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		public override void Deserialize(Byte[] buffer, Int32 index)
		{
			// The base fields must be read first. The order of these Get calls mirrors the Set
			// calls in Serialize.
			base.Deserialize(buffer, index);

			Get(USERID, ref UserID);
			Get(ENTITYID, ref EntityID);
			Get(ENTITYTYPE, ref EntityType);
			Get(SUBENTITYID, ref SubEntityID);
			Get(SUBENTITYTYPE, ref SubEntityType);
			Get(SUBSCRIBE, ref Subscribe);
			Get(SUBSCRIBEMASK, ref SubscribeMask);
			Get(SUBSCRIBECHILDREN, ref SubscribeChildren);
			Get(REQUESTHISTORY, ref RequestHistory);
		}

		/// <summary>
		/// Serializes to C#
		/// </summary>
		/// <returns></returns>
		public override byte[] Serialize()
		{
			base.Serialize();

			Set(USERID, UserID);
			Set(ENTITYID, EntityID);
			Set(ENTITYTYPE, EntityType);
			Set(SUBENTITYID, SubEntityID);
			Set(SUBENTITYTYPE, SubEntityType);
			Set(SUBSCRIBE, Subscribe);
			Set(SUBSCRIBEMASK, SubscribeMask);
			Set(SUBSCRIBECHILDREN, SubscribeChildren);
			Set(REQUESTHISTORY, RequestHistory);

			return Data;
		}

		/// <summary>
		/// Resets properties
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			UserID.Clear();
			EntityID.Clear();
			EntityType.Clear();
			SubEntityID.Clear();
			SubEntityType.Clear();
			Subscribe.Clear();
			SubscribeMask.Clear();
			SubscribeChildren.Clear();
			RequestHistory.Clear();
		}
	}
}
