/*
 * Describes one market snapshot as a protocol buffer message mapped by protobuf-net. It has six
 * signed price and close fields plus an unsigned total volume, each an optional field with its own
 * tag number. Fields left at zero match their declared default and can be left off the wire. Any
 * fields the contract does not know are kept in an extension object, so they survive a read
 * followed by a rewrite.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI
{
    [ProtoContract(Name = @"MarketSnapshotValues")]
    [Serializable]
    public class MarketSnapshotValues : IExtensible
    {
        private int _open_price;
        private int _high_price;
        private int _low_price;
        private int _close_price;
        private int _yesterday_settlement;
        private uint _total_volume;
        private int _yesterday_close;
        private IExtension extensionObject;

        /// <summary>
        /// ZigZag maps signed values to small unsigned ones, so -1 becomes 1 and fits in one byte.
        /// A plain varint of a negative int would take ten bytes.
        /// </summary>
        [DefaultValue(0)]
        [ProtoMember(1, IsRequired = false, Name = @"open_price", DataFormat = DataFormat.ZigZag)]
        public int open_price
        {
            get { return _open_price; }
            set { _open_price = value; }
        }

        [DefaultValue(0)]
        [ProtoMember(2, IsRequired = false, Name = @"high_price", DataFormat = DataFormat.ZigZag)]
        public int high_price
        {
            get { return _high_price; }
            set { _high_price = value; }
        }

        [DefaultValue(0)]
        [ProtoMember(3, IsRequired = false, Name = @"low_price", DataFormat = DataFormat.ZigZag)]
        public int low_price
        {
            get { return _low_price; }
            set { _low_price = value; }
        }

        [DefaultValue(0)]
        [ProtoMember(4, IsRequired = false, Name = @"close_price", DataFormat = DataFormat.ZigZag)]
        public int close_price
        {
            get { return _close_price; }
            set { _close_price = value; }
        }

        [DefaultValue(0)]
        [ProtoMember(5, IsRequired = false, Name = @"yesterday_settlement", DataFormat = DataFormat.ZigZag)]
        public int yesterday_settlement
        {
            get { return _yesterday_settlement; }
            set { _yesterday_settlement = value; }
        }

        /// <summary>
        /// Volume is unsigned and cannot be negative, so plain varint encoding suits it and ZigZag
        /// would only add a bit.
        /// </summary>
        [DefaultValue(0L)]
        [ProtoMember(6, IsRequired = false, Name = @"total_volume", DataFormat = DataFormat.TwosComplement)]
        public uint total_volume
        {
            get { return _total_volume; }
            set { _total_volume = value; }
        }

        [DefaultValue(0)]
        [ProtoMember(7, IsRequired = false, Name = @"yesterday_close", DataFormat = DataFormat.ZigZag)]
        public int yesterday_close
        {
            get { return _yesterday_close; }
            set { _yesterday_close = value; }
        }

        /// <summary>
        /// Lets protobuf-net store and fetch unrecognised fields. The shared helper creates the
        /// backing object only when createIfMissing is true.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
