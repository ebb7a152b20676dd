/*
 * Carries one ACCOUNT_STATUS value after the inherited user fields, both in the indexed form
 * through Get and Set and in the fixed layout, where it takes a single 4-byte int right after the
 * parent's block.
 */
namespace Garmedex.Messages
{
    using System;
    using Types;

    public class MsgAccountStatus : MsgUserBase
    {
        protected static readonly int ACCOUNTSTATUS;
        public Property<ACCOUNT_STATUS> AccountStatus;

        static MsgAccountStatus() { SetFieldIndex(typeof(MsgAccountStatus)); }
        public MsgAccountStatus() : base() { }
        public MsgAccountStatus(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgAccountStatus(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(ACCOUNTSTATUS, ref AccountStatus);
        }
        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            // The enum is read as its underlying int, so any int on the wire becomes an
            // ACCOUNT_STATUS value even if no member defines it.
            AccountStatus = (ACCOUNT_STATUS)BitConverter.ToInt32(buff, offset);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(ACCOUNTSTATUS, AccountStatus);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] data = base.ToByteArray(vTable);

            int offset = base.OldSize(vTable);
            // Written as the raw int of Value so the fixed-layout read can cast it straight back.
            OldSetInt(data, (int)AccountStatus.Value, offset);

            return data;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.ACCOUNT_STATUS; } }

        public override void Clear()
        {
            base.Clear();
            AccountStatus.Clear();
        }

        /// <summary>
        /// Four bytes for the enum stored as an int.
        /// </summary>
        protected override int OldSize(bool vTable) { return base.OldSize(vTable) + 4; }
    }
}
