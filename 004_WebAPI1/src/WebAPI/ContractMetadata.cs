/*
 * Defines a protobuf-net message describing one contract: identifiers, price scaling, tick and
 * currency data, instrument group text, permissions and tick-size tables. Each required field is a
 * plain backing field with a property. Each optional scalar is a nullable backing field, where
 * null means absent. Each optional field also has a `Specified` property and private
 * `ShouldSerialize`/`Reset` methods, which protobuf-net recognises by name to decide what to
 * write. Repeated fields are read-only lists that deserialization fills in place. An extension
 * object keeps unknown fields so that they survive a read/write round trip.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ProtoBuf;
using System.Xml.Serialization;

namespace WebAPI
{
  /// <summary>
  /// The wire identity of each member is its `ProtoMember` number, not its C# name, so renaming
  /// properties is harmless but changing a number breaks compatibility with existing peers.
  /// </summary>
  [global::System.Serializable, ProtoContract(Name=@"ContractMetadata")]
  public class ContractMetadata : global::ProtoBuf.IExtensible
  {
    public ContractMetadata() {}
    
    private uint _contract_id;
    /// <summary>
    /// `FixedSize` on a `uint` selects the fixed32 encoding: always 4 bytes, even for small ids,
    /// instead of a varint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"contract_id", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint contract_id
    {
      get { return _contract_id; }
      set { _contract_id = value; }
    }
    private string _contract_symbol;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"contract_symbol", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string contract_symbol
    {
      get { return _contract_symbol; }
      set { _contract_symbol = value; }
    }
    private double _correct_price_scale;
    /// <summary>
    /// `IsRequired = true` makes protobuf-net write this field even when it holds its default value
    /// of 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"correct_price_scale", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public double correct_price_scale
    {
      get { return _correct_price_scale; }
      set { _correct_price_scale = value; }
    }
    private uint _display_price_scale;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"display_price_scale", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint display_price_scale
    {
      get { return _display_price_scale; }
      set { _display_price_scale = value; }
    }
    private string _description;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"description", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string description
    {
      get { return _description; }
      set { _description = value; }
    }
    private string _title;
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"title", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string title
    {
      get { return _title; }
      set { _title = value; }
    }
    private double _tick_size;
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"tick_size", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public double tick_size
    {
      get { return _tick_size; }
      set { _tick_size = value; }
    }
    private string _currency;
    [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"currency", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string currency
    {
      get { return _currency; }
      set { _currency = value; }
    }
    private double _tick_value;
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name=@"tick_value", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public double tick_value
    {
      get { return _tick_value; }
      set { _tick_value = value; }
    }
    private string _cfi_code;
    [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name=@"cfi_code", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string cfi_code
    {
      get { return _cfi_code; }
      set { _cfi_code = value; }
    }
    /// <summary>
    /// Null means the optional field was never set or received. This is what lets
    /// `is_most_activeSpecified` tell absence apart from an explicit `false`.
    /// </summary>
    private bool? _is_most_active;
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"is_most_active", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_most_active
    {
      // When unset, this returns false, so the getter alone cannot show whether the value was
      // present. Check `is_most_activeSpecified` for that.
      get { return _is_most_active ?? default(bool); }
      set { _is_most_active = value; }
    }
    /// <summary>
    /// `XmlIgnore` keeps this presence flag out of XML output, and `Browsable(false)` hides it from
    /// property grids. It stays usable from code and by protobuf-net.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool is_most_activeSpecified
    {
      get { return _is_most_active != null; }
      set
      {
        // Setting the flag to the presence it already has does nothing, so an existing value is
        // never overwritten.
        if (value == (_is_most_active != null)) return;
        // Setting it to true on an absent field stores the current getter result, which is false,
        // so the field becomes present with value false. Setting it to false clears the field back
        // to null.
        _is_most_active = value ? this.is_most_active : (bool?)null;
      }
    }
    /// <summary>
    /// protobuf-net calls this by naming convention. An unset optional field is therefore left out
    /// of the output entirely, rather than written as a default.
    /// </summary>
    private bool ShouldSerializeis_most_active()
    {
      return is_most_activeSpecified;
    }
    /// <summary>
    /// Called by convention to clear the member. It routes through the flag setter, so the backing
    /// field becomes null.
    /// </summary>
    private void Resetis_most_active()
    {
      is_most_activeSpecified = false;
    }
    
    private long? _last_trading_date;
    /// <summary>
    /// `ZigZag` maps signed values to small unsigned varints (0→0, -1→1, 1→2), so small negative
    /// numbers stay short on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"last_trading_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long last_trading_date
    {
      // Returns 0 when absent. Use `last_trading_dateSpecified` to distinguish an absent value
      // from a real 0.
      get { return _last_trading_date ?? default(long); }
      set { _last_trading_date = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool last_trading_dateSpecified
    {
      get { return _last_trading_date != null; }
      set
      {
        if (value == (_last_trading_date != null)) return;
        // For example, with the field absent, setting the flag to true stores 0 and makes it
        // present. Setting it to false afterwards sets it back to null.
        _last_trading_date = value ? this.last_trading_date : (long?)null;
      }
    }
    private bool ShouldSerializelast_trading_date()
    {
      return last_trading_dateSpecified;
    }
    private void Resetlast_trading_date()
    {
      last_trading_dateSpecified = false;
    }
    
    private long? _first_notice_date;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"first_notice_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long first_notice_date
    {
      get { return _first_notice_date ?? default(long); }
      set { _first_notice_date = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool first_notice_dateSpecified
    {
      get { return _first_notice_date != null; }
      set
      {
        if (value == (_first_notice_date != null)) return;
        _first_notice_date = value ? this.first_notice_date : (long?)null;
      }
    }
    private bool ShouldSerializefirst_notice_date()
    {
      return first_notice_dateSpecified;
    }
    private void Resetfirst_notice_date()
    {
      first_notice_dateSpecified = false;
    }
    
    private string _underlying_contract_symbol;
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"underlying_contract_symbol", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string underlying_contract_symbol
    {
      // When absent, readers get an empty string instead of null. Presence is still tracked by the
      // null backing field.
      get { return _underlying_contract_symbol ?? string.Empty; }
      set { _underlying_contract_symbol = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool underlying_contract_symbolSpecified
    {
      get { return _underlying_contract_symbol != null; }
      set
      {
        if (value == (_underlying_contract_symbol != null)) return;
        // Turning the flag on for an absent symbol stores `string.Empty`, so the field is then
        // written as an empty string.
        _underlying_contract_symbol = value ? this.underlying_contract_symbol : null;
      }
    }
    private bool ShouldSerializeunderlying_contract_symbol()
    {
      return underlying_contract_symbolSpecified;
    }
    private void Resetunderlying_contract_symbol()
    {
      underlying_contract_symbolSpecified = false;
    }
    
    /// <summary>
    /// A fixed32 unsigned value. The nested `MarginStyle` enum below lists the values 1 and 2, but
    /// this property is typed as `uint`.
    /// </summary>
    private uint? _margin_style;
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"margin_style", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint margin_style
    {
      get { return _margin_style ?? default(uint); }
      set { _margin_style = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool margin_styleSpecified
    {
      get { return _margin_style != null; }
      set
      {
        if (value == (_margin_style != null)) return;
        _margin_style = value ? this.margin_style : (uint?)null;
      }
    }
    private bool ShouldSerializemargin_style()
    {
      return margin_styleSpecified;
    }
    private void Resetmargin_style()
    {
      margin_styleSpecified = false;
    }
    
    private string _instrument_group_name;
    /// <summary>
    /// Required, like the other group-name text fields 21 and 22, so it is always written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(16, IsRequired = true, Name=@"instrument_group_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string instrument_group_name
    {
      get { return _instrument_group_name; }
      set { _instrument_group_name = value; }
    }
    private int _session_info_id;
    /// <summary>
    /// A signed `int` using zigzag encoding, so negative ids encode compactly.
    /// </summary>
    [global::ProtoBuf.ProtoMember(17, IsRequired = true, Name=@"session_info_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int session_info_id
    {
      get { return _session_info_id; }
      set { _session_info_id = value; }
    }
    private string _mic;
    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"mic", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string mic
    {
      // Like `underlying_contract_symbol`, this returns an empty string when absent, and
      // `micSpecified` reports whether it was actually received.
      get { return _mic ?? string.Empty; }
      set { _mic = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool micSpecified
    {
      get { return _mic != null; }
      set
      {
        if (value == (_mic != null)) return;
        _mic = value ? this.mic : null;
      }
    }
    private bool ShouldSerializemic()
    {
      return micSpecified;
    }
    private void Resetmic()
    {
      micSpecified = false;
    }
    
    /// <summary>
    /// The list is created once and has no setter. Deserialization appends repeated field 19
    /// entries into it, and callers modify the same instance. Each entry is encoded as fixed32.
    /// </summary>
    private readonly List<uint> _permission = new List<uint>();
    [global::ProtoBuf.ProtoMember(19, Name=@"permission", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public List<uint> permission
    {
      get { return _permission; }
    }

    /// <summary>
    /// An optional signed 64-bit value, zigzag-encoded, that reads as 0 when absent.
    /// </summary>
    private long? _delay;
    [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"delay", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long delay
    {
      get { return _delay ?? default(long); }
      set { _delay = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool delaySpecified
    {
      get { return _delay != null; }
      set
      {
        if (value == (_delay != null)) return;
        _delay = value ? this.delay : (long?)null;
      }
    }
    private bool ShouldSerializedelay()
    {
      return delaySpecified;
    }
    private void Resetdelay()
    {
      delaySpecified = false;
    }
    
    private string _short_instrument_group_name;
    [global::ProtoBuf.ProtoMember(21, IsRequired = true, Name=@"short_instrument_group_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string short_instrument_group_name
    {
      get { return _short_instrument_group_name; }
      set { _short_instrument_group_name = value; }
    }
    private string _instrument_group_description;
    [global::ProtoBuf.ProtoMember(22, IsRequired = true, Name=@"instrument_group_description", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string instrument_group_description
    {
      get { return _instrument_group_description; }
      set { _instrument_group_description = value; }
    }
    /// <summary>
    /// A repeated field of nested `TickSizeByPrice` messages. Like `permission`, it is a single
    /// read-only list instance that is filled in place.
    /// </summary>
    private readonly List<TickSizeByPrice> _tick_sizes_by_price = new List<TickSizeByPrice>();
    [global::ProtoBuf.ProtoMember(23, Name=@"tick_sizes_by_price", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<TickSizeByPrice> tick_sizes_by_price
    {
      get { return _tick_sizes_by_price; }
    }

    /// <summary>
    /// A repeated field of nested `TickSizeByDateTillExpiration` messages, stored in a read-only
    /// list that deserialization appends to.
    /// </summary>
    private readonly List<TickSizeByDateTillExpiration> _tick_sizes_by_dte = new List<TickSizeByDateTillExpiration>();
    [global::ProtoBuf.ProtoMember(24, Name=@"tick_sizes_by_dte", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<TickSizeByDateTillExpiration> tick_sizes_by_dte
    {
      get { return _tick_sizes_by_dte; }
    }

    /// <summary>
    /// An optional fixed32 id. It reads as 0 when absent, and `tick_sizes_by_dte_idSpecified`
    /// reports whether it is present.
    /// </summary>
    private uint? _tick_sizes_by_dte_id;
    [global::ProtoBuf.ProtoMember(25, IsRequired = false, Name=@"tick_sizes_by_dte_id", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public uint tick_sizes_by_dte_id
    {
      get { return _tick_sizes_by_dte_id ?? default(uint); }
      set { _tick_sizes_by_dte_id = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool tick_sizes_by_dte_idSpecified
    {
      get { return _tick_sizes_by_dte_id != null; }
      set
      {
        if (value == (_tick_sizes_by_dte_id != null)) return;
        _tick_sizes_by_dte_id = value ? this.tick_sizes_by_dte_id : (uint?)null;
      }
    }
    private bool ShouldSerializetick_sizes_by_dte_id()
    {
      return tick_sizes_by_dte_idSpecified;
    }
    private void Resettick_sizes_by_dte_id()
    {
      tick_sizes_by_dte_idSpecified = false;
    }
    
    /// <summary>
    /// Holds fields with unknown tag numbers that were met during deserialization, so they can be
    /// written back out.
    /// </summary>
    private IExtension extensionObject;
    /// <summary>
    /// Creates the extension store lazily, and only when `createIfMissing` is true.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
      
    /// <summary>
    /// Enum values 1 and 2 are what go on the wire. Adding members is compatible, but renumbering
    /// existing ones is not.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"MarginStyle")]
    public enum MarginStyle
    {
        
      [global::ProtoBuf.ProtoEnum(Name=@"FUTURE", Value=1)]
      FUTURE = 1,
            
      [global::ProtoBuf.ProtoEnum(Name=@"PREMIUM", Value=2)]
      PREMIUM = 2
    }
        

    /// <summary>
    /// Values 1 through 4 name permission kinds. The `permission` list stores raw `uint` values, so
    /// it does not restrict entries to these four.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Permission")]
    public enum Permission
    {
        
      [global::ProtoBuf.ProtoEnum(Name=@"DELAYED_BBA_SUBSCRIPTION", Value=1)]
      DELAYED_BBA_SUBSCRIPTION = 1,
            
      [global::ProtoBuf.ProtoEnum(Name=@"BBA_SUBSCRIPTION", Value=2)]
      BBA_SUBSCRIPTION = 2,
            
      [global::ProtoBuf.ProtoEnum(Name=@"DOM_SUBSCRIPTION", Value=3)]
      DOM_SUBSCRIPTION = 3,
            
      [global::ProtoBuf.ProtoEnum(Name=@"TRADING", Value=4)]
      TRADING = 4
    }
  
  }

}
