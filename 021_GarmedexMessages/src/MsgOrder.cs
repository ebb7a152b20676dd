/*
 * Represents one order message and converts it between objects and bytes in two formats. The keyed
 * format goes through Get and Set with the static field keys and covers every property. The fixed
 * legacy format reads and writes a 112-byte block placed after the base class's fixed part, and it
 * covers only the fields up to Branch. Clear resets every property, Populate copies set values
 * into a DataRow, and ToString builds a pipe-delimited summary with the help of account() and
 * feed(). A new field has to be added to Deserialize, Serialize and Clear together, or it will not
 * round-trip or reset.
 */
using System;
using Garmedex.Types;
using System.Data;

namespace Garmedex.Messages
{
    public class MsgOrder:MsgUserBase
    {
        /// <summary>
        /// These keys are what Get and Set use to locate each property in the keyed format. None of
        /// them is assigned in this class's code; the static constructor hands the type to
        /// SetFieldIndex before any of them can be read.
        /// </summary>
        protected static readonly int TIME;
        protected static readonly int PRICE;
        protected static readonly int STOPPRICE;
        protected static readonly int ATTRIBUTES;
        protected static readonly int SIZE;
        protected static readonly int SHOWSIZE;
        protected static readonly int EXECUTED;
        protected static readonly int SIDE;
        protected static readonly int ORDERTYPE;
        protected static readonly int CLIENTORDERID;
        protected static readonly int STATUSS;
        protected static readonly int HIDDEN;
        protected static readonly int TIMEOUT;
        protected static readonly int LOCATEID;
        protected static readonly int MARKETMAKER;
        protected static readonly int GIVEUP;
        protected static readonly int ORDERREF;
        protected static readonly int BRANCH;
        protected static readonly int SEQUENCE;
        protected static readonly int PEGDIFFERENCE;
        protected static readonly int TARGETSTRATEGY;
        protected static readonly int PARTICIPATIONRATE;
        protected static readonly int TRAILINGSTOPTYPE;
        protected static readonly int TRAILINGSTOPDELTA;
        protected static readonly int OCOGROUPID;
        protected static readonly int TRIGGERGROUPID;
        protected static readonly int FIXDESTINATION;
        protected static readonly int FIXORDERTYPE;
        protected static readonly int FIXTIF;
        protected static readonly int FIXDESTINATIONEX;
        protected static readonly int CLORDID;
        protected static readonly int ORIGCLORDID;
        protected static readonly int ONBEHALFOF;
        protected static readonly int FIXPASSTHROUGH;
        protected static readonly int POSITIONATORDERTIME;
        protected static readonly int NBBOBID;
        protected static readonly int NBBOASK;
        protected static readonly int NBBOTIME;
        protected static readonly int ORIGIN;
        protected static readonly int LINKGIVEUP;
        protected static readonly int OPTOPENCLOSE;
        protected static readonly int EXECLINE;
        protected static readonly int COMPLIANCEID;
        /// <summary>
        /// Each public property pairs with the key of the same meaning above. SIZE is the key for
        /// OrderSize, and STATUSS is the key for Status.
        /// </summary>
        public Property<DateTime> Time;
        public Property<Double> Price;
        public Property<Double> StopPrice;
        public Property<int> Attributes;
        public Property<int> OrderSize;
        public Property<int> ShowSize;
        public Property<int> Executed;
        public Property<OrderSide> Side;
        public Property<OrderType> OrderType;
        public Property<int> ClientOrderID;
        public Property<OrderStatus> Status;
        public Property<bool> Hidden;
        public Property<int> Timeout;
        public Property<int> LocateID;
        public StringProperty MarketMaker;
        public StringProperty GiveUp;
        public StringProperty OrderRef;
        public StringProperty Branch;
        public Property<int> Sequence;
        public Property<Double> PegDifference;
        public Property<int> TargetStrategy;
        public Property<int> ParticipationRate;
        public Property<int> TrailingStopType;
        public Property<Double> TrailingStopDelta;
        public Property<int> OCOGroupID;
        public Property<int> TriggerGroupID;
        public StringProperty FIXDestination;
        public Property<Char> FIXOrderType;
        public Property<Char> FIXTif;
        public StringProperty FIXDestinationEx;
        public StringProperty ClOrdID;
        public StringProperty OrigClOrdID;
        public StringProperty OnBehalfOf;
        public StringProperty FIXPassThrough;
        public Property<int> PositionAtOrderTime;
        public Property<double> NBBOBid;
        public Property<double> NBBOAsk;
        public Property<DateTime> NBBOTime;
        public StringProperty Origin;
        public StringProperty LinkGiveUp;
        public Property<Char> OptOpenClose;
        public StringProperty ExecLine;
        public StringProperty ComplianceID;

