/*
 * Holds a user's risk limits and trading settings: size, loss and price limits, multipliers,
 * exchange and stock filters, and routing strings. Serialize and the two-argument Deserialize
 * carry all 23 fields through the indexed Get/Set path. ToByteArray and the three-argument
 * Deserialize use a fixed 238-byte block after the parent's bytes. That block holds only the first
 * 18 fields, from MaxOrderSize through TradeExtendedMarket. Each method calls its base version
 * first, so inherited fields come before these.
 */
namespace Garmedex.Messages
{
	using System;

	using Garmedex.Types;

	public class MsgRisk : MsgUserBase
	{
		/// <summary>
		/// These are the keys that Get and Set use for each field in the indexed form.
		/// </summary>
		protected static readonly int MAXORDERSIZE;
		protected static readonly int MAXPOSITIONSIZE;
		protected static readonly int MAXGROSSLOSS;
		protected static readonly int OPENINGEQUITY;
		protected static readonly int MAXNETLOSS;
		protected static readonly int MAXOPENORDERS;
		protected static readonly int MAXNUMBERPOSITIONS;
		protected static readonly int CANTRADE;
		protected static readonly int SHORTRULE;
		protected static readonly int SHORTMULTIPLIER;
		protected static readonly int BALANCE;
		protected static readonly int BALANCEMULTIPLIER;
		protected static readonly int HARDBALANCEMULTIPLIER;
		protected static readonly int MINSTOCKPRICE;
		protected static readonly int MAXSTOCKPRICE;
		protected static readonly int EXCHANGEFILTER;
		protected static readonly int STOCKFILTER;
		protected static readonly int TRADEEXTENDEDMARKET;
		protected static readonly int MCROUTEID;
		protected static readonly int MAXPOSITIONSIZEMULTIPLIER;
		protected static readonly int PLATFORM;
		protected static readonly int FIRM;
		protected static readonly int MPID;

		public Property<int> MaxOrderSize;
		public Property<int> MaxPositionSize;
		public Property<double> MaxGrossLoss;
		public Property<double> OpeningEquity;
		public Property<double> MaxNetLoss;
		public Property<int> MaxOpenOrders;
		public Property<int> MaxNumberPositions;
		/// <summary>
		/// CanTrade is a plain integer, not a flag, and it is copied as is in both forms. ShortRule
		/// and TradeExtendedMarket, by contrast, are reduced to 1 or 0.
		/// </summary>
		public Property<int> CanTrade;
		public Property<bool> ShortRule;
		public Property<double> ShortMultiplier;
		public Property<double> Balance;
		public Property<double> BalanceMultiplier;
		public Property<double> HardBalanceMultiplier;
		public Property<double> MinStockPrice;
		public Property<double> MaxStockPrice;
		public StringProperty ExchangeFilter;
		public StringProperty StockFilter;
		public Property<bool> TradeExtendedMarket;
		/// <summary>
		/// MCRouteID, MaxPositionSizeMultiplier, Platform, Firm and Mpid travel only through the
		/// indexed path, since the fixed layout has no slot for them.
		/// </summary>
		public StringProperty MCRouteID;
		public Property<int> MaxPositionSizeMultiplier;
		public StringProperty Platform;
		public StringProperty Firm;
		public StringProperty Mpid;

		static MsgRisk()
		{
			Message.SetFieldIndex(typeof(MsgRisk));
		}

		public MsgRisk()
		{
		}

		public MsgRisk(byte[] buffer, int offset) : base(buffer, offset)
		{
		}

