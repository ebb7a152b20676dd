/*
 * Carries one trade execution and moves it between three forms. Serialize and the two-argument
 * Deserialize handle the tagged field format. ToByteArray and the three-argument Deserialize
 * handle a fixed-layout old format, and ToString and Populate produce display forms. Populate,
 * both Deserialize overloads, Serialize, ToByteArray and Clear each call the base version first,
 * so base fields are handled before this class's own. AddedVolume and AddedCommission turn an
 * execution into signed volume and commission amounts, using the Origin prefix to classify some
 * AEX entries.
 */
using System;
using Garmedex.Types;
using System.Data;
using System.Security;

namespace Garmedex.Messages
{
  public class MsgExecution : MsgUserBase
  {
    /// <summary>
    /// The index constants below have no initializer here. Get and Set read them only after this
    /// static constructor has passed the type to SetFieldIndex.
    /// </summary>
    static MsgExecution() { SetFieldIndex(typeof(MsgExecution)); }

    protected static readonly int EXECUTIONID;
    protected static readonly int EXECUTIONTIME;
    protected static readonly int ORDERSTATUS;
    protected static readonly int PRICE;
    protected static readonly int ATTRIBUTES;
    protected static readonly int SIZE;
    protected static readonly int POSITIONSIZE;
    protected static readonly int LEFT;
    protected static readonly int SIDE;
    protected static readonly int BRANCHSEQ;
    protected static readonly int MARKETMAKER;
    protected static readonly int GIVEUP;
    protected static readonly int ORDERREF;
    protected static readonly int BRANCH;
    protected static readonly int GUID;
    protected static readonly int ORDERTIME;
    protected static readonly int SEQUENCE;
    protected static readonly int LIQUIDITY;
    protected static readonly int IMPROVEAMOUNT;
    protected static readonly int FIXDESTINATION;
    protected static readonly int FIXORDERTYPE;
    protected static readonly int FIXTIF;
    protected static readonly int FIXDESTINATIONEX;
    protected static readonly int EXTERNALID;
    protected static readonly int CLORDID;
    protected static readonly int ORIGCLORDID;
    protected static readonly int ORDERSIZE;
    protected static readonly int ORDERPRICE;
    protected static readonly int AVGPX;
    protected static readonly int DELIVERTO;
    protected static readonly int FIXPASSTHROUGH;
    protected static readonly int NBBOBID;
    protected static readonly int NBBOASK;
    protected static readonly int NBBOTIME;
    protected static readonly int ECNACCESSFEE;
    protected static readonly int EXECBROKER;
    protected static readonly int LASTMARKET;
    protected static readonly int ORIGIN;
    protected static readonly int LINKGIVEUP;
    protected static readonly int COMMISSION;
    protected static readonly int OPTOPENCLOSE;
    protected static readonly int EXECLINE;
    protected static readonly int COMPLIANCEID;

    private readonly char[] TYPE_PARSE_DELIMS = new char[] { '-', ':' };

    public Property<int> ExecutionID;
    public Property<DateTime> ExecutionTime;
    public Property<OrderStatus> Status;
    public Property<double> Price;
    public Property<int> Attributes;
    public Property<int> ExecSize;
    public Property<int> PositionSize;
    public Property<int> Left;
    public Property<OrderSide> Side;
    public Property<int> BranchSeq;
    public StringProperty MarketMaker;
    public StringProperty GiveUp;
    public StringProperty OrderRef;
    public StringProperty Branch;
    public BinaryProperty Guid;
    public Property<DateTime> OrderTime;
    public Property<int> Sequence;
    public StringProperty Liquidity;
    public Property<double> ImproveAmount;
    public StringProperty FIXDestination;
    public Property<char> FIXOrderType;
    public Property<char> FIXTif;
    public StringProperty FIXDestinationEx;
    public StringProperty ExternalID;
    public StringProperty ClOrdID;
    public StringProperty OrigClOrdID;
    public Property<int> OrderSize;
    public Property<double> OrderPrice;
    public Property<double> AvgPx;
    public StringProperty DeliverTo;
    public StringProperty FIXPassThrough;
    public Property<double> NBBOBid;
    public Property<double> NBBOAsk;
    public Property<DateTime> NBBOTime;
    public Property<double> ECNAccessFee;
    public StringProperty ExecBroker;
    public StringProperty LastMarket;
    public StringProperty Origin;
    public StringProperty LinkGiveUp;
    public Property<double> Commission;
    public Property<char> OptOpenClose;
    public StringProperty ExecLine;
    public StringProperty ComplianceID;

