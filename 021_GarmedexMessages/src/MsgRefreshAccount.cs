/*
 * Carries a target account id, a requestor id and a reason string as a REFRESH_ACCOUNT message.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgRefreshAccount : Message
    {
        protected static readonly int TARGETACCOUNT;
        protected static readonly int REQUESTOR;
        protected static readonly int REASON;
        static MsgRefreshAccount()
        {
            Message.SetFieldIndex(typeof(MsgRefreshAccount));
        }

        public Property<int> TargetAccount;
        public Property<int> Requestor;
        public StringProperty Reason;

        public MsgRefreshAccount()
            : base()
        {
        }

        /// <summary>
        /// The argument is the message start; the base constructor reads the type at offset 8 to
        /// choose the layout. Only the current-layout Deserialize is overridden.
        /// </summary>
        public MsgRefreshAccount(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(TARGETACCOUNT, ref TargetAccount);
            Get(REQUESTOR, ref Requestor);
            Get(REASON, ref Reason);
        }

        /// <summary>
        /// Set calls follow the index constants, so the data lies in index order, which length
        /// calculations on the read side depend on.
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(TARGETACCOUNT, TargetAccount);
            Set(REQUESTOR, Requestor);
            Set(REASON, Reason);

            return Data;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.REFRESH_ACCOUNT; } }

        public override void Clear()
        {
            base.Clear();
            TargetAccount.Clear();
            Requestor.Clear();
            Reason.Clear();
        }
    }
}
