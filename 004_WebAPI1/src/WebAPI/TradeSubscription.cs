namespace WebAPI {
    /// <summary>
    /// Holds one trade subscription request as a protocol buffer message; each optional scalar
    /// lives in a nullable field, so "never set" stays distinct from a value of zero or false.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"TradeSubscription")]
    public class TradeSubscription : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Nothing runs here beyond the field initializers: every optional field starts null
        /// (unset) and the scope list starts empty, so a fresh instance carries only the two
        /// required members, id and subscribe.
        /// </summary>
        public TradeSubscription() {}
        
        /// <summary>
        /// _id and _subscribe are plain, non-nullable fields because their members are required;
        /// they start at 0 and false and have no Specified flag.
        /// </summary>
        private uint _id;
        /// <summary>
        /// A null here means the member is absent; the public getter hides that by returning 0, so
        /// callers must check publication_typeSpecified to tell absent from zero.
        /// </summary>
        private System.Nullable<uint> _publication_type = default(System.Nullable<uint>);
        private System.Nullable<uint> _account_id = default(System.Nullable<uint>);
        /// <summary>
        /// Reference type, so default(string) is already null and means absent; the getter turns
        /// that into an empty string.
        /// </summary>
        private string _sales_series_number = default(string);
        private System.Nullable<uint> _brokerage_id = default(System.Nullable<uint>);
        private bool _subscribe;
        private System.Nullable<long> _last_order_update_utc_time = default(System.Nullable<long>);
        private System.Nullable<bool> _skip_orders_snapshot = default(System.Nullable<bool>);
        private System.Nullable<bool> _confirmed_positions_only = default(System.Nullable<bool>);
        private System.Nullable<uint> _matching_algorithm = default(System.Nullable<uint>);
        private System.Nullable<bool> _match_intraday_first = default(System.Nullable<bool>);
        private System.Nullable<uint> _historical_matching_algorithm = default(System.Nullable<uint>);
        /// <summary>
        /// Readonly and created once per instance: callers and the deserializer add to this list
        /// rather than replace it, which is why the property has no setter.
        /// </summary>
        private readonly global::System.Collections.Generic.List<uint> _subscription_scope = new global::System.Collections.Generic.List<uint>();

        /// <summary>
        /// Required member: it is written on every serialization, including when it is still 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Each element is a uint written as a varint; values are not checked against
        /// SubscriptionScope, so (uint)SubscriptionScope.POSITIONS, which is 2, and an undefined 7
        /// are stored alike.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name=@"subscription_scope", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::System.Collections.Generic.List<uint> subscription_scope
        {
            get { return _subscription_scope; }
        }
  
        /// <summary>
        /// Raw uint rather than the nested PublicationType enum; assign a member by casting, e.g.
        /// (uint)PublicationType.BROKERAGE gives 3. Setting any value, even 0, makes the member
        /// present.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"publication_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint publication_type
        {
            get { return _publication_type ?? default(uint); }
            set { _publication_type = value; }
        }
        /// <summary>
        /// XmlIgnore keeps the flag from being written to XML as an element of its own, and
        /// Browsable(false) hides it from property grids; the flag only reflects whether the
        /// backing field is null.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool publication_typeSpecified
        {
            get { return _publication_type != null; }
            set
            {
                // The condition is true only when the flag would change state. Setting true on an
                // unset member stores the getter's fallback, 0, so it becomes present with value
                // 0; setting false on a set member nulls it; otherwise the stored value is kept,
                // so setting true over an existing 5 leaves 5.
                if (value == (_publication_type == null)) _publication_type = value ? this.publication_type : (uint?)null;
            }
        }
        /// <summary>
        /// protobuf-net finds ShouldSerialize and Reset methods by name: this one keeps the member
        /// off the wire while it is unset, and the Reset method returns it to unset.
        /// </summary>
        private bool ShouldSerializepublication_type() { return publication_typeSpecified; }
        private void Resetpublication_type() { publication_typeSpecified = false; }
        /// <summary>
        /// Same nullable pattern as publication_type: unset reads as 0, and only
        /// account_idSpecified tells the two apart.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint account_id
        {
            get { return _account_id ?? default(uint); }
            set { _account_id = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool account_idSpecified
        {
            get { return _account_id != null; }
            set
            {
                if (value == (_account_id == null)) _account_id = value ? this.account_id : (uint?)null;
            }
        }
        private bool ShouldSerializeaccount_id() { return account_idSpecified; }
        private void Resetaccount_id() { account_idSpecified = false; }
        /// <summary>
        /// DataFormat.Default for a string means length-prefixed UTF-8. Assigning null clears the
        /// member, while assigning an empty string makes it present but empty.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"sales_series_number", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string sales_series_number
        {
            get { return _sales_series_number ?? ""; }
            set { _sales_series_number = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool sales_series_numberSpecified
        {
            get { return _sales_series_number != null; }
            set
            {
                // Setting the flag true on an unset string stores the empty string returned by the
                // getter, so the member is then written as a zero-length string.
                if (value == (_sales_series_number == null)) _sales_series_number = value ? this.sales_series_number : (string)null;
            }
        }
        private bool ShouldSerializesales_series_number() { return sales_series_numberSpecified; }
        private void Resetsales_series_number() { sales_series_numberSpecified = false; }
        /// <summary>
        /// Same pattern again; unset reads as 0 and is not written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"brokerage_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint brokerage_id
        {
            get { return _brokerage_id ?? default(uint); }
            set { _brokerage_id = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool brokerage_idSpecified
        {
            get { return _brokerage_id != null; }
            set
            {
                if (value == (_brokerage_id == null)) _brokerage_id = value ? this.brokerage_id : (uint?)null;
            }
        }
        private bool ShouldSerializebrokerage_id() { return brokerage_idSpecified; }
        private void Resetbrokerage_id() { brokerage_idSpecified = false; }
        /// <summary>
        /// Required bool: always written, false included, so a request whose subscribe was never
        /// touched still carries false.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"subscribe", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool subscribe
        {
            get { return _subscribe; }
            set { _subscribe = value; }
        }
        /// <summary>
        /// ZigZag maps signed values to small unsigned varints, e.g. 0 to 0, -1 to 1 and 1 to 2, so
        /// a negative number does not take the ten bytes a two's-complement varint would need.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"last_order_update_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long last_order_update_utc_time
        {
            get { return _last_order_update_utc_time ?? default(long); }
            set { _last_order_update_utc_time = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool last_order_update_utc_timeSpecified
        {
            get { return _last_order_update_utc_time != null; }
            set
            {
                if (value == (_last_order_update_utc_time == null)) _last_order_update_utc_time = value ? this.last_order_update_utc_time : (long?)null;
            }
        }
        private bool ShouldSerializelast_order_update_utc_time() { return last_order_update_utc_timeSpecified; }
        private void Resetlast_order_update_utc_time() { last_order_update_utc_timeSpecified = false; }
        /// <summary>
        /// Unset reads as false, the same as an explicit false; check skip_orders_snapshotSpecified
        /// to learn whether a value was actually sent.
        /// </summary>
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"skip_orders_snapshot", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool skip_orders_snapshot
        {
            get { return _skip_orders_snapshot ?? default(bool); }
            set { _skip_orders_snapshot = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool skip_orders_snapshotSpecified
        {
            get { return _skip_orders_snapshot != null; }
            set
            {
                if (value == (_skip_orders_snapshot == null)) _skip_orders_snapshot = value ? this.skip_orders_snapshot : (bool?)null;
            }
        }
        private bool ShouldSerializeskip_orders_snapshot() { return skip_orders_snapshotSpecified; }
        private void Resetskip_orders_snapshot() { skip_orders_snapshotSpecified = false; }
        /// <summary>
        /// Like skip_orders_snapshot, an unset value and an explicit false read the same through
        /// this getter.
        /// </summary>
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"confirmed_positions_only", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool confirmed_positions_only
        {
            get { return _confirmed_positions_only ?? default(bool); }
            set { _confirmed_positions_only = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool confirmed_positions_onlySpecified
        {
            get { return _confirmed_positions_only != null; }
            set
            {
                if (value == (_confirmed_positions_only == null)) _confirmed_positions_only = value ? this.confirmed_positions_only : (bool?)null;
            }
        }
        private bool ShouldSerializeconfirmed_positions_only() { return confirmed_positions_onlySpecified; }
        private void Resetconfirmed_positions_only() { confirmed_positions_onlySpecified = false; }
        /// <summary>
        /// Raw uint; e.g. (uint)MatchingAlgorithm.LIFO is 3. Unset reads as 0, which matches no
        /// MatchingAlgorithm member.
        /// </summary>
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"matching_algorithm", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint matching_algorithm
        {
            get { return _matching_algorithm ?? default(uint); }
            set { _matching_algorithm = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool matching_algorithmSpecified
        {
            get { return _matching_algorithm != null; }
            set
            {
                if (value == (_matching_algorithm == null)) _matching_algorithm = value ? this.matching_algorithm : (uint?)null;
            }
        }
        private bool ShouldSerializematching_algorithm() { return matching_algorithmSpecified; }
        private void Resetmatching_algorithm() { matching_algorithmSpecified = false; }
        /// <summary>
        /// Presence is tracked apart from the value, so false can be sent explicitly or left out
        /// entirely.
        /// </summary>
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"match_intraday_first", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool match_intraday_first
        {
            get { return _match_intraday_first ?? default(bool); }
            set { _match_intraday_first = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool match_intraday_firstSpecified
        {
            get { return _match_intraday_first != null; }
            set
            {
                if (value == (_match_intraday_first == null)) _match_intraday_first = value ? this.match_intraday_first : (bool?)null;
            }
        }
        private bool ShouldSerializematch_intraday_first() { return match_intraday_firstSpecified; }
        private void Resetmatch_intraday_first() { match_intraday_firstSpecified = false; }
        /// <summary>
        /// Has its own presence flag apart from matching_algorithm, so either may be sent without
        /// the other; it takes the same kind of raw uint value.
        /// </summary>
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"historical_matching_algorithm", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint historical_matching_algorithm
        {
            get { return _historical_matching_algorithm ?? default(uint); }
            set { _historical_matching_algorithm = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool historical_matching_algorithmSpecified
        {
            get { return _historical_matching_algorithm != null; }
            set
            {
                if (value == (_historical_matching_algorithm == null)) _historical_matching_algorithm = value ? this.historical_matching_algorithm : (uint?)null;
            }
        }
        private bool ShouldSerializehistorical_matching_algorithm() { return historical_matching_algorithmSpecified; }
        private void Resethistorical_matching_algorithm() { historical_matching_algorithmSpecified = false; }
        
        /// <summary>
        /// No field of this class is typed with this enum or the two below it; the related members
        /// are plain uints, so values must be cast on the way in and out.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"PublicationType")]
        public enum PublicationType
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"ACCOUNT", Value=1)]
            ACCOUNT = 1,
            
            [global::ProtoBuf.ProtoEnum(Name=@"SALES_SERIES", Value=2)]
            SALES_SERIES = 2,
            
            [global::ProtoBuf.ProtoEnum(Name=@"BROKERAGE", Value=3)]
            BROKERAGE = 3,
            
            [global::ProtoBuf.ProtoEnum(Name=@"ALL_AUTHORIZED", Value=4)]
            ALL_AUTHORIZED = 4
        }
        
        /// <summary>
        /// Values start at 1, so an element of 0 in subscription_scope names no member.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"SubscriptionScope")]
        public enum SubscriptionScope
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"ORDERS", Value=1)]
            ORDERS = 1,
            
            [global::ProtoBuf.ProtoEnum(Name=@"POSITIONS", Value=2)]
            POSITIONS = 2,
            
            [global::ProtoBuf.ProtoEnum(Name=@"COLLATERAL", Value=3)]
            COLLATERAL = 3
        }
        
        /// <summary>
        /// HBHS is kept as it stands; the three members take 1 to 3, leaving 0 for an unset
        /// matching member.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"MatchingAlgorithm")]
        public enum MatchingAlgorithm
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"FIFO", Value=1)]
            FIFO = 1,
            
            [global::ProtoBuf.ProtoEnum(Name=@"HBHS", Value=2)]
            HBHS = 2,
            
            [global::ProtoBuf.ProtoEnum(Name=@"LIFO", Value=3)]
            LIFO = 3
        }
  
        /// <summary>
        /// Holds fields read from the wire that the class does not declare, so they can be carried
        /// along; it stays null until protobuf-net asks for it with createIfMissing true.
        /// </summary>
        private ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Explicit interface implementation, reachable only through an IExtensible reference;
        /// passing the field by ref lets the helper create the object and store it in this
        /// instance.
        /// </summary>
        ProtoBuf.IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    
    /// <summary>
    /// Message carrying an id, a numeric status and an optional text; it declares no constructor,
    /// so the fields start at 0, 0 and null.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"TradeSubscriptionStatus")]
    public class TradeSubscriptionStatus : global::ProtoBuf.IExtensible
    {
        private uint _id;
        /// <summary>
        /// Plain uint for a required member: a new instance reads 0, which equals
        /// StatusCode.SUCCESS, until a value is assigned.
        /// </summary>
        private uint _status_code;
        private string _text_message = default(string);
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Written on every serialization; compare through a cast, e.g. status_code ==
        /// (uint)StatusCode.FAILURE tests for 101.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"status_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint status_code
        {
            get { return _status_code; }
            set { _status_code = value; }
        }
        /// <summary>
        /// Unset reads as an empty string; text_messageSpecified tells a missing message from an
        /// empty one.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            get { return _text_message ?? ""; }
            set { _text_message = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool text_messageSpecified
        {
            get { return _text_message != null; }
            set
            {
                // As in TradeSubscription, the branch runs only when the flag changes: true on
                // null stores "", false on a present text nulls it.
                if (value == (_text_message == null)) _text_message = value ? this.text_message : (string)null;
            }
        }
        private bool ShouldSerializetext_message() { return text_messageSpecified; }
        private void Resettext_message() { text_messageSpecified = false; }
        [global::ProtoBuf.ProtoContract(Name=@"StatusCode")]
        public enum StatusCode
        {
            
            /// <summary>
            /// SUCCESS is 0, the default of an unassigned uint, and FAILURE jumps to 101;
            /// status_code still accepts any uint, so these names are not enforced.
            /// </summary>
            [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
            SUCCESS = 0,
            
            [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECTED", Value=1)]
            DISCONNECTED = 1,
            
            [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
            FAILURE = 101
        }
  
        /// <summary>
        /// Same unknown-field store as in TradeSubscription, created lazily on first request.
        /// </summary>
        private ProtoBuf.IExtension extensionObject;
        ProtoBuf.IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