		public MsgRisk(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
		{
		}

		public override void Deserialize(byte[] buffer, int index)
		{
			base.Deserialize(buffer, index);

			Get(MAXORDERSIZE, ref MaxOrderSize);
			Get(MAXPOSITIONSIZE, ref MaxPositionSize);
			Get(MAXGROSSLOSS, ref MaxGrossLoss);
			Get(OPENINGEQUITY, ref OpeningEquity);
			Get(MAXNETLOSS, ref MaxNetLoss);
			Get(MAXOPENORDERS, ref MaxOpenOrders);
			Get(MAXNUMBERPOSITIONS, ref MaxNumberPositions);
			Get(CANTRADE, ref CanTrade);
			Get(SHORTRULE, ref ShortRule);
			Get(SHORTMULTIPLIER, ref ShortMultiplier);
			Get(BALANCE, ref Balance);
			Get(BALANCEMULTIPLIER, ref BalanceMultiplier);
			Get(HARDBALANCEMULTIPLIER, ref HardBalanceMultiplier);
			Get(MINSTOCKPRICE, ref MinStockPrice);
			Get(MAXSTOCKPRICE, ref MaxStockPrice);
			Get(EXCHANGEFILTER, ref ExchangeFilter);
			Get(STOCKFILTER, ref StockFilter);
			Get(TRADEEXTENDEDMARKET, ref TradeExtendedMarket);
			Get(MCROUTEID, ref MCRouteID);
			Get(MAXPOSITIONSIZEMULTIPLIER, ref MaxPositionSizeMultiplier);
			Get(PLATFORM, ref Platform);
			Get(FIRM, ref Firm);
			Get(MPID, ref Mpid);
		}

		public override void Deserialize(byte[] buff, int index, bool vTable)
		{
			base.Deserialize(buff, index, vTable);
			// This block begins after the parent's fixed bytes, counted from index.
			int oldIndex = index + base.OldSize(vTable);

			MaxOrderSize = BitConverter.ToInt32(buff, 0 + oldIndex);
			MaxPositionSize = BitConverter.ToInt32(buff, 4 + oldIndex);
			// The loss and equity limits are full 8-byte doubles at 8, 16 and 24, so they keep
			// double precision, unlike the float fields further on.
			MaxGrossLoss = BitConverter.ToDouble(buff, 8 + oldIndex);
			OpeningEquity = BitConverter.ToDouble(buff, 16 + oldIndex);
			MaxNetLoss = BitConverter.ToDouble(buff, 24 + oldIndex);
			MaxOpenOrders = BitConverter.ToInt32(buff, 32 + oldIndex);
			MaxNumberPositions = BitConverter.ToInt32(buff, 36 + oldIndex);
			CanTrade = BitConverter.ToInt32(buff, 40 + oldIndex);
			// A positive value reads as true; 0 or a negative value reads as false.
			ShortRule = (BitConverter.ToInt32(buff, 44 + oldIndex) > 0);
			// ShortMultiplier, MinStockPrice and MaxStockPrice are 4-byte floats widened to
			// double. Balance and both balance multipliers, at 52, 60 and 68, are 8-byte doubles,
			// and BitConverter reads them at these offsets even though 52 is not a multiple of 8.
			ShortMultiplier = BitConverter.ToSingle(buff, 48 + oldIndex);
			Balance = BitConverter.ToDouble(buff, 52 + oldIndex);
			BalanceMultiplier = BitConverter.ToDouble(buff, 60 + oldIndex);
			HardBalanceMultiplier = BitConverter.ToDouble(buff, 68 + oldIndex);
			MinStockPrice = BitConverter.ToSingle(buff, 76 + oldIndex);
			MaxStockPrice = BitConverter.ToSingle(buff, 80 + oldIndex);
			// ExchangeFilter has a 50-byte slot (84 to 133) and StockFilter a 100-byte slot (134
			// to 233); OldGetString reads each with that width.
			ExchangeFilter = OldGetString(buff, 84 + oldIndex, 50);
			StockFilter = OldGetString(buff, 134 + oldIndex, 100);
			// The last field sits at 234 to 237, so the block ends at 238, which matches OldSize.
			TradeExtendedMarket = (BitConverter.ToInt32(buff, 234 + oldIndex) > 0);
		}

		public override byte[] Serialize()
		{
			base.Serialize();

			Set(MAXORDERSIZE, MaxOrderSize);
			Set(MAXPOSITIONSIZE, MaxPositionSize);
			Set(MAXGROSSLOSS, MaxGrossLoss);
			Set(OPENINGEQUITY, OpeningEquity);
			Set(MAXNETLOSS, MaxNetLoss);
			Set(MAXOPENORDERS, MaxOpenOrders);
			Set(MAXNUMBERPOSITIONS, MaxNumberPositions);
			Set(CANTRADE, CanTrade);
			Set(SHORTRULE, ShortRule);
			Set(SHORTMULTIPLIER, ShortMultiplier);
			Set(BALANCE, Balance);
			Set(BALANCEMULTIPLIER, BalanceMultiplier);
			Set(HARDBALANCEMULTIPLIER, HardBalanceMultiplier);
			Set(MINSTOCKPRICE, MinStockPrice);
			Set(MAXSTOCKPRICE, MaxStockPrice);
			Set(EXCHANGEFILTER, ExchangeFilter);
			Set(STOCKFILTER, StockFilter);
			Set(TRADEEXTENDEDMARKET, TradeExtendedMarket);
			Set(MCROUTEID, MCRouteID);
			Set(MAXPOSITIONSIZEMULTIPLIER, MaxPositionSizeMultiplier);
			Set(PLATFORM, Platform);
			Set(FIRM, Firm);
			Set(MPID, Mpid);
			
			return Data;
		}

		public override byte[] ToByteArray(bool vTable)
		{
			byte[] buff = base.ToByteArray(vTable);
			// No index is added, because buff is the array that base.ToByteArray returned, with
			// this block right after the parent's bytes.
			int oldIndex = base.OldSize(vTable);

			OldSetInt(buff, MaxOrderSize, 0 + oldIndex);
			OldSetInt(buff, MaxPositionSize, 4 + oldIndex);
			OldSetDouble(buff, MaxGrossLoss, 8 + oldIndex);
			OldSetDouble(buff, OpeningEquity, 16 + oldIndex);
			OldSetDouble(buff, MaxNetLoss, 24 + oldIndex);
			OldSetInt(buff, MaxOpenOrders, 32 + oldIndex);
			OldSetInt(buff, MaxNumberPositions, 36 + oldIndex);
			OldSetInt(buff, CanTrade, 40 + oldIndex);
			OldSetInt(buff, (ShortRule ? 1 : 0), 44 + oldIndex);
			// Float slots are written with a cast, so a multiplier of 0.1 is stored as about
			// 0.100000001 and read back that way.
			OldSetFloat(buff, (float)ShortMultiplier.Value, 48 + oldIndex);
			OldSetDouble(buff, Balance, 52 + oldIndex);
			OldSetDouble(buff, BalanceMultiplier, 60 + oldIndex);
			OldSetDouble(buff, HardBalanceMultiplier, 68 + oldIndex);
			OldSetFloat(buff, (float)MinStockPrice.Value, 76 + oldIndex);
			OldSetFloat(buff, (float)MaxStockPrice.Value, 80 + oldIndex);
			// The widths 50 and 100 must match the reads above; otherwise StockFilter and
			// TradeExtendedMarket would be taken from the wrong bytes.
			OldSetString(buff, ExchangeFilter, 84 + oldIndex, 50);
			OldSetString(buff, StockFilter, 134 + oldIndex, 100);
			OldSetInt(buff, (TradeExtendedMarket ? 1 : 0), 234 + oldIndex);

			return buff;
		}

		public override string ToString()
		{
			// Produces text such as RISK|<user id>|<account id>, with UserID and AccountID coming
			// from the parent.
			return Type + "|" + UserID + "|" + AccountID;
		}

		public override CS_MESSAGE Type { get { return CS_MESSAGE.RISK; } }

		public override void Clear() {
			// Clears the inherited fields first, then all 23 properties, including the five that
			// only the indexed path carries.
			base.Clear();
			MaxOrderSize.Clear();
			MaxPositionSize.Clear();
			MaxGrossLoss.Clear();
			OpeningEquity.Clear();
			MaxNetLoss.Clear();
			MaxOpenOrders.Clear();
			MaxNumberPositions.Clear();
			CanTrade.Clear();
			ShortRule.Clear();
			ShortMultiplier.Clear();
			Balance.Clear();
			BalanceMultiplier.Clear();
			HardBalanceMultiplier.Clear();
			MinStockPrice.Clear();
			MaxStockPrice.Clear();
			ExchangeFilter.Clear();
			StockFilter.Clear();
			TradeExtendedMarket.Clear();
			MCRouteID.Clear();
			MaxPositionSizeMultiplier.Clear();
			Platform.Clear();
			Firm.Clear();
			Mpid.Clear();
		}

		protected override int OldSize(bool vTable)
		{
			// The 238 bytes add up as 4+4+8+8+8+4+4+4+4+4+8+8+8+4+4+50+100+4, in the order the
			// fields are laid out.
			return base.OldSize(vTable) + 238;
		}
	}
}
