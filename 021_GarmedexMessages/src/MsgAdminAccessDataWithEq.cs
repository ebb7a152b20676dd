/*
 * Carries a list of admin records, each with branch, login, account, trader ID, opening equity,
 * trader name and a trade permission flag. In the indexed form, Serialize packs AdminData into the
 * BinData blob as 92-byte items with the equity as a double and sets Count. The two-argument
 * Deserialize unpacks the blob the same way. The fixed layout writes a count followed by 88-byte
 * items with the equity narrowed to a float. Both Deserialize methods check the count against the
 * bytes available before reading and append the decoded records to AdminData.
 */
namespace Garmedex.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class MsgAdminAccessDataWithEq : MsgUserBase
    {
        /// <summary>
        /// 92 is 4 branch + 20 login + 20 account + 4 trader ID + 8 double equity + 32 name + 4
        /// flag; the old size of 88 stores the equity as a 4-byte float.
        /// </summary>
        private const int ADMIN_ITEM_SIZE = 92;
        private const int OLD_ADMIN_ITEM_SIZE = 88;
        protected static readonly int COUNT;
        protected static readonly int BINDATA;
        public Property<int> Count;
        public BinaryProperty BinData;

        public struct AdminItem
        {
            public string Branch;
            public string Login;
            public string Account;
            public int TraderID;
            public double OpeningEq;
            public string TraderName;
            public int AllowTrade;

            public AdminItem(string branch, string login, string account, int traderid, double openingeq, string name, int allowtrade)
            {
                Branch = branch;
                Login = login;
                Account = account;
                TraderID = traderid;
                OpeningEq = openingeq;
                TraderName = name;
                AllowTrade = allowtrade;
            }

            public AdminItem(byte[] buff, int offset, bool newformat)
            {
                Branch = get(buff, offset, 4);
                Login = get(buff, offset + 4, 20);
                Account = get(buff, offset + 24, 20);
                TraderID = BitConverter.ToInt32(buff, offset + 44);
                // newformat picks the item layout. True reads the equity as a double at +48, with
                // the name at +56 and the flag at +88. False reads a float at +48, with the name
                // at +52 and the flag at +84.
                if (newformat)
                {
                    OpeningEq = BitConverter.ToDouble(buff, offset + 48);
                    TraderName = get(buff, offset + 56, 32);
                    AllowTrade = BitConverter.ToInt32(buff, offset + 88);
                }
                else
                {
                    OpeningEq = BitConverter.ToSingle(buff, offset + 48);
                    TraderName = get(buff, offset + 52, 32);
                    AllowTrade = BitConverter.ToInt32(buff, offset + 84);
                }
            }

            public override string ToString() { return Branch + "|" + Login + "|" + Account + "|" + TraderName + "|" + AllowTrade; }
            /// <summary>
            /// Equality and the hash use only TraderID, so list operations such as Contains treat
            /// two items with the same trader as equal even when their other fields differ.
            /// </summary>
            public override bool Equals(object obj) { return ((AdminItem)obj).TraderID == TraderID; }
            public override int GetHashCode() { return TraderID; }

            /// <summary>
            /// Reads at most length bytes as one character each and stops at the first zero byte,
            /// so a field that fills its whole width has no terminator and a field starting with
            /// zero gives an empty string.
            /// </summary>
            private static string get(IList<byte> buff, int offset, int length)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < length; i++)
                {
                    if (buff[offset + i] <= 0) break;
                    sb.Append((char)buff[offset + i]);
                }
                return sb.ToString();
            }
        }

        public List<AdminItem> AdminData { get; private set; }

        static MsgAdminAccessDataWithEq() { SetFieldIndex(typeof(MsgAdminAccessDataWithEq)); }
        public MsgAdminAccessDataWithEq() : base() { AdminData = new List<AdminItem>(); }
        /// <summary>
        /// These constructors do not create AdminData; Clear and the Deserialize methods create it
        /// when it is missing.
        /// </summary>
        public MsgAdminAccessDataWithEq(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgAdminAccessDataWithEq(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Clear()
        {
            base.Clear();
            Count.Clear();
            BinData.Clear();
            if (AdminData == null) AdminData = new List<AdminItem>();
            AdminData.Clear();
        }

        public override byte[] Serialize()
        {
            // Count is recomputed from the list so the serialized count matches the blob; a null
            // list gives 0 items and an empty blob.
            Count = AdminData == null ? 0 : AdminData.Count;
            BinData = new byte[(int)Count * ADMIN_ITEM_SIZE];
            for (int i = 0; i < Count; i++)
            {
                int offset = i * ADMIN_ITEM_SIZE;
                if (AdminData != null)
                {
                    AdminItem admin = AdminData[i];
                    // The += chain places fields at 0, 4, 24, 44, 48, 56 and 88 within each item,
                    // matching the newformat reader; three items, for example, fill 276 bytes.
                    OldSetString(BinData, admin.Branch, offset, 4);
                    OldSetString(BinData, admin.Login, offset += 4, 20);
                    OldSetString(BinData, admin.Account, offset += 20, 20);
                    OldSetInt(BinData, admin.TraderID, offset += 20);
                    OldSetDouble(BinData, admin.OpeningEq, offset += 4);
                    OldSetString(BinData, admin.TraderName, offset += 8, 32);
                    OldSetInt(BinData, admin.AllowTrade, offset += 32);
                }
            }
            base.Serialize();
            Set(COUNT, Count);
            Set(BINDATA, BinData);
            return Data;
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(COUNT, ref Count);
            Get(BINDATA, ref BinData);
            // Integer division bounds the count by whole items: a 200-byte blob allows at most 2
            // items, so a count of 3 throws before any item is read.
            if ((int)Count < 0 || (int)Count > BinData.Size() / ADMIN_ITEM_SIZE)
                throw new ArgumentOutOfRangeException("buffer", "Admin item count exceeds the admin data length.");
            if (AdminData == null) AdminData = new List<AdminItem>();
            for (int i = 0; i < Count; i++)
            {
                AdminData.Add(new AdminItem(BinData, i * ADMIN_ITEM_SIZE, true));
            }
        }
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int offset = index + base.OldSize(vTable);
            int count = BitConverter.ToInt32(buff, offset);
            // The bound and the copy use Data, with item bytes starting just past the 4-byte
            // count; 200 bytes after the count allow at most 2 of the 88-byte items.
            if (count < 0 || count > (Data.Length - offset - 4) / OLD_ADMIN_ITEM_SIZE)
                throw new ArgumentOutOfRangeException("buff", "Admin item count exceeds the message length.");
            Count = count;
            BinData = new byte[(int)Count * OLD_ADMIN_ITEM_SIZE];
            Array.Copy(Data, offset + 4, BinData, 0, BinData.Size());
            if (AdminData == null) AdminData = new List<AdminItem>();
            for (int i = 0; i < Count; i++)
            {
                AdminData.Add(new AdminItem(BinData, i * OLD_ADMIN_ITEM_SIZE, false));
            }
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] data = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            Count = AdminData == null ? 0 : AdminData.Count;
            Array.Copy(BitConverter.GetBytes((int)Count), 0, data, offset, 4);
            offset += 4;
            if (AdminData != null)
            {
                foreach (AdminItem admin in AdminData)
                {
                    OldSetString(data, admin.Branch, offset, 4);
                    OldSetString(data, admin.Login, offset + 4, 20);
                    OldSetString(data, admin.Account, offset + 24, 20);
                    OldSetInt(data, admin.TraderID, offset + 44);
                    // The equity is narrowed to a float to fit the 88-byte layout, so values
                    // beyond float precision are rounded.
                    OldSetFloat(data, (float)admin.OpeningEq, offset + 48);
                    OldSetString(data, admin.TraderName, offset + 52, 32);
                    OldSetInt(data, admin.AllowTrade, offset + 84);
                    offset += OLD_ADMIN_ITEM_SIZE;
                }
            }
            return data;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.ADMIN_ACCESS_DATA_WITH_EQ; } }

        /// <summary>
        /// Reserves a 4-byte count plus room for twenty 88-byte items, 1764 bytes, however many
        /// items are held.
        /// </summary>
        protected override int OldSize(bool vTable) { return base.OldSize(vTable) + 4 + 20 * 88; }
    }
}
