/*
 * Adds user, smart, order and account IDs, the application ID and seven fixed-width text fields to
 * what MsgFeedSymbolBase carries. Each override calls the parent first and then handles these
 * fields. Subclasses place their own fixed-layout fields after this class's 156-byte block.
 * Populate copies three of the IDs into a DataRow.
 */
namespace Garmedex.Messages
{
    using System;
    using System.Data;
    using Types;

    public abstract class MsgUserBase : MsgFeedSymbolBase
    {
        /// <summary>
        /// These index keys are static on MsgUserBase, so every subclass shares one copy; this
        /// class has no static constructor of its own.
        /// </summary>
        protected static readonly int USERID;
        protected static readonly int SMARTID;
        protected static readonly int ORDERID;
        protected static readonly int ACCOUNTID;
        protected static readonly int APPLICATIONID;
        protected static readonly int BASKETID;
        protected static readonly int WAVEID;
        protected static readonly int SERVERID;
        protected static readonly int ENTITYNAME;
        protected static readonly int CUSTCODE;
        protected static readonly int INSTRUCTIONS;
        protected static readonly int RESERVED;
        public Property<int> UserID;
        public Property<int> SmartID;
        public Property<int> OrderID;
        public Property<int> AccountID;
        public Property<APPL_ID> ApplicationID;
        public StringProperty BasketID;
        public StringProperty WaveID;
        public StringProperty ServerID;
        public StringProperty EntityName;
        public StringProperty CustCode;
        public StringProperty Instructions;
        public StringProperty Reserved;

        protected MsgUserBase() : base() { }
        protected MsgUserBase(byte[] buffer, int offset) : base(buffer, offset) { }
        protected MsgUserBase(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        /// <summary>
        /// The last decimal digit of OrderID marks simulation: 1234 gives true and 1235 false. C#
        /// remainders keep the dividend's sign, so a negative ID never counts as simulated.
        /// </summary>
        public virtual bool IsSimulation { get { return OrderID % 10 == 4; } }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(USERID, ref UserID);
            Get(SMARTID, ref SmartID);
            Get(ORDERID, ref OrderID);
            Get(ACCOUNTID, ref AccountID);
            Get(APPLICATIONID, ref ApplicationID);
            Get(BASKETID, ref BasketID);
            Get(WAVEID, ref WaveID);
            Get(SERVERID, ref ServerID);
            Get(ENTITYNAME, ref EntityName);
            Get(CUSTCODE, ref CustCode);
            Get(INSTRUCTIONS, ref Instructions);
            Get(RESERVED, ref Reserved);
        }
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            // Offsets from the parent's end are five ints at +0 to +16, then strings of 21, 19,
            // 16, 32, 16, 16 and 16 bytes at +20, +41, +60, +76, +108, +124 and +140. base.OldSize
            // is used because the overridden OldSize would include these 156 bytes.
            int offset = index + base.OldSize(vTable);
            UserID = BitConverter.ToInt32(buff, offset);
            SmartID = BitConverter.ToInt32(buff, offset += 4);
            OrderID = BitConverter.ToInt32(buff, offset += 4);
            AccountID = BitConverter.ToInt32(buff, offset += 4);
            ApplicationID = (APPL_ID)BitConverter.ToInt32(buff, offset += 4);
            BasketID = OldGetString(buff, offset += 4, 21);
            WaveID = OldGetString(buff, offset += 21, 19);
            ServerID = OldGetString(buff, offset += 19, 16);
            EntityName = OldGetString(buff, offset += 16, 32);
            CustCode = OldGetString(buff, offset += 32, 16);
            Instructions = OldGetString(buff, offset += 16, 16);
            Reserved = OldGetString(buff, offset += 16, 16);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(USERID, UserID);
            Set(SMARTID, SmartID);
            Set(ORDERID, OrderID);
            Set(ACCOUNTID, AccountID);
            Set(APPLICATIONID, ApplicationID);
            Set(BASKETID, BasketID);
            Set(WAVEID, WaveID);
            Set(SERVERID, ServerID);
            Set(ENTITYNAME, EntityName);
            Set(CUSTCODE, CustCode);
            Set(INSTRUCTIONS, Instructions);
            Set(RESERVED, Reserved);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] data = base.ToByteArray(vTable);

            // No index here because data is the array the base returned; the += chain produces the
            // same offsets as the read.
            int offset = base.OldSize(vTable);
            OldSetInt(data, UserID, offset);
            OldSetInt(data, SmartID, offset += 4);
            OldSetInt(data, OrderID, offset += 4);
            OldSetInt(data, AccountID, offset += 4);
            // The enum is written as its int value so it round-trips through the (APPL_ID) cast in
            // the fixed-layout read.
            OldSetInt(data, (int)ApplicationID.Value, offset += 4);
            OldSetString(data, BasketID, offset += 4, 21);
            OldSetString(data, WaveID, offset += 21, 19);
            OldSetString(data, ServerID, offset += 19, 16);
            OldSetString(data, EntityName, offset += 16, 32);
            OldSetString(data, CustCode, offset += 32, 16);
            OldSetString(data, Instructions, offset += 16, 16);
            OldSetString(data, Reserved, offset += 16, 16);

            return data;
        }

        /// <summary>
        /// NONE is the default kind; MsgAccount, MsgAccountStatus and the other user messages
        /// override it with their own.
        /// </summary>
        public override CS_MESSAGE Type { get { return CS_MESSAGE.NONE; } }

        public override void Clear()
        {
            base.Clear();

            UserID.Clear();
            SmartID.Clear();
            OrderID.Clear();
            AccountID.Clear();
            ApplicationID.Clear();
            BasketID.Clear();
            WaveID.Clear();
            ServerID.Clear();
            EntityName.Clear();
            CustCode.Clear();
            Instructions.Clear();
            Reserved.Clear();
        }

        public override void Populate(DataRow row)
        {
            base.Populate(row);

            // A column is set only when its property reports a nonzero Size, so an absent value
            // leaves the row untouched; the row must define these columns or the DataRow indexer
            // throws.
            if (UserID.Size() > 0) row["UserID"] = UserID.Value;
            if (OrderID.Size() > 0) row["OrderID"] = OrderID.Value;
            if (AccountID.Size() > 0) row["AccountID"] = AccountID.Value;
        }

        /// <summary>
        /// 156 is five 4-byte ints plus 136 bytes of text fields.
        /// </summary>
        protected override int OldSize(bool vTable) { return base.OldSize(vTable) + 156; }
    }
}
