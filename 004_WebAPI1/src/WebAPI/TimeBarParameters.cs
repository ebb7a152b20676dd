/*
 * Defines a time-bar query as a protobuf-net message, with contract id, bar unit and start time
 * required and the unit count, end time and settlement flag optional. Each optional value sits in
 * a nullable backing field where null means absent. Its property returns a default when the value
 * is absent, and the paired Specified, ShouldSerialize and Reset members let protobuf-net skip or
 * clear it. Fields that the contract does not declare are kept in an extension object so they
 * survive a round trip.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TimeBarParameters")]
  public partial class TimeBarParameters : global::ProtoBuf.IExtensible
  {
    
    /// <summary>
    /// Required fields hold plain values, so an unset one reads and serializes as 0, with no sign
    /// that it was never assigned.
    /// </summary>
    private uint _contract_id;
    private uint _bar_unit;
    private uint? _units_number = null;
    private long _from_utc_time;
    private long? _to_utc_time = null;
    private bool? _use_settlements = null;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint contract_id
    {
      get { return _contract_id; }
      set { _contract_id = value; }
    }
    
    /// <summary>
    /// Stored as a plain uint rather than the nested BarUnit type, so any number is carried as is,
    /// including ones outside 1 to 8.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"bar_unit", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint bar_unit
    {
      get { return _bar_unit; }
      set { _bar_unit = value; }
    }
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"units_number", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint units_number
    {
      get { return _units_number ?? default(uint); }
      set { _units_number = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool units_numberSpecified
    {
      get { return this._units_number != null; }
      set 
      {
        // The early return keeps a present value from being overwritten. Setting true on an absent
        // field stores the getter's fallback, so units_number becomes 0 and is then written.
        // Setting false resets it to null.
        if (this.units_numberSpecified == value) return;
        this._units_number =  value ? this.units_number : default(uint?);;
      }
    }
    private bool ShouldSerializeunits_number() { return units_numberSpecified; }
    private void Resetunits_number() { units_numberSpecified = false; }
    
    /// <summary>
    /// ZigZag keeps small negative values short: -1 is written as 1, a single byte, where a plain
    /// two's-complement varint would take ten.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"from_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long from_utc_time
    {
      get { return _from_utc_time; }
      set { _from_utc_time = value; }
    }
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"to_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long to_utc_time
    {
      get { return _to_utc_time ?? default(long); }
      set { _to_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool to_utc_timeSpecified
    {
      get { return this._to_utc_time != null; }
      set 
      {
        if (this.to_utc_timeSpecified == value) return;
        this._to_utc_time =  value ? this.to_utc_time : default(long?);;
      }
    }
    private bool ShouldSerializeto_utc_time() { return to_utc_timeSpecified; }
    private void Resetto_utc_time() { to_utc_timeSpecified = false; }
    
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"use_settlements", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool use_settlements
    {
      // An absent flag reads as false, the same as an explicit false, and only
      // use_settlementsSpecified tells the two apart.
      get { return _use_settlements ?? default(bool); }
      set { _use_settlements = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool use_settlementsSpecified
    {
      get { return this._use_settlements != null; }
      set 
      {
        if (this.use_settlementsSpecified == value) return;
        this._use_settlements =  value ? this.use_settlements : default(bool?);;
      }
    }
    private bool ShouldSerializeuse_settlements() { return use_settlementsSpecified; }
    private void Resetuse_settlements() { use_settlementsSpecified = false; }
    
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// protobuf-net creates the extension store only when createIfMissing is true.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      
    /// <summary>
    /// No property in this class is typed with this enum, since bar_unit is a plain uint.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"BarUnit")]
    public enum BarUnit
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"YEAR", Value=1)]
      YEAR = 1,
            
      [global::ProtoBuf.ProtoEnum(Name=@"SEMI_ANNUAL", Value=2)]
      SEMI_ANNUAL = 2,
            
      [global::ProtoBuf.ProtoEnum(Name=@"QUARTER", Value=3)]
      QUARTER = 3,
            
      [global::ProtoBuf.ProtoEnum(Name=@"MONTH", Value=4)]
      MONTH = 4,
            
      [global::ProtoBuf.ProtoEnum(Name=@"WEEK", Value=5)]
      WEEK = 5,
            
      [global::ProtoBuf.ProtoEnum(Name=@"DAY", Value=6)]
      DAY = 6,
            
      [global::ProtoBuf.ProtoEnum(Name=@"HOUR", Value=7)]
      HOUR = 7,
            
      [global::ProtoBuf.ProtoEnum(Name=@"MIN", Value=8)]
      MIN = 8
    }
  
  }
}
