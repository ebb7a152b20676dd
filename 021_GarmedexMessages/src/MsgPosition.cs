/*
 * Carries one account's position in a symbol as a message with two wire forms. In the indexed
 * form, Deserialize(buffer, index) and Serialize move every field through Get and Set, keyed by
 * the static field indices. In the fixed-offset form, Deserialize(buff, index, vTable) and
 * ToByteArray(vTable) hold only the first five fields, in a 32-byte block placed right after the
 * base class's block. The static constructor calls SetFieldIndex for this type before any Get or
 * Set can use those indices. Each deserializer, serializer and Clear calls its base first, so
 * inherited fields are handled before this class's own.
 */
using Garmedex.Types;
using System;

namespace Garmedex.Messages {
  public class MsgPosition : MsgUserBase {
    /// <summary>
    /// Field indices for the indexed form, one per property below. Nothing here assigns them except
    /// through the SetFieldIndex call in the static constructor. Each index is passed to both Get
    /// and Set, so a property reads and writes under the same key.
    /// </summary>
    protected static readonly int AMOUNT, PRICE, PROFIT, SIZE, CLOSEPROFIT;
    protected static readonly int OCCREQUIREMENTS, BETA, NETDELTA, VOLATILITY,
      UNDERLYINGSYMBOL, OCCGROUPID, TOTALBUYS, TOTALSELLS, AVGBUYPRICE, AVGSELLPRICE;
    protected static readonly int LASTEXECUTIONTIME, ENTITYID, ENTITYTYPE, OVERNIGHTSHARES;
    protected static readonly int AVERAGEPRICENOOVERNIGHTS, LASTTRADEPRICE;
    protected static readonly int TRUEEXPOSURE, TRUELONGEXPOSURE, TRUESHORTEXPOSURE;
    protected static readonly int LONGAMOUNT, SHORTAMOUNT;
    protected static readonly int INTRADAYAVGBUYPRICE, INTRADAYAVGSELLPRICE, INTRADAYAVGSHORTPRICE;
    protected static readonly int INTRADAYBUYSHARES, INTRADAYSELLSHARES, INTRADAYSHORTSHARES;
    protected static readonly int OVERNIGHTPRICE, OVERNIGHTPROFIT, OVERNIGHTCLOSEPROFIT;

    /// <summary>
    /// Only Amount, Price, Profit, PosSize and CloseProfit have slots in the fixed-offset form;
    /// every other property travels only in the indexed form.
    /// </summary>
    public Property<double> Amount, Price, Profit;
    public Property<int> PosSize;
    public Property<double> CloseProfit;
    public Property<int> OCCRequirements;
    public Property<double> Beta, NetDelta, Volatility;
    public StringProperty UnderlyingSymbol, OCCGroupID;
    public Property<uint> TotalBuys, TotalSells;
    public Property<double> AvgBuyPrice, AvgSellPrice;
    public Property<DateTime> LastExecutionTime;
    public Property<int> EntityID;
    public Property<EntityType> EntityType;
    public Property<int> OvernightShares;
    public Property<double> AveragePriceNoOvernights;
    public Property<double> LastTradePrice;
    public Property<int> TrueExposure, TrueLongExposure, TrueShortExposure;
    public Property<double> LongAmount, ShortAmount;
    public Property<double> IntradayAvgBuyPrice, IntradayAvgSellPrice, IntradayAvgShortPrice;
    public Property<uint> IntradayBuyShares, IntradaySellShares, IntradayShortShares;
    public Property<double> OvernightPrice;
    public Property<double> OvernightProfit;
    public Property<double> OvernightCloseProfit;

    /// <summary>
    /// A static constructor runs once, before the type is first used, so the indices are in place
    /// before any instance deserializes or serializes.
    /// </summary>
    static MsgPosition() {
      SetFieldIndex(typeof(MsgPosition));
    }

    public MsgPosition() {}

    public MsgPosition(byte[] buffer, int offset) : base(buffer, offset) { }

