/*
 * Describes one session segment: a required ZigZag-encoded id, an optional deleted marker, an
 * optional UTC time range, and repeated schedules, trading days and daily holidays nested as child
 * messages. Optional scalars sit in nullable fields so an omitted value can be told apart from
 * false or zero; each has a *Specified flag and a ShouldSerialize/Reset pair that protobuf-net
 * consults when writing. Repeated members are getter-only lists created with the object, so they
 * are never null and items read from the wire are added to them.
 */
namespace WebAPI
{
  /// <summary>
  /// Information about session segment
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionSegment")]
  public class SessionSegment : global::ProtoBuf.IExtensible
  {
    public SessionSegment() {}
    
    private int _session_segment_id;
    /// <summary>
    /// ZigZag keeps small negative ids short on the wire: -1 encodes as 1 in one byte, where a
    /// plain varint of a negative int takes ten bytes.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_segment_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int session_segment_id
    {
      get { return _session_segment_id; }
      set { _session_segment_id = value; }
    }
    private bool? _deleted;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"deleted", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool deleted
    {
      // When deleted was never set this returns false; use deletedSpecified to learn whether a
      // value is actually present.
      get { return _deleted ?? default(bool); }
      set { _deleted = value; }
    }
    [global::System.ComponentModel.Browsable(false)]
    [global::System.Xml.Serialization.XmlIgnore]
    public bool deletedSpecified
    {
      get { return _deleted != null; }
      set 
      {
        if (value == (_deleted != null)) 
          return;
        // Setting deletedSpecified true on an empty field stores false explicitly, so it is then
        // written; setting it false removes the value.
        _deleted = value ? this.deleted : (bool?)null;
      }
    }
    private bool ShouldSerializedeleted() { return deletedSpecified; }
    /// <summary>
    /// Reset goes through the flag and returns the field to the unset, unwritten state.
    /// </summary>
    private void Resetdeleted() { deletedSpecified = false; }
  
    private long? _from_utc_time;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"from_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long from_utc_time
    {
      get { return _from_utc_time ?? default(long); }
      set { _from_utc_time = value; }
    }
    [global::System.ComponentModel.Browsable(false)]
    [global::System.Xml.Serialization.XmlIgnore]
    public bool from_utc_timeSpecified
    {
      get { return _from_utc_time != null; }
      set 
      {
        if (value == (_from_utc_time != null)) 
          return;
        _from_utc_time = value ? this.from_utc_time : (long?)null;
      }
    }
    private bool ShouldSerializefrom_utc_time() { return from_utc_timeSpecified; }
    private void Resetfrom_utc_time() { from_utc_timeSpecified = false; }
  
    private long? _to_utc_time;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"to_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long to_utc_time
    {
      get { return _to_utc_time ?? default(long); }
      set { _to_utc_time = value; }
    }
    [global::System.ComponentModel.Browsable(false)]
    [global::System.Xml.Serialization.XmlIgnore]
    public bool to_utc_timeSpecified
    {
      get { return _to_utc_time != null; }
      set 
      {
        if (value == (_to_utc_time != null)) 
          return;
        _to_utc_time = value ? this.to_utc_time : (long?)null;
      }
    }
    private bool ShouldSerializeto_utc_time() { return to_utc_timeSpecified; }
    private void Resetto_utc_time() { to_utc_timeSpecified = false; }
  
    /// <summary>
    /// With no setter, contents can only be changed through the list itself, for example by Clear
    /// followed by AddRange.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI.SessionSchedule> _session_schedule = new global::System.Collections.Generic.List<WebAPI.SessionSchedule>();
    [global::ProtoBuf.ProtoMember(5, Name=@"session_schedule", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.SessionSchedule> session_schedule
    {
      get { return _session_schedule; }
    }
  
    private readonly global::System.Collections.Generic.List<WebAPI.TradingDay> _trading_day = new global::System.Collections.Generic.List<WebAPI.TradingDay>();
    [global::ProtoBuf.ProtoMember(6, Name=@"trading_day", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.TradingDay> trading_day
    {
      get { return _trading_day; }
    }
  
    private readonly global::System.Collections.Generic.List<WebAPI.SessionHoliday> _daily_holiday = new global::System.Collections.Generic.List<WebAPI.SessionHoliday>();
    [global::ProtoBuf.ProtoMember(7, Name=@"daily_holiday", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.SessionHoliday> daily_holiday
    {
      get { return _daily_holiday; }
    }
  
    /// <summary>
    /// Keeps fields whose tags this class does not declare, so that reading and then rewriting a
    /// message keeps them; the holder is made only when asked for with createIfMissing true.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