    /// <summary>
    /// Copies only set fields into the row, after the base fills its own columns. Some column names
    /// differ from the property names: ExecutionTime goes to Time, ExecSize to Size, PositionSize
    /// to Position and MarketMaker to Venue. Each named column must exist in the row's table, or
    /// the DataRow indexer throws.
    /// </summary>
    public override void Populate(DataRow row)
    {
      base.Populate(row);

      if (ExecutionID.IsSet) row["ExecutionID"] = ExecutionID.Value;
      if (ExecutionTime.IsSet) row["Time"] = ExecutionTime.Value;
      if (Status.IsSet) row["Status"] = Status.Value;
      if (Price.IsSet) row["Price"] = Price.Value;
      if (ExecSize.IsSet) row["Size"] = ExecSize.Value;
      if (PositionSize.IsSet) row["Position"] = PositionSize.Value;
      if (Side.IsSet) row["Side"] = Side.ToString();
      if (MarketMaker.IsSet) row["Venue"] = MarketMaker.ToString();
      if (GiveUp.IsSet) row["GiveUp"] = GiveUp.ToString();
      if (OrderRef.IsSet) row["OrderRef"] = OrderRef.ToString();
      // Status is written again as a string, so the row keeps this form rather than the value
      // stored above.
      if (Status.IsSet) row["Status"] = Status.ToString();
      if (Sequence.IsSet) row["Sequence"] = Sequence.Value;
    }

