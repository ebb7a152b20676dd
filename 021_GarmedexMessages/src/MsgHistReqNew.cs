/*
 * A historical request that adds nothing of its own except reporting CS_MESSAGE.REQUEST_BAR in
 * every server mode.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgHistReqNew : MsgHistRequest
    {
        static MsgHistReqNew() { SetFieldIndex(typeof(MsgHistReqNew)); }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.REQUEST_BAR; } }

        public MsgHistReqNew() { }
    }
}
