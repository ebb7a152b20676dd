/*
 * Maps a cancel/replace message between its object form and two byte encodings. The tagged
 * encoding is handled by Serialize and the two-argument Deserialize: each property is written with
 * Set, or read with Get, under a static field index. The fixed-layout encoding is handled by
 * ToByteArray and the three-argument Deserialize: each value sits at a fixed byte offset after the
 * base class's bytes, in a 396-byte block that OldSize reports. Each side first lets MsgUserBase
 * handle its own part, then adds this class's fields. ToString builds a pipe-separated summary
 * from some of these fields and from base-class members.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
  /// <summary>
  /// A cancel/replace message that carries both the original order's values (Order* fields) and the
  /// cancel request's values (Cancel* fields), plus FIX routing and grouping data.
  /// </summary>
  public class MsgCancelReplace : MsgUserBase
  {
    /// <summary>
    /// These index constants have no initializer, so their values come from the SetFieldIndex call
    /// in the static constructor. Get and Set use them as keys for the tagged encoding, so a new
    /// property needs a constant here as well as a Get, a Set and a Clear line.
    /// </summary>
    protected static readonly int ORDERTIME;
    protected static readonly int ORDERPRICE;
    protected static readonly int ORDERSTOPPRICE;
    protected static readonly int ORDERATTRIBUTES;
    protected static readonly int ORDERSIZE;
    protected static readonly int ORDERSHOWSIZE;
    protected static readonly int ORDEREXECUTED;
    protected static readonly int ORDERSIDE;
    protected static readonly int ORDERTYPE;
    protected static readonly int ORDERCLIENTORDERID;
    protected static readonly int ORDERSTATUS;
    protected static readonly int ORDERHIDDEN;
    protected static readonly int ORDERTIMEOUT;
    protected static readonly int ORDERLOCATEID;
    protected static readonly int ORDERMARKETMAKER;
    protected static readonly int ORDERGIVEUP;
    protected static readonly int ORDERREF;
    protected static readonly int ORDERBRANCH;
    protected static readonly int CANCELSYMBOL;
    protected static readonly int CANCELFEEDID;
    protected static readonly int CANCELUSERID;
    protected static readonly int CANCELSMARTID;
    protected static readonly int CANCELORDERID;
    protected static readonly int CANCELACCOUNTID;
    protected static readonly int CANCELAPPLID;
    protected static readonly int CANCELBASKETID;
    protected static readonly int CANCELWAVEID;
    protected static readonly int CANCELSERVERID;
    protected static readonly int CANCELFIRMNAME;
    protected static readonly int CANCELCUSTCODE;
    protected static readonly int CANCELINSTRUCTIONS;
    protected static readonly int CANCELRESERVED;
    protected static readonly int CANCELID;
    protected static readonly int CANCELSTATUS;
    protected static readonly int CANCELSIZE;
    protected static readonly int CANCELPRICE;
    protected static readonly int CANCELSTOPPRICE;
    protected static readonly int CANCELSIDE;
    protected static readonly int CANCELORDERTYPE;
    protected static readonly int CANCELTIMEOUT;
    protected static readonly int CANCELTIME;
    protected static readonly int CANCELBRANCHSEQ;
    protected static readonly int CANCELATTRIBUTES;
    protected static readonly int CANCELORDERTIME;
    protected static readonly int CANCELMARKETMAKER;
    protected static readonly int CANCELGIVEUP;
    protected static readonly int CANCELORDERREF;
    protected static readonly int CANCELBRANCH;
    protected static readonly int VALIDORDER;
    protected static readonly int FIXDESTINATION;
    protected static readonly int FIXORDERTYPE;
    protected static readonly int FIXTIF;
    protected static readonly int FIXDESTINATIONEX;
    protected static readonly int CLORDID;
    protected static readonly int ORIGCLORDID;
    protected static readonly int ONBEHALFOF;
    protected static readonly int FIXPASSTHROUGH;
    protected static readonly int ORDERPEGDIFFERENCE;
    protected static readonly int TRAILINGSTOPTYPE;
    protected static readonly int TRAILINGSTOPDELTA;
    protected static readonly int OCOGROUPID;
    protected static readonly int TRIGGERGROUPID;
    protected static readonly int CANCELPEGDIFFERENCE;
    protected static readonly int ORIGIN;
    protected static readonly int LINKGIVEUP;
    protected static readonly int OPTOPENCLOSE;
    protected static readonly int EXECLINE;
    protected static readonly int COMPLIANCEID;

    /// <summary>
    /// Properties up to ValidOrder appear in both encodings. Those from FIXDestination on are read
    /// and written only by the tagged Serialize and Deserialize, so they do not survive a round
    /// trip through the fixed layout.
    /// </summary>
    public Property<DateTime> OrderTime;
    public Property<double> OrderPrice;
    public Property<double> OrderStopPrice;
    public Property<int> OrderAttributes;
    public Property<int> OrderSize;
    public Property<int> OrderShowSize;
    public Property<int> OrderExecuted;
    public Property<OrderSide> OrderSide;
    public Property<OrderType> OrderType;
    public Property<int> OrderClientOrderID;
    public Property<OrderStatus> OrderStatus;
    public Property<bool> OrderHidden;
    public Property<int> OrderTimeout;
    public Property<int> OrderLocateID;
    public StringProperty OrderMarketMaker;
    public StringProperty OrderGiveUp;
    public StringProperty OrderRef;
    public StringProperty OrderBranch;
    public StringProperty CancelSymbol;
    /// <summary>
    /// Read and written only by the fixed-layout pair, at offset 128. No Get, Set or Clear call in
    /// this class touches it.
    /// </summary>
    public Property<int> CancelFeedID;
    public Property<int> CancelUserID;
    public Property<int> CancelSmartID;
    public Property<int> CancelOrderID;
    public Property<int> CancelAccountID;
    public Property<APPL_ID> CancelApplID;
    public StringProperty CancelBasketID;
    public StringProperty CancelWaveID;
    public StringProperty CancelServerID;
    public StringProperty CancelFirmName;
    public StringProperty CancelCustCode;
    public StringProperty CancelInstructions;
    public StringProperty CancelReserved;
    public Property<int> CancelID;
    public Property<OrderStatus> CancelStatus;
    public Property<int> CancelOrderSize;
    public Property<double> CancelPrice;
    public Property<double> CancelStopPrice;
    public Property<OrderSide> CancelSide;
    public Property<OrderType> CancelOrderType;
    public Property<int> CancelTimeout;
    public Property<DateTime> CancelTime;
    public Property<int> CancelBranchSeq;
    public Property<int> CancelAttributes;
    public Property<DateTime> CancelOrderTime;
    public StringProperty CancelMarketMaker;
    public StringProperty CancelGiveUp;
    public StringProperty CancelOrderRef;
    public StringProperty CancelBranch;
    public Property<bool> ValidOrder;
    public StringProperty FIXDestination;
    public Property<char> FIXOrderType;
    public Property<char> FIXTif;
    public StringProperty FIXDestinationEx;
    public StringProperty ClOrdID;
    public StringProperty OrigClOrdID;
    public StringProperty OnBehalfOf;
    public StringProperty FIXPassThrough;
    public Property<double> OrderPegDifference;
    public Property<int> TrailingStopType;
    public Property<double> TrailingStopDelta;
    public Property<int> OCOGroupID;
    public Property<int> TriggerGroupID;
    public Property<double> CancelPegDifference;
    public StringProperty Origin;
    public StringProperty LinkGiveUp;
    public Property<char> OptOpenClose;
    public StringProperty ExecLine;
    public StringProperty ComplianceID;

    /// <summary>
    /// Runs once, before first use of the type, so the index constants are filled before any Get or
    /// Set call in this class uses them.
    /// </summary>
    static MsgCancelReplace() { SetFieldIndex(typeof(MsgCancelReplace)); }

    public MsgCancelReplace() { }

    /// <summary>
    /// Passes the buffer and offset to the base constructor without doing any work of its own.
    /// </summary>
    public MsgCancelReplace(byte[] buffer, int offset)
      : base(buffer, offset) { }

    /// <summary>
    /// Passes buffer, index and the vTable flag to the base constructor, which selects the
    /// fixed-layout form.
    /// </summary>
    public MsgCancelReplace(byte[] buffer, int index, bool vTable)
      : base(buffer, index, vTable) { }

    public override void Deserialize(byte[] buffer, int index)
    {
      // The base fields are read first. Only after that are this class's properties filled by
      // index; the order of the Get calls has no effect on their results.
      base.Deserialize(buffer, index);

      Get(ORDERTIME, ref OrderTime);
      Get(ORDERPRICE, ref OrderPrice);
      Get(ORDERSTOPPRICE, ref OrderStopPrice);
      Get(ORDERATTRIBUTES, ref OrderAttributes);
      Get(ORDERSIZE, ref OrderSize);
      Get(ORDERSHOWSIZE, ref OrderShowSize);
      Get(ORDEREXECUTED, ref OrderExecuted);
      Get(ORDERSIDE, ref OrderSide);
      Get(ORDERTYPE, ref OrderType);
      Get(ORDERCLIENTORDERID, ref OrderClientOrderID);
      Get(ORDERSTATUS, ref OrderStatus);
      Get(ORDERHIDDEN, ref OrderHidden);
      Get(ORDERTIMEOUT, ref OrderTimeout);
      Get(ORDERLOCATEID, ref OrderLocateID);
      Get(ORDERMARKETMAKER, ref OrderMarketMaker);
      Get(ORDERGIVEUP, ref OrderGiveUp);
      Get(ORDERREF, ref OrderRef);
      Get(ORDERBRANCH, ref OrderBranch);
      Get(CANCELSYMBOL, ref CancelSymbol);
      Get(CANCELUSERID, ref CancelUserID);
      Get(CANCELSMARTID, ref CancelSmartID);
      Get(CANCELORDERID, ref CancelOrderID);
      Get(CANCELACCOUNTID, ref CancelAccountID);
      Get(CANCELAPPLID, ref CancelApplID);
      Get(CANCELBASKETID, ref CancelBasketID);
      Get(CANCELWAVEID, ref CancelWaveID);
      Get(CANCELSERVERID, ref CancelServerID);
      Get(CANCELFIRMNAME, ref CancelFirmName);
      Get(CANCELCUSTCODE, ref CancelCustCode);
      Get(CANCELINSTRUCTIONS, ref CancelInstructions);
      Get(CANCELRESERVED, ref CancelReserved);
      Get(CANCELID, ref CancelID);
      Get(CANCELSTATUS, ref CancelStatus);
      Get(CANCELSIZE, ref CancelOrderSize);
      Get(CANCELPRICE, ref CancelPrice);
      Get(CANCELSTOPPRICE, ref CancelStopPrice);
      Get(CANCELSIDE, ref CancelSide);
      Get(CANCELORDERTYPE, ref CancelOrderType);
      Get(CANCELTIMEOUT, ref CancelTimeout);
      Get(CANCELTIME, ref CancelTime);
      Get(CANCELBRANCHSEQ, ref CancelBranchSeq);
      Get(CANCELATTRIBUTES, ref CancelAttributes);
      Get(CANCELORDERTIME, ref CancelOrderTime);
      Get(CANCELMARKETMAKER, ref CancelMarketMaker);
      Get(CANCELGIVEUP, ref CancelGiveUp);
      Get(CANCELORDERREF, ref CancelOrderRef);
      Get(CANCELBRANCH, ref CancelBranch);
      Get(VALIDORDER, ref ValidOrder);
      Get(FIXDESTINATION, ref FIXDestination);
      Get(FIXORDERTYPE, ref FIXOrderType);
      Get(FIXTIF, ref FIXTif);
      Get(FIXDESTINATIONEX, ref FIXDestinationEx);
      Get(CLORDID, ref ClOrdID);
      Get(ORIGCLORDID, ref OrigClOrdID);
      Get(ONBEHALFOF, ref OnBehalfOf);
      Get(FIXPASSTHROUGH, ref FIXPassThrough);
      Get(ORDERPEGDIFFERENCE, ref OrderPegDifference);
      Get(TRAILINGSTOPTYPE, ref TrailingStopType);
      Get(TRAILINGSTOPDELTA, ref TrailingStopDelta);
      Get(OCOGROUPID, ref OCOGroupID);
      Get(TRIGGERGROUPID, ref TriggerGroupID);
      Get(CANCELPEGDIFFERENCE, ref CancelPegDifference);
      Get(ORIGIN, ref Origin);
      Get(LINKGIVEUP, ref LinkGiveUp);
      Get(OPTOPENCLOSE, ref OptOpenClose);
      Get(EXECLINE, ref ExecLine);
      Get(COMPLIANCEID, ref ComplianceID);
    }

    /// <summary>
    /// Every offset below is relative to i, the first byte after the base class's fixed-layout
    /// fields. For example, if the base part is 100 bytes and index is 0, OrderPrice is read from
    /// bytes 104 to 107.
    /// </summary>
    public override void Deserialize(byte[] buff, int index, bool vTable)
    {
      base.Deserialize(buff, index, vTable);
      int i = index + base.OldSize(vTable);
      // Each time is stored as a 4-byte integer, because the next field starts 4 bytes later, and
      // Helpers.ToDateTime turns it into a DateTime.
      OrderTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, i));
      // Prices are stored as 4-byte single floats and widened to double, so only single precision
      // survives the fixed layout.
      OrderPrice = BitConverter.ToSingle(buff, i + 4);
      OrderStopPrice = BitConverter.ToSingle(buff, i + 8);
      OrderAttributes = BitConverter.ToInt32(buff, i + 12);
      OrderSize = BitConverter.ToInt32(buff, i + 16);
      OrderShowSize = BitConverter.ToInt32(buff, i + 20);
      OrderExecuted = BitConverter.ToInt32(buff, i + 24);
      OrderSide = (OrderSide) BitConverter.ToInt32(buff, i + 28);
      // In this encoding, a raw side value equal to OrderSide.Undefined is stored as
      // OrderSide.Unknown, so callers see only Unknown for it. No other field in this method gets
      // this mapping.
      if (OrderSide.Value == Garmedex.Types.OrderSide.Undefined)
        OrderSide = Garmedex.Types.OrderSide.Unknown;
      OrderType = (OrderType) BitConverter.ToInt32(buff, i + 32);
      OrderClientOrderID = BitConverter.ToInt32(buff, i + 36);
      OrderStatus = (OrderStatus) BitConverter.ToInt32(buff, i + 40);
      // Any positive integer counts as true; zero and negative values count as false. On write,
      // ToByteArray always stores 1 or 0.
      OrderHidden = BitConverter.ToInt32(buff, i + 44) > 0;
      OrderTimeout = BitConverter.ToInt32(buff, i + 48);
      OrderLocateID = BitConverter.ToInt32(buff, i + 52);
      // Strings take fixed-width slots, here 16 bytes at offsets 56 to 71. Each slot starts where
      // the previous one ends, so changing a width shifts every later offset.
      OrderMarketMaker = OldGetString(buff, i + 56, 16);
      OrderGiveUp = OldGetString(buff, i + 72, 16);
      OrderRef = OldGetString(buff, i + 88, 16);
      OrderBranch = OldGetString(buff, i + 104, 8);
      CancelSymbol = OldGetString(buff, i + 112, 16);
      CancelFeedID = BitConverter.ToInt32(buff, i + 128);
      CancelUserID = BitConverter.ToInt32(buff, i + 132);
      CancelSmartID = BitConverter.ToInt32(buff, i + 136);
      CancelOrderID = BitConverter.ToInt32(buff, i + 140);
      CancelAccountID = BitConverter.ToInt32(buff, i + 144);
      CancelApplID = (APPL_ID) BitConverter.ToInt32(buff, i + 148);
      // The widths 21 and 19 add up to 40. That puts the server ID back on a 4-byte boundary, at
      // 152 + 40 = 192.
      CancelBasketID = OldGetString(buff, i + 152, 21);
      CancelWaveID = OldGetString(buff, i + 173, 19);
      CancelServerID = OldGetString(buff, i + 192, 16);
      CancelFirmName = OldGetString(buff, i + 208, 32);
      CancelCustCode = OldGetString(buff, i + 240, 16);
      CancelInstructions = OldGetString(buff, i + 256, 16);
      CancelReserved = OldGetString(buff, i + 272, 16);
      // In this layout the four Cancel string fields from market maker to branch (offsets 288 to
      // 343) come before CancelID. In the tagged order they come after CancelOrderTime.
      CancelMarketMaker = OldGetString(buff, i + 288, 16);
      CancelGiveUp = OldGetString(buff, i + 304, 16);
      CancelOrderRef = OldGetString(buff, i + 320, 16);
      CancelBranch = OldGetString(buff, i + 336, 8);
      CancelID = BitConverter.ToInt32(buff, i + 344);
      CancelStatus = (OrderStatus) BitConverter.ToInt32(buff, i + 348);
      CancelOrderSize = BitConverter.ToInt32(buff, i + 352);
      CancelPrice = BitConverter.ToSingle(buff, i + 356);
      CancelStopPrice = BitConverter.ToSingle(buff, i + 360);
      CancelSide = (OrderSide) BitConverter.ToInt32(buff, i + 364);
      CancelOrderType = (OrderType) BitConverter.ToInt32(buff, i + 368);
      CancelTimeout = BitConverter.ToInt32(buff, i + 372);
      CancelTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, i + 376));
      CancelBranchSeq = BitConverter.ToInt32(buff, i + 380);
      CancelAttributes = BitConverter.ToInt32(buff, i + 384);
      CancelOrderTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, i + 388));
      // ValidOrder takes bytes 392 to 395. That ends the block at 396, which is the size OldSize
      // adds, so the two must change together.
      ValidOrder = BitConverter.ToInt32(buff, i + 392) > 0;
    }

    /// <summary>
    /// Base fields are written first, then each property is added under its index. The method
    /// returns Data, which this method does not reset, so the result holds whatever the base and
    /// these Set calls put there.
    /// </summary>
    public override byte[] Serialize()
    {
      base.Serialize();
      Set(ORDERTIME, OrderTime);
      Set(ORDERPRICE, OrderPrice);
      Set(ORDERSTOPPRICE, OrderStopPrice);
      Set(ORDERATTRIBUTES, OrderAttributes);
      Set(ORDERSIZE, OrderSize);
      Set(ORDERSHOWSIZE, OrderShowSize);
      Set(ORDEREXECUTED, OrderExecuted);
      Set(ORDERSIDE, OrderSide);
      Set(ORDERTYPE, OrderType);
      Set(ORDERCLIENTORDERID, OrderClientOrderID);
      Set(ORDERSTATUS, OrderStatus);
      Set(ORDERHIDDEN, OrderHidden);
      Set(ORDERTIMEOUT, OrderTimeout);
      Set(ORDERLOCATEID, OrderLocateID);
      Set(ORDERMARKETMAKER, OrderMarketMaker);
      Set(ORDERGIVEUP, OrderGiveUp);
      Set(ORDERREF, OrderRef);
      Set(ORDERBRANCH, OrderBranch);
      Set(CANCELSYMBOL, CancelSymbol);
      Set(CANCELUSERID, CancelUserID);
      Set(CANCELSMARTID, CancelSmartID);
      Set(CANCELORDERID, CancelOrderID);
      Set(CANCELACCOUNTID, CancelAccountID);
      Set(CANCELAPPLID, CancelApplID);
      Set(CANCELBASKETID, CancelBasketID);
      Set(CANCELWAVEID, CancelWaveID);
      Set(CANCELSERVERID, CancelServerID);
      Set(CANCELFIRMNAME, CancelFirmName);
      Set(CANCELCUSTCODE, CancelCustCode);
      Set(CANCELINSTRUCTIONS, CancelInstructions);
      Set(CANCELRESERVED, CancelReserved);
      Set(CANCELID, CancelID);
      Set(CANCELSTATUS, CancelStatus);
      Set(CANCELSIZE, CancelOrderSize);
      Set(CANCELPRICE, CancelPrice);
      Set(CANCELSTOPPRICE, CancelStopPrice);
      Set(CANCELSIDE, CancelSide);
      Set(CANCELORDERTYPE, CancelOrderType);
      Set(CANCELTIMEOUT, CancelTimeout);
      Set(CANCELTIME, CancelTime);
      Set(CANCELBRANCHSEQ, CancelBranchSeq);
      Set(CANCELATTRIBUTES, CancelAttributes);
      Set(CANCELORDERTIME, CancelOrderTime);
      Set(CANCELMARKETMAKER, CancelMarketMaker);
      Set(CANCELGIVEUP, CancelGiveUp);
      Set(CANCELORDERREF, CancelOrderRef);
      Set(CANCELBRANCH, CancelBranch);
      Set(VALIDORDER, ValidOrder);
      Set(FIXDESTINATION, FIXDestination);
      Set(FIXORDERTYPE, FIXOrderType);
      Set(FIXTIF, FIXTif);
      Set(FIXDESTINATIONEX, FIXDestinationEx);
      Set(CLORDID, ClOrdID);
      Set(ORIGCLORDID, OrigClOrdID);
      Set(ONBEHALFOF, OnBehalfOf);
      Set(FIXPASSTHROUGH, FIXPassThrough);
      Set(ORDERPEGDIFFERENCE, OrderPegDifference);
      Set(TRAILINGSTOPTYPE, TrailingStopType);
      Set(TRAILINGSTOPDELTA, TrailingStopDelta);
      Set(OCOGROUPID, OCOGroupID);
      Set(TRIGGERGROUPID, TriggerGroupID);
      Set(CANCELPEGDIFFERENCE, CancelPegDifference);
      Set(ORIGIN, Origin);
      Set(LINKGIVEUP, LinkGiveUp);
      Set(OPTOPENCLOSE, OptOpenClose);
      Set(EXECLINE, ExecLine);
      Set(COMPLIANCEID, ComplianceID);
      return Data;
    }

    /// <summary>
    /// Writes this class's fields after the base bytes, starting at base.OldSize(vTable) from the
    /// start of the returned buffer. The last write ends 396 bytes after that point, so the buffer
    /// from the base must be at least that long.
    /// </summary>
    public override byte[] ToByteArray(bool vTable)
    {
      byte[] buff = base.ToByteArray(vTable);
      int i = base.OldSize(vTable);
      OldSetDateTime(buff, OrderTime, i);
      // The double is narrowed to float to fit the 4-byte slot, which matches how the reader
      // widens it.
      OldSetFloat(buff, (float) (double) OrderPrice, i + 4);
      OldSetFloat(buff, (float) (double) OrderStopPrice, i + 8);
      OldSetInt(buff, OrderAttributes, i + 12);
      OldSetInt(buff, OrderSize, i + 16);
      OldSetInt(buff, OrderShowSize, i + 20);
      OldSetInt(buff, OrderExecuted, i + 24);
      // Enums are written as their underlying int, and Undefined is not mapped to Unknown here, so
      // it stays Undefined on the wire.
      OldSetInt(buff, (int) OrderSide.Value, i + 28);
      OldSetInt(buff, (int) OrderType.Value, i + 32);
      OldSetInt(buff, OrderClientOrderID, i + 36);
      OldSetInt(buff, (int) OrderStatus.Value, i + 40);
      OldSetInt(buff, OrderHidden ? 1 : 0, i + 44);
      OldSetInt(buff, OrderTimeout, i + 48);
      OldSetInt(buff, OrderLocateID, i + 52);
      OldSetString(buff, OrderMarketMaker, i + 56, 16);
      OldSetString(buff, OrderGiveUp, i + 72, 16);
      OldSetString(buff, OrderRef, i + 88, 16);
      OldSetString(buff, OrderBranch, i + 104, 8);
      OldSetString(buff, CancelSymbol, i + 112, 16);
      // Writes the feed ID that only this layout carries; .Value is used where the int is read
      // directly.
      OldSetInt(buff, CancelFeedID.Value, i + 128);
      OldSetInt(buff, CancelUserID, i + 132);
      OldSetInt(buff, CancelSmartID, i + 136);
      OldSetInt(buff, CancelOrderID, i + 140);
      OldSetInt(buff, CancelAccountID, i + 144);
      OldSetInt(buff, (int) CancelApplID.Value, i + 148);
      // These two widths and offsets must stay the same as in the reader, where the 21 + 19 split
      // is explained.
      OldSetString(buff, CancelBasketID, i + 152, 21);
      OldSetString(buff, CancelWaveID, i + 173, 19);
      OldSetString(buff, CancelServerID, i + 192, 16);
      OldSetString(buff, CancelFirmName, i + 208, 32);
      OldSetString(buff, CancelCustCode, i + 240, 16);
      OldSetString(buff, CancelInstructions, i + 256, 16);
      OldSetString(buff, CancelReserved, i + 272, 16);
      OldSetString(buff, CancelMarketMaker, i + 288, 16);
      OldSetString(buff, CancelGiveUp, i + 304, 16);
      OldSetString(buff, CancelOrderRef, i + 320, 16);
      OldSetString(buff, CancelBranch, i + 336, 8);
      OldSetInt(buff, CancelID, i + 344);
      OldSetInt(buff, (int) CancelStatus.Value, i + 348);
      OldSetInt(buff, CancelOrderSize, i + 352);
      OldSetFloat(buff, (float) (double) CancelPrice, i + 356);
      OldSetFloat(buff, (float) (double) CancelStopPrice, i + 360);
      OldSetInt(buff, (int) CancelSide.Value, i + 364);
      OldSetInt(buff, (int) CancelOrderType.Value, i + 368);
      OldSetInt(buff, CancelTimeout, i + 372);
      OldSetDateTime(buff, CancelTime, i + 376);
      OldSetInt(buff, CancelBranchSeq, i + 380);
      OldSetInt(buff, CancelAttributes, i + 384);
      OldSetDateTime(buff, CancelOrderTime, i + 388);
      // The last field written; it must stay at 392 for the 396-byte size to hold.
      OldSetInt(buff, ValidOrder ? 1 : 0, i + 392);
      return buff;
    }

    /// <summary>
    /// Identifies this class as the CANCEL_REPLACE message kind.
    /// </summary>
    public override CS_MESSAGE Type { get { return CS_MESSAGE.CANCEL_REPLACE; } }

    public override void Clear()
    {
      // Clears the base part first, then each property listed below; CancelFeedID is not in the
      // list.
      base.Clear();
      OrderTime.Clear();
      OrderPrice.Clear();
      OrderStopPrice.Clear();
      OrderAttributes.Clear();
      OrderSize.Clear();
      OrderShowSize.Clear();
      OrderExecuted.Clear();
      OrderSide.Clear();
      OrderType.Clear();
      OrderClientOrderID.Clear();
      OrderStatus.Clear();
      OrderHidden.Clear();
      OrderTimeout.Clear();
      OrderLocateID.Clear();
      OrderMarketMaker.Clear();
      OrderGiveUp.Clear();
      OrderRef.Clear();
      OrderBranch.Clear();
      CancelSymbol.Clear();
      CancelUserID.Clear();
      CancelSmartID.Clear();
      CancelOrderID.Clear();
      CancelAccountID.Clear();
      CancelApplID.Clear();
      CancelBasketID.Clear();
      CancelWaveID.Clear();
      CancelServerID.Clear();
      CancelFirmName.Clear();
      CancelCustCode.Clear();
      CancelInstructions.Clear();
      CancelReserved.Clear();
      CancelID.Clear();
      CancelStatus.Clear();
      CancelOrderSize.Clear();
      CancelPrice.Clear();
      CancelStopPrice.Clear();
      CancelSide.Clear();
      CancelOrderType.Clear();
      CancelTimeout.Clear();
      CancelTime.Clear();
      CancelBranchSeq.Clear();
      CancelAttributes.Clear();
      CancelOrderTime.Clear();
      CancelMarketMaker.Clear();
      CancelGiveUp.Clear();
      CancelOrderRef.Clear();
      CancelBranch.Clear();
      ValidOrder.Clear();
      FIXDestination.Clear();
      FIXOrderType.Clear();
      FIXTif.Clear();
      FIXDestinationEx.Clear();
      ClOrdID.Clear();
      OrigClOrdID.Clear();
      OnBehalfOf.Clear();
      FIXPassThrough.Clear();
      OrderPegDifference.Clear();
      TrailingStopType.Clear();
      TrailingStopDelta.Clear();
      OCOGroupID.Clear();
      TriggerGroupID.Clear();
      CancelPegDifference.Clear();
      Origin.Clear();
      LinkGiveUp.Clear();
      OptOpenClose.Clear();
      ExecLine.Clear();
      ComplianceID.Clear();
    }

    public override string ToString()
    {
      // Labels and values are joined with "|". Sym, UserID, Account and Venue come from base-class
      // members rather than the Cancel* fields, and string properties are cast to string before
      // joining.
      return "CANCEL/REPLACE" +
        "|UserID=" + UserID +
        "|Account=" + account() +
        "|Sym=" + ((string) Symbol) +
        "|Size=" + OrderSize +
        "|Price=" + OrderPrice +
        "|StopPrice=" + OrderStopPrice +
        "|Side=" + OrderSide +
        "|Status=" + OrderStatus +
        "|Venue=" + feed() +
        "|OrdID=" + CancelOrderID +
        "|SmartID=" + CancelSmartID +
        "|OrdRef=" + ((string) OrderRef) +
        "|CancelID=" + CancelID +
        "|CancelTime=" + CancelTime +
        "|FIXDest=" + ((string) FIXDestination) +
        "|FIXDestEx=" + ((string) FIXDestinationEx) +
        "|FIXTif=" + FIXTif +
        "|FIXOrdType=" + FIXOrderType +
        "|ClOrdID=" + ((string) ClOrdID) +
        "|OrigClorID=" + ((string) OrigClOrdID) +
        "|Origin=" + ((string) Origin) +
        "|ExcLine=" + ((string) ExecLine) +
        "|ComplianceID=" + ((string) ComplianceID);
    }

    /// <summary>
    /// Adds the 396 bytes of this class's fixed layout (offsets 0 to 395 past the base) to the base
    /// size.
    /// </summary>
    protected override int OldSize(bool vTable)
    {
      return base.OldSize(vTable) + 396;
    }

    /// <summary>
    /// Returns the give-up text, plus "/" and the account ID when the account ID has a non-zero
    /// size and differs from the user ID. For example, give-up "ABC", account 7 and user 5 give
    /// "ABC/7"; with account 5 the result is just "ABC".
    /// </summary>
    private string account()
    {
      return (string) OrderGiveUp +
        (AccountID.Size() > 0 && ((int) AccountID != (int) UserID)
        ? "/" + AccountID
          : "");
    }

    /// <summary>
    /// An unset base FeedID prints as FeedId.None. Otherwise its value is cast to FeedId, and
    /// Enum.ToString prints the bare number when that value has no name.
    /// </summary>
    protected string feed()
    {
      return !FeedID.IsSet ? FeedId.None.ToString() : ((FeedId) FeedID.Value).ToString();
    }
  }
}
