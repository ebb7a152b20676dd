/*
 * Defines protobuf-net message contracts for a logon reply, a market data subscription request and
 * its status reply, and a set of market values. Each class maps its properties to protobuf field
 * numbers through ProtoMember attributes, and the serializer reads and writes the fields through
 * those properties. Each optional scalar or string field keeps a nullable backing field, so "not
 * set" stays separate from zero or empty. A matching Specified property and ShouldSerialize/Reset
 * methods, found by protobuf-net through their names, expose that presence. Each class also keeps
 * an extension object that holds wire fields it does not declare, so a read-then-write round trip
 * keeps them.
 */
namespace WebAPI
{
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"LogonRoutineServer")]
    public class LogonRoutineServer : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Null means field 1 is absent. DefaultValue(null) tells the serializer that null is the
        /// default, so nothing is written for it.
        /// </summary>
        private WebAPI.LogonResult _logon_result;
        /// <summary>
        /// Null means field 3 was never set. The public getter hides this by returning an empty
        /// string, so test presence through trader_agreement_urlSpecified.
        /// </summary>
        private string _trader_agreement_url;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"logon_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public WebAPI.LogonResult logon_result
        {
            get { return _logon_result; }
            set { _logon_result = value; }
        }
        /// <summary>
        /// The list is created once and has no setter, so while reading, the serializer appends
        /// each repeated field 2 entry to this same instance. An empty list writes no entries.
        /// </summary>
        private readonly global::System.Collections.Generic.List<WebAPI.PasswordRequest> _password_request = new global::System.Collections.Generic.List<WebAPI.PasswordRequest>();
        [global::ProtoBuf.ProtoMember(2, Name=@"password_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<WebAPI.PasswordRequest> password_request
        {
            get { return _password_request; }
        }
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"trader_agreement_url", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string trader_agreement_url
        {
            // Callers can't tell "absent" from "sent as empty" through this getter alone.
            // Assigning null through the setter unsets the field again.
            get { return _trader_agreement_url ?? string.Empty; }
            set { _trader_agreement_url = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool trader_agreement_urlSpecified
        {
            get { return null != this._trader_agreement_url; }
            // The assignment acts only when it changes presence. Setting true while the field is
            // null stores the getter's result, an empty string. Setting false while it holds text
            // nulls it. Setting the state it already has changes nothing, so "abc" set to true
            // stays "abc".
            set { if(value == (null == this._trader_agreement_url)) this._trader_agreement_url = value ? this.trader_agreement_url : (string)null; }
        }
        /// <summary>
        /// protobuf-net consults this by name before writing field 3. An unset URL is left out of
        /// the output, while one explicitly set to empty is still written.
        /// </summary>
        private bool ShouldSerializetrader_agreement_url() { return trader_agreement_urlSpecified; }
        /// <summary>
        /// Clearing goes through the Specified setter, which nulls the backing field.
        /// </summary>
        private void Resettrader_agreement_url() { trader_agreement_urlSpecified = false; }
        /// <summary>
        /// Created lazily by Extensible.GetExtensionObject, and only when createIfMissing is true.
        /// It keeps fields read from the wire whose numbers this class doesn't declare, so they are
        /// written back out.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    
    /// <summary>
    /// Both fields are required and have no ShouldSerialize method, so they are written on every
    /// serialize, even when they hold zero.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MarketDataSubscription")]
    public class MarketDataSubscription : global::ProtoBuf.IExtensible
    {
        private uint _contract_id;
        /// <summary>
        /// TwosComplement writes the uint as a plain varint: 5 takes one byte and 300 takes two.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint contract_id
        {
            get { return _contract_id; }
            set { _contract_id = value; }
        }
        private uint _level;
        /// <summary>
        /// The field is a raw uint rather than the nested Level enum, so callers cast between them.
        /// Values outside 0 to 4 pass through here unchecked.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = true, Name=@"level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint level
        {
            get { return _level; }
            set { _level = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// Nothing in this class links these values to the level property; only a cast connects
        /// them.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"Level")]
        public enum Level
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"NONE", Value=0)]
            NONE = 0,
            [global::ProtoBuf.ProtoEnum(Name=@"TRADES", Value=1)]
            TRADES = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"TRADES_BBA", Value=2)]
            TRADES_BBA = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"TRADES_BBA_VOLUMES", Value=3)]
            TRADES_BBA_VOLUMES = 3,
            [global::ProtoBuf.ProtoEnum(Name=@"TRADES_BBA_DOM", Value=4)]
            TRADES_BBA_DOM = 4
        }
    }
    
    /// <summary>
    /// contract_id and level match the subscription request's fields. status_code and level are raw
    /// uints, and callers compare them against the nested StatusCode and Level values by casting.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MarketDataSubscriptionStatus")]
    public class MarketDataSubscriptionStatus : global::ProtoBuf.IExtensible
    {
        private uint _contract_id;
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint contract_id
        {
            get { return _contract_id; }
            set { _contract_id = value; }
        }
        private uint _status_code;
        /// <summary>
        /// Required like the other uint fields, so a value of 0 is still written.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = true, Name=@"status_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint status_code
        {
            get { return _status_code; }
            set { _status_code = value; }
        }
        private uint _level;
        [global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = true, Name=@"level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint level
        {
            get { return _level; }
            set { _level = value; }
        }
        private string _text_message;
        /// <summary>
        /// Optional field 4, with the same null-means-absent handling as trader_agreement_url.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            get { return _text_message ?? string.Empty; }
            set { _text_message = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool text_messageSpecified
        {
            get { return null != this._text_message; }
            // Setting true on an unset message stores an empty string, so the field is then
            // written as empty. Setting false drops any stored text.
            set { if(value == (null == this._text_message)) this._text_message = value ? this.text_message : (string)null; }
        }
        /// <summary>
        /// When this returns false, the serializer skips field 4 entirely.
        /// </summary>
        private bool ShouldSerializetext_message() { return text_messageSpecified; }
        private void Resettext_message() { text_messageSpecified = false; }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

        /// <summary>
        /// The numbers jump from 1 to 101, so a test such as status_code &gt; 1 separates codes 101
        /// to 104 from 0 and 1 in this list.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name=@"StatusCode")]
        public enum StatusCode
        {
            
            [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
            SUCCESS = 0,
            [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECTED", Value=1)]
            DISCONNECTED = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
            FAILURE = 101,
            [global::ProtoBuf.ProtoEnum(Name=@"INVALID_PARAMS", Value=102)]
            INVALID_PARAMS = 102,
            [global::ProtoBuf.ProtoEnum(Name=@"ACCESS_DENIED", Value=103)]
            ACCESS_DENIED = 103,
            [global::ProtoBuf.ProtoEnum(Name=@"DELETED", Value=104)]
            DELETED = 104
        }
    }
    
    /// <summary>
    /// Every field is optional, so a message may carry any subset of them. Check each ...Specified
    /// property before trusting a value, because an absent price reads as 0.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MarketValues")]
    public class MarketValues : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// A null backing field means open_price was not received or not assigned.
        /// </summary>
        private int? _open_price;
        /// <summary>
        /// ZigZag keeps small negative numbers short: -1 encodes as 1, 1 as 2 and -2 as 3. A
        /// negative price then costs one byte, instead of the ten a two's complement negative int
        /// takes as a varint.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = false, Name=@"open_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int open_price
        {
            get { return _open_price ?? default(int); }
            // Any assignment, including 0, makes the field present, and so it gets written.
            set { _open_price = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool open_priceSpecified
        {
            get { return this._open_price != null; }
            // Setting true on an unset price stores 0 and marks it for writing. Setting false
            // discards whatever value was stored.
            set { if(value == (this._open_price == null)) this._open_price = value ? this.open_price : (int?)null; }
        }
        /// <summary>
        /// protobuf-net uses this by name to leave an unset open_price out of the output.
        /// </summary>
        private bool ShouldSerializeopen_price() { return open_priceSpecified; }
        private void Resetopen_price() { open_priceSpecified = false; }

        private int? _high_price;
        /// <summary>
        /// The other price fields follow the same pattern as open_price: a nullable int, ZigZag
        /// format, and a Specified flag.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false, Name=@"high_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int high_price
        {
            get { return _high_price ?? default(int); }
            set { _high_price = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool high_priceSpecified
        {
            get { return this._high_price != null; }
            set { if(value == (this._high_price == null)) this._high_price = value ? this.high_price : (int?)null; }
        }
        private bool ShouldSerializehigh_price() { return high_priceSpecified; }
        private void Resethigh_price() { high_priceSpecified = false; }

        private int? _low_price;
        [global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false, Name=@"low_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int low_price
        {
            get { return _low_price ?? default(int); }
            set { _low_price = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool low_priceSpecified
        {
            get { return this._low_price != null; }
            set { if(value == (this._low_price == null)) this._low_price = value ? this.low_price : (int?)null; }
        }
        private bool ShouldSerializelow_price() { return low_priceSpecified; }
        private void Resetlow_price() { low_priceSpecified = false; }

        private int? _close_price;
        [global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false, Name=@"close_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int close_price
        {
            get { return _close_price ?? default(int); }
            set { _close_price = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool close_priceSpecified
        {
            get { return this._close_price != null; }
            set { if(value == (this._close_price == null)) this._close_price = value ? this.close_price : (int?)null; }
        }
        private bool ShouldSerializeclose_price() { return close_priceSpecified; }
        private void Resetclose_price() { close_priceSpecified = false; }

        private int? _yesterday_settlement;
        /// <summary>
        /// Field 5 uses ZigZag like the other prices, so a negative settlement stays compact.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false, Name=@"yesterday_settlement", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int yesterday_settlement
        {
            get { return _yesterday_settlement ?? default(int); }
            set { _yesterday_settlement = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool yesterday_settlementSpecified
        {
            get { return this._yesterday_settlement != null; }
            set { if(value == (this._yesterday_settlement == null)) this._yesterday_settlement = value ? this.yesterday_settlement : (int?)null; }
        }
        private bool ShouldSerializeyesterday_settlement() { return yesterday_settlementSpecified; }
        private void Resetyesterday_settlement() { yesterday_settlementSpecified = false; }

        private uint? _total_volume;
        /// <summary>
        /// The only unsigned value in this message, so it uses a plain varint instead of ZigZag.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(6, IsRequired = false, Name=@"total_volume", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint total_volume
        {
            get { return _total_volume ?? default(uint); }
            set { _total_volume = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool total_volumeSpecified
        {
            get { return this._total_volume != null; }
            // Setting true on an unset volume stores 0. Setting false clears it so it isn't
            // written.
            set { if(value == (this._total_volume == null)) this._total_volume = value ? this.total_volume : (uint?)null; }
        }
        private bool ShouldSerializetotal_volume() { return total_volumeSpecified; }
        private void Resettotal_volume() { total_volumeSpecified = false; }

        private int? _yesterday_close;
        [global::ProtoBuf.ProtoMemberAttribute(7, IsRequired = false, Name=@"yesterday_close", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int yesterday_close
        {
            get { return _yesterday_close ?? default(int); }
            set { _yesterday_close = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool yesterday_closeSpecified
        {
            get { return this._yesterday_close != null; }
            set { if(value == (this._yesterday_close == null)) this._yesterday_close = value ? this.yesterday_close : (int?)null; }
        }
        private bool ShouldSerializeyesterday_close() { return yesterday_closeSpecified; }
        private void Resetyesterday_close() { yesterday_closeSpecified = false; }

        private int? _indicative_open;
        /// <summary>
        /// Field 8 uses the same optional pattern, so an absent indicative open reads as 0 until
        /// indicative_openSpecified says otherwise.
        /// </summary>
        [global::ProtoBuf.ProtoMemberAttribute(8, IsRequired = false, Name=@"indicative_open", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int indicative_open
        {
            get { return _indicative_open ?? default(int); }
            set { _indicative_open = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool indicative_openSpecified
        {
            get { return this._indicative_open != null; }
            set { if(value == (this._indicative_open == null)) this._indicative_open = value ? this.indicative_open : (int?)null; }
        }
        private bool ShouldSerializeindicative_open() { return indicative_openSpecified; }
        private void Resetindicative_open() { indicative_openSpecified = false; }
        /// <summary>
        /// Keeps undeclared wire fields for MarketValues so they are written back on the next
        /// serialize.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
