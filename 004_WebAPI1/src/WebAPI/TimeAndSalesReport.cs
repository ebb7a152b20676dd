/*
 * Carries the reply to a time-and-sales request as a protobuf message: the request id it answers,
 * a numeric result code, a list of Quote entries, and optional fields for the time covered so far,
 * completeness, a text message and truncation. Each optional scalar sits in a nullable field whose
 * getter substitutes a default. For each such field, its Specified property, ShouldSerialize
 * method and Reset method together decide whether its tag is written. The defaults differ by
 * field: when absent, up_to_utc_time reads 0, is_report_complete true, text_message empty and
 * truncated false. The nested ResultCode enum lists the numbers result_code is expected to carry.
 */
namespace WebAPI {
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    
    
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TimeAndSalesReport")]
    public class TimeAndSalesReport : global::ProtoBuf.IExtensible
    {
        
        private uint _request_id;
        
        /// <summary>
        /// A plain uint, so codes outside the nested ResultCode values are kept as received. Cast
        /// to ResultCode to compare.
        /// </summary>
        private uint _result_code;

        /// <summary>
        /// Readonly and exposed without a setter, so the list is never replaced. Entries are added
        /// to it instead, and an empty list writes no tag 3 at all.
        /// </summary>
        private readonly List<Quote> _quote = new List<Quote>();
        
        /// <summary>
        /// Null marks the field as absent. Tag 4 here uses TwosComplement, unlike the ZigZag times
        /// in the request, so a negative value costs ten bytes.
        /// </summary>
        private long? _up_to_utc_time;
        
        /// <summary>
        /// Null means absent. The getter then answers true, so a reply lacking tag 5 is treated as
        /// complete; check is_report_completeSpecified to learn whether the sender actually said
        /// so.
        /// </summary>
        private bool? _is_report_complete;
        
        private string _text_message;
        
        /// <summary>
        /// Null means absent, and the getter then answers false.
        /// </summary>
        private bool? _truncated;
        
        private global::ProtoBuf.IExtension extensionObject;
        public TimeAndSalesReport() {
        }
        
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
        
        [global::ProtoBuf.ProtoMember(2, IsRequired=true, Name=@"result_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint result_code
        {
            get
            {
                return this._result_code;
            }
            set
            {
                this._result_code = value;
            }
        }
        
        [global::ProtoBuf.ProtoMember(3, Name=@"quote", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public List<Quote> quote
        {
            get
            {
                return this._quote;
            }
        }
        
        [global::ProtoBuf.ProtoMember(4, IsRequired=false, Name=@"up_to_utc_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long up_to_utc_time
        {
            get
            {
                return this._up_to_utc_time.GetValueOrDefault();
            }
            set
            {
                this._up_to_utc_time = value;
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool up_to_utc_timeSpecified
        {
            get
            {
                return this._up_to_utc_time != null;
            }
            set
            {
                bool valueSpecified = value;
                // Changes the field only when the state flips. True on null stores the getter's
                // default of 0, and false on a set value nulls it. True on a set value leaves that
                // value alone.
                if ((valueSpecified == (this._up_to_utc_time == null)))
                {
                    this._up_to_utc_time = valueSpecified ? this.up_to_utc_time : default(long?);
                }
            }
        }
        
        private bool ShouldSerializeup_to_utc_time() {
            return this.up_to_utc_timeSpecified;
        }
        
        private void Resetup_to_utc_time() {
            this.up_to_utc_timeSpecified = false;
        }
        
        [global::ProtoBuf.ProtoMember(5, IsRequired=false, Name=@"is_report_complete", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool is_report_complete
        {
            get
            {
                // Example: a freshly constructed report has a null field here, so this returns
                // true while is_report_completeSpecified returns false.
                return this._is_report_complete ?? true;
            }
            set
            {
                this._is_report_complete = value;
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool is_report_completeSpecified
        {
            get
            {
                return this._is_report_complete != null;
            }
            set
            {
                bool valueSpecified = value;
                if ((valueSpecified == (this._is_report_complete == null)))
                {
                    // Switching this on for an absent field stores true, the getter's default, not
                    // false.
                    this._is_report_complete = valueSpecified ? this.is_report_complete : default(bool?);
                }
            }
        }
        
        private bool ShouldSerializeis_report_complete() {
            return this.is_report_completeSpecified;
        }
        
        private void Resetis_report_complete() {
            this.is_report_completeSpecified = false;
        }
        
        [global::ProtoBuf.ProtoMember(6, IsRequired=false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            get
            {
                // Never returns null, because an absent message reads as an empty string.
                // Assigning null through the setter makes text_messageSpecified false again.
                return this._text_message ?? "";
            }
            set
            {
                this._text_message = value;
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool text_messageSpecified
        {
            get
            {
                return this._text_message != null;
            }
            set
            {
                bool valueSpecified = value;
                if ((valueSpecified == (this._text_message == null)))
                {
                    // Switching on an absent message stores an empty string, which is then written
                    // as a present but empty tag 6.
                    this._text_message = valueSpecified ? this.text_message : default(string);
                }
            }
        }
        
        private bool ShouldSerializetext_message() {
            return this.text_messageSpecified;
        }
        
        private void Resettext_message() {
            this.text_messageSpecified = false;
        }
        
        [global::ProtoBuf.ProtoMember(7, IsRequired=false, Name=@"truncated", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool truncated
        {
            get
            {
                return this._truncated ?? false;
            }
            set
            {
                this._truncated = value;
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool truncatedSpecified
        {
            get
            {
                return this._truncated != null;
            }
            set
            {
                bool valueSpecified = value;
                if ((valueSpecified == (this._truncated == null)))
                {
                    this._truncated = valueSpecified ? this.truncated : default(bool?);
                }
            }
        }
        
        private bool ShouldSerializetruncated() {
            // protobuf-net finds this by its name pattern before writing tag 7. A value explicitly
            // set to false is still sent, while an absent one is skipped.
            return this.truncatedSpecified;
        }
        
        private void Resettruncated() {
            this.truncatedSpecified = false;
        }
        
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            // Keeps fields with unknown tags for re-serialization, creating the store only when
            // createIfMissing asks for it.
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
        
        /// <summary>
        /// The values are sparse, 0, 2, 4 and 101 and 103 to 105. Because result_code is a uint, a
        /// reply with an unlisted code still parses.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"ResultCode")]
        public enum ResultCode
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
            SUCCESS = 0,
            
            [global::ProtoBuf.ProtoEnum(Name=@"DROPPED", Value=2)]
            DROPPED = 2,
            
            [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECTED", Value=4)]
            DISCONNECTED = 4,
            
            [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
            FAILURE = 101,
            
            [global::ProtoBuf.ProtoEnum(Name=@"ACCESS_DENIED", Value=103)]
            ACCESS_DENIED = 103,
            
            [global::ProtoBuf.ProtoEnum(Name=@"NOT_FOUND", Value=104)]
            NOT_FOUND = 104,
            
            [global::ProtoBuf.ProtoEnum(Name=@"OUTSIDE_ALLOWED_RANGE", Value=105)]
            OUTSIDE_ALLOWED_RANGE = 105,
        }
    }
}
