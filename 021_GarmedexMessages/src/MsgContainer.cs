/*
 * Wraps a batch of other messages in one message. Header values such as user, account, count and
 * sequence sit in indexed slots. The inner messages travel as one concatenated byte block in
 * BinData, zlib-compressed when Compress is set. Serialize joins the inner messages' own
 * serialized bytes into that block before the base and slot writes. Deserialize reads the slots
 * and then splits the block back into messages with a single shared MessageFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garmedex.Types;

namespace Garmedex.Messages
{
    public class MsgContainer : Message
    {
        #region Fields

        protected static readonly int USERID;
        protected static readonly int MSGCOUNT;
        protected static readonly int REQUESTTYPE;
        protected static readonly int COMPRESS;
        protected static readonly int ACCOUNTID;
        protected static readonly int LASTSEQUENCE;
        protected static readonly int BINDATASIZE;
        protected static readonly int BINDATA;        
        
        #endregion

        public Property<int> UserID;
        public Property<int> MsgCount;
        public Property<RequestType> RequestType;
        public Property<bool> Compress;
        public Property<int> AccountID;
        public Property<int> LastSequence;
        public Property<int> BinDataSize;
        public BinaryProperty BinData;

        public LinkedList<Message> Messages;

        /// <summary>
        /// One factory shared by every container instance, used to turn each slice of the payload
        /// into a typed message.
        /// </summary>
        private static readonly MessageFactory s_oMsgFactory = new MessageFactory();

        static MsgContainer()
        {
            SetFieldIndex(typeof(MsgContainer));
        }
        
        public MsgContainer() { }
        
        public MsgContainer(byte[] buffer, int index) : base(buffer, index) { }

        public MsgContainer(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
          base.Deserialize(buffer, index);

          Get(USERID, ref UserID);
          Get(MSGCOUNT, ref MsgCount);
          Get(REQUESTTYPE, ref RequestType);
          Get(COMPRESS, ref Compress);
          Get(ACCOUNTID, ref AccountID);
          Get(LASTSEQUENCE, ref LastSequence);
          Get(BINDATASIZE, ref BinDataSize);
          Get(BINDATA, ref BinData);

          Messages = new LinkedList<Message>();

          byte[] payload = null;
          // Without BinData the payload stays null, and the loop below then ends before reading
          // anything, leaving Messages empty.
          if (BinData.Value != null)
          {
            if (Compress)
            {
              payload = Helpers.ZlibDecompress(BinData.Value, 0, BinData.Value.Length);
            }
            else
            {
              payload = BinData;
            }
          }

          int offset = 0;

          // Reads at most MsgCount entries and stops early at the first one that does not fit.
          // Each entry must leave at least 8 bytes, with its 32-bit length at bytes 4 to 7 in
          // machine byte order. For example, at offset 40 in a 100-byte payload, a length of 70
          // exceeds the 60 bytes left and ends the loop.
          for (int i = 0; i < MsgCount; i++)
          {
            if (payload == null || offset < 0 || payload.Length - offset < 8)
            {
              break;
            }

            int len = BitConverter.ToInt32(payload, offset + 4);
            if (len < 0 || len > payload.Length - offset)
            {
              break;
            }

            Message msg = s_oMsgFactory.Parse(payload, offset, len);
            // A null parse result is still appended before the loop stops, so the list can end in
            // a null entry.
            Messages.AddLast(msg);

            if (msg == null)
            {
              break;
            }

            // The offset advances by the length the parsed message reports, not by the header
            // length read above, so the two must agree for the next entry to line up.
            int consumed = msg.IncomingMessageLength;
            if (consumed <= 0 || consumed > payload.Length - offset)
            {
              break;
            }

            offset += consumed;
          }
        }

        /// <summary>
        /// The payload is rebuilt only when Messages holds entries; otherwise BinData and
        /// BinDataSize keep their existing values. MsgCount is not changed here, so it must be set
        /// to the number of non-null messages for Deserialize to read them all back.
        /// </summary>
        public override byte[] Serialize() 
        {
          if (Messages != null && Messages.Count > 0)
          {
            int sz = 0;
            List<byte[]> buffers = new List<byte[]>();

            foreach (byte[] buffer in Messages.Where(msg => msg != null).Select(msg => msg.Serialize()))
            {
              sz += buffer.Length;
              buffers.Add(buffer);
            }
            
            // For example, two messages of 30 and 50 bytes give an 80-byte block, with the second
            // copied in at offset 30.
            byte[] arr = new byte[sz];

            int offset = 0;
            foreach (byte[] ba in buffers)
            {
              Array.Copy(ba, 0, arr, offset, ba.Length);
              offset += ba.Length;
            }

            BinData = Compress ? (BinaryProperty)Helpers.ZLibCompress(arr) : (BinaryProperty)arr;
            BinDataSize = BinData.Size();
          }
          
          base.Serialize();

          Set(USERID, UserID);
          Set(MSGCOUNT, MsgCount);
          Set(REQUESTTYPE, RequestType);
          Set(COMPRESS, Compress);
          Set(ACCOUNTID, AccountID);
          Set(LASTSEQUENCE, LastSequence);
          Set(BINDATASIZE, BinDataSize);
          Set(BINDATA, BinData);

          return Data;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.CONTAINER; } }

        public override string ToString()
        {
          return @"CONTAINER|" +
            UserID + @"|" +
            AccountID + @"|" +
            MsgCount + @"|" +
            RequestType + @"|" +
            LastSequence;
        }

        public override void Clear() 
        {
           base.Clear();
            UserID.Clear();
            MsgCount.Clear();
            RequestType.Clear();
            Compress.Clear();
            AccountID.Clear();
            LastSequence.Clear();
            BinDataSize.Clear();
            BinData.Clear();
            // Setting Messages to null means a following Serialize skips the rebuild and sends
            // whatever BinData then holds.
            Messages = null;
        }
    }
}
