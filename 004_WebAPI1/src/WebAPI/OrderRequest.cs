/*
 * Describes one protobuf-net message: a required request_id plus optional nested messages for a
 * new order, modify, cancel, activate, compound order or user attribute change, and two optional
 * scalars. The optional string and uint each keep a nullable backing field, paired with a
 * Specified property and ShouldSerialize/Reset methods, so the serializer can tell "never set"
 * from an empty or zero value. Tags this class does not know are kept through the IExtensible
 * extension object.
 */
namespace WebAPI
{

    [System.Serializable]
    [ProtoBuf.ProtoContract(Name=@"OrderRequest")]
    public class OrderRequest : ProtoBuf.IExtensible
    {
        private uint _request_id;
        private NewOrder _new_order;
        private ModifyOrder _modify_order;
        private CancelOrder _cancel_order;
        private ActivateOrder _activate_order;
        private ModifyUserAttributes _modify_user_attributes;
        private string _on_behalf_of_user;
        private NewCompoundOrder _new_compound_order;
        private uint? _client_regulatory_algorithm_id;
        private ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Tag 1 is marked required, so it is written even when it is zero; TwosComplement writes the
    /// uint as a plain varint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id; }
      set { _request_id = value; }
    }

        /// <summary>
        /// Each nested message, at tags 2 to 6 and 8, is set and read on its own; a null reference
        /// is left out of the output, as DefaultValue(null) declares.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"new_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public NewOrder new_order
        {
            get { return _new_order; }
            set { _new_order = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"modify_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public ModifyOrder modify_order
        {
            get { return _modify_order; }
            set { _modify_order = value; }
        }

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"cancel_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public CancelOrder cancel_order
        {
            get { return _cancel_order; }
            set { _cancel_order = value; }
        }

        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"activate_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public ActivateOrder activate_order
        {
            get { return _activate_order; }
            set { _activate_order = value; }
        }

        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"modify_user_attributes", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public ModifyUserAttributes modify_user_attributes
        {
            get { return _modify_user_attributes; }
            set { _modify_user_attributes = value; }
        }

        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"on_behalf_of_user", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string on_behalf_of_user
        {
            // An unset value reads as an empty string, so callers cannot tell unset from empty
            // here; use on_behalf_of_userSpecified for that.
            get { return _on_behalf_of_user ?? ""; }
            set { _on_behalf_of_user = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool on_behalf_of_userSpecified
        {
            get { return _on_behalf_of_user != null; }
            // This only acts when the flag would change. Setting true on an unset field stores the
            // getter's "", so an empty string is then written; setting false drops any value back
            // to null.
            set { if (value == (_on_behalf_of_user == null)) _on_behalf_of_user = value ? this.on_behalf_of_user : (string)null; }
        }
        /// <summary>
        /// protobuf-net finds ShouldSerialize and Reset by name, so the field is written only when
        /// a value was set, even an empty one.
        /// </summary>
        private bool ShouldSerializeon_behalf_of_user() { return on_behalf_of_userSpecified; }
        private void Reseton_behalf_of_user() { on_behalf_of_userSpecified = false; }

        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"new_compound_order", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public NewCompoundOrder new_compound_order
        {
            get { return _new_compound_order; }
            set { _new_compound_order = value; }
        }

        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"client_regulatory_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint client_regulatory_algorithm_id
        {
            // An unset id reads as 0, the same as an explicit 0; only the nullable field keeps the
            // two apart.
            get { return _client_regulatory_algorithm_id ?? default(uint); }
            set { _client_regulatory_algorithm_id = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool client_regulatory_algorithm_idSpecified
        {
            get { return _client_regulatory_algorithm_id != null; }
            // Setting true on an unset id stores 0, so that 0 is then written; setting false
            // clears it.
            set { if (value == (_client_regulatory_algorithm_id == null)) _client_regulatory_algorithm_id = value ? this.client_regulatory_algorithm_id : (uint?)null; }
        }
        private bool ShouldSerializeclient_regulatory_algorithm_id() { return client_regulatory_algorithm_idSpecified; }
        private void Resetclient_regulatory_algorithm_id() { client_regulatory_algorithm_idSpecified = false; }

        /// <summary>
        /// Unknown tags read from the wire go into extensionObject, which is created on demand when
        /// createIfMissing is true, so they survive a re-serialize.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
}
