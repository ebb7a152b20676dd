/*
 * Defines the protobuf-net message that asks for time-and-sales data. It carries a required
 * request id, an optional parameters block and an optional request type. The optional request_type
 * is kept in a nullable field. Its public property hides absence behind 0. request_typeSpecified
 * exposes whether it is present, and the private ShouldSerialize and Reset pair lets protobuf-net
 * skip or clear the field. The nested RequestType enum names the known request_type values.
 */
namespace WebAPI {
    using ProtoBuf;
    using System;
    
    
    /// <summary>
    /// Request keyed by request_id, which the matching TimeAndSalesReport echoes back.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TimeAndSalesRequest")]
    public class TimeAndSalesRequest : global::ProtoBuf.IExtensible
    {
        
        /// <summary>
        /// A new instance holds 0 here, and because the field is required it is written even when
        /// 0.
        /// </summary>
        private uint _request_id;
        
        private TimeAndSalesParameters _time_and_sales_parameters;
        
        /// <summary>
        /// Null means field 3 is absent; request_typeSpecified and the serializer both decide
        /// presence from this null check alone.
        /// </summary>
        private uint? _request_type;
        
        private global::ProtoBuf.IExtension extensionObject;
        
        [global::ProtoBuf.ProtoMember(1, IsRequired=true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint request_id
        {
            get
            {
                return this._request_id;
            }
            set
            {
                this._request_id = value;
            }
        }
        
        /// <summary>
        /// Optional on the wire and null when absent; code reading a decoded request must handle a
        /// missing parameters block.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired=false, Name=@"time_and_sales_parameters", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public TimeAndSalesParameters time_and_sales_parameters
        {
            get
            {
                return this._time_and_sales_parameters;
            }
            set
            {
                this._time_and_sales_parameters = value;
            }
        }
        
        /// <summary>
        /// Absent reads as 0, which is neither GET (1) nor DROP (3); check request_typeSpecified
        /// before treating 0 as a value.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired=false, Name=@"request_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint request_type
        {
            get
            {
                return this._request_type.GetValueOrDefault();
            }
            set
            {
                this._request_type = value;
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool request_typeSpecified
        {
            get
            {
                return this._request_type != null;
            }
            set
            {
                bool valueSpecified = value;
                // Setting true on an absent field stores 0, not GET, because the getter's default
                // is used.
                if ((valueSpecified == (this._request_type == null)))
                {
                    this._request_type = valueSpecified ? this.request_type : default(uint?);
                }
            }
        }
        
        /// <summary>
        /// protobuf-net finds this method by name and writes field 3 only when it returns true, so
        /// a request whose type was never set goes out without it.
        /// </summary>
        private bool ShouldSerializerequest_type() {
            return this.request_typeSpecified;
        }
        
        /// <summary>
        /// protobuf-net calls this by name to reset the field; it goes through the Specified
        /// setter, which puts the field back to null.
        /// </summary>
        private void Resetrequest_type() {
            this.request_typeSpecified = false;
        }
        
        /// <summary>
        /// Keeps fields with unknown numbers in extensionObject, so they survive a decode and
        /// re-encode; the object is created only when createIfMissing is true.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
        
        /// <summary>
        /// request_type is stored as uint, so values other than 1 and 3 still decode; check a value
        /// before casting it to this enum.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"RequestType")]
        public enum RequestType
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"GET", Value=1)]
            GET = 1,
            
            [global::ProtoBuf.ProtoEnum(Name=@"DROP", Value=3)]
            DROP = 3,
        }
    }
}
