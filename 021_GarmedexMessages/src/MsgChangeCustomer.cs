/*
 * Carries a customer change transaction, its result reports and its trade details as a
 * CHANGE_CUSTOMER message, using only the current layout. There is no byte-array constructor, so
 * received data goes through Deserialize on an instance built with the parameterless constructor.
 * The static constructor numbers the index constants. Serialize and Deserialize then walk the
 * fields in the same order as those constants, which keeps each value in its own slot and the data
 * in index order.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgChangeCustomer : Message
    {
        /// <summary>
        /// These constants are readonly but get their values from SetFieldIndex through reflection;
        /// their order must match the Set and Get sequences below.
        /// </summary>
        protected static readonly int USERID;
        protected static readonly int TRANSTYPE;
        protected static readonly int CLIENTCHANGEID;
        protected static readonly int SOURCEORDERID;
        protected static readonly int DESTINATIONTRADERID;
        protected static readonly int COMMISSION; 
        protected static readonly int COMMISSIONTYPE; 
        protected static readonly int CHANGECUSTOMERID;

        protected static readonly int SOURCEACCOUNT;
        protected static readonly int SIDE;
        protected static readonly int TOTALSHARES;
        protected static readonly int SYMBOL;
        protected static readonly int AVERAGEPRICE;                
        protected static readonly int ERRORMESSAGE; 

        static MsgChangeCustomer()
        {
            Message.SetFieldIndex(typeof(MsgChangeCustomer));
        }

        /// <summary>
        /// Values for TransactionType. Like the other enum-valued properties here, it goes through
        /// the generic Set and Get as a 4-byte int.
        /// </summary>
        public enum TransType
        {
            NewRequest = 0,
            ReportSuccess = 1,
            ReportError = 2,
            BreakRequest = 3,
            BreakSuccess = 4,
            BreakError = 5,
            RequestHistory = 6
        }

        public Property<int> UserID;
        public Property<TransType> TransactionType;
        public Property<int> ClientChangeID;
        public Property<int> SourceOrderID;
        public Property<int> DestinationTraderID;
        public Property<double> Commission;
        public Property<CommissionType> CommissionType;
        public Property<int> ChangeCustomerID;

        public StringProperty SourceAccount;
        public Property<OrderSide> Side;
        public Property<int> TotalShares;
        public StringProperty Symbol;
        public Property<double> AveragePrice;
        public StringProperty ErrorMessage;
        

        public MsgChangeCustomer()
            : base()
        {
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.CHANGE_CUSTOMER; } }

        /// <summary>
        /// Message.Serialize must run first, since it allocates Data from the summed field sizes.
        /// After that every property field needs its own Set call, or the data cursor ends short of
        /// the size that was counted.
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(USERID, UserID);
            Set(TRANSTYPE, TransactionType);
            Set(CLIENTCHANGEID, ClientChangeID);
            Set(SOURCEORDERID, SourceOrderID);
            Set(DESTINATIONTRADERID, DestinationTraderID);
            Set(COMMISSION, Commission);
            Set(COMMISSIONTYPE, CommissionType);
            Set(CHANGECUSTOMERID, ChangeCustomerID);
            Set(SOURCEACCOUNT, SourceAccount);
            Set(SIDE, Side);
            Set(TOTALSHARES, TotalShares);
            Set(SYMBOL, Symbol);
            Set(AVERAGEPRICE, AveragePrice);
            Set(ERRORMESSAGE, ErrorMessage);

            return Data;
        }

        /// <summary>
        /// A field that is absent from the buffer keeps whatever value it held before the call.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(USERID, ref UserID);
            Get(TRANSTYPE, ref TransactionType);
            Get(CLIENTCHANGEID, ref ClientChangeID);
            Get(SOURCEORDERID, ref SourceOrderID);
            Get(DESTINATIONTRADERID, ref DestinationTraderID);
            Get(COMMISSION, ref Commission);
            Get(COMMISSIONTYPE, ref CommissionType);
            Get(CHANGECUSTOMERID, ref ChangeCustomerID);
            Get(SOURCEACCOUNT, ref SourceAccount);
            Get(SIDE, ref Side);
            Get(TOTALSHARES, ref TotalShares);
            Get(SYMBOL, ref Symbol);
            Get(AVERAGEPRICE, ref AveragePrice);
            Get(ERRORMESSAGE, ref ErrorMessage);
        }

        /// <summary>
        /// Resets every property so a reused instance starts empty.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            UserID.Clear();
            TransactionType.Clear();
            ClientChangeID.Clear();
            SourceOrderID.Clear();
            DestinationTraderID.Clear();
            Commission.Clear();
            CommissionType.Clear();
            ChangeCustomerID.Clear();
            SourceAccount.Clear();
            Side.Clear();
            TotalShares.Clear();
            Symbol.Clear();
            AveragePrice.Clear();
            ErrorMessage.Clear();
        }

        /// <summary>
        /// Short log form: type, user, transaction type and error text joined by |.
        /// </summary>
        public override string ToString()
        {
            string rstr = Type + "|" + UserID + "|" + TransactionType + "|" + (string)ErrorMessage;
            return rstr;
        }
    }
}
