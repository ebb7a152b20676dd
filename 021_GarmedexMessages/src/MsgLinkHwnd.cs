/*
 * Ties a symbol and a link id to a window id as a BW_CLIENT_LINK_HWND message, using the current
 * layout.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgLinkHwnd : Message
    {
        protected static readonly int SYMBOL;
        protected static readonly int LINKID;
        protected static readonly int BW_WINDOW_ID;
        static MsgLinkHwnd()
        {
            Message.SetFieldIndex(typeof(MsgLinkHwnd));
        }

        public StringProperty Symbol;
        public Property<LINK_ID> LinkID;
        public Property<int> WindowID;

        public MsgLinkHwnd()
        {
        }

        public MsgLinkHwnd(byte[] data, int index)
            : base(data, index) {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(SYMBOL, ref Symbol);
            // LinkID has no dedicated overload, so it goes through the generic Get and is read as
            // a 4-byte int.
            Get(LINKID, ref LinkID);
            Get(BW_WINDOW_ID, ref WindowID);

        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(SYMBOL, Symbol);
            Set(LINKID, LinkID);
            Set(BW_WINDOW_ID, WindowID);

            return Data;
        }

        /// <summary>
        /// Returns an empty string rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// Only Symbol is reset; LinkID and WindowID keep their values on a reused instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Symbol.Clear();
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.BW_CLIENT_LINK_HWND; } }
    }
}
