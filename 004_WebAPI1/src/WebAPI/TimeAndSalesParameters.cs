/*
 * Holds the arguments of a time-and-sales request as a protobuf message: a contract id, a level, a
 * required start time and an optional end time, each bound to its field number. The optional end
 * time is kept in a nullable field so that "not given" can be told apart from zero. to_utc_time,
 * to_utc_timeSpecified, ShouldSerializeto_utc_time and Resetto_utc_time all read or change that
 * one field, and protobuf-net checks it to decide whether tag 4 is written. Fields with unknown
 * tags are kept in the extension object.
 */
namespace WebAPI {
    using ProtoBuf;
    using System;
    
    
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TimeAndSalesParameters")]
    public class TimeAndSalesParameters : global::ProtoBuf.IExtensible
    {
        
        private uint _contract_id;
        
        /// <summary>
        /// Stored as a plain uint rather than as the nested Level enum, so values other than 1 and
        /// 3 are still accepted and round-trip unchanged.
        /// </summary>
        private uint _level;
        
        /// <summary>
        /// ZigZag encoding on tags 3 and 4 keeps negative times short on the wire, where a
        /// two's-complement varint would spend ten bytes on any negative long.
        /// </summary>
        private long _from_utc_time;
        
        /// <summary>
        /// Null means the end time was not given. The getter then reports 0, so use
        /// to_utc_timeSpecified to tell "absent" from an explicit 0.
        /// </summary>
        private long? _to_utc_time;
        
        private global::ProtoBuf.IExtension extensionObject;
        
        [global::ProtoBuf.ProtoMember(1, IsRequired=true, Name=@"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint contract_id
        {
            get
            {
                return this._contract_id;
            }
            set
            {
                this._contract_id = value;
            }
        }
        
        [global::ProtoBuf.ProtoMember(2, IsRequired=true, Name=@"level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint level
        {
            get
            {
                return this._level;
            }
            set
            {
                this._level = value;
            }
        }
        
        [global::ProtoBuf.ProtoMember(3, IsRequired=true, Name=@"from_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long from_utc_time
        {
            get
            {
                return this._from_utc_time;
            }
            set
            {
                this._from_utc_time = value;
            }
        }
        
        [global::ProtoBuf.ProtoMember(4, IsRequired=false, Name=@"to_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long to_utc_time
        {
            get
            {
                return this._to_utc_time.GetValueOrDefault();
            }
            set
            {
                this._to_utc_time = value;
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool to_utc_timeSpecified
        {
            get
            {
                return this._to_utc_time != null;
            }
            set
            {
                bool valueSpecified = value;
                // Acts only when the state would change. Setting true while null stores the
                // getter's current value, which is 0. Setting false while set clears the field to
                // null. Setting true on a value that is already set keeps it.
                if ((valueSpecified == (this._to_utc_time == null)))
                {
                    this._to_utc_time = valueSpecified ? this.to_utc_time : default(long?);
                }
            }
        }
        
        private bool ShouldSerializeto_utc_time() {
            return this.to_utc_timeSpecified;
        }
        
        private void Resetto_utc_time() {
            this.to_utc_timeSpecified = false;
        }
        
        /// <summary>
        /// Lets protobuf-net keep unknown fields for re-serialization, passing createIfMissing
        /// through so the store is made only when asked.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
        
        [global::ProtoBuf.ProtoContract(Name=@"Level")]
        public enum Level
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"TRADES", Value=1)]
            TRADES = 1,
            
            [global::ProtoBuf.ProtoEnum(Name=@"TRADES_BBA_VOLUMES", Value=3)]
            TRADES_BBA_VOLUMES = 3,
        }
    }
}