    public MsgExecution()
    {
      // Gives Guid 16 bytes so the old-format Deserialize and ToByteArray copy it; both skip those
      // bytes when Guid.Size() is zero.
      Guid = new byte[16];
    }
    public MsgExecution(Byte[] buffer, int offset) : base(buffer, offset) {}
    public MsgExecution(Byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

    /// <summary>
    /// True when the last decimal digit of ExecutionID is 4, e.g. 1234. A negative ID such as -4
    /// gives -4 % 10 = -4 and is false.
    /// </summary>
    public override bool IsSimulation => ExecutionID % 10 == 4;

    public bool IsBuy => Side.IsSet && (Side == OrderSide.Buy || Side == OrderSide.Cover);

    /// <summary>
    /// A leading dash in Origin marks a backout, which flips the sign of some AEX volumes and
    /// commissions below.
    /// </summary>
    public bool IsBackoutEntry => Origin.IsSet && Origin.Value.StartsWith("-");

    /// <summary>
    /// Returns the signed volume this execution adds: zero for the MacKeeper feed, the absolute
    /// ExecSize by default, and for AEX a sign chosen by the Origin type and backout flag. Example
    /// for AEX: ExecSize -300 with Origin "-ALLOCS:x" gives vol 300, type ALLOCS and a backout, so
    /// the result is +300. The same Origin without the dash gives -300.
    /// </summary>
    public int AddedVolume()
    {
      if (FeedID == (int)FeedId.MacKeeper) return 0;
      // Math.Abs throws OverflowException if ExecSize is int.MinValue.
      int vol = Math.Abs(ExecSize);
      if (FeedID == (int)FeedId.AEX)
      {
        switch (execType())
        {
          case "POS":
          case "CORR": return 0;
          case "AWAY":
          case "ALLOCD": return IsBackoutEntry ? -vol : vol;
          // ALLOCS runs opposite to ALLOCD: negative normally, positive when backed out.
          case "ALLOCS": return IsBackoutEntry ? vol : -vol;
          default: break;
        }
      }
      return vol;
    }

    /// <summary>
    /// Uses Commission when it is set; otherwise it multiplies the absolute size by the default
    /// per-unit rate and rounds to four places, e.g. 250 × 0.0035 = 0.875. MacKeeper gives zero,
    /// and AEX applies the same type rules as AddedVolume with one exception. Here ALLOCS follows
    /// ALLOCD, so every away or allocation entry is negative only when backed out.
    /// </summary>
    public double AddedCommission(double defcom)
    {
      if (FeedID == (int)FeedId.MacKeeper) return 0;
      double comm = Commission.IsSet ? Commission.Value : Math.Round(Math.Abs(ExecSize) * defcom, 4);
      if (FeedID == (int)FeedId.AEX)
      {
        switch (execType())
        {
          case "POS":
          case "CORR": return 0;
          case "AWAY":
          case "ALLOCD":
          case "ALLOCS": return IsBackoutEntry ? -comm : comm;
          default: break;
        }
      }
      return comm;
    }

    /// <summary>
    /// Returns the upper-cased first token of Origin split on dash and colon, or empty when Origin
    /// is unset or holds only delimiters. Empty entries are dropped, so a backout such as "-away:x"
    /// still yields AWAY rather than an empty type.
    /// </summary>
    private string execType()
    {
      if (!Origin.IsSet) return "";
      string[] parts = Origin.Value.Split(TYPE_PARSE_DELIMS, StringSplitOptions.RemoveEmptyEntries);
      return parts.Length > 0 ? parts[0].Trim().ToUpper() : "";
    }

    /// <summary>
    /// Reads each field by the same index constant that Serialize writes it under, so a field added
    /// to the class needs a matching Get, Set and Clear. The Guid read passes 16 as its length.
    /// </summary>
    public override void Deserialize(Byte[] buffer, int index)
    {
      base.Deserialize(buffer, index);
      Get(EXECUTIONID, ref ExecutionID);
      Get(EXECUTIONTIME, ref ExecutionTime);
      Get(ORDERSTATUS, ref Status);
      Get(PRICE, ref Price);
      Get(ATTRIBUTES, ref Attributes);
      Get(SIZE, ref ExecSize);
      Get(POSITIONSIZE, ref PositionSize);
      Get(LEFT, ref Left);
      Get(SIDE, ref Side);
      Get(BRANCHSEQ, ref BranchSeq);
      Get(MARKETMAKER, ref MarketMaker);
      Get(GIVEUP, ref GiveUp);
      Get(ORDERREF, ref OrderRef);
      Get(BRANCH, ref Branch);
      Get(GUID, ref Guid, 16);
      Get(ORDERTIME, ref OrderTime);
      Get(SEQUENCE, ref Sequence);
      Get(LIQUIDITY, ref Liquidity);
      Get(IMPROVEAMOUNT, ref ImproveAmount);
      Get(FIXDESTINATION, ref FIXDestination);
      Get(FIXORDERTYPE, ref FIXOrderType);
      Get(FIXTIF, ref FIXTif);
      Get(FIXDESTINATIONEX, ref FIXDestinationEx);
      Get(EXTERNALID, ref ExternalID);
      Get(CLORDID, ref ClOrdID);
      Get(ORIGCLORDID, ref OrigClOrdID);
      Get(ORDERSIZE, ref OrderSize);
      Get(ORDERPRICE, ref OrderPrice);
      Get(AVGPX, ref AvgPx);
      Get(DELIVERTO, ref DeliverTo);
      Get(FIXPASSTHROUGH, ref FIXPassThrough);
      Get(NBBOBID, ref NBBOBid);
      Get(NBBOASK, ref NBBOAsk);
      Get(NBBOTIME, ref NBBOTime);
      Get(ECNACCESSFEE, ref ECNAccessFee);
      Get(EXECBROKER, ref ExecBroker);
      Get(LASTMARKET, ref LastMarket);
      Get(ORIGIN, ref Origin);
      Get(LINKGIVEUP, ref LinkGiveUp);
      Get(COMMISSION, ref Commission);
      Get(OPTOPENCLOSE, ref OptOpenClose);
      Get(EXECLINE, ref ExecLine);
      Get(COMPLIANCEID, ref ComplianceID);	  
    }

    /// <summary>
    /// Reads the fixed 116-byte block that starts right after the base's old-format fields. It uses
    /// base.OldSize, not this class's override, because the override already includes these 116
    /// bytes. Liquidity and the fields declared after it are not in this layout and keep whatever
    /// value they had.
    /// </summary>
    public override void Deserialize(byte[] buff, int index, bool vTable)
    {
      base.Deserialize(buff, index, vTable);
      int fieldindex = index + base.OldSize(vTable);
      ExecutionID = BitConverter.ToInt32(buff, fieldindex);
      ExecutionTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, fieldindex + 4));
      Status = (OrderStatus)BitConverter.ToInt32(buff, fieldindex + 8);
      // Price is stored as a 4-byte float, so the double read back carries single precision only.
      Price = BitConverter.ToSingle(buff, fieldindex + 12);
      Attributes = BitConverter.ToInt32(buff, fieldindex + 16);
      ExecSize = BitConverter.ToInt32(buff, fieldindex + 20);
      PositionSize = BitConverter.ToInt32(buff, fieldindex + 24);
      Left = BitConverter.ToInt32(buff, fieldindex + 28);
      Side = (OrderSide)BitConverter.ToInt32(buff, fieldindex + 32);
      BranchSeq = BitConverter.ToInt32(buff, fieldindex + 36);
      // Fixed-width text slots take 16 bytes each for MarketMaker, GiveUp and OrderRef and 8 for
      // Branch, ending at offset 96.
      MarketMaker = OldGetString(buff, fieldindex + 40, 16);
      GiveUp = OldGetString(buff, fieldindex + 56, 16);
      OrderRef = OldGetString(buff, fieldindex + 72, 16);
      Branch = OldGetString(buff, fieldindex + 88, 8);
      if (Guid.Size() > 0) Array.Copy(buff, fieldindex + 96, Guid, 0, 16);
      OrderTime = Helpers.ToDateTime(BitConverter.ToInt32(buff, fieldindex + 112));
      // Sequence is read from the start of the message, not from this block, matching ToByteArray
      // writing it at offset 0.
      Sequence = BitConverter.ToInt32(buff, index);
    }

