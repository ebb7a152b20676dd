/*
 * Defines two server messages for multicast ("FAST" udp) data. One gives a group's IP address and
 * port, and the other gives a sequence number to resynchronize with; both are flagged for Level 2.
 * Each message encodes its fields either through Get/Set keyed by static index constants or as a
 * fixed block after the parent's block, located with base.OldSize. In that fixed block Level2 is
 * an Int32 written as 1 or 0. On reading, any positive value counts as true, and zero or a
 * negative value counts as false.
 */
using System;

// service messages

namespace Garmedex.Messages
{
    /// <summary>
    /// supplies the multicast ip address to subsrcibe to "FAST" (udp) data
    /// </summary>
    public class MsgMulticastGroupInfo : MsgFeedSymbolBase
    {
        /// <summary>
        /// Runs before first use of the class, so the field index is set up before any Get or Set
        /// call.
        /// </summary>
        static MsgMulticastGroupInfo()
        {
            SetFieldIndex(typeof(MsgMulticastGroupInfo));
        }

        #region support vars
        protected static readonly int LEVEL2 = -1;
        protected static readonly int IPADDRESS = -1;
        protected static readonly int PORT = -1;
        #endregion support vars

        #region properties
        /// <summary>
        /// Level 2 server (e.g. NSDQ)?
        /// </summary>
        public Property<bool> Level2;
        public StringProperty IPAddress;
        public Property<uint> Port;
        #endregion properties


        #region standard methods
        public MsgMulticastGroupInfo()
            : base()
        {
        }

        public MsgMulticastGroupInfo(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgMulticastGroupInfo(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(LEVEL2, ref Level2);
            Get(IPADDRESS, ref IPAddress);
            Get(PORT, ref Port);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            // Only the sign matters: a stored 5 reads as true, a stored -1 as false.
            Level2 = (BitConverter.ToInt32(buff, offset) > 0);
            // The address takes a 16-byte text slot at offset 4, and Port is a UInt32 at 20,
            // giving 4 + 16 + 4 = 24 bytes, the amount OldSize adds.
            IPAddress = OldGetString(buff, offset + 4, 16);
            Port = BitConverter.ToUInt32(buff, offset + 20);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(LEVEL2, Level2);
            Set(IPADDRESS, IPAddress);
            Set(PORT, Port);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            OldSetInt(buff, Level2 ? 1 : 0, offset);
            // IPAddress goes into the same 16-byte slot Deserialize reads, so both offsets and
            // OldSize must change together.
            OldSetString(buff, IPAddress, offset + 4, 16);
            OldSetUInt(buff, Port, offset + 20);
            return buff;
        }

        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.MULTICAST_GROUP_INFO; }
        }

        public override void Clear()
        {
            base.Clear();
            Level2.Clear();
            IPAddress.Clear();
            Port.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            return base.OldSize(vTable) + 24;
        }
        #endregion standard methods
    }

    /// <summary>
    /// send by server to indicate a new sequence number to synchronize with
    /// </summary>
    public class MsgMulticastGroupSequence : MsgFeedSymbolBase
    {
        /// <summary>
        /// Runs before first use of the class, so SetFieldIndex precedes any Get or Set for this
        /// type.
        /// </summary>
        static MsgMulticastGroupSequence()
        {
            SetFieldIndex(typeof(MsgMulticastGroupSequence));
        }

        #region support vars
        protected static readonly int LEVEL2 = -1;
        protected static readonly int SEQ = -1;
        #endregion support vars

        #region properties
        public Property<bool> Level2;
        public Property<Int32> Seq;
        #endregion properties


        #region standard methods

        public MsgMulticastGroupSequence()
            : base()
        { }

        public MsgMulticastGroupSequence(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgMulticastGroupSequence(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(LEVEL2, ref Level2);
            Get(SEQ, ref Seq);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            Level2 = (BitConverter.ToInt32(buff, offset) > 0);
            // Seq follows the 4-byte flag, making an 8-byte block that matches OldSize.
            Seq = BitConverter.ToInt32(buff, offset + 4);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(LEVEL2, Level2);
            Set(SEQ, Seq);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            // The bool is written as 1 or 0 so it round-trips through the > 0 test in Deserialize.
            OldSetInt(buff, Level2 ? 1 : 0, offset);
            OldSetInt(buff, Seq, offset + 4);
            return buff;
        }

        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.MULTICAST_GROUP_SEQUENCE; }
        }

        public override void Clear()
        {
            base.Clear();
            Level2.Clear();
            Seq.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            return base.OldSize(vTable) + 8;
        }
        #endregion standard methods
    }
}
