namespace Garmedex.Messages
{
	using System;
	using System.Data;
	using System.Linq;
	using Garmedex.Types;
	
	/// <summary>
	/// Cancels the specified order.  Server expects user to be attached to an order server.  It will 
	/// send a CANCELREJECT directly back to the calling instance.  If successful a EXEC with 
	/// execution type CANCELACK will be sent back to the client for each user with a copy of the order being canceled. 
	/// </summary>
	public partial class MsgCancel : MsgUserBase
	{
		/// <summary>
		/// The static constructor lets Message assign the field-index constants below for this type
		/// before any instance is serialized or read.
		/// </summary>
		static MsgCancel()
		{
			// This must run before CANCELID and the other indexes are used, since they are static
			// readonly and are only filled in here.
			Message.SetFieldIndex(typeof(MsgCancel));
		}

		#region Properties

		/// <summary>
		/// Specified by the server when a new cancel command is received.  This is the id that will be sent back in the 
		/// exec report as the OrigCancelID.  This is not the id of the Cancel.
		/// </summary>
		public Property<Int32> CancelID;

		/// <summary>
		/// The status of the order when it was cancelled.
		/// </summary>
		public Property<OrderStatus> Status;

		/// <summary>
		/// The size of the deleted order, server will calculate and set.  This is the size currently unexecuted
		/// in the order.  It may or may not be the sum of unexecuted shares.
		/// </summary>
		public Property<Int32> OrderSize;

		/// <summary>
		/// The price of the deleted/updated order.  This is the filtered price, server will calculate and set.
		/// </summary>
		public Property<Double> Price;

		/// <summary>
		/// The stop price of the deleted order, this is calculated by the server.
		/// </summary>
		public Property<Double> StopPrice;

		/// <summary>
		/// The side of the deleted order, this is calculated by the server and can be overwritten by the client
		/// in case of a same order update.
		/// </summary>
		public Property<OrderSide> Side;

		/// <summary>
		/// The order type of the deleted orders, this is calculated by the server.
		/// </summary>
		public Property<OrderType> OrderType;

		/// <summary>
		/// The number of seconds the order is good for, this is calculated by the server.
		/// </summary>
		public Property<Int32> Timeout;

		/// <summary>
		/// The time the order cancel was received by the order server.  This is calculated by the server.
		/// </summary>
		public Property<DateTime> CancelTime;

		/// <summary>
		/// Sequence number of the branch this order is executing on.
		/// </summary>
		public Property<Int32> BranchSeq;
		
		/// <summary>
		/// The special attributes attached to this order, this is calculated by the server.  These 
		/// can be overwritten by the client in case of an update to the order.
		/// </summary>
		public Property<Int32> Attributes;

		/// <summary>
		/// The time the order entered the system.  This is the command time that it enter the order server.
		/// </summary>
		public Property<DateTime> OrderTime;

		/// <summary>
		/// Mpid of the market maker this order is destined to.
		/// </summary>
		public StringProperty MarketMaker;

		/// <summary>
		/// Code indicating which firm to give the trade to.  This is the code of the firm and is mutually
		/// exclusive of the actual account the client is on.
		/// </summary>
		public StringProperty GiveUp;

		/// <summary>
		/// Internal code that identifies this order.
		/// </summary>
		public StringProperty OrderRef;

		/// <summary>
		/// Id of the branch this order is executing on.  This server and the client does not use this id, but the
		/// exec server uses it to pass back the branch id to the executing or canceled order.
		/// </summary>
		public StringProperty Branch;

		/// <summary>
		/// A unique id assigned by the server.
		/// </summary>
		public Property<int> Sequence;

		/// <summary>
		/// The destination, calculated from the Market Maker field.
		/// </summary>
		public StringProperty FIXDestination;

		/// <summary>
		/// Order type, calculated from the order type field.
		/// </summary>
		public Property<char> FIXOrderType;

		/// <summary>
		/// Time in force, calculated from the order attributes field.
		/// </summary>
		public Property<char> FIXTif;

		/// <summary>
		/// Sent by the client, the server may change at a later time, may be used by the 
		/// client to specify various routes on ARCA or INET, for example for Pooled
		/// orders this would be ARCAPOOL/&lt;pools&gt;.
		/// </summary>
		public StringProperty FIXDestinationEx;

		/// <summary>
		/// The ClOrdID of this cancel, the CANCELREJECT and EXEC message will have the appropriate 
		/// ClOrdIDs attached to them.
		/// </summary>
		public StringProperty ClOrdID;