    public override byte[] Serialize()
    {
      // Only one thread at a time can run this block for a given message while it writes fields
      // into Data.
      lock (this)
      {
        base.Serialize();
        Set(EXECUTIONID, ExecutionID);
        Set(EXECUTIONTIME, ExecutionTime);
        Set(ORDERSTATUS, Status);
        Set(PRICE, Price);
        Set(ATTRIBUTES, Attributes);
        Set(SIZE, ExecSize);
        Set(POSITIONSIZE, PositionSize);
        Set(LEFT, Left);
        Set(SIDE, Side);
        Set(BRANCHSEQ, BranchSeq);
        Set(MARKETMAKER, MarketMaker);
        Set(GIVEUP, GiveUp);
        Set(ORDERREF, OrderRef);
        Set(BRANCH, Branch);
        if (Guid.IsSet) Set(GUID, Guid);
        Set(ORDERTIME, OrderTime);
        Set(SEQUENCE, Sequence);
        Set(LIQUIDITY, Liquidity);
        Set(IMPROVEAMOUNT, ImproveAmount);
        Set(FIXDESTINATION, FIXDestination);
        Set(FIXORDERTYPE, FIXOrderType);
        Set(FIXTIF, FIXTif);
        Set(FIXDESTINATIONEX, FIXDestinationEx);
        Set(EXTERNALID, ExternalID);
        Set(CLORDID, ClOrdID);
        Set(ORIGCLORDID, OrigClOrdID);
        Set(ORDERSIZE, OrderSize);
        Set(ORDERPRICE, OrderPrice);
        Set(AVGPX, AvgPx);
        Set(DELIVERTO, DeliverTo);
        Set(FIXPASSTHROUGH, FIXPassThrough);
        Set(NBBOBID, NBBOBid);
        Set(NBBOASK, NBBOAsk);
        Set(NBBOTIME, NBBOTime);
        Set(ECNACCESSFEE, ECNAccessFee);
        Set(EXECBROKER, ExecBroker);
        Set(LASTMARKET, LastMarket);
        Set(ORIGIN, Origin);
        Set(LINKGIVEUP, LinkGiveUp);
        Set(COMMISSION, Commission);
        Set(OPTOPENCLOSE, OptOpenClose);
        Set(EXECLINE, ExecLine);
        Set(COMPLIANCEID, ComplianceID);
      }
      return Data;
    }

