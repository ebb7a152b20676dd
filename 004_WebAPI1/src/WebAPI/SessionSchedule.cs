/*
 * Describes a named session schedule as a protobuf message: a required name, repeated session days
 * and holidays, and an optional primary flag. Repeated members are getter-only lists that exist
 * from construction and are filled in place when a message is read. The optional flag sits in a
 * nullable backing field, so protobuf-net writes it only when it was set, as reported by
 * is_primarySpecified and ShouldSerializeis_primary.
 */
namespace WebAPI
{
  /// <summary>
  /// Information about session schedule
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionSchedule")]
  public class SessionSchedule : global::ProtoBuf.IExtensible
  {
    public SessionSchedule() {}
    
    private string _name;
    /// <summary>
    /// Tag 1 is marked required, so it is part of every message of this type.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string name
    {
      get { return _name; }
      set { _name = value; }
    }
    private readonly global::System.Collections.Generic.List<WebAPI.SessionDay> _session_day = new global::System.Collections.Generic.List<WebAPI.SessionDay>();
    [global::ProtoBuf.ProtoMember(2, Name=@"session_day", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.SessionDay> session_day
    {
      get { return _session_day; }
    }
  
    private readonly global::System.Collections.Generic.List<WebAPI.SessionHoliday> _session_holiday = new global::System.Collections.Generic.List<WebAPI.SessionHoliday>();
    [global::ProtoBuf.ProtoMember(3, Name=@"session_holiday", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.SessionHoliday> session_holiday
    {
      get { return _session_holiday; }
    }
  
    private bool? _is_primary;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"is_primary", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_primary
    {
      get { return _is_primary ?? default(bool); }
      set { _is_primary = value; }
    }
    [global::System.ComponentModel.Browsable(false)]
    [global::System.Xml.Serialization.XmlIgnore]
    public bool is_primarySpecified
    {
      get { return _is_primary != null; }
      set 
      {
        if (value == (_is_primary != null)) 
          return;
        // Turning the flag on for an unset value stores false, so is_primary is then written as an
        // explicit false; turning it off clears it to null.
        _is_primary = value ? this.is_primary : (bool?)null;
      }
    }
    private bool ShouldSerializeis_primary() { return is_primarySpecified; }
    private void Resetis_primary() { is_primarySpecified = false; }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
