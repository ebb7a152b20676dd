/*
 * Defines protobuf-net message contracts for a logon exchange: the client's logon request, the
 * server's logon result, and a client-side container that can carry the initial request, password
 * responses, an agreement acceptance or an abort. Each optional scalar is backed by a nullable
 * field or a null reference, so "never set" can be told apart from a default value. The matching
 * ...Specified property and the ShouldSerialize/Reset methods expose that presence, and the
 * serializer uses it to decide whether to write the field. Each class also keeps an IExtension
 * slot, so fields it does not declare are held on decode rather than lost.
 */
namespace WebAPI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Logon request message: user_name, client_id and client_version are required tags, while the
    /// remaining fields are optional and carry presence tracking.
    /// </summary>
    [Serializable, ProtoContract(Name = @"LogonInit")]
    public class LogonInit : IExtensible
    {
        /// <summary>
        /// A required string has no presence flag, so a null here stays null through the getter,
        /// unlike the optional strings below, which read back as empty.
        /// </summary>
        private string _user_name;
        [ProtoMember(1, IsRequired = true, Name = @"user_name", DataFormat = DataFormat.Default)]
        public string user_name
        {
            get { return this._user_name; }
            set { this._user_name = value; }
        }
        private string _private_label;

        [ProtoMember(2, IsRequired = false, Name = @"private_label", DataFormat = DataFormat.Default)]
        public string private_label
        {
            // The getter turns absence into an empty string for callers, but presence is judged
            // only from the backing field, so reading private_label never marks it as set.
            get { return this._private_label ?? string.Empty; }
            set { this._private_label = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool private_labelSpecified
        {
            get { return this._private_label != null; }
            set
            {
                // Acts only when the requested state differs from the current one. Setting true on
                // an absent field assigns the getter's empty string, making it present with "".
                // Setting false on a present field nulls it. Setting true on a field that already
                // has text leaves that text unchanged.
                if (value == (this._private_label == null))
                    this.private_label = value ? this.private_label : (string)null;
            }
        }

        /// <summary>
        /// Found by protobuf-net through its naming convention, so tag 2 is written only when the
        /// field has been assigned.
        /// </summary>
        private bool ShouldSerializeprivate_label() => this.private_labelSpecified;

        /// <summary>
        /// Clearing presence here makes the field absent again rather than setting it to an empty
        /// value.
        /// </summary>
        private void Resetprivate_label() => this.private_labelSpecified = false;

        private string _client_id;
        [ProtoMember(3, IsRequired = true, Name = @"client_id", DataFormat = DataFormat.Default)]
        public string client_id
        {
            get { return this._client_id; }
            set { this._client_id = value; }
        }
        private string _client_version;
        [ProtoMember(4, IsRequired = true, Name = @"client_version", DataFormat = DataFormat.Default)]
        public string client_version
        {
            get { return this._client_version; }
            set { this._client_version = value; }
        }
        /// <summary>
        /// Nullable backing lets an explicit false be sent, and distinguished from a field that was
        /// never assigned.
        /// </summary>
        private bool? _drop_concurrent_session;

        [ProtoMember(5, IsRequired = false, Name = @"drop_concurrent_session", DataFormat = DataFormat.Default)]
        public bool drop_concurrent_session
        {
            // Reads false when unset; check drop_concurrent_sessionSpecified to learn whether
            // false was actually sent.
            get { return this._drop_concurrent_session ?? false; }
            set { _drop_concurrent_session = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool drop_concurrent_sessionSpecified
        {
            get { return this._drop_concurrent_session != null; }
            set
            {
                if (value == (this._drop_concurrent_session == null))
                    this._drop_concurrent_session = value ? this.drop_concurrent_session : default(bool?);
            }
        }

        private bool ShouldSerializedrop_concurrent_session() => this.drop_concurrent_sessionSpecified;

        private void Resetdrop_concurrent_session() => this.drop_concurrent_sessionSpecified = false;

        private uint? _collapsing_level;

        /// <summary>
        /// TwosComplement writes the uint as a plain varint; for example, 300 takes two bytes on
        /// the wire.
        /// </summary>
        [ProtoMember(6, IsRequired = false, Name = @"collapsing_level", DataFormat = DataFormat.TwosComplement)]
        public uint collapsing_level
        {
            // Reads 0 when unset, so an explicit 0 and an absent field look the same here;
            // collapsing_levelSpecified separates the two cases.
            get { return this._collapsing_level ?? default(uint); }
            set { _collapsing_level = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool collapsing_levelSpecified
        {
            get { return this._collapsing_level != null; }
            set
            {
                if (value == (this._collapsing_level == null))
                    this._collapsing_level = value ? this.collapsing_level : default(uint?);
            }
        }

        private bool ShouldSerializecollapsing_level() => this.collapsing_levelSpecified;

        private void Resetcollapsing_level() => this.collapsing_levelSpecified = false;

        private uint? _protocol_version_minor;

        /// <summary>
        /// The peer matches fields by tag number, not by name: minor is tag 7 and major is tag 8,
        /// in both this message and LogonResult.
        /// </summary>
        [ProtoMember(7, IsRequired = false, Name = @"protocol_version_minor", DataFormat = DataFormat.TwosComplement)]
        public uint protocol_version_minor
        {
            get { return this._protocol_version_minor ?? default(uint); }
            set { _protocol_version_minor = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool protocol_version_minorSpecified
        {
            get { return this._protocol_version_minor != null; }
            set
            {
                if (value == (this._protocol_version_minor == null))
                    this._protocol_version_minor = value ? this.protocol_version_minor : default(uint?);
            }
        }

        private bool ShouldSerializeprotocol_version_minor() => this.protocol_version_minorSpecified;

        private void Resetprotocol_version_minor() => this.protocol_version_minorSpecified = false;

        private uint? _protocol_version_major;

        [ProtoMember(8, IsRequired = false, Name = @"protocol_version_major", DataFormat = DataFormat.TwosComplement)]
        public uint protocol_version_major
        {
            get { return this._protocol_version_major ?? default(uint); }
            set { _protocol_version_major = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool protocol_version_majorSpecified
        {
            get { return this._protocol_version_major != null; }
            set
            {
                if (value == (this._protocol_version_major == null))
                    this._protocol_version_major = value ? this.protocol_version_major : default(uint?);
            }
        }

        private bool ShouldSerializeprotocol_version_major() => this.protocol_version_majorSpecified;

        private void Resetprotocol_version_major() => this.protocol_version_majorSpecified = false;

        /// <summary>
        /// Holds wire fields this class does not declare; Extensible.GetExtensionObject creates it
        /// only when createIfMissing is true.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
    }

    /// <summary>
    /// Server reply to a logon: a required result code, base time and protocol version, plus
    /// optional token, message, redirect and user id.
    /// </summary>
    [Serializable, ProtoContract(Name = @"LogonResult")]
    public class LogonResult : IExtensible
    {
        /// <summary>
        /// result_code is declared as uint rather than as this enum, so compare by casting, for
        /// example result_code == (uint)ResultCode.SUCCESS. Codes missing from the enum still
        /// decode without error.
        /// </summary>
        [ProtoContract(Name = @"ResultCode")]
        public enum ResultCode
        {
            [ProtoEnum(Name = @"SUCCESS", Value = 0)]
            SUCCESS = 0,
            [ProtoEnum(Name = @"FAILURE", Value = 101)]
            FAILURE = 101,
            [ProtoEnum(Name = @"NO_ONETIME_PASSWORD", Value = 103)]
            NO_ONETIME_PASSWORD = 103,
            [ProtoEnum(Name = @"PASSWORD_EXPIRED", Value = 104)]
            PASSWORD_EXPIRED = 104,
            [ProtoEnum(Name = @"CONCURRENT_SESSION", Value = 105)]
            CONCURRENT_SESSION = 105,
            [ProtoEnum(Name = @"REDIRECTED", Value = 106)]
            REDIRECTED = 106,
            [ProtoEnum(Name = @"ROUTINE_ERROR", Value = 107)]
            ROUTINE_ERROR = 107
        }

        /// <summary>
        /// Required and not nullable, so a newly constructed LogonResult reads 0, which equals
        /// SUCCESS, until a code is assigned or decoded.
        /// </summary>
        private uint _result_code;
        [ProtoMember(1, IsRequired = true, Name = @"result_code", DataFormat = DataFormat.TwosComplement)]
        public uint result_code
        {
            get { return this._result_code; }
            set { this._result_code = value; }
        }
        private string _base_time;
        /// <summary>
        /// The time value travels as text; any parsing is left to the caller.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"base_time", DataFormat = DataFormat.Default)]
        public string base_time
        {
            get { return this._base_time; }
            set { this._base_time = value; }
        }
        private string _session_token;

        [ProtoMember(3, IsRequired = false, Name = @"session_token", DataFormat = DataFormat.Default)]
        public string session_token
        {
            // Reads as empty when no token was sent; session_tokenSpecified tells whether the
            // server actually included one.
            get { return this._session_token ?? string.Empty; }
            set { this._session_token = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool session_tokenSpecified
        {
            get { return this._session_token != null; }
            set
            {
                if (value == (this._session_token == null))
                    this.session_token = value ? this.session_token : (string)null;
            }
        }

        private bool ShouldSerializesession_token() => this.session_tokenSpecified;

        private void Resetsession_token() => this.session_tokenSpecified = false;

        private string _text_message;

        [ProtoMember(4, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
        public string text_message
        {
            get { return this._text_message ?? string.Empty; }
            set { this._text_message = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool text_messageSpecified
        {
            get { return this._text_message != null; }
            set
            {
                if (value == (this._text_message == null))
                    this.text_message = value ? this.text_message : (string)null;
            }
        }

        private bool ShouldSerializetext_message() => this.text_messageSpecified;

        private void Resettext_message() => this.text_messageSpecified = false;

        private string _redirect_url;

        [ProtoMember(5, IsRequired = false, Name = @"redirect_url", DataFormat = DataFormat.Default)]
        public string redirect_url
        {
            // Reads as empty when absent; redirect_urlSpecified tells whether a redirect address
            // was actually sent.
            get { return this._redirect_url ?? string.Empty; }
            set { this._redirect_url = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool redirect_urlSpecified
        {
            get { return this._redirect_url != null; }
            set
            {
                if (value == (this._redirect_url == null))
                    this.redirect_url = value ? this.redirect_url : (string)null;
            }
        }

        private bool ShouldSerializeredirect_url() => this.redirect_urlSpecified;

        private void Resetredirect_url() => this.redirect_urlSpecified = false;

        private uint _protocol_version_minor;
        /// <summary>
        /// Required here, whereas the same field is optional in LogonInit, so a decoded result
        /// always carries a version number.
        /// </summary>
        [ProtoMember(6, IsRequired = true, Name = @"protocol_version_minor", DataFormat = DataFormat.TwosComplement)]
        public uint protocol_version_minor
        {
            get { return this._protocol_version_minor; }
            set { this._protocol_version_minor = value; }
        }
        private uint _protocol_version_major;
        [ProtoMember(7, IsRequired = true, Name = @"protocol_version_major", DataFormat = DataFormat.TwosComplement)]
        public uint protocol_version_major
        {
            get { return this._protocol_version_major; }
            set { this._protocol_version_major = value; }
        }
        private int? _user_id;

        /// <summary>
        /// ZigZag encoding keeps small negative values short: for example, -1 is written as 1 and 1
        /// as 2, each taking one byte.
        /// </summary>
        [ProtoMember(8, IsRequired = false, Name = @"user_id", DataFormat = DataFormat.ZigZag)]
        public int user_id
        {
            // Reads 0 when the server sent no user id; user_idSpecified distinguishes that case
            // from an actual id of 0.
            get { return this._user_id ?? default(int); }
            set { _user_id = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool user_idSpecified
        {
            get { return this._user_id != null; }
            set
            {
                if (value == (this._user_id == null))
                    this._user_id = value ? this.user_id : default(int?);
            }
        }

        private bool ShouldSerializeuser_id() => this.user_idSpecified;

        private void Resetuser_id() => this.user_idSpecified = false;

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
    }

    /// <summary>
    /// Client-side logon container in which every member is optional. Unset references and an empty
    /// list add nothing to the encoded message.
    /// </summary>
    [Serializable, ProtoContract(Name = @"LogonRoutineClient")]
    public class LogonRoutineClient : IExtensible
    {
        /// <summary>
        /// A null value means the field is absent, and DefaultValue(null) records null as this
        /// property's default.
        /// </summary>
        private LogonInit _logon_init = default;
        [ProtoMember(1, IsRequired = false, Name = @"logon_init", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public LogonInit logon_init
        {
            get { return this._logon_init; }
            set { this._logon_init = value; }
        }

        /// <summary>
        /// The list is created with the object and has no setter, so callers add or clear items
        /// rather than replace it, and protobuf-net appends decoded items into it. Each item is
        /// written as a separate tag-2 entry.
        /// </summary>
        private readonly List<PasswordResponse> _password_response = new List<PasswordResponse>();
        [ProtoMember(2, Name = @"password_response", DataFormat = DataFormat.Default)]
        public List<PasswordResponse> password_response => this._password_response;

        /// <summary>
        /// Nullable so that an explicit false answer can be sent and distinguished from no answer
        /// at all.
        /// </summary>
        private bool? _trader_agreement_accepted;

        [ProtoMember(3, IsRequired = false, Name = @"trader_agreement_accepted", DataFormat = DataFormat.Default)]
        public bool trader_agreement_accepted
        {
            get { return this._trader_agreement_accepted ?? default(bool); }
            set { _trader_agreement_accepted = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool trader_agreement_acceptedSpecified
        {
            get { return this._trader_agreement_accepted != null; }
            set
            {
                // Same transition rule as the other Specified setters: turning on an unset field
                // stores false, and turning off a set field clears it.
                if (value == (this._trader_agreement_accepted == null))
                    this._trader_agreement_accepted = value ? this.trader_agreement_accepted : default(bool?);
            }
        }

        private bool ShouldSerializetrader_agreement_accepted() => this.trader_agreement_acceptedSpecified;

        private void Resettrader_agreement_accepted() => this.trader_agreement_acceptedSpecified = false;

        /// <summary>
        /// A null value means no abort is requested, and the field is omitted from the message.
        /// </summary>
        private AbortRoutine _abort_logon;
        [DefaultValue(null)]
        [ProtoMember(4, IsRequired = false, Name = @"abort_logon", DataFormat = DataFormat.Default)]
        public AbortRoutine abort_logon
        {
            get { return this._abort_logon; }
            set { this._abort_logon = value; }
        }
        /// <summary>
        /// Per-instance store for fields this class does not declare, allocated lazily on first
        /// request.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
    }
}