    public MsgPosition(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

    /// <summary>
    /// Reads the base fields first, then each property by its index. A property added to the class
    /// needs a matching line here, in Serialize and in Clear, or it is left out of that path.
    /// </summary>
    public override void Deserialize(byte[] buffer, int index) {
      base.Deserialize(buffer, index);
      Get(AMOUNT, ref Amount);
      Get(PRICE, ref Price);
      Get(PROFIT, ref Profit);
      Get(SIZE, ref PosSize);
      Get(CLOSEPROFIT, ref CloseProfit);
      Get(OCCREQUIREMENTS, ref OCCRequirements);
      Get(BETA, ref Beta);
      Get(NETDELTA, ref NetDelta);
      Get(VOLATILITY, ref Volatility);
      Get(UNDERLYINGSYMBOL, ref UnderlyingSymbol);
      Get(OCCGROUPID, ref OCCGroupID);
      Get(TOTALBUYS, ref TotalBuys);
      Get(TOTALSELLS, ref TotalSells);
      Get(AVGBUYPRICE, ref AvgBuyPrice);
      Get(AVGSELLPRICE, ref AvgSellPrice);
      Get(LASTEXECUTIONTIME, ref LastExecutionTime);
      Get(ENTITYID, ref EntityID);
      Get(ENTITYTYPE, ref EntityType);
      Get(OVERNIGHTSHARES, ref OvernightShares);
      Get(AVERAGEPRICENOOVERNIGHTS, ref AveragePriceNoOvernights);
      Get(LASTTRADEPRICE, ref LastTradePrice);
      Get(TRUEEXPOSURE, ref TrueExposure);
      Get(TRUELONGEXPOSURE, ref TrueLongExposure);
      Get(TRUESHORTEXPOSURE, ref TrueShortExposure);
      Get(LONGAMOUNT, ref LongAmount);
      Get(SHORTAMOUNT, ref ShortAmount);
      Get(INTRADAYAVGBUYPRICE, ref IntradayAvgBuyPrice);
      Get(INTRADAYAVGSELLPRICE, ref IntradayAvgSellPrice);
      Get(INTRADAYAVGSHORTPRICE, ref IntradayAvgShortPrice);
      Get(INTRADAYBUYSHARES, ref IntradayBuyShares);
      Get(INTRADAYSELLSHARES, ref IntradaySellShares);
      Get(INTRADAYSHORTSHARES, ref IntradayShortShares);
      Get(OVERNIGHTPRICE, ref OvernightPrice);
      Get(OVERNIGHTPROFIT, ref OvernightProfit);
      Get(OVERNIGHTCLOSEPROFIT, ref OvernightCloseProfit);
    }

    /// <summary>
    /// The block starts at index plus the base's fixed size, not this class's OldSize, because
    /// OldSize here already includes these 32 bytes. Offsets are Amount double at +0, Price float
    /// at +8, Profit double at +12, PosSize int at +20 and CloseProfit double at +24, ending at
    /// +32.
    /// </summary>
    public override void Deserialize(byte[] buff, int index, bool vTable) {
      base.Deserialize(buff, index, vTable);
      var pos = index + base.OldSize(vTable);
      Amount = BitConverter.ToDouble(buff, pos);
      // Price is stored as a 4-byte float, so a double such as 10.1 comes back as about
      // 10.1000003814697 after a round trip through this form.
      Price = BitConverter.ToSingle(buff, pos + 8);
      Profit = BitConverter.ToDouble(buff, pos + 12);
      PosSize = BitConverter.ToInt32(buff, pos + 20);
      CloseProfit = BitConverter.ToDouble(buff, pos + 24);
    }

    /// <summary>
    /// Returns Data once the base fields and all 35 properties have been Set.
    /// </summary>
    public override byte[] Serialize() {
      base.Serialize();
      Set(AMOUNT, Amount);
      Set(PRICE, Price);
      Set(PROFIT, Profit);
      Set(SIZE, PosSize);
      Set(CLOSEPROFIT, CloseProfit);
      Set(OCCREQUIREMENTS, OCCRequirements);
      Set(BETA, Beta);
      Set(NETDELTA, NetDelta);
      Set(VOLATILITY, Volatility);
      Set(UNDERLYINGSYMBOL, UnderlyingSymbol);
      Set(OCCGROUPID, OCCGroupID);
      Set(TOTALBUYS, TotalBuys);
      Set(TOTALSELLS, TotalSells);
      Set(AVGBUYPRICE, AvgBuyPrice);
      Set(AVGSELLPRICE, AvgSellPrice);
      Set(LASTEXECUTIONTIME, LastExecutionTime);
      Set(ENTITYID, EntityID);
      Set(ENTITYTYPE, EntityType);
      Set(OVERNIGHTSHARES, OvernightShares);
      Set(AVERAGEPRICENOOVERNIGHTS, AveragePriceNoOvernights);
      Set(LASTTRADEPRICE, LastTradePrice);
      Set(TRUEEXPOSURE, TrueExposure);
      Set(TRUELONGEXPOSURE, TrueLongExposure);
      Set(TRUESHORTEXPOSURE, TrueShortExposure);
      Set(LONGAMOUNT, LongAmount);
      Set(SHORTAMOUNT, ShortAmount);
      Set(INTRADAYAVGBUYPRICE, IntradayAvgBuyPrice);
      Set(INTRADAYAVGSELLPRICE, IntradayAvgSellPrice);
      Set(INTRADAYAVGSHORTPRICE, IntradayAvgShortPrice);
      Set(INTRADAYBUYSHARES, IntradayBuyShares);
      Set(INTRADAYSELLSHARES, IntradaySellShares);
      Set(INTRADAYSHORTSHARES, IntradayShortShares);
      Set(OVERNIGHTPRICE, OvernightPrice);
      Set(OVERNIGHTPROFIT, OvernightProfit);
      Set(OVERNIGHTCLOSEPROFIT, OvernightCloseProfit);
      return Data;
    }

    /// <summary>
    /// Writes the same offsets Deserialize(buff, index, vTable) reads, but relative to 0, because
    /// the buffer comes fresh from base.ToByteArray. The five writes must keep those offsets or the
    /// two sides disagree.
    /// </summary>
    public override byte[] ToByteArray(bool vTable) {
      var buff = base.ToByteArray(vTable);
      var pos = base.OldSize(vTable);
      OldSetDouble(buff, Amount, pos);
      // Price is narrowed to float to fit its 4-byte slot, the mirror of the ToSingle read.
      OldSetFloat(buff, (float) (double)Price, pos + 8);
      OldSetDouble(buff, Profit, pos + 12);
      OldSetInt(buff, PosSize, pos + 20);
      OldSetDouble(buff, CloseProfit, pos + 24);
      return buff;
    }

    /// <summary>
    /// Resets the base fields, then all 35 properties declared here.
    /// </summary>
    public override void Clear() {
      base.Clear();
      Amount.Clear();
      Price.Clear();
      Profit.Clear();
      PosSize.Clear();
      CloseProfit.Clear();
      OCCRequirements.Clear();
      Beta.Clear();
      NetDelta.Clear();
      Volatility.Clear();
      UnderlyingSymbol.Clear();
      OCCGroupID.Clear();
      TotalBuys.Clear();
      TotalSells.Clear();
      AvgBuyPrice.Clear();
      AvgSellPrice.Clear();
      LastExecutionTime.Clear();
      EntityID.Clear();
      EntityType.Clear();
      OvernightShares.Clear();
      AveragePriceNoOvernights.Clear();
      LastTradePrice.Clear();
      TrueExposure.Clear();
      TrueLongExposure.Clear();
      TrueShortExposure.Clear();
      LongAmount.Clear();
      ShortAmount.Clear();
      IntradayAvgBuyPrice.Clear();
      IntradayAvgSellPrice.Clear();
      IntradayAvgShortPrice.Clear();
      IntradayBuyShares.Clear();
      IntradaySellShares.Clear();
      IntradayShortShares.Clear();
      OvernightPrice.Clear();
      OvernightProfit.Clear();
      OvernightCloseProfit.Clear();
    }

    public override string ToString() {
      // When UserID is empty, falls back to EntityType and EntityID joined by a colon, so an
      // entity ID of 42 prints as the type's text followed by ":42".
      string user = UserID.Size() > 0 ? UserID.ToString() : EntityType + ":" + EntityID;
      // CloP&L shows CloseProfit and OpenP&L shows Profit; labels and field names differ in
      // several places, so match by field when changing the format.
      return "POSITION|UserID=" + user +
      "|Sym=" + Symbol +
      "|Feed=" + feed() +
      "|PosSize=" + PosSize +
      "|CloP&L=" + CloseProfit +
      "|OpenP&L=" + Profit +
      "|Price=" + Price +
      "|Amount=" + Amount +
      "|OCCReq=" + OCCRequirements +
      "|Beta=" + Beta +
      "|NetDelta=" + NetDelta +
      "|Volat=" + Volatility +
      "|Underly=" + UnderlyingSymbol +
      "|TotBuy=" + TotalBuys +
      "|TotSell=" + TotalSells +
      "|AvgBuyPx=" + AvgBuyPrice +
      "|AvgSellPx=" + AvgSellPrice +
      "|LastExecTime=" + LastExecutionTime +
      "|Overnight=" + OvernightShares +
      "|AvgPxNoOvernight=" + AveragePriceNoOvernights +
      "|LastPx=" + LastTradePrice +
      "|TrueExp=" + TrueExposure +
      "|TrueLExp=" + TrueLongExposure +
      "|TrueSExp=" + TrueShortExposure +
      "|LongAmt=" + LongAmount +
      "|ShortAmt=" + ShortAmount +
      "|IntraAvgBuyPx=" + IntradayAvgBuyPrice +
      "|IntraAvgSellPx=" + IntradayAvgSellPrice +
      "|IntraAvgShortPx=" + IntradayAvgShortPrice +
      "|IntraAvgBuyShares=" + IntradayBuyShares +
      "|IntraAvgSellShares=" + IntradaySellShares +
      "|IntraAvgShortShares=" + IntradayShortShares +
      "|OvernightPrice=" + OvernightPrice +
      "|OvernightOpenP&L=" + OvernightProfit +
      "|OvernightCloseP&L=" + OvernightCloseProfit;
    }

    /******************************      properties      ******************************/

    public override CS_MESSAGE Type {
      // Type is fixed per class, so every instance reports POSITION whatever its contents.
      get { return CS_MESSAGE.POSITION; }
    }

    /******************************       helpers        ******************************/

    protected override int OldSize(bool vTable) { 
      // Adds the 32 bytes of the five fixed-offset fields to the base size, matching the last
      // slot, CloseProfit at +24 through +31.
      return base.OldSize(vTable) + 32;
    }

    /// <summary>
    /// Gives the FeedId text for FeedID's value, or the text for FeedId 0 when FeedID is unset, so
    /// the Feed field is filled even without a feed.
    /// </summary>
    protected string feed() {
      return !FeedID.IsSet ? ((FeedId) 0).ToString() : ((FeedId) FeedID.Value).ToString();
    }
  }
}
