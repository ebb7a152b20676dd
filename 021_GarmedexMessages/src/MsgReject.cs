/*
 * Carries an order reject as a message with two forms. The indexed form is read and written
 * through Get and Set by the static field indices. The 160-byte fixed-offset form holds only the
 * reject's strings and leading integer fields. Populate copies the set properties into a DataRow,
 * and ToString builds a pipe-separated line whose prefix depends on FeedID. The account and feed
 * helpers compose the Account and Venue texts for that line. Each serializer, deserializer,
 * Populate and Clear calls its base first, and the static constructor sets the indices before any
 * instance uses them.
 */
using System;
using System.Data;
using Garmedex.Types;

namespace Garmedex.Messages {
  public class MsgReject : MsgUserBase {
    protected static readonly int MARKETMAKER, GIVEUP, REASON, ORDERREF, BRANCH, SIZE, PRICE, STOPPRICE,
            ATTRIBUTES;
    protected static readonly int CANCELID, CLIENTORDERID, SIDE, STATUS, REJECTTYPE, BRANCHSEQ, SEQUENCE;
    protected static readonly int FIXDESTINATION, FIXORDERTYPE, FIXTIF, FIXDESTINATIONEX;
    protected static readonly int CLORDID, ORIGCLORDID, DELIVERTO, FIXPASSTHROUGH;
    protected static readonly int PEGDIFFERENCE, ORIGIN, LINKGIVEUP;
    protected static readonly int REJECTTIME, EXECLINE;
    protected static readonly int COMPLIANCEID;

    public StringProperty MarketMaker, GiveUp, Reason, OrderRef, Branch;
    public Property<int> RejSize;
    public Property<double> Price, StopPrice;
    public Property<int> Attributes;
    public Property<int> CancelID, ClientOrderID;
    public Property<OrderSide> Side;
    public Property<OrderStatus> Status;
    public Property<REJECT_TYPE> RejectType;
    public Property<int> BranchSeq, Sequence;
    public StringProperty FIXDestination;
    public Property<char> FIXOrderType, FIXTif;
    public StringProperty FIXDestinationEx;
    public StringProperty ClOrdID, OrigClOrdID, DeliverTo, FIXPassThrough;
    public Property<double> PegDifference;
    public StringProperty Origin, LinkGiveUp;
    public Property<DateTime> RejectTime;
    public StringProperty ExecLine;
    public StringProperty ComplianceID;

    static MsgReject() {
      SetFieldIndex(typeof(MsgReject));
    }

    /// <summary>
    /// Writes only properties that are set, leaving other columns of the row as they were. The
    /// row's table must have each named column, since DataRow's string indexer throws for an
    /// unknown name. Some column names differ from the property: MarketMaker goes to Venue, Reason
    /// to RejectReason and RejSize to Size.
    /// </summary>
    public override void Populate(DataRow row) {
      base.Populate(row);
      if (MarketMaker.IsSet)
        row["Venue"] = MarketMaker.ToString();
      if (GiveUp.IsSet)
        row["GiveUp"] = GiveUp.ToString();
      if (Reason.IsSet)
        row["RejectReason"] = Reason.ToString();
      if (OrderRef.IsSet)
        row["OrderRef"] = OrderRef.Value;
      if (Status.IsSet)
        row["Status"] = Status.Value;
      if (RejSize.IsSet)
        row["Size"] = RejSize.Value;
      if (Price.IsSet)
        row["Price"] = Price.Value;
      // Side is stored as its ToString text, not as the raw value.
      if (Side.IsSet)
        row["Side"] = Side.ToString();
      if (Status.IsSet)
        row["Status"] = Status.ToString();
      if (Sequence.IsSet)
        row["Sequence"] = Sequence.Value;
    }

    public MsgReject() { }

    public MsgReject(byte[] buffer, int offset) : base(buffer, offset) { }

