/*
 * Defines protobuf-net message contracts for placing orders, changing user attributes and
 * requesting demo credentials, plus the result messages for two of them. Each property carries a
 * ProtoMember attribute whose number is its wire tag, and protobuf-net reads and writes the
 * messages through these public properties. Each optional field keeps a nullable backing field
 * where null means absent. A paired Specified property and the ShouldSerialize and Reset methods
 * expose that state, so the serializer skips absent fields. Every class implements IExtensible and
 * keeps an extension object, so fields with unknown tags read from the wire can travel with the
 * object.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;

namespace WebAPI
{

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ModifyUserAttributeResult")]
    public partial class ModifyUserAttributeResult : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Required tag 1, so protobuf-net writes it even when it is 0. Unlike the optional fields,
        /// it has no Specified pair.
        /// </summary>
        private uint _request_id;
        /// <summary>
        /// Stored as a plain uint rather than the nested ResultCode enum, so any numeric code from
        /// the wire is kept as-is. To test for success, compare it with (uint)ResultCode.SUCCESS.
        /// </summary>
        private uint _result_code;
        /// <summary>
        /// Null means the optional tag 3 is absent. The getter hides this by returning "".
        /// </summary>
        private string _text_message;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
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

        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"result_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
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

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            get
            {
                // Reading never yields null. An absent field reads as "", so only
                // text_messageSpecified tells an absent field from an explicitly empty one.
                return this._text_message ?? "";
            }
            set
            {
                // Assigning null here clears the field, the same as setting text_messageSpecified
                // to false.
                this._text_message = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool text_messageSpecified
        {
            get
            {
                return this._text_message != null;
            }
            set
            {
                // Acts only when the requested state differs from the current one. With
                // _text_message null, setting true passes the check (true == true) and stores the
                // getter's "", making the field present but empty. Setting true again changes
                // nothing and keeps any existing text.
                if (value == (this._text_message == null))
                {
                    this._text_message = value ?
                        this.text_message : (string) null;
                }
            }
        }
        /// <summary>
        /// protobuf-net finds these by name pattern. Returning false leaves tag 3 off the wire, and
        /// Reset returns the field to absent.
        /// </summary>
        private bool ShouldSerializetext_message() { return text_messageSpecified; }
        private void Resettext_message() { text_messageSpecified = false; }

        /// <summary>
        /// Holds wire fields that match no ProtoMember tag, so they survive a read followed by a
        /// write. It stays null until the library asks for it with createIfMissing set to true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;

        /// <summary>
        /// Explicit interface implementation, reachable only through IExtensible. Passing the field
        /// by ref lets the helper create the extension object and store it here on first use.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing); }

        /// <summary>
        /// Codes for interpreting result_code. No member of this class has this type, so the
        /// serializer never reads or writes the enum itself for this message.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"ResultCode")]
        public enum ResultCode
        {

            [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
            SUCCESS = 0,

            /// <summary>
            /// Failure is 101, not 1, so a nonzero result_code other than 101 matches neither name.
            /// </summary>
            [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
            FAILURE = 101
        }

    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ModifyUserAttributes")]
    public partial class ModifyUserAttributes : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Public parameterless constructor, so a serializer can create an empty instance and then
        /// fill its properties.
        /// </summary>
        public ModifyUserAttributes() {}
        
        /// <summary>
        /// Required tag 1 with no fallback in the getter. A new instance holds null until it is
        /// assigned.
        /// </summary>
        private string _chain_order_id;
        private int _account_id;
        /// <summary>
        /// Created once and never replaced, so it is never null. With no setter, readers and the
        /// deserializer work on this same list instance.
        /// </summary>
        private readonly global::System.Collections.Generic.List<UserAttribute> _user_attribute = new global::System.Collections.Generic.List<UserAttribute>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"chain_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string chain_order_id
        {
            get
            {
                return this._chain_order_id;
            }
            set
            {
                this._chain_order_id = value;
            }
        }

        /// <summary>
        /// ZigZag encodes the value as sint32, so small negative ids stay short: -1 maps to 1 and 1
        /// maps to 2 before varint encoding. Under TwosComplement, a negative int would take ten
        /// bytes.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int account_id
        {
            get
            {
                return this._account_id;
            }
            set
            {
                this._account_id = value;
            }
        }

        /// <summary>
        /// Repeated field: each UserAttribute is written as its own tag-3 entry, in list order, and
        /// an empty list writes nothing. Callers add or clear items instead of assigning a new
        /// list.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, Name=@"user_attribute", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<UserAttribute> user_attribute
        {
            get
            {
                return this._user_attribute;
            }
        }

        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing); }
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"NewCompoundOrder")]
    public partial class NewCompoundOrder : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Nested message on required tag 1. It holds null until assigned.
        /// </summary>
        private CompoundOrder _compound_order;
        /// <summary>
        /// Nullable so an absent field can be told apart from an explicit false.
        /// </summary>
        private bool? _partial_fills_handling;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"compound_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public CompoundOrder compound_order
        {
            get
            {
                return this._compound_order;
            }
            set
            {
                this._compound_order = value;
            }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"partial_fills_handling", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool partial_fills_handling
        {
            get
            {
                // Absent means true: a message without tag 2 reads as partial fills handling
                // enabled. A sender must store false explicitly to turn it off.
                return this._partial_fills_handling ?? true;
            }
            set
            {
                this._partial_fills_handling = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool partial_fills_handlingSpecified
        {
            get
            {
                return this._partial_fills_handling != null;
            }
            set
            {
                // Setting true while null stores the default true, so the field is then written
                // carrying that default. Setting false drops it back to null, after which the
                // getter still reports true.
                if (value == (this._partial_fills_handling == null))
                {
                    this._partial_fills_handling = value ?
                        this.partial_fills_handling : (bool?) null;
                }
            }
        }
        /// <summary>
        /// Returning false here makes protobuf-net omit tag 2.
        /// </summary>
        private bool ShouldSerializepartial_fills_handling() { return partial_fills_handlingSpecified; }
        private void Resetpartial_fills_handling() { partial_fills_handlingSpecified = false; }

        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing); }
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"NewOrder")]
    public partial class NewOrder : global::ProtoBuf.IExtensible
    {
        private Order _order;
        /// <summary>
        /// Null means absent. The getter reports false in that case.
        /// </summary>
        private bool? _suspend;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public Order order
        {
            get
            {
                return this._order;
            }
            set
            {
                this._order = value;
            }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"suspend", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool suspend
        {
            get
            {
                // Absent reads as false, the opposite of partial_fills_handling's fallback of true
                // in NewCompoundOrder. The two optional booleans therefore need separate default
                // handling.
                return this._suspend ?? false;
            }
            set
            {
                this._suspend = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool suspendSpecified
        {
            get
            {
                return this._suspend != null;
            }
            set
            {
                // With _suspend null, setting true stores false (the fallback) and marks the field
                // present. With _suspend holding true, setting false clears it to null rather than
                // storing false, and the getter then returns false.
                if (value == (this._suspend == null))
                {
                    this._suspend = value ?
                        this.suspend : (bool?) null;
                }
            }
        }
        /// <summary>
        /// Tag 2 is written only when the backing field is non-null, including when it holds false.
        /// </summary>
        private bool ShouldSerializesuspend() { return suspendSpecified; }
        private void Resetsuspend() { suspendSpecified = false; }

        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing); }
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ObtainDemoCredentials")]
    public partial class ObtainDemoCredentials : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// The first four strings are required tags 1 to 4. They start null and, unlike
        /// private_label, have no "" fallback in their getters.
        /// </summary>
        private string _client_id;
        private string _first_name;
        private string _second_name;
        private string _e_mail;
        /// <summary>
        /// Only optional field of this message. Null means tag 5 is not sent.
        /// </summary>
        private string _private_label;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"client_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string client_id
        {
            get
            {
                return this._client_id;
            }
            set
            {
                this._client_id = value;
            }
        }

        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"first_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string first_name
        {
            get
            {
                return this._first_name;
            }
            set
            {
                this._first_name = value;
            }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"second_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string second_name
        {
            get
            {
                return this._second_name;
            }
            set
            {
                this._second_name = value;
            }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"e_mail", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string e_mail
        {
            get
            {
                return this._e_mail;
            }
            set
            {
                this._e_mail = value;
            }
        }

        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"private_label", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string private_label
        {
            get
            {
                // Absent reads as "". Assign a value, or set private_labelSpecified to true, to
                // send the tag.
                return this._private_label ?? "";
            }
            set
            {
                this._private_label = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool private_labelSpecified
        {
            get
            {
                return this._private_label != null;
            }
            set
            {
                // Setting true on an absent label stores "", so an empty tag 5 is written. Setting
                // false clears any stored label.
                if (value == (this._private_label == null))
                {
                    this._private_label = value ?
                        this.private_label : (string) null;
                }
            }
        }
        private bool ShouldSerializeprivate_label() { return private_labelSpecified; }
        private void Resetprivate_label() { private_labelSpecified = false; }

        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing); }
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ObtainDemoCredentialsResult")]
    public partial class ObtainDemoCredentialsResult : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Required and not nullable, so it has no Specified pair and is always written.
        /// </summary>
        private uint _result_code;
        private string _user_name;
        /// <summary>
        /// user_name, password and text_message are all optional, so a reply may omit any of them.
        /// Check their Specified properties rather than testing for empty strings.
        /// </summary>
        private string _password;
        private string _text_message;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"result_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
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

        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"user_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string user_name
        {
            get
            {
                // Returns "" when tag 2 was not received.
                return this._user_name ?? "";
            }
            set
            {
                this._user_name = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool user_nameSpecified
        {
            get
            {
                return this._user_name != null;
            }
            set
            {
                // Same toggle rule as the other Specified setters: setting true on null stores "",
                // and setting false discards the stored name.
                if (value == (this._user_name == null))
                {
                    this._user_name = value ?
                        this.user_name : (string) null;
                }
            }
        }
        private bool ShouldSerializeuser_name() { return user_nameSpecified; }
        private void Resetuser_name() { user_nameSpecified = false; }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"password", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string password
        {
            get
            {
                // Returns "" when tag 3 was not received.
                return this._password ?? "";
            }
            set
            {
                this._password = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool passwordSpecified
        {
            get
            {
                return this._password != null;
            }
            set
            {
                // Setting false sets the backing field to null, so tag 3 is left out on the next
                // write.
                if (value == (this._password == null))
                {
                    this._password = value ?
                        this.password : (string) null;
                }
            }
        }
        private bool ShouldSerializepassword() { return passwordSpecified; }
        private void Resetpassword() { passwordSpecified = false; }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            get
            {
                // Returns "" when tag 4 was not received.
                return this._text_message ?? "";
            }
            set
            {
                this._text_message = value;
            }
        }

        [XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool text_messageSpecified
        {
            get
            {
                return this._text_message != null;
            }
            set
            {
                // Setting true while absent stores "". Setting true again leaves existing text
                // untouched.
                if (value == (this._text_message == null))
                {
                    this._text_message = value ?
                        this.text_message : (string) null;
                }
            }
        }
        private bool ShouldSerializetext_message() { return text_messageSpecified; }
        private void Resettext_message() { text_messageSpecified = false; }

        private global::ProtoBuf.IExtension extensionObject;

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing); }

        /// <summary>
        /// Same two codes as ModifyUserAttributeResult.ResultCode, but a separate nested type, so
        /// one cannot be used where the other is expected without a cast. As there, result_code
        /// stays a uint, so compare it against a cast value.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"ResultCode")]
        public enum ResultCode
        {

            [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
            SUCCESS = 0,

            [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
            FAILURE = 101
        }

    }
}
