/*
 * Carries the answer to a time-bar request as a protobuf-net message. The request id and status
 * code are required, followed by a repeated list of TimeBar entries and optional fields for an
 * up-to time, a completeness flag, a text message and a truncation flag. Optional values use
 * nullable backing fields where null means absent. The public getters substitute a fallback, and
 * the Specified, ShouldSerialize and Reset members let protobuf-net omit absent fields when
 * writing. Fields not declared here are stored in an extension object.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TimeBarReport")]
  public partial class TimeBarReport : global::ProtoBuf.IExtensible
  {
    
    private uint _request_id;
    private uint _status_code;
    
    /// <summary>
    /// The list is readonly and has no setter, so it is never replaced. protobuf-net appends
    /// decoded bars into this instance, and an empty list writes no field 3 entries.
    /// </summary>
    private readonly global::System.Collections.Generic.List<global::WebAPI.TimeBar> _time_bar = new global::System.Collections.Generic.List<global::WebAPI.TimeBar>();
    private long? _up_to_utc_time = null;
    private bool? _is_report_complete = null;
    private string _text_message = null;
    private bool? _truncated = null;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id; }
      set { _request_id = value; }
    }
    /// <summary>
    /// A plain uint, so values outside StatusCode pass through unchanged.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"status_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint status_code
    {
      get { return _status_code; }
      set { _status_code = value; }
    }
    
    [global::ProtoBuf.ProtoMember(3, Name=@"time_bar", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<global::WebAPI.TimeBar> time_bar
    {
      get { return _time_bar; }
    }
  
    /// <summary>
    /// Unlike the time fields in TimeBarParameters, this one uses a two's-complement varint, so a
    /// negative value costs ten bytes on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"up_to_utc_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long up_to_utc_time
    {
      get { return _up_to_utc_time ?? default(long); }
      set { _up_to_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool up_to_utc_timeSpecified
    {
      get { return this._up_to_utc_time != null; }
      set 
      {
        if (this.up_to_utc_timeSpecified == value) return;
        // Same rule as the other Specified setters: true on an absent field stores the getter's
        // fallback, here 0.
        this._up_to_utc_time =  value ? this.up_to_utc_time : default(long?);;
      }
    }
    private bool ShouldSerializeup_to_utc_time() { return up_to_utc_timeSpecified; }
    private void Resetup_to_utc_time() { up_to_utc_timeSpecified = false; }
    
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"is_report_complete", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_report_complete
    {
      // An absent flag reads as true, not false, so a report that never sets it looks complete.
      // Setting is_report_completeSpecified to true on an absent field therefore stores true,
      // while the same step on truncated stores false.
      get { return _is_report_complete ?? true; }
      set { _is_report_complete = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool is_report_completeSpecified
    {
      get { return this._is_report_complete != null; }
      set 
      {
        if (this.is_report_completeSpecified == value) return;
        this._is_report_complete =  value ? this.is_report_complete : default(bool?);;
      }
    }
    private bool ShouldSerializeis_report_complete() { return is_report_completeSpecified; }
    private void Resetis_report_complete() { is_report_completeSpecified = false; }
    
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string text_message
    {
      // Absent text reads as an empty string, so text_messageSpecified is needed to tell an absent
      // message from one sent empty. Assigning null makes it absent again.
      get {  return _text_message ?? ""; }
      set { _text_message = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool text_messageSpecified
    {
      get { return this._text_message != null; }
      set 
      {
        if (this.text_messageSpecified == value) return;
        this._text_message =  value ? this.text_message : default(string);;
      }
    }
    private bool ShouldSerializetext_message() { return text_messageSpecified; }
    private void Resettext_message() { text_messageSpecified = false; }
    
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"truncated", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool truncated
    {
      get { return _truncated ?? default(bool); }
      set { _truncated = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool truncatedSpecified
    {
      get { return this._truncated != null; }
      set 
      {
        if (this.truncatedSpecified == value) return;
        this._truncated =  value ? this.truncated : default(bool?);;
      }
    }
    private bool ShouldSerializetruncated() { return truncatedSpecified; }
    private void Resettruncated() { truncatedSpecified = false; }
    
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Lazily created store for fields this contract does not declare, so they round-trip
    /// unchanged.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      
    /// <summary>
    /// No property in this class is typed with this enum, since status_code carries the number as a
    /// uint.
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
            
      [global::ProtoBuf.ProtoEnum(Name=@"ACCESS_DENIED", Value=103)]
      ACCESS_DENIED = 103,
            
      [global::ProtoBuf.ProtoEnum(Name=@"NOT_FOUND", Value=104)]
      NOT_FOUND = 104,
            
      [global::ProtoBuf.ProtoEnum(Name=@"OUTSIDE_ALLOWED_RANGE", Value=105)]
      OUTSIDE_ALLOWED_RANGE = 105,
            
      [global::ProtoBuf.ProtoEnum(Name=@"INVALID_PARAMS", Value=106)]
      INVALID_PARAMS = 106
    }
  
  }
}