    // outputs old format message with/without vTable
    public override byte[] ToByteArray(bool vTable)
    {
      // Writes the same 116-byte layout that the three-argument Deserialize reads, into the buffer
      // the base builds. Offsets start at base.OldSize with no index added, because this buffer
      // begins at zero.
      Byte[] buffer = base.ToByteArray(vTable);
      int fieldind = base.OldSize(vTable);
      OldSetInt(buffer, ExecutionID, fieldind);
      OldSetDateTime(buffer, ExecutionTime, fieldind + 4);
      OldSetInt(buffer, (int)Status.Value, fieldind + 8);
      // The double price is narrowed to float, so 0.1 comes back as the nearest float rather than
      // exactly 0.1.
      OldSetFloat(buffer, (float)(double)Price, fieldind + 12);
      OldSetInt(buffer, Attributes, fieldind + 16);
      OldSetInt(buffer, ExecSize, fieldind + 20);
      OldSetInt(buffer, PositionSize, fieldind + 24);
      OldSetInt(buffer, Left, fieldind + 28);
      OldSetInt(buffer, (int)Side.Value, fieldind + 32);
      OldSetInt(buffer, BranchSeq, fieldind + 36);
      OldSetString(buffer, MarketMaker, fieldind + 40, 16);
      OldSetString(buffer, GiveUp, fieldind + 56, 16);
      OldSetString(buffer, OrderRef, fieldind + 72, 16);
      OldSetString(buffer, Branch, fieldind + 88, 8);
      if (Guid.Size() > 0) Array.Copy(Guid, 0, buffer, fieldind + 96, 16);
      OldSetDateTime(buffer, OrderTime, fieldind + 112);
      // Sequence goes at offset 0, where the old-format Deserialize reads it from.
      OldSetInt(buffer, Sequence, 0);
      return buffer;
    }

    /// <summary>
    /// Resets the base fields, then every property declared here, leaving each in its cleared
    /// state.
    /// </summary>
    public override void Clear()
    {
      base.Clear();
      ExecutionID.Clear();
      ExecutionTime.Clear();
      Status.Clear();
      Price.Clear();
      Attributes.Clear();
      ExecSize.Clear();
      PositionSize.Clear();
      Left.Clear();
      Side.Clear();
      BranchSeq.Clear();
      MarketMaker.Clear();
      GiveUp.Clear();
      OrderRef.Clear();
      Branch.Clear();
      Guid.Clear();
      OrderTime.Clear();
      Sequence.Clear();
      Liquidity.Clear();
      ImproveAmount.Clear();
      FIXDestination.Clear();
      FIXOrderType.Clear();
      FIXTif.Clear();
      FIXDestinationEx.Clear();
      ExternalID.Clear();
      ClOrdID.Clear();
      OrigClOrdID.Clear();
      OrderSize.Clear();
      OrderPrice.Clear();
      AvgPx.Clear();
      DeliverTo.Clear();
      FIXPassThrough.Clear();
      NBBOBid.Clear();
      NBBOAsk.Clear();
      NBBOTime.Clear();
      ECNAccessFee.Clear();
      ExecBroker.Clear();
      LastMarket.Clear();
      Origin.Clear();
      LinkGiveUp.Clear();
      Commission.Clear();
      OptOpenClose.Clear();
      ExecLine.Clear();
      ComplianceID.Clear();
    }

