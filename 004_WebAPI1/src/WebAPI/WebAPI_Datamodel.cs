namespace WebAPI {
    using System;
    using ProtoBuf;
    using System.ComponentModel;
    
    
    /// <summary>
    /// A named attribute with an optional value and an optional delete flag. Only name is required
    /// on the wire.
    /// </summary>
    [global::System.Serializable()]
    [global::ProtoBuf.ProtoContractAttribute(Name=@"UserAttribute")]
    public class UserAttribute : global::ProtoBuf.IExtensible {
        
        private string _name;
        
        private string _value;

        /// <summary>
        /// Nullable so that "delete not sent" differs from an explicit false.
        /// </summary>
        private bool? _delete;

        /// <summary>
        /// Holds data protobuf-net reads for field numbers this class does not declare. It stays
        /// null until GetExtensionObject asks for it to be created.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"name", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string name {
            get { return this._name; }
            set { this._name = value; }
        }
        [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false, Name=@"value", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string value {
            // Readers never see null here: an unset value reads as empty, so only valueSpecified
            // tells absent apart from an explicit empty string.
            get { return this._value ?? string.Empty; }
            set { this._value = value; }
        }
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool valueSpecified {
            get { return this._value != null; }
            // Only acts when the request differs from the current state. True on an unset value
            // stores this.value, which is string.Empty, so the field becomes present and empty.
            // False on a set value clears it to null. A value that is already present is never
            // overwritten.
            set { if (value == (this._value == null)) this._value = value ? this.value : null; }
        }
        /// <summary>
        /// protobuf-net and System.ComponentModel find these private methods by the
        /// ShouldSerialize/Reset naming pattern, so renaming them drops the presence check.
        /// </summary>
        private bool ShouldSerializevalue() { return valueSpecified; }
        private void Resetvalue() { valueSpecified = false; }
        [global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false, Name=@"delete", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public bool delete {
            // An absent flag reads as false, so code that must tell "not sent" from "false" has to
            // test deleteSpecified.
            get { return this._delete??default(bool); }
            set { this._delete = value; }
        }
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool deleteSpecified {
            get { return this._delete != null; }
            // Turning presence on for an unset flag stores an explicit false, taken from the
            // getter's default.
            set { if (value == (this._delete == null)) this._delete = value ? this.delete : (bool?)null; }
        }
        private bool ShouldSerializedelete() { return deleteSpecified; }
        private void Resetdelete() { deleteSpecified = false; }
        
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
            // Delegates to protobuf-net, which creates the storage in extensionObject through the
            // ref only when createIfMissing is true. Otherwise the current field is handed back,
            // possibly null.
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
    
    [global::System.Serializable()]
    [global::ProtoBuf.ProtoContractAttribute(Name=@"UserMessage")]
    public class UserMessage : global::ProtoBuf.IExtensible {
        
        /// <summary>
        /// Stored as a raw number rather than MessageType, so values outside 1–4 are kept as they
        /// are, and a fresh instance holds 0.
        /// </summary>
        private uint _message_type;
        
        private string _source;
        
        private string _subject;
        
        private string _text;

        private long? _expiration_utc_time;

        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// TwosComplement writes the value as a plain varint.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"message_type", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
        public uint message_type {
            get { return this._message_type; }
            set { this._message_type = value; }
        }
        [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = true, Name=@"source", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string source {
            get { return this._source; }
            set { this._source = value; }
        }
        [global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false, Name=@"subject", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string subject {
            // An unset subject reads as empty; subjectSpecified reports whether one was actually
            // set.
            get { return this._subject ?? string.Empty; }
            set { this._subject = value; }
        }
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool subjectSpecified {
            get { return this._subject != null; }
            set { if (value == (this._subject == null)) this._subject = value ? this.subject : null; }
        }
        private bool ShouldSerializesubject() { return subjectSpecified; }
        private void Resetsubject() { subjectSpecified = false; }
        [global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = true, Name=@"text", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string text {
            get { return this._text; }
            set { this._text = value; }
        }
        /// <summary>
        /// ZigZag maps signed values to small unsigned ones before the varint, so negatives stay
        /// short: -1 encodes as 1, 1 as 2, -2 as 3.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false, Name=@"expiration_utc_time", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
        public long expiration_utc_time {
            // An unset expiration reads as 0, which the getter cannot distinguish from an explicit
            // 0 without expiration_utc_timeSpecified.
            get { return this._expiration_utc_time??default(long); }
            set { this._expiration_utc_time = value; }
        }
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool expiration_utc_timeSpecified {
            get { return this._expiration_utc_time != null; }
            set { if (value == (this._expiration_utc_time == null)) this._expiration_utc_time = value ? this.expiration_utc_time : (long?)null; }
        }
        private bool ShouldSerializeexpiration_utc_time() { return expiration_utc_timeSpecified; }
        private void Resetexpiration_utc_time() { expiration_utc_timeSpecified = false; }
        
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
        
        /// <summary>
        /// Numbering starts at 1 with no zero member, so the 0 a new UserMessage holds in
        /// message_type matches none of these names.
        /// </summary>
        [global::ProtoBuf.ProtoContractAttribute(Name=@"MessageType")]
        public enum MessageType {
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"CRITICAL_ERROR", Value=1)]
            CRITICAL_ERROR = 1,
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"WARNING", Value=2)]
            WARNING = 2,
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"INFO", Value=3)]
            INFO = 3,
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"LOG", Value=4)]
            LOG = 4,
        }
        
    }
    
    [global::System.Serializable()]
    [global::ProtoBuf.ProtoContractAttribute(Name=@"UserSessionStateRequest")]
    public class UserSessionStateRequest : global::ProtoBuf.IExtensible {
        
        private string _session_token;
        
        private global::ProtoBuf.IExtension extensionObject;
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"session_token", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string session_token {
            get { return this._session_token; }
            set { this._session_token = value; }
        }
        
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
    }
    
    [global::System.Serializable()]
    [global::ProtoBuf.ProtoContractAttribute(Name=@"UserSessionStateResult")]
    public class UserSessionStateResult : global::ProtoBuf.IExtensible {
        
        private string _session_token;
        
        /// <summary>
        /// A raw number meant to be compared with ResultCode: 0 is success, 101–103 are failures.
        /// Nothing here stops other values.
        /// </summary>
        private uint _result_code;
        
        /// <summary>
        /// Nullable so a result without a user can omit the id entirely. It is written with ZigZag
        /// like expiration_utc_time.
        /// </summary>
        private int? _user_id;
        
        private string _username;

        private global::ProtoBuf.IExtension extensionObject;
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"session_token", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string session_token {
            get { return this._session_token; }
            set { this._session_token = value; }
        }
        [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = true, Name=@"result_code", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
        public uint result_code {
            get { return this._result_code; }
            set { this._result_code = value; }
        }
        [global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false, Name=@"user_id", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
        public int user_id {
            // Reads 0 when no id was sent; check user_idSpecified before treating 0 as a real id.
            get { return this._user_id??default(int); }
            set { this._user_id = value; }
        }
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool user_idSpecified {
            get { return this._user_id != null; }
            set { if (value == (this._user_id == null)) this._user_id = value ? this.user_id : (int?)null; }
        }
        private bool ShouldSerializeuser_id() { return user_idSpecified; }
        private void Resetuser_id() { user_idSpecified = false; }
        [global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false, Name=@"username", DataFormat=global::ProtoBuf.DataFormat.Default)]
        public string username {
            // An unset username reads as empty, so usernameSpecified is the only presence test.
            get { return this._username ?? string.Empty; }
            set { this._username = value; }
        }
        [global::System.ComponentModel.Browsable(false)]
        [global::System.Xml.Serialization.XmlIgnore]
        public bool usernameSpecified {
            get { return this._username != null; }
            set { if (value == (this._username == null)) this._username = value ? this.username : null; }
        }
        private bool ShouldSerializeusername() { return usernameSpecified; }
        private void Resetusername() { usernameSpecified = false; }
        
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
        }
        
        /// <summary>
        /// Success is 0 and the failure codes sit in a separate 101–103 range, so any nonzero
        /// result_code is not success.
        /// </summary>
        [global::ProtoBuf.ProtoContractAttribute(Name=@"ResultCode")]
        public enum ResultCode {
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"SUCCESS", Value=0)]
            SUCCESS = 0,
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"FAILURE", Value=101)]
            FAILURE = 101,
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"UNKNOWN_SESSION", Value=102)]
            UNKNOWN_SESSION = 102,
            
            [global::ProtoBuf.ProtoEnumAttribute(Name=@"ACCESS_DENIED", Value=103)]
            ACCESS_DENIED = 103,
        }
        
    }
    
    /// <summary>
    /// Numbered Sunday = 0 through Saturday = 6, the same as System.DayOfWeek, so a numeric cast
    /// between the two keeps the day. Because this type is a member of WebAPI, unqualified
    /// DayOfWeek inside this namespace resolves here rather than to System through the using
    /// directive.
    /// </summary>
    [global::ProtoBuf.ProtoContractAttribute(Name=@"DayOfWeek")]
    public enum DayOfWeek {
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Sunday", Value=0)]
        Sunday = 0,
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Monday", Value=1)]
        Monday = 1,
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Tuesday", Value=2)]
        Tuesday = 2,
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Wednesday", Value=3)]
        Wednesday = 3,
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Thursday", Value=4)]
        Thursday = 4,
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Friday", Value=5)]
        Friday = 5,
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"Saturday", Value=6)]
        Saturday = 6,
    }
    
    /// <summary>
    /// A single-member enum whose only purpose is to carry the major protocol number, 1, in the
    /// schema.
    /// </summary>
    [global::ProtoBuf.ProtoContractAttribute(Name=@"ProtocolVersionMajor")]
    public enum ProtocolVersionMajor {
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"PROTOCOL_VERSION_MAJOR", Value=1)]
        PROTOCOL_VERSION_MAJOR = 1,
    }
    
    /// <summary>
    /// Carries the minor protocol number, 27. Together with ProtocolVersionMajor it forms version
    /// 1.27.
    /// </summary>
    [global::ProtoBuf.ProtoContractAttribute(Name=@"ProtocolVersionMinor")]
    public enum ProtocolVersionMinor {
        
        [global::ProtoBuf.ProtoEnumAttribute(Name=@"PROTOCOL_VERSION_MINOR", Value=27)]
        PROTOCOL_VERSION_MINOR = 27,
    }
    
}
