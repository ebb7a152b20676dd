/*
 * Thrown when a message header declares a zero size.
 */
using System;

namespace Garmedex.Messages
{
    public class MessageParseException : Exception
    {
        public MessageParseException(string message)
            : base(message)
        {
        }
    }
}
