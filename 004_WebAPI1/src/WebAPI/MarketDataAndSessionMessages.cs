/*
 * Defines protobuf-net message contracts for reading user attributes, restoring a session and
 * carrying real-time quotes, plus a nested-trade grouping type. Each class maps its properties to
 * numbered protobuf fields, and protobuf-net reads and writes them by those tag numbers rather
 * than by property name. Optional scalar fields are stored as nullable backing fields, so "absent"
 * is kept apart from a default value, and paired Specified, ShouldSerialize and Reset members
 * expose that presence to serializers. Repeated fields are get-only lists that deserialization
 * fills in place. Every class keeps an extension object so that fields it does not declare can be
 * retained.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using WebSocket4Net;

namespace WebAPI
{
    /// <summary>
    /// Request message carrying a correlation id and any number of attribute names to read.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ReadUserAttributeRequest")]
    public class ReadUserAttributeRequest : global::ProtoBuf.IExtensible
    {
        public ReadUserAttributeRequest() { }

        private uint _request_id;
        /// <summary>
        /// The list is created once and never replaced, so callers and the deserializer add to this
        /// same instance; it is never null, and an empty list means no names are sent.
        /// </summary>
        private readonly global::System.Collections.Generic.List<string> _attribute_name = new global::System.Collections.Generic.List<string>();

        /// <summary>
        /// Tag 1 is marked required, so it is always written, even when the id is 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }

        /// <summary>
        /// Repeated field with no setter: protobuf-net appends each decoded element to the existing
        /// list.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name = @"attribute_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<string> attribute_name { get { return _attribute_name; } }

        /// <summary>
        /// Created lazily by GetExtensionObject; it holds wire fields whose tags this class does
        /// not declare.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Passing createIfMissing as false lets protobuf-net ask for the stored extension without
        /// allocating one when none exists.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Reply to ReadUserAttributeRequest; request_id lets the caller match it to the request it
    /// sent.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"ReadUserAttributeResult")]
    public class ReadUserAttributeResult : global::ProtoBuf.IExtensible
    {
        public ReadUserAttributeResult() { }

        private uint _request_id;
        private readonly global::System.Collections.Generic.List<WebAPI.UserAttribute> _user_attribute = new global::System.Collections.Generic.List<WebAPI.UserAttribute>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }
        private uint _result_code;

        /// <summary>
        /// Stored as a plain uint rather than as the nested ResultCode enum, so callers compare
        /// against the enum by casting, for example (uint)ResultCode.SUCCESS, which is 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"result_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint result_code
        {
            get { return _result_code; }
            set { _result_code = value; }
        }
        [global::ProtoBuf.ProtoMember(3, Name = @"user_attribute", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<WebAPI.UserAttribute> user_attribute { get { return _user_attribute; } }

        /// <summary>
        /// Null here means the optional field was not present on the wire, which is distinct from a
        /// present but empty string.
        /// </summary>
        private string _text_message;

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            // Readers never receive null: an absent message reads as an empty string, so
            // text_messageSpecified is the only way to tell absence apart.
            get { return _text_message ?? string.Empty; }
            set { _text_message = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool text_messageSpecified
        {
            get { return _text_message != null; }
            // Changes state only when the requested presence differs from the current one. For
            // example, setting true while the field is null stores the getter's empty string,
            // making the field present; setting false while it is present stores null; any other
            // call leaves the field untouched.
            set { if (value == (_text_message == null)) _text_message = value ? this.text_message : (string)null; }
        }
        /// <summary>
        /// protobuf-net finds this by its ShouldSerialize name prefix and writes tag 4 only when
        /// the field is present.
        /// </summary>
        private bool ShouldSerializetext_message() { return text_messageSpecified; }
        /// <summary>
        /// Found by its Reset name prefix; it clears the field back to absent by going through the
        /// Specified setter.
        /// </summary>
        private void Resettext_message() { text_messageSpecified = false; }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }


        /// <summary>
        /// Values of the result_code field; FAILURE is 101, not 1, so any check for success should
        /// compare against 0 rather than test for 1.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"ResultCode")]
        public enum ResultCode
        {

            [global::ProtoBuf.ProtoEnum(Name = @"SUCCESS", Value = 0)]
            SUCCESS = 0,
            [global::ProtoBuf.ProtoEnum(Name = @"FAILURE", Value = 101)]
            FAILURE = 101
        }

    }

    /// <summary>
    /// Single-field message that sends a session token so an earlier session can be resumed.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"RestoreSession")]
    public class RestoreSession : global::ProtoBuf.IExtensible
    {
        private string _session_token;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"session_token", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string session_token
        {
            get { return _session_token; }
            set { _session_token = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Reply to RestoreSession with a result code and a base time.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"RestoreSessionResult")]
    public class RestoreSessionResult : global::ProtoBuf.IExtensible
    {
        private uint _result_code;
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"result_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint result_code
        {
            get { return _result_code; }
            set { _result_code = value; }
        }
        private string _base_time;

        /// <summary>
        /// Kept as a raw string; this class does no parsing or validation of its format.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"base_time", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string base_time
        {
            get { return _base_time; }
            set { _base_time = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }


        [global::ProtoBuf.ProtoContract(Name = @"ResultCode")]
        public enum ResultCode
        {

            [global::ProtoBuf.ProtoEnum(Name = @"SUCCESS", Value = 0)]
            SUCCESS = 0,
            /// <summary>
            /// Result code 101 in this reply means UNKNOWN_SESSION, while the same number means
            /// FAILURE in ReadUserAttributeResult, so a code must be read against its own message's
            /// enum.
            /// </summary>
            [global::ProtoBuf.ProtoEnum(Name = @"UNKNOWN_SESSION", Value = 101)]
            UNKNOWN_SESSION = 101
        }

    }

    /// <summary>
    /// Declares no fields of its own; it only scopes the nested Level enum, and an instance
    /// serializes to nothing but any extension data it holds.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"RealTimeCollapsing")]
    public class RealTimeCollapsing : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }


        /// <summary>
        /// The levels are numbered 0 to 3, in the order NONE, DOM, DOM_BBA and DOM_BBA_TRADES.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"Level")]
        public enum Level
        {

            [global::ProtoBuf.ProtoEnum(Name = @"NONE", Value = 0)]
            NONE = 0,
            [global::ProtoBuf.ProtoEnum(Name = @"DOM", Value = 1)]
            DOM = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"DOM_BBA", Value = 2)]
            DOM_BBA = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"DOM_BBA_TRADES", Value = 3)]
            DOM_BBA_TRADES = 3
        }

    }

    /// <summary>
    /// Market data update for one contract id, made of a list of quotes plus optional snapshot,
    /// collapsing and market-values fields.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"RealTimeMarketData")]
    public class RealTimeMarketData : global::ProtoBuf.IExtensible
    {
        public RealTimeMarketData() { }

        private uint _contract_id;
        private readonly global::System.Collections.Generic.List<WebAPI.Quote> _quote = new global::System.Collections.Generic.List<WebAPI.Quote>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint contract_id
        {
            get { return _contract_id; }
            set { _contract_id = value; }
        }

        /// <summary>
        /// Decoded quotes are appended to this list in the order they appear in the message.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name = @"quote", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<WebAPI.Quote> quote { get { return _quote; } }

        /// <summary>
        /// Nullable so that "not sent" is kept separate from an explicit false.
        /// </summary>
        private bool? _is_snapshot;

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"is_snapshot", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public bool is_snapshot
        {
            // An absent flag reads as false, so use is_snapshotSpecified when the difference
            // matters.
            get { return _is_snapshot ?? default(bool); }
            set { _is_snapshot = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool is_snapshotSpecified
        {
            get { return _is_snapshot != null; }
            // Same presence toggle as the other Specified setters: setting true while absent
            // stores false as an explicit value, and setting false while present clears it.
            set { if (value == (_is_snapshot == null)) _is_snapshot = value ? this.is_snapshot : (bool?)null; }
        }
        private bool ShouldSerializeis_snapshot() { return is_snapshotSpecified; }
        private void Resetis_snapshot() { is_snapshotSpecified = false; }

        /// <summary>
        /// Plain uint with no type link to RealTimeCollapsing.Level; absent reads as 0 through the
        /// getter.
        /// </summary>
        private uint? _collapsing_level;
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"collapsing_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint collapsing_level
        {
            get { return _collapsing_level ?? default(uint); }
            set { _collapsing_level = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool collapsing_levelSpecified
        {
            get { return _collapsing_level != null; }
            set { if (value == (_collapsing_level == null)) _collapsing_level = value ? this.collapsing_level : (uint?)null; }
        }
        private bool ShouldSerializecollapsing_level() { return collapsing_levelSpecified; }
        private void Resetcollapsing_level() { collapsing_levelSpecified = false; }

        private WebAPI.MarketValues _market_values;

        /// <summary>
        /// A reference-type optional field with no Specified pair; null means absent, and
        /// protobuf-net skips a null member when writing.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"market_values", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public WebAPI.MarketValues market_values
        {
            get { return _market_values; }
            set { _market_values = value; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// One quote entry: a type code, a required price, and an optional timestamp and volume, plus
    /// any session OHLC indicators.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"Quote")]
    public class Quote : global::ProtoBuf.IExtensible
    {
        public Quote() { }

        /// <summary>
        /// Stored as a uint; its values are those of the nested Type enum, from TRADE = 0 to
        /// SETTLEMENT = 5.
        /// </summary>
        private uint _type;
        private readonly global::System.Collections.Generic.List<uint> _session_ohlc_indicator = new global::System.Collections.Generic.List<uint>();

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type; }
            set { _type = value; }
        }
        private long? _quote_utc_time;

        /// <summary>
        /// ZigZag encoding maps signed values to unsigned ones so that small negative numbers stay
        /// short: -1 encodes as 1 and 1 as 2, each a single byte, whereas a two's complement varint
        /// spends 10 bytes on any negative value.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"quote_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public long quote_utc_time
        {
            get { return _quote_utc_time ?? default(long); }
            set { _quote_utc_time = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool quote_utc_timeSpecified
        {
            get { return _quote_utc_time != null; }
            set { if (value == (_quote_utc_time == null)) _quote_utc_time = value ? this.quote_utc_time : (long?)null; }
        }
        private bool ShouldSerializequote_utc_time() { return quote_utc_timeSpecified; }
        private void Resetquote_utc_time() { quote_utc_timeSpecified = false; }

        private int _price;
        /// <summary>
        /// Required and ZigZag-encoded, so negative prices cost no more bytes than positive ones of
        /// the same size.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int price
        {
            get { return _price; }
            set { _price = value; }
        }
        /// <summary>
        /// Nullable so that a quote without a volume stays distinct from one whose volume is 0.
        /// </summary>
        private ulong? _volume;

        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"volume", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public ulong volume
        {
            get { return _volume ?? default(ulong); }
            set { _volume = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool volumeSpecified
        {
            get { return _volume != null; }
            set { if (value == (_volume == null)) _volume = value ? this.volume : (ulong?)null; }
        }
        private bool ShouldSerializevolume() { return volumeSpecified; }
        private void Resetvolume() { volumeSpecified = false; }

        /// <summary>
        /// Repeated uint values, each matching a SessionOhlcIndicator member, and appended in place
        /// during deserialization.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, Name = @"session_ohlc_indicator", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public global::System.Collections.Generic.List<uint> session_ohlc_indicator { get { return _session_ohlc_indicator; } }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }


        /// <summary>
        /// Numbering starts at 1, so 0 is not an indicator value.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"SessionOhlcIndicator")]
        public enum SessionOhlcIndicator
        {

            [global::ProtoBuf.ProtoEnum(Name = @"OPEN", Value = 1)]
            OPEN = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"HIGH", Value = 2)]
            HIGH = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"LOW", Value = 3)]
            LOW = 3,
            [global::ProtoBuf.ProtoEnum(Name = @"CLOSE", Value = 4)]
            CLOSE = 4
        }

        /// <summary>
        /// Values stored in the uint type field of a Quote.
        /// </summary>
        [global::ProtoBuf.ProtoContract(Name = @"Type")]
        public enum Type
        {

            [global::ProtoBuf.ProtoEnum(Name = @"TRADE", Value = 0)]
            TRADE = 0,
            [global::ProtoBuf.ProtoEnum(Name = @"BESTBID", Value = 1)]
            BESTBID = 1,
            [global::ProtoBuf.ProtoEnum(Name = @"BESTASK", Value = 2)]
            BESTASK = 2,
            [global::ProtoBuf.ProtoEnum(Name = @"BID", Value = 3)]
            BID = 3,
            [global::ProtoBuf.ProtoEnum(Name = @"ASK", Value = 4)]
            ASK = 4,
            [global::ProtoBuf.ProtoEnum(Name = @"SETTLEMENT", Value = 5)]
            SETTLEMENT = 5
        }

    }

    /// <summary>
    /// Groups matched trades under an id together with the realized profit or loss for the group.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"PurchaseAndSalesGroup")]
    public class PurchaseAndSalesGroup : global::ProtoBuf.IExtensible
    {
        public PurchaseAndSalesGroup() { }

        private int _id;
        private double _realized_profit_loss;
        private readonly global::System.Collections.Generic.List<WebAPI.MatchedTrade> _matched_trade = new global::System.Collections.Generic.List<WebAPI.MatchedTrade>();

        /// <summary>
        /// Signed and ZigZag-encoded, so a negative id is written compactly.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Required, so 0.0 is still written on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"realized_profit_loss", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public double realized_profit_loss
        {
            get { return _realized_profit_loss; }
            set { _realized_profit_loss = value; }
        }

        /// <summary>
        /// Get-only list that deserialization fills in place, as with the other repeated fields.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, Name = @"matched_trade", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<WebAPI.MatchedTrade> matched_trade { get { return _matched_trade; } }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
