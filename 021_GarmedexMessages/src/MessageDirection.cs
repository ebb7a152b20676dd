/*
 * Tags the direction a message travels; the default value, zero, is Static.
 */
using Garmedex.Messages.Extensions;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public enum MessageDirection
    {
        Static,
        FromClient,
        ToClient,
        FromServer,
        ToServer
    }
}