    public override CS_MESSAGE Type => CS_MESSAGE.EXECUTION;

    /// <summary>
    /// Builds a pipe-separated log line of key=value pairs, using side(), account() and feed() for
    /// readable side, account and venue text.
    /// </summary>
    public override String ToString()
    {
      return "EXEC|UserID=" + UserID
        + "|Account=" + account()
        + "|Sym=" + Symbol
        + "|Size=" + ExecSize
        + "|Left=" + Left
        + "|Price=" + Price
        + "|Side=" + side()
        + "|Status=" + Status
        + "|Venue=" + feed()
        + "|OrdID=" + OrderID
        + "|SmartID=" + SmartID
        + "|OrdRef=" + OrderRef
        + "|OrdSize=" + OrderSize
        + "|ExecID=" + ExecutionID
        + "|ExecTime=" + ExecutionTime
        + "|PosSize=" + PositionSize
        + "|FIXDest=" + FIXDestination
        + "|FIXDestEx=" + FIXDestinationEx
        + "|FIXTif=" + FIXTif
        + "|FIXOrdType=" + FIXOrderType
        + "|FIXPassThru=" + FIXPassThrough
        + "|LiqInd=" + Liquidity
        + "|ClOrdID=" + ClOrdID
        + "|OrigClOrdID=" + OrigClOrdID
        + "|AvgPx=" + AvgPx
        + "|DeliverTo=" + DeliverTo
        + "|ECNAccessFee=" + ECNAccessFee
        + "|ExecBroker=" + ExecBroker
        + "|LastMarket=" + LastMarket
        + "|Commission=" + Commission
        + "|OptOC=" + OptOpenClose
        + "|Origin=" + Origin
        + "|ExcLine=" + ExecLine
        + "|ComplianceID=" + ComplianceID
        ;
    }

    /// <summary>
    /// The 116 bytes are ten 4-byte values (40), text slots of 16+16+16+8 (56), a 16-byte Guid and
    /// a 4-byte OrderTime.
    /// </summary>
    protected override int OldSize(bool vTable) => base.OldSize(vTable) + 116;

    /// <summary>
    /// Gives ToString a short side label; any value other than the five listed shows as ?.
    /// </summary>
    private string side()
    {
      switch (Side.Value)
      {
        case OrderSide.Buy: case OrderSide.Cover: return "BOT";
        case OrderSide.Sell: case OrderSide.Short: case OrderSide.Writer: return "SLD";
      }
      return "?";
    }

    /// <summary>
    /// Returns GiveUp alone, or GiveUp/AccountID when an AccountID is present and differs from
    /// UserID. For example, GiveUp ABC, AccountID 7 and UserID 5 give ABC/7.
    /// </summary>
    private string account() => GiveUp + ((AccountID.Size() > 0) && (int)AccountID != (int)UserID ? "/" + AccountID : "");

    /// <summary>
    /// Returns the feed name, or the None name when FeedID is unset, followed directly by
    /// MarketMaker with no separator. For example, AEX and XYZ give AEXXYZ.
    /// </summary>
    protected string feed() => (FeedID.IsSet ? $"{((FeedId)FeedID.Value)}" : $"{FeedId.None}") + MarketMaker;
  }
}
