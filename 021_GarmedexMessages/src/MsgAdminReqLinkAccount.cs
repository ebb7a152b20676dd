/*
 * Carries a request to link or unlink a trader ID, with flags for sending trade data and for
 * linking all. The indexed form carries all four values. The fixed layout stores LinkTraderID,
 * SendTradeData and Link as three 4-byte ints after the parent's block, and LinkAll travels only
 * in the indexed form.
 */
namespace Garmedex.Messages
{
    using System;

    public class MsgAdminReqLinkAccount : MsgUserBase
    {
        protected static readonly int LINKTRADERID;
        protected static readonly int SENDTRADEDATA;
        protected static readonly int LINK;
        protected static readonly int LINKALL;

        public Property<int> LinkTraderID;
        public Property<bool> SendTradeData;
        public Property<bool> Link;
        public Property<bool> LinkAll;

        static MsgAdminReqLinkAccount() { SetFieldIndex(typeof(MsgAdminReqLinkAccount)); }
        public MsgAdminReqLinkAccount() : base() { }
        public MsgAdminReqLinkAccount(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgAdminReqLinkAccount(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(LINKTRADERID, ref LinkTraderID);
            Get(SENDTRADEDATA, ref SendTradeData);
            Get(LINK, ref Link);
            Get(LINKALL, ref LinkAll);
        }
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            // base.OldSize gives the parent's end; the overridden OldSize would include these 12
            // bytes and skip them.
            int offset = index + base.OldSize(vTable);
            LinkTraderID = BitConverter.ToInt32(buff, offset);
            // A flag is true only when its int is positive, so 0 and negative values both read as
            // false; the writer stores 1 or 0.
            SendTradeData = BitConverter.ToInt32(buff, offset += 4) > 0;
            Link = BitConverter.ToInt32(buff, offset += 4) > 0;
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(LINKTRADERID, LinkTraderID);
            Set(SENDTRADEDATA, SendTradeData);
            Set(LINK, Link);
            Set(LINKALL, LinkAll);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] data = base.ToByteArray(vTable);

            int offset = base.OldSize(vTable);
            OldSetInt(data, LinkTraderID, offset);
            OldSetInt(data, SendTradeData ? 1 : 0, offset += 4);
            OldSetInt(data, Link ? 1 : 0, offset += 4);

            return data;
        }


        public override CS_MESSAGE Type { get { return CS_MESSAGE.ADMIN_REQUEST_LINK_ACCOUNT; } }

        public override void Clear()
        {
            base.Clear();
            LinkTraderID.Clear();
            SendTradeData.Clear();
            Link.Clear();
            LinkAll.Clear();
        }

        /// <summary>
        /// Prints Link when SendTradeData is set and Risk otherwise, followed by the linked trader
        /// ID.
        /// </summary>
        public override string ToString() { return "LINK_REQ|" + UserID + "|" + (SendTradeData ? "Link|" : "Risk|") + LinkTraderID; }

        /// <summary>
        /// Twelve bytes: the trader ID and the two flags, each as an int.
        /// </summary>
        protected override int OldSize(bool vTable) { return base.OldSize(vTable) + 4 * 3; }
    }
}