        public const int TWAP = 1;
        public const int VWAP = 2;
        public const int BasicTVOL = 3;
        public const int TrailingStop=4;
        public const int OCO=5;
        public const int Trigger=6;
        public const int BID = 1;
        public const int ASK = 2;
        public const int MIDPOINT = 3;
        public const int LAST = 4;
        /// <summary>
        /// The three peg values are distinct powers of two (2^6, 2^12, 2^16). Each therefore
        /// occupies its own bit and can be tested separately with a bitwise AND.
        /// </summary>
        public const int PEGGED_MID = 64;
        public const int PEGGED_REGULAR = 4096;
        public const int PEGGED_REVERSE = 65536;
    
        static MsgOrder()
        {
            // A static constructor runs once, before the first instance is created or any static
            // member is used. The key fields are therefore in place before any Get or Set call.
            SetFieldIndex(typeof(MsgOrder));

        }

        public MsgOrder()
            : base()
        {
        }
        
        /// <summary>
        /// Both buffer constructors forward their arguments unchanged to base constructors with the
        /// same parameters, and those parameter lists match the two Deserialize overloads below.
        /// </summary>
        public MsgOrder(byte[] buffer,int offset):base(buffer,offset)
        {  
        }   

        public MsgOrder(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }
        public override void Deserialize(byte[] buffer, int index)
        {
            // The base fields are read first, and then each Get fills one property by its key.
            base.Deserialize(buffer, index);
            Get(TIME,ref Time);
            Get(PRICE, ref Price);
            Get(STOPPRICE, ref StopPrice);
            Get(ATTRIBUTES, ref Attributes);
            Get(SIZE,ref OrderSize);
            Get(SHOWSIZE,ref ShowSize);
            Get(EXECUTED, ref Executed);
            Get(SIDE,ref Side);
            Get(ORDERTYPE,ref OrderType);
            Get(CLIENTORDERID,ref ClientOrderID);
            Get(STATUSS,ref Status);
            Get(HIDDEN,ref Hidden);
            Get(TIMEOUT,ref Timeout);
            Get(LOCATEID,ref LocateID);
            Get(MARKETMAKER,ref MarketMaker);
            Get(GIVEUP,ref GiveUp);
            Get(ORDERREF,ref OrderRef);
            Get(BRANCH,ref Branch);
            Get(SEQUENCE,ref Sequence);
            Get(PEGDIFFERENCE,ref PegDifference);
            Get(TARGETSTRATEGY,ref TargetStrategy);
            Get(PARTICIPATIONRATE,ref ParticipationRate);
            Get(TRAILINGSTOPTYPE,ref TrailingStopType);
            Get(TRAILINGSTOPDELTA,ref TrailingStopDelta);
            Get(OCOGROUPID,ref OCOGroupID);
            Get(TRIGGERGROUPID,ref TriggerGroupID);
            Get(FIXDESTINATION, ref FIXDestination);
            Get(FIXORDERTYPE, ref FIXOrderType);
            Get(FIXTIF, ref FIXTif);
            Get(FIXDESTINATIONEX, ref FIXDestinationEx);
            Get(CLORDID, ref ClOrdID);
            Get(ORIGCLORDID, ref OrigClOrdID);
            Get(ONBEHALFOF, ref OnBehalfOf);
            Get(FIXPASSTHROUGH, ref FIXPassThrough);
            Get(POSITIONATORDERTIME, ref PositionAtOrderTime);
            Get(NBBOBID, ref NBBOBid);
            Get(NBBOASK, ref NBBOAsk);
            Get(NBBOTIME, ref NBBOTime);
            Get(ORIGIN, ref Origin);
            Get(LINKGIVEUP, ref LinkGiveUp);
            Get(OPTOPENCLOSE, ref OptOpenClose);
            Get(EXECLINE, ref ExecLine);
            Get(COMPLIANCEID, ref ComplianceID);                 
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            // This uses base.OldSize rather than this class's override, so the order block starts
            // right after the base fixed part. The override would add the 112 order bytes and
            // point past the block itself.
            int offset = index + base.OldSize(vTable);
            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset));
            // Prices travel as 4-byte floats in this layout. A value read here therefore carries
            // only single precision, even though the property is Double.
            Price = (Double)BitConverter.ToSingle(buff, offset + 4);
            StopPrice = (Double)BitConverter.ToSingle(buff, offset + 8);
            Attributes = BitConverter.ToInt32(buff, offset + 12);
            OrderSize = BitConverter.ToInt32(buff, offset + 16);
            ShowSize = BitConverter.ToInt32(buff, offset + 20);
            Executed = BitConverter.ToInt32(buff, offset + 24);
            Side = (OrderSide)BitConverter.ToInt32(buff, offset + 28);
            // BUYSTOCKONLY is folded into Buy on legacy reads, so that side value does not reach
            // callers through this path.
            if ((OrderSide)Side == OrderSide.BUYSTOCKONLY)
                Side = OrderSide.Buy;
            OrderType = (OrderType)BitConverter.ToInt32(buff, offset + 32);
            ClientOrderID = BitConverter.ToInt32(buff, offset + 36);
            Status = (OrderStatus)BitConverter.ToInt32(buff, offset + 40);
            // Any positive int counts as hidden; zero and negative values give false.
            Hidden = (BitConverter.ToInt32(buff, offset + 44) > 0);
            Timeout = BitConverter.ToInt32(buff, offset + 48);
            LocateID = BitConverter.ToInt32(buff, offset + 52);
            // These are fixed-width text slots: 16 bytes each for MarketMaker, GiveUp and OrderRef
            // at +56, +72 and +88. Branch then takes 8 bytes at +104, which ends the block at +112
            // and matches OldSize.
            MarketMaker = OldGetString(buff,offset + 56,16);
            GiveUp = OldGetString(buff, offset + 72, 16);
            OrderRef = OldGetString(buff, offset + 88, 16);
            Branch = OldGetString(buff, offset + 104, 8);
            Sequence= BitConverter.ToInt32(buff, index);
        }
        
        public override byte [] Serialize()
        {
            // Base fields are written first, and Data is returned only after every property has
            // been set under its key.
            base.Serialize();
            Set(TIME, Time);
            Set(PRICE, Price);
            Set(STOPPRICE, StopPrice);
            Set(ATTRIBUTES, Attributes);
            Set(SIZE, OrderSize);
            Set(SHOWSIZE, ShowSize);
            Set(EXECUTED, Executed);
            Set(SIDE, Side);
            Set(ORDERTYPE, OrderType);
            Set(CLIENTORDERID, ClientOrderID);
            Set(STATUSS, Status);
            Set(HIDDEN, Hidden);
            Set(TIMEOUT, Timeout);
            Set(LOCATEID, LocateID);
            Set(MARKETMAKER, MarketMaker);
            Set(GIVEUP, GiveUp);
            Set(ORDERREF, OrderRef);
            Set(BRANCH, Branch);
            Set(SEQUENCE, Sequence);
            Set(PEGDIFFERENCE, PegDifference);          
            Set(TARGETSTRATEGY, TargetStrategy);
            Set(PARTICIPATIONRATE, ParticipationRate);
            Set(TRAILINGSTOPTYPE, TrailingStopType);
            Set(TRAILINGSTOPDELTA, TrailingStopDelta);
            Set(OCOGROUPID, OCOGroupID);
            Set(TRIGGERGROUPID, TriggerGroupID);         
            Set(FIXDESTINATION, FIXDestination);
            Set(FIXORDERTYPE, FIXOrderType);
            Set(FIXTIF, FIXTif);
            Set(FIXDESTINATIONEX, FIXDestinationEx);
            Set(CLORDID, ClOrdID);
            Set(ORIGCLORDID, OrigClOrdID);
            Set(ONBEHALFOF, OnBehalfOf);
            Set(FIXPASSTHROUGH, FIXPassThrough);
            Set(POSITIONATORDERTIME, PositionAtOrderTime);
            Set(NBBOBID, NBBOBid);
            Set(NBBOASK, NBBOAsk);
            Set(NBBOTIME, NBBOTime);
            Set(ORIGIN, Origin);
            Set(LINKGIVEUP, LinkGiveUp);
            Set(OPTOPENCLOSE, OptOpenClose);
            Set(EXECLINE, ExecLine);
            Set(COMPLIANCEID, ComplianceID);  
            return Data;
        }
        public override byte[] ToByteArray(bool vTable)
        {
            byte[] result=base.ToByteArray(vTable);
            // No index is added here because result is a fresh array that starts at 0.
            // base.OldSize again gives the start of the order block.
            int offset = base.OldSize(vTable);
            // This writes the same offsets that the legacy Deserialize reads, so the two methods
            // must change together. Only the fields up to Branch exist in this layout; the later
            // properties are not carried by this format.
            OldSetDateTime(result,Time,offset);
            OldSetFloat(result,(float)Price, offset + 4);
            OldSetFloat(result,(float)StopPrice, offset + 8);
            OldSetInt(result,Attributes, offset + 12);
            OldSetInt(result,OrderSize, offset + 16);
            OldSetInt(result, ShowSize,offset + 20);
            OldSetInt(result,Executed, offset + 24);
            // Enums are written through .Value as plain ints, matching the casts applied on read.
            OldSetInt(result, (int)Side.Value, offset + 28);
            OldSetInt(result, (int)OrderType.Value, offset + 32);
            OldSetInt(result, ClientOrderID, offset + 36);
            OldSetInt(result, (int)Status.Value, offset + 40);
            // Hidden is written as 1 or 0, and the reader's greater-than-zero test maps both back
            // exactly.
            OldSetInt(result, Hidden?1:0, offset + 44);
            OldSetInt(result, Timeout, offset + 48);
            OldSetInt(result, LocateID, offset + 52);
            OldSetString(result, MarketMaker, offset + 56, 16);
            OldSetString(result, GiveUp, offset + 72, 16);
            OldSetString(result, OrderRef, offset + 88, 16);
            OldSetString(result, Branch, offset + 104, 8); 
            OldSetInt(result, Sequence, 0);
            return result;
        }
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.ORDER; }
        }
        public override void Clear()
        {
            // Every property is reset here, including those that the legacy format cannot carry.
            base.Clear();
            Time.Clear();
            Price.Clear();
            StopPrice.Clear();
            Attributes.Clear();
            OrderSize.Clear();
            ShowSize.Clear();
            Executed.Clear();
            Side.Clear();
            OrderType.Clear();
            ClientOrderID.Clear();
            Status.Clear();
            Hidden.Clear();
            Timeout.Clear();
            LocateID.Clear();
            MarketMaker.Clear();
            GiveUp.Clear();
            OrderRef.Clear();
            Branch.Clear();
            Sequence.Clear();
            PegDifference.Clear();
            TargetStrategy.Clear();
            ParticipationRate.Clear();
            TrailingStopType.Clear();
            TrailingStopDelta.Clear();
            OCOGroupID.Clear();
            TriggerGroupID.Clear();
            FIXDestination.Clear();
            FIXOrderType.Clear();
            FIXTif.Clear();
            FIXDestinationEx.Clear();
            ClOrdID.Clear();
            OrigClOrdID.Clear();
            OnBehalfOf.Clear();
            FIXPassThrough.Clear();
            PositionAtOrderTime.Clear();
            NBBOBid.Clear();
            NBBOAsk.Clear();
            NBBOTime.Clear();
            Origin.Clear();
            LinkGiveUp.Clear();
            OptOpenClose.Clear();
            ExecLine.Clear();
            ComplianceID.Clear();

        }
        public override void Populate(DataRow row)
        {
            base.Populate(row);
            // Only properties that are set are copied, so unset ones leave the column's current
            // value untouched. Some columns take a different name: OrderSize goes to Size,
            // MarketMaker to Venue and PositionAtOrderTime to Position.
            if (Time.IsSet) row["Time"] = Time.Value;
            if (Price.IsSet) row["Price"] = Price.Value;
            if (StopPrice.IsSet) row["StopPrice"] = StopPrice.Value;
            if (OrderSize.IsSet) row["Size"] = OrderSize.Value;          
            // Enum and string properties are stored as their text, while numbers and times are
            // stored as values.
            if (Side.IsSet) row["Side"] = Side.ToString();
            if (OrderType.IsSet) row["OrderType"] = OrderType.ToString();
            if (Status.IsSet) row["Status"] = Status.ToString();
            if (MarketMaker.IsSet) row["Venue"] = MarketMaker.ToString();
            if (GiveUp.IsSet) row["GiveUp"] = GiveUp.ToString();
            if (OrderRef.IsSet) row["OrderRef"] = OrderRef.ToString();
            if (Sequence.IsSet) row["Sequence"] = Sequence.Value;
            if (PositionAtOrderTime.IsSet) row["Position"] = PositionAtOrderTime.Value;
         }
        public override string ToString()
        {
            // Builds the pipe-delimited summary. Account and Venue come from account() and feed()
            // rather than from single properties, and every other field is appended in its own
            // string form.
            return "ORDER" + 
            "|UserID="+ UserID + 
            "|Account="+ account()+
            "|Sym="+ Symbol + 
            "|Size="+ OrderSize+
            "|ShowSize=" + ShowSize +
            "|Price="+Price + 
            "|Side="+ Side + 
            "|Status="+Status + 
            "|Venue="+feed()+
            "|OrdID="+ OrderID +
            "|SmartID="+ SmartID +
            "|OrdRef="+ OrderRef+
            "|Time="+ Time+
            "|FIXDest="+ FIXDestination+
            "|FIXDestEx="+ FIXDestinationEx+
            "|FIXTif="+ FIXTif+
            "|FIXOrdType="+ FIXOrderType+
            "|FIXPassThru=" + FIXPassThrough +
             "|PegDiff=" + PegDifference +
             "|TarStrat=" + TargetStrategy +
            "|PartRate=" + ParticipationRate +
            "|TrailStopType=" + TrailingStopType +
            "|TrailStopDelta=" + TrailingStopDelta +
            "|OCOGroupID=" + OCOGroupID +
            "|TrigGroupID=" + TriggerGroupID +
            "|ClOrdID=" + ClOrdID +
            "|OrigClOrdID=" + OrigClOrdID +
            "|OptOC=" + OptOpenClose +
            "|Origin="+Origin+ 
            "|ExcLine=" + ExecLine +
            "|ComplianceID=" + ComplianceID;
              
        }
        /// <summary>
        /// Returns GiveUp, with /AccountID appended only when AccountID.Size() is positive and
        /// AccountID differs from UserID when both are compared as ints. With GiveUp X, UserID 5
        /// and AccountID 7 the result is X/7; with AccountID 5 it is just X.
        /// </summary>
        private string account()
        {
            return GiveUp+(AccountID.Size()>0 && (int)AccountID!=(int)UserID?"/"+AccountID:"");
        }
        /// <summary>
        /// Returns the feed name followed directly by MarketMaker, using FeedId.None's name when
        /// FeedID is unset. A FeedID set to FeedId.None and an unset one therefore print the same
        /// way.
        /// </summary>
        protected string feed()
        {
            return (FeedID.IsSet?((FeedId)FeedID.Value).ToString():FeedId.None.ToString())+MarketMaker;
        }
        protected override int OldSize(bool vTable)
        {
            // Adds the 112-byte order block. It holds 14 four-byte numeric fields (56 bytes) plus
            // 16+16+16+8 bytes of text (56 bytes).
            return base.OldSize(vTable) + 112;
        }
    }
}
