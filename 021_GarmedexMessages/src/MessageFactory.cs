/*
 * Turns raw byte buffers into typed Message objects. A static constructor scans the assembly once
 * for concrete Message subclasses and fills a table indexed by message type number. Parse reads
 * the header, checks the declared size against the bytes available, picks the class from that
 * table or falls back to MsgUnknown, and lets the message deserialize itself in the new or old
 * layout. Instances come from ObjectPool when one is set and from Activator otherwise, and Release
 * hands them back to that pool.
 */
using System;
using System.Reflection;
using ComponentAce.Compression.Libs.zlib;

namespace Garmedex.Messages
{
    public class MessageFactory : IMessageFactory
    {
        private static readonly Type[] s_arrTypes;

        #region static blocks

        /// <summary>
        /// static constructor to initialize message type lookup table
        /// </summary>
        static MessageFactory()
        {
            IsHistoricalDataServer = "".StartsWith("HistoricalDataServer");
            s_arrTypes = new Type[Message.MAX_MSG_TYPE];

            foreach (Type type in Assembly.GetAssembly(typeof(Message)).GetTypes())
            {
                if (type.IsSubclassOf(typeof(Message)) && !type.IsAbstract)
                {
                    // Each concrete subclass needs a public parameterless constructor, because one
                    // instance is built just to read its Type; a Type outside the table's range
                    // fails the type initializer with an index error.
                    Message msg = (Message)Activator.CreateInstance(type);
                    s_arrTypes[(int)msg.Type] = type;
                    // Each class is registered twice: one whose Type is 1026 is found under 1026
                    // and under 26, and when two classes land on one slot the later one scanned
                    // wins.
                    s_arrTypes[(int)msg.Type - 1000] = type;	// Supporting old message IDs
                }
            }
        }
        #endregion

        public static IObjectPool ObjectPool
        {
            get;
            set;
        }

        public static bool UsingObjectPool
        {
            get
            {
                return ObjectPool != null;
            }
        }

        /// <summary>
        /// Provides a hook to compile message type information for Historical Market Data Server
        /// </summary>
        internal static bool IsHistoricalDataServer
        {
            get;
            private set;
        }

        #region IMessageFactory Members

        public Message Create(Type type)
        {
            return !type.IsAbstract && type.IsSubclassOf(typeof(Message)) ? create(type) : null;
        }

        public Message Parse(byte[] buff)
        {
            return Parse(buff, 0, buff.Length);
        }

        public Message Parse(byte[] buffer, int offset, int length)
        {
            Message msg = null;
            // Bytes 4 to 7 hold the total size and bytes 8 to 11 the type number, both as Int32 in
            // machine byte order; 12 bytes or fewer yield null.
            if (length > 12)
            {
                int iType = BitConverter.ToInt32(buffer, offset + 8);
                // If the declared size exceeds length, null is returned, e.g. 40 available bytes
                // with a header size of 48.
                if (size(buffer, offset) <= length)
                {
                    msg = create(type(iType));
                    // Unknown types are not deserialized and only record the declared size for
                    // IncomingMessageLength; numbers above 1000 use the new layout, lower ones the
                    // old fixed-offset layout with vTable true.
                    if (msg.Type == CS_MESSAGE.NONE)
                        ((MsgUnknown)msg).SetLength(size(buffer, offset));
                    else if (iType > 1000) //new format
                        msg.Deserialize(buffer, offset);
                    else //old format
                        msg.Deserialize(buffer, offset, true);
                }
            }
            return msg;
        }

        public void Release(Message msg)
        {
            // Without a pool, Release does nothing and the message is left to the garbage
            // collector.
            if (UsingObjectPool)
                ObjectPool.Release(msg);
        }

        #endregion

        #region helper functions

        private static Message create(Type type)
        {
            return UsingObjectPool ? (Message)ObjectPool.Get(type) : (Message)Activator.CreateInstance(type);
        }

        #endregion

        /// <summary>
        /// Gets the message size from the buffer
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <param name="offset">starting offset within the buffer</param>
        /// <returns>message size</returns>
        private static int size(byte[] buffer, int offset)
        {
            // Fewer than 12 bytes after offset returns int.MaxValue, which fails Parse's size
            // check for any smaller length.
            if (buffer.Length - offset >= 12)
            {
                int size = BitConverter.ToInt32(buffer, offset + 4);
                // A zero size throws here, so Parse passes MessageParseException on to its caller.
                if (size == 0)
                    throw new MessageParseException("Invalid Message: mesage size equals zero.");
                else
                    return size;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Gets the message class for the message type
        /// </summary>
        /// <param name="intval">message type</param>
        /// <returns>message class</returns>
        private static Type type(int intval)
        {
            // Zero, negative or out-of-range numbers and empty slots all fall back to MsgUnknown.
            return (intval > 0 && intval < s_arrTypes.Length && s_arrTypes[intval] != null) ? s_arrTypes[intval] : typeof(MsgUnknown);
        }

        public class MsgUnknown : Message
        {
            private int m_iLength;

            public override CS_MESSAGE Type { get { return CS_MESSAGE.NONE; } }

            public override void Clear() { }

            public override int IncomingMessageLength
            {
                get
                {
                    return m_iLength;
                }
            }

            public void SetLength(int length)
            {
                m_iLength = length;
            }
        }
    }
}
