namespace WebAPI
{
    using System;

    /// <summary>
    /// Serializable allows runtime binary serialization, and ProtoContract names the message
    /// "TimeBar" for protobuf-net.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract(Name="TimeBar")]
    public class TimeBar : ProtoBuf.IExtensible
    {
        /// <summary>
        /// Not nullable, because field 1 is marked required and has no presence flag; it stays 0
        /// until assigned.
        /// </summary>
        private long _bar_utc_time;
        /// <summary>
        /// The null/non-null state of this and the other nullable fields below is the only presence
        /// record; no separate flag exists.
        /// </summary>
        private int? _open_price;
        private int? _high_price;
        private int? _low_price;
        private int? _close_price;
        /// <summary>
        /// Unsigned 64-bit, so the getter's fallback for an absent value is 0UL rather than a
        /// negative sentinel.
        /// </summary>
        private ulong? _volume;
        private long? _trade_date;
        private ulong? _commodity_volume;
        private uint? _open_interest;
        private uint? _commodity_open_interest;
        private int? _settlement_price;
        /// <summary>
        /// Stays null until protobuf-net asks for it with createIfMissing true; it holds fields
        /// that are present in the data but not mapped to a member here.
        /// </summary>
        private ProtoBuf.IExtension extensionObject;

        ProtoBuf.IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            // Passed by ref so the library helper can create the extension instance and store it
            // back into the field, reusing it on later calls.
            return ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }

        /// <summary>
        /// Returns the same presence test as the Specified property, so an unset field is left out
        /// of the output instead of being written as 0.
        /// </summary>
        private bool ShouldSerializeopen_interest()
        {
            return this.open_interestSpecified;
        }

        private bool ShouldSerializecommodity_volume()
        {
            return this.commodity_volumeSpecified;
        }

        private bool ShouldSerializetrade_date()
        {
            return this.trade_dateSpecified;
        }

        private bool ShouldSerializeclose_price()
        {
            return this.close_priceSpecified;
        }

        private bool ShouldSerializehigh_price()
        {
            return this.high_priceSpecified;
        }

        private bool ShouldSerializeopen_price()
        {
            return this.open_priceSpecified;
        }

        private bool ShouldSerializevolume()
        {
            return this.volumeSpecified;
        }

        private bool ShouldSerializelow_price()
        {
            return this.low_priceSpecified;
        }

        private bool ShouldSerializesettlement_price()
        {
            return this.settlement_priceSpecified;
        }

        private bool ShouldSerializecommodity_open_interest()
        {
            return this.commodity_open_interestSpecified;
        }

        /// <summary>
        /// Goes through the Specified setter, which nulls the backing field; the value getter then
        /// reads 0 again.
        /// </summary>
        private void Resetopen_interest()
        {
            this.open_interestSpecified = false;
        }

        private void Resetcommodity_volume()
        {
            this.commodity_volumeSpecified = false;
        }

        private void Resettrade_date()
        {
            this.trade_dateSpecified = false;
        }

        private void Resetclose_price()
        {
            this.close_priceSpecified = false;
        }

        private void Resetlow_price()
        {
            this.low_priceSpecified = false;
        }

        private void Resethigh_price()
        {
            this.high_priceSpecified = false;
        }

        private void Resetopen_price()
        {
            this.open_priceSpecified = false;
        }

        private void Resetvolume()
        {
            this.volumeSpecified = false;
        }

        private void Resetsettlement_price()
        {
            this.settlement_priceSpecified = false;
        }

