/*
 * Asks for the session segments of one session information id, optionally bounded by a UTC time
 * range. The id is a required ZigZag-encoded int, and the two bounds are optional 64-bit values
 * kept in nullable backing fields so that "not sent" differs from zero. Each bound pairs a plain
 * property with a *Specified flag and ShouldSerialize/Reset methods, which protobuf-net uses to
 * decide whether to write the field.
 */
namespace WebAPI
{
  /// <summary>
  /// Request session segments information
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionInformationRequest")]
  public class SessionInformationRequest : global::ProtoBuf.IExtensible
  {
    private int _session_info_id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_info_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int session_info_id
    {
      get { return _session_info_id; }
      set { _session_info_id = value; }
    }
    private long? _from_utc_time;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"from_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long from_utc_time
    {
      // An unset bound reads as 0, so check from_utc_timeSpecified to tell it apart from an
      // explicit zero.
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
        // Setting the flag true on an unset bound stores 0, the getter's default, and marks it for
        // writing; setting it false drops the value back to null. Setting the flag to its current
        // state changes nothing.
        _from_utc_time = value ? this.from_utc_time : (long?)null;
      }
    }
    private bool ShouldSerializefrom_utc_time() { return from_utc_timeSpecified; }
    private void Resetfrom_utc_time() { from_utc_timeSpecified = false; }
  
    private long? _to_utc_time;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"to_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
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
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