    public MsgReject(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

    /// <summary>
    /// A new property needs a line here, in Serialize and in Clear, to take part in the indexed
    /// form.
    /// </summary>
    public override void Deserialize(byte[] buffer, int index) {
      base.Deserialize(buffer, index);
      Get(MARKETMAKER, ref MarketMaker);
      Get(GIVEUP, ref GiveUp);
      Get(REASON, ref Reason);
      Get(ORDERREF, ref OrderRef);
      Get(BRANCH, ref Branch);
      Get(SIZE, ref RejSize);
      Get(PRICE, ref Price);
      Get(STOPPRICE, ref StopPrice);
      Get(ATTRIBUTES, ref Attributes);
      Get(CANCELID, ref CancelID);
      Get(CLIENTORDERID, ref ClientOrderID);
      Get(SIDE, ref Side);
      Get(STATUS, ref Status);
      Get(REJECTTYPE, ref RejectType);
      Get(BRANCHSEQ, ref BranchSeq);
      Get(SEQUENCE, ref Sequence);
      Get(FIXDESTINATION, ref FIXDestination);
      Get(FIXORDERTYPE, ref FIXOrderType);
      Get(FIXTIF, ref FIXTif);
      Get(FIXDESTINATIONEX, ref FIXDestinationEx);
      Get(CLORDID, ref ClOrdID);
      Get(ORIGCLORDID, ref OrigClOrdID);
      Get(DELIVERTO, ref DeliverTo);
      Get(FIXPASSTHROUGH, ref FIXPassThrough);
      Get(PEGDIFFERENCE, ref PegDifference);
      Get(ORIGIN, ref Origin);
      Get(LINKGIVEUP, ref LinkGiveUp);
      Get(REJECTTIME, ref RejectTime);
      Get(EXECLINE, ref ExecLine);
      Get(COMPLIANCEID, ref ComplianceID);
    }

    /// <summary>
    /// Layout after the base block: five fixed-width strings fill +0 to +119 (MarketMaker 16,
    /// GiveUp 16, Reason 64, OrderRef 16 and Branch 8 bytes). Ten 4-byte values follow from +120 to
    /// +159: RejSize, Price, StopPrice, Attributes, CancelID, ClientOrderID, Side, RejectType,
    /// Status and BranchSeq, for 160 bytes in all.
    /// </summary>
    public override void Deserialize(byte[] buff, int index, bool vTable) {
      base.Deserialize(buff, index, vTable);
      var pos = index + base.OldSize(vTable);
      MarketMaker = OldGetString(buff, pos, 16); //+ 00
      GiveUp = OldGetString(buff, pos + 16, 16); //+ 16
      Reason = OldGetString(buff, pos + 32, 64); //+ 32
      OrderRef = OldGetString(buff, pos + 96, 16); //+ 96
      Branch = OldGetString(buff, pos + 112, 8); //+112
      RejSize = BitConverter.ToInt32(buff, pos + 120);
      // Price and StopPrice travel as 4-byte floats, so they keep only single precision in this
      // form.
      Price = BitConverter.ToSingle(buff, pos + 124);
      StopPrice = BitConverter.ToSingle(buff, pos + 128);
      Attributes = BitConverter.ToInt32(buff, pos + 132);
      CancelID = BitConverter.ToInt32(buff, pos + 136);
      ClientOrderID = BitConverter.ToInt32(buff, pos + 140);
      // Enum values are read as raw ints and cast, and C# does not check the cast, so an int with
      // no named OrderSide member still comes through as that number.
      Side = (OrderSide) BitConverter.ToInt32(buff, pos + 144);//bytes4
      // RejectType is read at +148, before Status at +152, the reverse of their order in the
      // indexed lists.
      RejectType = (REJECT_TYPE) BitConverter.ToInt32(buff, pos + 148);//bytes4
      Status = (OrderStatus) BitConverter.ToInt32(buff, pos + 152);//bytes4
      BranchSeq = BitConverter.ToInt32(buff, pos + 156);//bytes4
      // Sequence comes from the four bytes at index itself, inside the region the base reads, not
      // from this class's block.
      Sequence = BitConverter.ToInt32(buff, index);//bytes4 outside of pos
    }

    public override byte[] Serialize() {
      base.Serialize();
      Set(MARKETMAKER, MarketMaker);
      Set(GIVEUP, GiveUp);
      Set(REASON, Reason);
      Set(ORDERREF, OrderRef);
      Set(BRANCH, Branch);
      Set(SIZE, RejSize);
      Set(PRICE, Price);
      Set(STOPPRICE, StopPrice);
      Set(ATTRIBUTES, Attributes);
      Set(CANCELID, CancelID);
      Set(CLIENTORDERID, ClientOrderID);
      Set(SIDE, Side);
      Set(STATUS, Status);
      Set(REJECTTYPE, RejectType);
      Set(BRANCHSEQ, BranchSeq);
      Set(SEQUENCE, Sequence);
      Set(FIXDESTINATION, FIXDestination);
      Set(FIXORDERTYPE, FIXOrderType);
      Set(FIXTIF, FIXTif);
      Set(FIXDESTINATIONEX, FIXDestinationEx);
      Set(CLORDID, ClOrdID);
      Set(ORIGCLORDID, OrigClOrdID);
      Set(DELIVERTO, DeliverTo);
      Set(FIXPASSTHROUGH, FIXPassThrough);
      Set(PEGDIFFERENCE, PegDifference);
      Set(ORIGIN, Origin);
      Set(LINKGIVEUP, LinkGiveUp);
      Set(REJECTTIME, RejectTime);
      Set(EXECLINE, ExecLine);
      Set(COMPLIANCEID, ComplianceID);
      return Data;
    }

    /// <summary>
    /// Writes mirror the read offsets, relative to 0 because the buffer is the one base.ToByteArray
    /// just built; the strings get the same widths as the reads, 16, 16, 64, 16 and 8 bytes.
    /// </summary>
    public override byte[] ToByteArray(bool vTable) {
      var buff = base.ToByteArray(vTable);
      var pos = base.OldSize(vTable);
      OldSetString(buff, (string) MarketMaker, pos, 16);
      OldSetString(buff, (string) GiveUp, pos + 16, 16);
      OldSetString(buff, (string) Reason, pos + 32, 64);
      OldSetString(buff, (string) OrderRef, pos + 96, 16);
      OldSetString(buff, (string) Branch, pos + 112, 8);
      OldSetInt(buff, RejSize, pos + 120);
      OldSetFloat(buff, (float) (double)Price, pos + 124);
      OldSetFloat(buff, (float) (double)StopPrice, pos + 128);
      OldSetInt(buff, Attributes, pos + 132);
      OldSetInt(buff, CancelID, pos + 136);
      OldSetInt(buff, ClientOrderID, pos + 140);
      OldSetInt(buff, (int) Side.Value, pos + 144);
      OldSetInt(buff, (int) RejectType.Value, pos + 148);
      OldSetInt(buff, (int) Status.Value, pos + 152);
      OldSetInt(buff, BranchSeq, pos + 156);
      // Sequence goes to offset 0 after the base has filled the buffer, so this value is what ends
      // up in the first four bytes, matching the read at index.
      OldSetInt(buff, Sequence, 0);//outside pos
      return buff;
    }

    public override string ToString() {
      // A FeedID of 44 labels the line LQUOTE; any other value labels it REJECT.
      string msgType = (int) FeedID == 44
                         ? "LQUOTE" : "REJECT";
      return msgType +
      "|UserID=" + UserID +
      "|Account=" + account() +
      "|Sym=" + Symbol +
      "|Reason=" + Reason +
      "|Size=" + RejSize +
      "|Time=" + RejectTime +
      "|Type=" + RejectType +
      "|Price=" + Price +
      "|StopPrice=" + StopPrice +
      "|Side=" + Side +
      "|Status=" + Status +
      "|Venue=" + feed() +
      "|ClientOrdID=" + ClientOrderID +
      "|OrdID=" + OrderID +
      "|SmartID=" + SmartID +
      "|OrdRef=" + OrderRef +
      "|CancelID=" + CancelID +
      "|FIXDest=" + FIXDestination +
      "|FIXDestEx=" + FIXDestinationEx +
      "|FIXTif=" + FIXTif +
      "|FIXOrdType=" + FIXOrderType +
      "|FIXPassThru=" + FIXPassThrough +
      "|PegDiff=" + PegDifference +
      "|ClOrdID=" + ClOrdID +
      "|OrigClOrdID=" + OrigClOrdID +
      "|Origin=" + Origin +
      "|ExcLine=" + ExecLine +
      "|ComplianceID=" + ComplianceID;
    }

    /******************************      properties      ******************************/

    public override CS_MESSAGE Type {
      get { return CS_MESSAGE.REJECT; }
    }

    /******************************       functions      ******************************/

    public override void Clear() {
      // Resets the base's fields, then all 30 properties declared here.
      base.Clear();
      MarketMaker.Clear();
      GiveUp.Clear();
      Reason.Clear();
      OrderRef.Clear();
      Branch.Clear();
      RejSize.Clear();
      Price.Clear();
      StopPrice.Clear();
      Attributes.Clear();
      CancelID.Clear();
      ClientOrderID.Clear();
      Side.Clear();
      Status.Clear();
      RejectType.Clear();
      BranchSeq.Clear();
      Sequence.Clear();
      FIXDestination.Clear();
      FIXOrderType.Clear();
      FIXTif.Clear();
      FIXDestinationEx.Clear();
      ClOrdID.Clear();
      OrigClOrdID.Clear();
      DeliverTo.Clear();
      FIXPassThrough.Clear();
      PegDifference.Clear();
      Origin.Clear();
      LinkGiveUp.Clear();
      RejectTime.Clear();
      ExecLine.Clear();
      ComplianceID.Clear();
    }

    protected override int OldSize(bool vTable) {
      // 160 is the end of the last slot, BranchSeq at +156 through +159; Sequence is not counted
      // because it lives outside this block.
      return base.OldSize(vTable) + 160;
    }

    private string account() {
      // Starts from the GiveUp text and appends "/" plus AccountID only when AccountID is
      // non-empty and differs from UserID. GiveUp "G1" with AccountID 7 and UserID 5 gives "G1/7",
      // while AccountID 5 gives just "G1".
      return (string) GiveUp + (AccountID.Size() > 0 && (int) AccountID != (int) UserID ? "/" + AccountID : "");
    }

    protected string feed() {
      // Gives the FeedId text (the text for FeedId 0 when FeedID is unset) with MarketMaker's text
      // appended directly, with no separator; ToString shows this under Venue.
      return (FeedID.IsSet ? ((FeedId) FeedID.Value).ToString() : ((FeedId) 0).ToString()) + (string) MarketMaker;
    }
  }
}