		/// <summary>
		/// The ClOrdID of the order to be canceled.
		/// </summary>
		public StringProperty OrigClOrdID;

		/// <summary>
		/// Identifies the party the cancel is sent on behalf of.
		/// </summary>
		public StringProperty OnBehalfOf;

		/// <summary>
		/// Best bid at the time of the cancel.
		/// </summary>
		public Property<double> NBBOBid;

		/// <summary>
		/// Best ask at the time of the cancel.
		/// </summary>
		public Property<double> NBBOAsk;

		/// <summary>
		/// Time value for the above NBBO's.
		/// </summary>
		public Property<DateTime> NBBOTime;

		/// <summary>
		/// The price difference at the time the order was cancelled.
		/// </summary>
		public Property<double> PegDifference;

		/// <summary>
		/// Designates the origin of this order.
		/// </summary>
		public StringProperty Origin;

		/// <summary>
		/// Used by the order server to specify the account id on an order.  This is needed for third party clearing integration.
		/// This may be in a different format then the account id sent by the client.
		/// </summary>
		public StringProperty LinkGiveUp;

		/// <summary>
		/// The execution line of the order.
		/// </summary>
		public StringProperty ExecLine;

		/// <summary>
		/// The compliance id of the order.
		/// </summary>
		public StringProperty ComplianceID;

		#endregion

		/// <summary>
		/// Populates a datarow with cancel data.
		/// </summary>
		/// <param name="row">The row to populate.</param>
		public override void Populate(DataRow row)
		{
			// Only properties that are set are copied, so an unset property leaves the row's
			// column as it was.
			base.Populate(row);
			// Status, Side and OrderType are stored as text, so the row shows the name rather than
			// the number.
			if (this.Status.IsSet)
				row["Status"] = this.Status.ToString();
			if (this.OrderSize.IsSet)
				row["Size"] = this.OrderSize.Value;
			if (this.Price.IsSet)
				row["Price"] = this.Price.Value;
			if (this.StopPrice.IsSet)
				row["StopPrice"] = this.StopPrice.Value;
			if (this.Side.IsSet)
				row["Side"] = this.Side.ToString();
			if (this.OrderType.IsSet)
				row["OrderType"] = this.OrderType.ToString();
			if (this.CancelTime.IsSet)
				row["Time"] = this.CancelTime.Value;
			// The market maker is shown under the Venue column. The row must contain every column
			// named here.
			if (MarketMaker.IsSet)
				row["Venue"] = MarketMaker.ToString();
			if (OrderRef.IsSet)
				row["OrderRef"] = OrderRef.ToString();
			if (GiveUp.IsSet)
				row["GiveUp"] = GiveUp.Value;
			if (this.Sequence.IsSet)
				row["Sequence"] = this.Sequence.Value;
		}

		#region Common members

		/// <summary>
		/// Constructor.
		/// </summary>
		public MsgCancel() : base()
		{
		}

