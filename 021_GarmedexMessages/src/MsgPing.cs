/*
 * Represents a ping message that carries a feed identifier and a time. It converts through the
 * keyed Get/Set format or through a fixed 24-byte legacy block placed after the base fixed part.
 */
using System;
using Garmedex.Messages;
using Garmedex.Types;
using System.Data;

namespace Garmedex.Messages
{
    public class MsgPing : Message
    {
        protected static readonly int FEEDID;
        protected static readonly int TIME;
        public Property<FeedId> FeedID;
        public Property<DateTime> Time;
        static MsgPing()
        {
            SetFieldIndex(typeof(MsgPing));
        }

        public MsgPing()
            : base()
        {
        }

        public MsgPing(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgPing(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        public override void Populate(DataRow row)
        {
            // Both columns are written without checking IsSet, and AppName always receives the
            // same fixed literal.
            row["Time"] = Time;
            row["AppName"] = "PigFucker";
        }
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(FEEDID, ref FeedID);
            Get(TIME, ref Time);
        }



        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            // The legacy block opens with a 16-byte text slot that is skipped on read, which puts
            // FeedID at +16 and Time at +20.
            FeedID = (FeedId)BitConverter.ToInt32(buff, offset+16);
            Time = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 20));
        }
        
        public override byte[] Serialize()
        {
            base.Serialize();
            Set(FEEDID, FeedID);
            Set(TIME,Time);
            return Data;
        }
        public override byte[] ToByteArray(bool vTable)
        {
            byte[] result=base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            // The 16-byte slot is filled with an empty string, which keeps FeedID and Time at the
            // offsets the reader expects.
            OldSetString(result,"",offset,16);
            OldSetInt(result,(int)FeedID.Value,offset+16);
            OldSetDateTime(result,Time,offset+20);
            return result;
        }
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.PING; }
        }
        public override void Clear()
        {
            base.Clear();
            FeedID.Clear();
            Time.Clear();
        }
        public override string ToString()
        {
            // The feed is appended after a pipe only when FeedID.Size() is positive; otherwise the
            // result is just PING.
            return "PING"+(FeedID.Size()>0?"|"+FeedID.ToString():"");
        }
        protected override int OldSize(bool vTable)
        {
            // The 24 bytes are the 16-byte slot plus two 4-byte ints.
            return base.OldSize(vTable) + 24;
        }
    }
}
