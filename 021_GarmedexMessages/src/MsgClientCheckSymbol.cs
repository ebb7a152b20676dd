/*
 * Carries a single boolean flag as a BW_CLIENT_CHECK_SYMBOL message, stored as a 4-byte int of 1
 * or 0.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgClientCheckSymbol : Message
    {
        protected static readonly int CHECKSYMBOL;
        static MsgClientCheckSymbol()
        {
            Message.SetFieldIndex(typeof(MsgClientCheckSymbol));
        }

        public Property<bool> CheckSymbol;

        public MsgClientCheckSymbol()
        {
        }

        /// <summary>
        /// The base constructor chooses the layout. Only the current-layout Deserialize is
        /// overridden, so an old-layout buffer leaves CheckSymbol unread.
        /// </summary>
        public MsgClientCheckSymbol(byte[] data, int index)
            : base(data, index) {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(CHECKSYMBOL, ref CheckSymbol);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(CHECKSYMBOL, CheckSymbol);
            return Data;
        }

        /// <summary>
        /// Returns an empty string rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        public override void Clear()
        {
            base.Clear();
            CheckSymbol.Clear();
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.BW_CLIENT_CHECK_SYMBOL; } }
    }
}