		/// <summary>
		/// Constructor that parses a buffer into this object.
		/// </summary>
		/// <param name="buffer">Buffer to parse from.</param>
		/// <param name="offset">Offset into the buffer.</param>
		public MsgCancel(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		/// <summary>
		/// Constructor that parses a buffer into this object.
		/// </summary>
		/// <param name="buffer">Buffer to parse from.</param>
		/// <param name="index">Index into the buffer.</param>
		/// <param name="vTable">TRUE if the buffer contains a v-table.</param>
		public MsgCancel(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
		{
		}

		#endregion

		#region Serialize

		/// <summary>
		/// Deserializes data from buffer starting at the index.  Assumes that
		/// the entire buffer, i.e. the size of the buffer is the size of object.
		/// </summary>
		/// <param name="buffer">Buffer to read data from.</param>
		/// <param name="index">Position in the buffer.</param>
		public override void Deserialize(byte[] buffer, int index)
		{
			// The base fields are read first so the user, symbol and order identity are set before
			// the cancel-specific fields.
			base.Deserialize(buffer, index);
			// Each Get reads by field index, so a field missing from the buffer is left unset
			// rather than shifting the fields that follow it.
			this.Get(CANCELID, ref CancelID);
			this.Get(STATUS, ref Status);
			this.Get(SIZE, ref OrderSize);
			this.Get(PRICE, ref Price);
			this.Get(STOPPRICE, ref StopPrice);
			this.Get(SIDE, ref Side);
			this.Get(ORDERTYPE, ref OrderType);
			this.Get(TIMEOUT, ref Timeout);
			this.Get(CANCELTIME, ref CancelTime);
			this.Get(BRANCHSEQ, ref BranchSeq);
			this.Get(ATTRIBUTES, ref Attributes);
			this.Get(ORDERTIME, ref OrderTime);
			this.Get(MARKETMAKER, ref MarketMaker);
			this.Get(GIVEUP, ref GiveUp);
			this.Get(ORDERREF, ref OrderRef);
			this.Get(BRANCH, ref Branch);
			this.Get(SEQUENCE, ref Sequence);
			this.Get(FIXDESTINATION, ref FIXDestination);
			this.Get(FIXORDERTYPE, ref FIXOrderType);
			this.Get(FIXTIF, ref FIXTif);
			this.Get(FIXDESTINATIONEX, ref FIXDestinationEx);
			this.Get(CLORDID, ref ClOrdID);
			this.Get(ORIGCLORDID, ref OrigClOrdID);
			this.Get(ONBEHALFOF, ref OnBehalfOf);
			this.Get(NBBOBID, ref NBBOBid);
			this.Get(NBBOASK, ref NBBOAsk);
			this.Get(NBBOTIME, ref NBBOTime);
			this.Get(PEGDIFFERENCE, ref PegDifference);
			this.Get(ORIGIN, ref Origin);
			this.Get(LINKGIVEUP, ref LinkGiveUp);
			this.Get(EXECLINE, ref ExecLine);
			this.Get(COMPLIANCEID, ref ComplianceID);
		}

		/// <summary>
		/// These indexes are assigned by Message.SetFieldIndex in the static constructor. Each Get
		/// and Set must use the index that matches its property, or values will land in the wrong
		/// field.
		/// </summary>
		protected static readonly int CANCELID;
		protected static readonly int STATUS;
		protected static readonly int SIZE;
		protected static readonly int PRICE;
		protected static readonly int STOPPRICE;
		protected static readonly int SIDE;
		protected static readonly int ORDERTYPE;
		protected static readonly int TIMEOUT;
		protected static readonly int CANCELTIME;
		protected static readonly int BRANCHSEQ;
		protected static readonly int ATTRIBUTES;
		protected static readonly int ORDERTIME;
		protected static readonly int MARKETMAKER;
		protected static readonly int GIVEUP;
		protected static readonly int ORDERREF;
		protected static readonly int BRANCH;
		protected static readonly int SEQUENCE;
		protected static readonly int FIXDESTINATION;
		protected static readonly int FIXORDERTYPE;
		protected static readonly int FIXTIF;
		protected static readonly int FIXDESTINATIONEX;
		protected static readonly int CLORDID;
		protected static readonly int ORIGCLORDID;
		protected static readonly int ONBEHALFOF;
		protected static readonly int NBBOBID;
		protected static readonly int NBBOASK;
		protected static readonly int NBBOTIME;
		protected static readonly int PEGDIFFERENCE;
		protected static readonly int ORIGIN;
		protected static readonly int LINKGIVEUP;
		protected static readonly int EXECLINE;
		protected static readonly int COMPLIANCEID;
		#endregion

		/// <summary>
		/// Reads the older fixed-layout format. Fields sit at fixed offsets after the base block
		/// rather than being looked up by index.
		/// </summary>
		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			// Fields of this class start right after the base class's old-layout block, so the
			// base OldSize must match what the base Deserialize consumed, with or without the
			// v-table.
			Int32 i = index + base.OldSize(vTable);
			
			// Offsets 0, 16, 32 and 48 hold fixed-width strings. Text longer than the width does
			// not fit into the slot.
			MarketMaker = OldGetString(buff, i + 0, 16);
			GiveUp = OldGetString(buff, i + 16, 16);
			OrderRef = OldGetString(buff, i + 32, 16);
			Branch = OldGetString(buff, i + 48, 8);
			
			CancelID = BitConverter.ToInt32(buff, i + 56);
			Status = (OrderStatus)BitConverter.ToInt32(buff, i + 60);
			OrderSize = BitConverter.ToInt32(buff, i + 64);
			// The old layout carries prices as 4-byte floats, so a value read back here has only
			// single precision even though the property is a double.
			Price = BitConverter.ToSingle(buff, i + 68);
			StopPrice = BitConverter.ToSingle(buff, i + 72);
			Side = (OrderSide)BitConverter.ToInt32(buff, i + 76);
			OrderType = (OrderType)BitConverter.ToInt32(buff, i + 80);
			Timeout = BitConverter.ToInt32(buff, i + 84);
			// Times in the old layout are a 32-bit integer turned into a DateTime by
			// Helpers.ToDateTime. Sub-integer precision of the original time is not carried.
			CancelTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, i + 88));
			BranchSeq = BitConverter.ToInt32(buff, i + 92);
			Attributes = BitConverter.ToInt32(buff, i + 96);
			OrderTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, i + 100));
			// Sequence is read from the start of the whole buffer, not from the block at i.
			Sequence = BitConverter.ToInt32(buff, index);
		}

		/// <summary>
		/// Serializes data and returns the byte buffer.
		/// </summary>
		/// <returns>Buffer with this object serialized.</returns>
		public override byte[] Serialize()
		{
			// The base fields are written first so that Data already holds them when the cancel
			// fields are set.
			base.Serialize();
			this.Set(CANCELID, CancelID);
			this.Set(STATUS, Status);
			this.Set(SIZE, OrderSize);
			this.Set(PRICE, Price);
			this.Set(STOPPRICE, StopPrice);
			this.Set(SIDE, Side);
			this.Set(ORDERTYPE, OrderType);
			this.Set(TIMEOUT, Timeout);
			this.Set(CANCELTIME, CancelTime);
			this.Set(BRANCHSEQ, BranchSeq);
			this.Set(ATTRIBUTES, Attributes);
			this.Set(ORDERTIME, OrderTime);
			this.Set(MARKETMAKER, MarketMaker);
			this.Set(GIVEUP, GiveUp);
			this.Set(ORDERREF, OrderRef);
			this.Set(BRANCH, Branch);
			this.Set(SEQUENCE, Sequence);
			this.Set(FIXDESTINATION, FIXDestination);
			this.Set(FIXORDERTYPE, FIXOrderType);
			this.Set(FIXTIF, FIXTif);
			this.Set(FIXDESTINATIONEX, FIXDestinationEx);
			this.Set(CLORDID, ClOrdID);
			this.Set(ORIGCLORDID, OrigClOrdID);
			this.Set(ONBEHALFOF, OnBehalfOf);
			this.Set(NBBOBID, NBBOBid);
			this.Set(NBBOASK, NBBOAsk);
			this.Set(NBBOTIME, NBBOTime);
			this.Set(PEGDIFFERENCE, PegDifference);
			this.Set(ORIGIN, Origin);
			this.Set(LINKGIVEUP, LinkGiveUp);
			this.Set(EXECLINE, ExecLine);
			this.Set(COMPLIANCEID, ComplianceID);
			// The returned array is the object's own Data buffer.
			return this.Data;
		}

		/// <summary>
		/// Converts object to a byte array.
		/// </summary>
		/// <param name="vTable">If true will include the vTable in the deserialization, false does not
		/// include the vTable and starts the buffer with the first field.</param>
		/// <returns>Byte array with the objects data.</returns>
		public override byte[] ToByteArray(bool vTable)
		{
			Byte[] buffer = base.ToByteArray(vTable);
			Int32 vPtr = base.OldSize(vTable);

			// Offsets here mirror Deserialize(buff, index, vTable) exactly. Moving one field means
			// moving it in both methods.
			OldSetString(buffer, MarketMaker, vPtr + 0, 16);
			OldSetString(buffer, GiveUp, vPtr + 16, 16);
			OldSetString(buffer, OrderRef, vPtr + 32, 16);
			OldSetString(buffer, Branch, vPtr + 48, 8);
			
			OldSetInt(buffer, CancelID, vPtr + 56);
			OldSetInt(buffer, (Int32)Status.Value, vPtr + 60);
			OldSetInt(buffer, OrderSize, vPtr + 64);
			// The double is narrowed to a float to fit the 4-byte slot, so a price such as
			// 12.345678901 comes back with only about seven significant digits.
			OldSetFloat(buffer, (float)(double)Price, vPtr + 68);
			OldSetFloat(buffer, (float)(double)StopPrice, vPtr + 72);
			OldSetInt(buffer, (Int32)Side.Value, vPtr + 76);
			OldSetInt(buffer, (Int32)OrderType.Value, vPtr + 80);
			OldSetInt(buffer, Timeout, vPtr + 84);
			OldSetDateTime(buffer, CancelTime, vPtr + 88);
			OldSetInt(buffer, BranchSeq, vPtr + 92);
			OldSetInt(buffer, Attributes, vPtr + 96);
			OldSetDateTime(buffer, OrderTime, vPtr + 100);
			// Sequence is written at absolute position 0 of the buffer, not relative to vPtr.
			OldSetInt(buffer, Sequence, 0);
			
			return buffer;
		}

		/// <summary>
		/// Converts this object to a string.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			// The summary is a pipe-separated list of Name=Value pairs for logs. Unset properties
			// appear with whatever their ToString gives.
			return "CANCEL" +
				"|UserID=" + UserID +
				"|Account=" + account() +
				"|Sym=" + Symbol +
				"|Size=" + OrderSize +
				"|Price=" + Price +
				"|StopPrice=" + StopPrice +
				"|Side=" + Side +
				"|Status=" + Status +
				"|Venue=" + feed() +
				"|OrdID=" + OrderID +
				"|SmartID=" + SmartID +
				"|OrdRef=" + OrderRef +
				"|CancelID=" + CancelID +
				"|CancelTime=" + CancelTime +
				"|FIXDest=" + FIXDestination +
				"|FIXDestEx=" + FIXDestinationEx +
				"|FIXTif=" + FIXTif +
				"|FIXOrdType=" + FIXOrderType +
				"|ClOrdID=" + ClOrdID +
				"|OrigClorID=" + OrigClOrdID +
				"|Origin=" + Origin + 
				"|ExcLine=" + ExecLine + 
				"|ComplianceID=" + ComplianceID;
		}

		/// <summary>
		/// Defines the type of the command message.
		/// </summary>
		public override CS_MESSAGE Type
		{
			get
			{
				// This fixed type code identifies the message as a cancel.
				return CS_MESSAGE.CANCEL;
			}
		}

		/// <summary>
		/// Clears the information in the object.  All properties are reset, and all strings are cleared.
		/// </summary>
		public override void Clear()
		{
			// The base is cleared first. Every property declared in this class must also be
			// cleared here, or its value carries over when the object is reused.
			base.Clear();
			CancelID.Clear();
			Status.Clear();
			OrderSize.Clear();
			Price.Clear();
			StopPrice.Clear();
			Side.Clear();
			OrderType.Clear();
			Timeout.Clear();
			CancelTime.Clear();
			BranchSeq.Clear();
			Attributes.Clear();
			OrderTime.Clear();
			MarketMaker.Clear();
			GiveUp.Clear();
			OrderRef.Clear();
			Branch.Clear();
			Sequence.Clear();
			FIXDestination.Clear();
			FIXOrderType.Clear();
			FIXTif.Clear();
			FIXDestinationEx.Clear();
			ClOrdID.Clear();
			OrigClOrdID.Clear();
			OnBehalfOf.Clear();
			this.NBBOBid.Clear();
			this.NBBOAsk.Clear();
			this.NBBOTime.Clear();
			this.PegDifference.Clear();
			this.Origin.Clear();
			this.LinkGiveUp.Clear();
			this.ExecLine.Clear();
			this.ComplianceID.Clear();
		}

		/// <summary>
		/// Calculates serialized size without taking the static strings into account.  This is
		/// used in the ToByteArray method that has been added to be backward compatible with old 
		/// serialization method (v-mod).
		/// </summary>
		/// <returns>Serialized size of the object not counting the string objects.</returns>
		protected override Int32 OldSize(bool vTable)
		{
			// The old fixed layout adds 104 bytes after the base part: four strings of 16, 16, 16
			// and 8 bytes (56 bytes), then twelve 4-byte values (48 bytes), the last at offset
			// 100. Any change to the offsets in Deserialize(buff, index, vTable) or ToByteArray
			// must keep this total in step.
			return base.OldSize(vTable) + 104;
		}

		/// <summary>
		/// Builds the account text for the log line from GiveUp and AccountID. For example, a
		/// give-up of "ABC" with an account id of "42" that differs from the user id gives
		/// "ABC/42". When the account id is empty or equal to the user id, the result is just
		/// "ABC".
		/// </summary>
		string account()
		{
			// Size() > 0 keeps an empty account id from adding a lone slash.
			return GiveUp + (AccountID.Size() > 0 && AccountID != UserID ? "/" + AccountID : "");
		}

		/// <summary>
		/// Name of the feed this order is on, or the default feed when none is set.
		/// </summary>
		/// <returns>Feed name.</returns>
		protected string feed()
		{
			// With no feed set, the name of the default FeedId value is returned instead of
			// reading an unset property.
			if (!FeedID.IsSet)
				return default(FeedId).ToString();
			// The stored value is cast to FeedId so the enum's name is shown rather than its
			// number.
			return ((FeedId)FeedID.Value).ToString();
		}
	}
}
