/*
 * Carries an allocation request or report: sender, transaction stage, counts, source account,
 * side, shares, symbol, average price, error text, and the orders and targets it covers. OrderIDs
 * and AllocTargets are the working lists. Serialize first packs them into the AllocationData blob
 * and sets both counts. The two-argument Deserialize loads the indexed fields and then reads the
 * blob back into the lists. The class derives straight from Message, and both fixed-layout entry
 * points delegate to the indexed form, so vTable is ignored.
 */
namespace Garmedex.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Types;

    public class MsgAllocation : Message
    {
        /// <summary>
        /// Per-target bytes: TraderID 4, Qty 4, Average 8, Commission 8 and CommType as a 4-byte
        /// int.
        /// </summary>
        private const int SIZE_OF_ALLOC_TARGET = 28;
        protected static readonly int USERID;
        protected static readonly int TRANSTYPE;
        protected static readonly int CLIENTALLOCID;
        protected static readonly int ORDERCOUNT;
        protected static readonly int TARGETCOUNT;
        protected static readonly int ALLOCID;
        protected static readonly int SOURCEACCOUNT;
        protected static readonly int SIDE;
        protected static readonly int TOTALSHARES;
        protected static readonly int SYMBOL;
        protected static readonly int AVERAGE;
        protected static readonly int ERRORMESSAGE;
        protected static readonly int ALLOCATIONDATA;

        /// <summary>
        /// TransactionType holds these values 0 to 6 for ToString to name; a value outside that
        /// range prints as its number.
        /// </summary>
        public enum AllocTransType
        {
            NewRequest,
            ReportSuccess,
            ReportError,
            BreakRequest,
            BreakSuccess,
            BreakError,
            RequestHistory
        }


        public Property<int> UserID;
        public Property<int> TransactionType;
        public Property<int> ClientAllocID;
        public Property<int> OrderCount;
        public Property<int> TargetCount;
        public Property<int> AllocationID;
        public StringProperty SourceAccount;
        public Property<OrderSide> Side;
        public Property<int> TotalShares;
        public StringProperty Symbol;
        public Property<double> AveragePrice;
        public StringProperty ErrorMessage;
        public BinaryProperty AllocationData;

        public List<int> OrderIDs { get; private set; }
        public List<AllocationTarget> AllocTargets { get; private set; }

        static MsgAllocation() { SetFieldIndex(typeof(MsgAllocation)); }

        public MsgAllocation() : base()
        {
            OrderIDs = new List<int>();
            AllocTargets = new List<AllocationTarget>();
        }

        public void AddOrder(int orderid) { if (!OrderIDs.Contains(orderid)) OrderIDs.Add(orderid); }
        /// <summary>
        /// Contains uses the overridden Equals, which compares TraderID only, so a second target
        /// for the same trader is ignored even with a different quantity or price.
        /// </summary>
        public void AddTarget(AllocationTarget target) { if (!AllocTargets.Contains(target)) AllocTargets.Add(target); }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.ALLOCATION; } }

        /// <summary>
        /// Empties the two lists as well as the properties, so a later Deserialize starts from
        /// empty lists.
        /// </summary>
        public override void Clear()
        {
            UserID.Clear();
            TransactionType.Clear();
            ClientAllocID.Clear();
            OrderCount.Clear();
            TargetCount.Clear();
            AllocationID.Clear();
            SourceAccount.Clear();
            Side.Clear();
            TotalShares.Clear();
            Symbol.Clear();
            AveragePrice.Clear();
            ErrorMessage.Clear();
            AllocationData.Clear();

            AllocTargets.Clear();
            OrderIDs.Clear();
        }

        public override byte[] Serialize()
        {
            // Must run before the Set calls so OrderCount, TargetCount and AllocationData reflect
            // the current lists.
            preserialize();
            base.Serialize();
            Set(USERID, UserID);
            Set(TRANSTYPE, TransactionType);
            Set(CLIENTALLOCID, ClientAllocID);
            Set(ORDERCOUNT, OrderCount);
            Set(TARGETCOUNT, TargetCount);
            Set(ALLOCID, AllocationID);
            Set(SOURCEACCOUNT, SourceAccount);
            Set(SIDE, Side);
            Set(TOTALSHARES, TotalShares);
            Set(SYMBOL, Symbol);
            Set(AVERAGE, AveragePrice);
            Set(ERRORMESSAGE, ErrorMessage);
            Set(ALLOCATIONDATA, AllocationData);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable) { return Serialize(); }
        public override void Deserialize(byte[] buffer, int index, bool vTable) { Deserialize(buffer, index); }
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(USERID, ref UserID);
            Get(TRANSTYPE, ref TransactionType);
            Get(CLIENTALLOCID, ref ClientAllocID);
            Get(ORDERCOUNT, ref OrderCount);
            Get(TARGETCOUNT, ref TargetCount);
            Get(ALLOCID, ref AllocationID);
            Get(SOURCEACCOUNT, ref SourceAccount);
            Get(SIDE, ref Side);
            Get(TOTALSHARES, ref TotalShares);
            Get(SYMBOL, ref Symbol);
            Get(AVERAGE, ref AveragePrice);
            Get(ERRORMESSAGE, ref ErrorMessage);
            Get(ALLOCATIONDATA, ref AllocationData);
            deserialize();
        }

        /// <summary>
        /// TransactionType is cast to AllocTransType for display, so 3 shows as BreakRequest.
        /// </summary>
        public override string ToString() { return Type + "|" + AllocationID + "|" + (AllocTransType)TransactionType.Value; }
        /// <summary>
        /// Two allocations are equal when their AllocationID matches, and the hash is that ID too.
        /// </summary>
        public override bool Equals(object obj) { return (int)((MsgAllocation)obj).AllocationID == (int)AllocationID; }
        public override int GetHashCode() { return AllocationID; }

        /// <summary>
        /// Counts come from the lists, with a null list treated as empty, and the blob is
        /// reallocated at exactly the needed size on every call.
        /// </summary>
        private void preserialize()
        {
            OrderCount = OrderIDs == null ? 0 : OrderIDs.Count;
            TargetCount = AllocTargets == null ? 0 : AllocTargets.Count;
            // Orders come first as 4-byte ints, then targets: 2 orders and 3 targets give 8 + 84 =
            // 92 bytes, with the first target at offset 8.
            AllocationData = new byte[(int)OrderCount * 4 + (int)TargetCount * SIZE_OF_ALLOC_TARGET];
            for (int i = 0; i < OrderCount; i++)
            {
                if (OrderIDs != null) Array.Copy(BitConverter.GetBytes(OrderIDs[i]), 0, AllocationData, i * 4, 4);
            }
            for (int i = 0; i < TargetCount; i++)
            {
                int offset = (int)OrderCount * 4 + i * SIZE_OF_ALLOC_TARGET;
                if (AllocTargets != null)
                {
                    AllocationTarget target = AllocTargets[i];
                    Array.Copy(BitConverter.GetBytes(target.TraderID), 0, AllocationData, offset, 4);
                    Array.Copy(BitConverter.GetBytes(target.Qty), 0, AllocationData, offset + 4, 4);
                    Array.Copy(BitConverter.GetBytes(target.Average), 0, AllocationData, offset + 8, 8);
                    Array.Copy(BitConverter.GetBytes(target.Commission), 0, AllocationData, offset + 16, 8);
                    Array.Copy(BitConverter.GetBytes((int)target.CommType), 0, AllocationData, offset + 24, 4);
                }
            }
        }

        private void deserialize()
        {
            int orderCount = OrderCount;
            int targetCount = TargetCount;
            // The sizes are summed as long so large counts cannot wrap: 100,000,000 targets times
            // 28 exceeds int range but still compares correctly against the blob size, and
            // negative counts are rejected too.
            if (orderCount < 0 || targetCount < 0 ||
                (long)orderCount * 4 + (long)targetCount * SIZE_OF_ALLOC_TARGET > AllocationData.Size())
                throw new ArgumentOutOfRangeException("buffer", "Allocation counts exceed the allocation data length.");
            // Decoded entries are appended to the existing lists.
            for (int i = 0; i < OrderCount; i++)
            {
                OrderIDs.Add(BitConverter.ToInt32(AllocationData, i * 4));
            }
            for (int i = 0; i < TargetCount; i++)
            {
                int offset = (int)OrderCount * 4 + i * SIZE_OF_ALLOC_TARGET;
                AllocTargets.Add(new AllocationTarget(AllocationData, offset));
            }
        }

        public struct AllocationTarget
        {
            public int TraderID;
            public int Qty;
            public double Average;
            public double Commission;
            public CommissionType CommType;
            /// <summary>
            /// Mirrors the offsets preserialize uses, so a change to either layout must be made in
            /// both places and in SIZE_OF_ALLOC_TARGET.
            /// </summary>
            public AllocationTarget(byte[] buff, int offset)
            {
                TraderID = BitConverter.ToInt32(buff, offset);
                Qty = BitConverter.ToInt32(buff, offset +4);
                Average = BitConverter.ToDouble(buff, offset +8);
                Commission = BitConverter.ToDouble(buff, offset + 16);
                CommType = (CommissionType)BitConverter.ToInt32(buff, offset + 24);
            }
            public override bool Equals(object obj) { return ((AllocationTarget)obj).TraderID == TraderID; }
            public override int GetHashCode() { return TraderID.GetHashCode(); }
        }
    }
}