        private void Resetcommodity_open_interest()
        {
            this.commodity_open_interestSpecified = false;
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool settlement_priceSpecified
        {
            get
            {
                return this._settlement_price != null;
            }
            set
            {
                // Acts only when the requested state differs from the current one. Setting true
                // while null stores the getter's fallback, so the field becomes present with value
                // 0. Setting false while present discards the value. Setting the state it already
                // has changes nothing, so an existing price is kept.
                if (value == (this._settlement_price == null))
                {
                    this._settlement_price = value ? new int?(this.settlement_price) : null;
                }
            }
        }

        /// <summary>
        /// Hidden from property grids and XML serialization, since it describes presence rather
        /// than bar data.
        /// </summary>
        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool volumeSpecified
        {
            get
            {
                return this._volume != null;
            }
            set
            {
                if (value == (this._volume == null))
                {
                    // When turned on from absent, this.volume reads 0UL, so the bar becomes
                    // present with zero volume.
                    this._volume = value ? new ulong?(this.volume) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool commodity_volumeSpecified
        {
            get
            {
                return this._commodity_volume != null;
            }
            set
            {
                if (value == (this._commodity_volume == null))
                {
                    this._commodity_volume = value ? new ulong?(this.commodity_volume) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool trade_dateSpecified
        {
            get
            {
                return this._trade_date != null;
            }
            set
            {
                if (value == (this._trade_date == null))
                {
                    // When turned on from absent, the stored trade date is 0L.
                    this._trade_date = value ? new long?(this.trade_date) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool open_priceSpecified
        {
            get
            {
                return this._open_price != null;
            }
            set
            {
                if (value == (this._open_price == null))
                {
                    this._open_price = value ? new int?(this.open_price) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool high_priceSpecified
        {
            get
            {
                return this._high_price != null;
            }
            set
            {
                if (value == (this._high_price == null))
                {
                    this._high_price = value ? new int?(this.high_price) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool low_priceSpecified
        {
            get
            {
                return this._low_price != null;
            }
            set
            {
                if (value == (this._low_price == null))
                {
                    this._low_price = value ? new int?(this.low_price) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool close_priceSpecified
        {
            get
            {
                return this._close_price != null;
            }
            set
            {
                if (value == (this._close_price == null))
                {
                    this._close_price = value ? new int?(this.close_price) : null;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore, System.ComponentModel.Browsable(false)]
        public bool open_interestSpecified
        {
            get
            {
                return this._open_interest != null;
            }
            set
            {
                // Same toggle rule as the other Specified setters: no change unless the requested
                // presence differs from the current null state.
                if (value == (this._open_interest == null))
                {
                    this._open_interest = value ? new uint?(this.open_interest) : null;
                }
            }
        }

        [System.ComponentModel.Browsable(false), System.Xml.Serialization.XmlIgnore]
        public bool commodity_open_interestSpecified
        {
            get
            {
                return this._commodity_open_interest != null;
            }
            set
            {
                if (value == (this._commodity_open_interest == null))
                {
                    this._commodity_open_interest = value ? new uint?(this.commodity_open_interest) : null;
                }
            }
        }

        /// <summary>
        /// ZigZag encoding maps signed values to small unsigned varints, for example 0→0, -1→1,
        /// 1→2, -2→3, so small negative prices stay short on the wire.
        /// </summary>
        [ProtoBuf.ProtoMember(11, IsRequired=false, Name="settlement_price", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public int settlement_price
        {
            get
            {
                // An absent price and an explicit 0 both read as 0 here; settlement_priceSpecified
                // is the only way to tell them apart.
                return (this._settlement_price ?? 0);
            }
            set
            {
                // Any assignment, 0 included, marks the field present, so it will be serialized.
                this._settlement_price = new int?(value);
            }
        }

        /// <summary>
        /// TwosComplement writes the value as a plain varint; for an unsigned type this needs no
        /// sign handling, and small counts use few bytes.
        /// </summary>
        [ProtoBuf.ProtoMember(6, IsRequired=false, Name="volume", DataFormat=ProtoBuf.DataFormat.TwosComplement)]
        public ulong volume
        {
            get
            {
                return (this._volume ?? 0UL);
            }
            set
            {
                this._volume = new ulong?(value);
            }
        }

        /// <summary>
        /// Field 8, same encoding and default-to-0 behavior as volume.
        /// </summary>
        [ProtoBuf.ProtoMember(8, IsRequired=false, Name="commodity_volume", DataFormat=ProtoBuf.DataFormat.TwosComplement)]
        public ulong commodity_volume
        {
            get
            {
                return (this._commodity_volume ?? 0UL);
            }
            set
            {
                this._commodity_volume = new ulong?(value);
            }
        }

        /// <summary>
        /// Field 7 is signed 64-bit and ZigZag-encoded like the prices; reads 0L when absent.
        /// </summary>
        [ProtoBuf.ProtoMember(7, IsRequired=false, Name="trade_date", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public long trade_date
        {
            get
            {
                return (this._trade_date ?? 0L);
            }
            set
            {
                this._trade_date = new long?(value);
            }
        }

        [ProtoBuf.ProtoMember(2, IsRequired=false, Name="open_price", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public int open_price
        {
            get
            {
                return (this._open_price ?? 0);
            }
            set
            {
                this._open_price = new int?(value);
            }
        }

        /// <summary>
        /// Field 9 is an unsigned 32-bit varint; reads 0u when absent.
        /// </summary>
        [ProtoBuf.ProtoMember(9, IsRequired=false, Name="open_interest", DataFormat=ProtoBuf.DataFormat.TwosComplement)]
        public uint open_interest
        {
            get
            {
                return (this._open_interest ?? 0u);
            }
            set
            {
                this._open_interest = new uint?(value);
            }
        }

        /// <summary>
        /// Field 10 is encoded the same way as open_interest.
        /// </summary>
        [ProtoBuf.ProtoMember(10, IsRequired=false, Name="commodity_open_interest", DataFormat=ProtoBuf.DataFormat.TwosComplement)]
        public uint commodity_open_interest
        {
            get
            {
                return (this._commodity_open_interest ?? 0u);
            }
            set
            {
                this._commodity_open_interest = new uint?(value);
            }
        }

        /// <summary>
        /// Field 4 follows the same nullable-backed, ZigZag pattern as the other prices.
        /// </summary>
        [ProtoBuf.ProtoMember(4, IsRequired=false, Name="low_price", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public int low_price
        {
            get
            {
                return (this._low_price ?? 0);
            }
            set
            {
                this._low_price = new int?(value);
            }
        }

        /// <summary>
        /// Field 1 is required, so it has no Specified, ShouldSerialize or Reset companion and is
        /// written every time, even when still 0.
        /// </summary>
        [ProtoBuf.ProtoMember(1, IsRequired=true, Name="bar_utc_time", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public long bar_utc_time
        {
            get
            {
                // Plain field access with no fallback, since the backing field cannot be null.
                return this._bar_utc_time;
            }
            set
            {
                this._bar_utc_time = value;
            }
        }

        /// <summary>
        /// Field 3; the getter falls back to 0 and the setter marks the field present.
        /// </summary>
        [ProtoBuf.ProtoMember(3, IsRequired=false, Name="high_price", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public int high_price
        {
            get
            {
                return (this._high_price ?? 0);
            }
            set
            {
                this._high_price = new int?(value);
            }
        }

        /// <summary>
        /// Field 5; like the other prices, nothing here checks that it lies between low_price and
        /// high_price.
        /// </summary>
        [ProtoBuf.ProtoMember(5, IsRequired=false, Name="close_price", DataFormat=ProtoBuf.DataFormat.ZigZag)]
        public int close_price
        {
            get
            {
                return (this._close_price ?? 0);
            }
            set
            {
                this._close_price = new int?(value);
            }
        }
    }
}
