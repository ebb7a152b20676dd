/*
 * Defines protobuf-net wire contracts for an information exchange where a client sends an
 * InformationRequest and receives an InformationReport. The request carries an id, an optional
 * subscribe flag and at most one populated sub-request per kind, each a nested message or null.
 * The report echoes an id, carries a numeric status code and optional text, and holds the matching
 * sub-report objects. Optional scalars use a nullable backing field plus a Specified property, so
 * "absent" and "present with the default value" stay distinct when encoded. Every class implements
 * IExtensible, so fields unknown to these contracts are kept through a decode and re-encode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using ProtoBuf;

namespace WebAPI
{
/// <summary>
/// Report wrapping a repeated field of per-brokerage rate entries; an empty list is simply not
/// written, and decoding an empty message leaves the list empty rather than null.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CurrencyRatesReport")]
public class CurrencyRatesReport : global::ProtoBuf.IExtensible
{
  /// <summary>
  /// Readonly with a getter only: protobuf-net fills repeated fields by adding to the existing
  /// list, so callers mutate this list instead of replacing it.
  /// </summary>
  private readonly global::System.Collections.Generic.List<BrokerageCurrencyRates> _brokerage_currency_rates = new global::System.Collections.Generic.List<BrokerageCurrencyRates>();
  [global::ProtoBuf.ProtoMember(1, Name=@"brokerage_currency_rates", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public global::System.Collections.Generic.List<BrokerageCurrencyRates> brokerage_currency_rates
  {
    get { return _brokerage_currency_rates; }
  }

  /// <summary>
  /// Storage for unrecognised fields read from the wire; Extensible.GetExtensionObject creates it
  /// lazily only when createIfMissing is true, and it is re-emitted on serialization.
  /// </summary>
  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

/// <summary>
/// Has no fields of its own; its presence in InformationRequest.currency_rates_request is the whole
/// request, since a non-null empty message is still written as field 6.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CurrencyRatesRequest")]
public class CurrencyRatesRequest : global::ProtoBuf.IExtensible
{
  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

/// <summary>
/// Inside namespace WebAPI this class wins name lookup over System.Text.Encoding imported by the
/// using directive, so code here needing the framework type must fully qualify it.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Encoding")]
public class Encoding : global::ProtoBuf.IExtensible
{
  private string _encoding_type;
  /// <summary>
  /// Required, so it is written on every serialization, even when null or empty.
  /// </summary>
  [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"encoding_type", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public string encoding_type
  {
    get { return _encoding_type; }
    set { _encoding_type = value; }
  }
  private uint _priority_rank;
  /// <summary>
  /// TwosComplement for a uint is the plain varint encoding, so small ranks take one byte.
  /// </summary>
  [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"priority_rank", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
  public uint priority_rank
  {
    get { return _priority_rank; }
    set { _priority_rank = value; }
  }
  /// <summary>
  /// Zero or more name/value pairs attached to this encoding, encoded as a repeated embedded
  /// message at field 3.
  /// </summary>
  private readonly global::System.Collections.Generic.List<EncodingParameter> _encoding_parameter = new global::System.Collections.Generic.List<EncodingParameter>();
  [global::ProtoBuf.ProtoMember(3, Name=@"encoding_parameter", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public global::System.Collections.Generic.List<EncodingParameter> encoding_parameter
  {
    get { return _encoding_parameter; }
  }

  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

/// <summary>
/// A single string name/value pair; both members are required and so are written on every
/// serialization.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"EncodingParameter")]
public class EncodingParameter : global::ProtoBuf.IExtensible
{
  private string _name;
  [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public string name
  {
    get { return _name; }
    set { _name = value; }
  }
  private string _value;
  [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"value", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public string value
  {
    // Inside a setter the bare word value is the implicit parameter, not this property, so the
    // assignment stores the incoming string rather than reading the current one.
    get { return _value; }
    set { _value = value; }
  }
  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

/// <summary>
/// Report holding a repeated list of order status messages; its order follows the order of entries
/// on the wire.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"HistoricalOrdersReport")]
public class HistoricalOrdersReport : global::ProtoBuf.IExtensible
{
  private readonly global::System.Collections.Generic.List<OrderStatus> _order_status = new global::System.Collections.Generic.List<OrderStatus>();
  [global::ProtoBuf.ProtoMember(1, Name=@"order_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public global::System.Collections.Generic.List<OrderStatus> order_status
  {
    get { return _order_status; }
  }

  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"HistoricalOrdersRequest")]
public class HistoricalOrdersRequest : global::ProtoBuf.IExtensible
{
  private long _from_date;
  /// <summary>
  /// ZigZag maps signed numbers so small magnitudes stay short: -1 encodes as 1 and 1 as 2, whereas
  /// a negative long in plain varint always takes ten bytes. The sender and receiver must agree on
  /// this format for field 1.
  /// </summary>
  [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"from_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
  public long from_date
  {
    get { return _from_date; }
    set { _from_date = value; }
  }
  /// <summary>
  /// Nullable backing field: null means field 2 was absent, which the getter below reports as 0.
  /// </summary>
  private long? _to_date;
  [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"to_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
  public long to_date
  {
    get { return _to_date ?? default(long); }
    set { _to_date = value; }
  }
  [global::System.Xml.Serialization.XmlIgnore]
  [global::System.ComponentModel.Browsable(false)]
  public bool to_dateSpecified
  {
    get { return _to_date != null; }
    // Changes state only when the flag flips. Example: with _to_date null, setting true makes
    // value (true) equal (null==null, true), so _to_date becomes the getter's 0; setting false
    // while 5 is stored clears it to null; setting true while 5 is stored does nothing and keeps
    // 5.
    set { if (value == (_to_date==null)) _to_date = value ? to_date : (long?)null; }
  }
  /// <summary>
  /// protobuf-net calls ShouldSerializeX by name to decide whether to write member X, and ResetX to
  /// clear it, so these private methods must keep the exact property name after the prefix.
  /// </summary>
  private bool ShouldSerializeto_date() { return to_dateSpecified; }
  private void Resetto_date() { to_dateSpecified = false; }

  /// <summary>
  /// Repeated signed ids using ZigZag, written one tag per element since packing is not requested.
  /// </summary>
  private readonly global::System.Collections.Generic.List<int> _account_id = new global::System.Collections.Generic.List<int>();
  [global::ProtoBuf.ProtoMember(3, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
  public global::System.Collections.Generic.List<int> account_id
  {
    get { return _account_id; }
  }

  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

/// <summary>
/// Response to an InformationRequest; id is expected to echo the request id so the caller can match
/// replies, and only the sub-report fields that were set are written.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"InformationReport")]
public class InformationReport : global::ProtoBuf.IExtensible
{
  private uint _id;
  [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
  public uint id
  {
    get { return _id; }
    set { _id = value; }
  }
  private bool? _is_report_complete;
  [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"is_report_complete", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public bool is_report_complete
  {
    // An absent field reads as true, so a receiver that sees no field 2 treats the report as
    // complete; to mark a partial report the sender must set false explicitly.
    get { return _is_report_complete ?? true; }
    set { _is_report_complete = value; }
  }
  [global::System.Xml.Serialization.XmlIgnore]
  [global::System.ComponentModel.Browsable(false)]
  public bool is_report_completeSpecified
  {
    get { return _is_report_complete != null; }
    // Same flip-only rule as the other Specified setters: turning it on while absent stores the
    // getter's default, here true rather than false.
    set { if (value == (_is_report_complete==null)) _is_report_complete = value ? is_report_complete : (bool?)null; }
  }
  private bool ShouldSerializeis_report_complete() { return is_report_completeSpecified; }
  private void Resetis_report_complete() { is_report_completeSpecified = false; }

  /// <summary>
  /// Codes fall in two bands, 0 to 4 and 101 and up; the status_code field below is a uint, so
  /// callers cast between it and this enum, and any uint outside these values still decodes without
  /// error.
  /// </summary>
  [global::ProtoBuf.ProtoContract(Name=@"StatusCode")]
  public enum StatusCode
  {
    [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
    SUCCESS = 0,
    [global::ProtoBuf.ProtoEnum(Name=@"SUBSCRIBED", Value=1)]
    SUBSCRIBED = 1,
    [global::ProtoBuf.ProtoEnum(Name=@"DROPPED", Value=2)]
    DROPPED = 2,
    [global::ProtoBuf.ProtoEnum(Name=@"UPDATE", Value=3)]
    UPDATE = 3,
    [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECTED", Value=4)]
    DISCONNECTED = 4,
    [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
    FAILURE = 101,
    [global::ProtoBuf.ProtoEnum(Name=@"NOT_FOUND", Value=104)]
    NOT_FOUND = 104
  }

  /// <summary>
  /// Required, so a SUCCESS value of 0 is still written rather than omitted.
  /// </summary>
  private uint _status_code;
  [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"status_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
  public uint status_code
  {
    get { return _status_code; }
    set { _status_code = value; }
  }
  private string _text_message;
  [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public string text_message
  {
    // Returns an empty string when absent, so callers cannot tell absent from empty through this
    // getter; use text_messageSpecified for that.
    get { return _text_message ?? string.Empty; }
    set { _text_message = value; }
  }
  [global::System.Xml.Serialization.XmlIgnore]
  [global::System.ComponentModel.Browsable(false)]
  public bool text_messageSpecified
  {
    get { return _text_message != null; }
    set { if (value == (_text_message==null)) _text_message = value ? text_message : (string)null; }
  }
  private bool ShouldSerializetext_message() { return text_messageSpecified; }
  private void Resettext_message() { text_messageSpecified = false; }

  /// <summary>
  /// Each sub-report is optional; a null reference is not written, and DefaultValue(null) tells
  /// component-model tooling that null is the default.
  /// </summary>
  private AccountsReport _accounts_report;
  [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"accounts_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public AccountsReport accounts_report
  {
    get { return _accounts_report; }
    set { _accounts_report = value; }
  }
  private SymbolResolutionReport _symbol_resolution_report;
  [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"symbol_resolution_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public SymbolResolutionReport symbol_resolution_report
  {
    get { return _symbol_resolution_report; }
    set { _symbol_resolution_report = value; }
  }
  private LastStatementBalancesReport _last_statement_balances_report;
  [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"last_statement_balances_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public LastStatementBalancesReport last_statement_balances_report
  {
    get { return _last_statement_balances_report; }
    set { _last_statement_balances_report = value; }
  }
  private CurrencyRatesReport _currency_rates_report;
  [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"currency_rates_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public CurrencyRatesReport currency_rates_report
  {
    get { return _currency_rates_report; }
    set { _currency_rates_report = value; }
  }
  private SessionInformationReport _session_information_report;
  [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"session_information_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public SessionInformationReport session_information_report
  {
    get { return _session_information_report; }
    set { _session_information_report = value; }
  }
  private HistoricalOrdersReport _historical_orders_report;
  /// <summary>
  /// Field number 15 follows 9 with numbers 10 to 14 unused here; a field arriving under one of
  /// those numbers is kept in the extension object rather than lost.
  /// </summary>
  [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"historical_orders_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public HistoricalOrdersReport historical_orders_report
  {
    get { return _historical_orders_report; }
    set { _historical_orders_report = value; }
  }
  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}

/// <summary>
/// Client message; id identifies the request and is echoed in the report, while the sub-request
/// fields select which kinds of information are asked for.
/// </summary>
[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"InformationRequest")]
public class InformationRequest : global::ProtoBuf.IExtensible
{
  private uint _id;
  /// <summary>
  /// Required and encoded as a varint uint, so it is written even when 0.
  /// </summary>
  [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
  public uint id
  {
    get { return _id; }
    set { _id = value; }
  }
  private bool? _subscribe;
  [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"subscribe", DataFormat = global::ProtoBuf.DataFormat.Default)]
  public bool subscribe
  {
    // Absent reads as false, so a request that omits field 2 is not a subscription unless the
    // sender sets it.
    get { return _subscribe ?? default(bool); }
    set { _subscribe = value; }
  }
  [global::System.Xml.Serialization.XmlIgnore]
  [global::System.ComponentModel.Browsable(false)]
  public bool subscribeSpecified
  {
    get { return _subscribe != null; }
    // Setting true while absent stores false, the getter default, making the field present with an
    // explicit false.
    set { if (value == (_subscribe==null)) _subscribe = value ? subscribe : (bool?)null; }
  }
  private bool ShouldSerializesubscribe() { return subscribeSpecified; }
  private void Resetsubscribe() { subscribeSpecified = false; }

  private AccountsRequest _accounts_request;
  [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"accounts_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public AccountsRequest accounts_request
  {
    get { return _accounts_request; }
    set { _accounts_request = value; }
  }
  private SymbolResolutionRequest _symbol_resolution_request;
  [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"symbol_resolution_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public SymbolResolutionRequest symbol_resolution_request
  {
    get { return _symbol_resolution_request; }
    set { _symbol_resolution_request = value; }
  }
  private LastStatementBalancesRequest _last_statement_balances_request;
  [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"last_statement_balances_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public LastStatementBalancesRequest last_statement_balances_request
  {
    get { return _last_statement_balances_request; }
    set { _last_statement_balances_request = value; }
  }
  private CurrencyRatesRequest _currency_rates_request;
  [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"currency_rates_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public CurrencyRatesRequest currency_rates_request
  {
    get { return _currency_rates_request; }
    set { _currency_rates_request = value; }
  }
  private SessionInformationRequest _session_information_request;
  [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"session_information_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public SessionInformationRequest session_information_request
  {
    get { return _session_information_request; }
    set { _session_information_request = value; }
  }
  private HistoricalOrdersRequest _historical_orders_request;
  /// <summary>
  /// Field 13 follows 7 and differs from the report's 15, so request and report numbers must be
  /// matched per message, not assumed equal.
  /// </summary>
  [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"historical_orders_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
  [global::System.ComponentModel.DefaultValue(null)]
  public HistoricalOrdersRequest historical_orders_request
  {
    get { return _historical_orders_request; }
    set { _historical_orders_request = value; }
  }
  private global::ProtoBuf.IExtension extensionObject;
  global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
}
}
