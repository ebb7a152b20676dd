/*
 * Carries the reply to a session information request: a required signed id, written with ZigZag
 * varint encoding under tag 1, and any number of session segments as repeated tag 2. Tag numbers,
 * not property names, identify the fields on the wire.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionInformationReport")]
  public class SessionInformationReport : global::ProtoBuf.IExtensible
  {
    public SessionInformationReport() {}
    
    private int _session_info_id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_info_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int session_info_id
    {
      get { return _session_info_id; }
      set { _session_info_id = value; }
    }
    /// <summary>
    /// The list is created with the object and has no setter, so it is never null and segments read
    /// from the wire are added into it; an empty list writes nothing.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI.SessionSegment> _session_segment = new global::System.Collections.Generic.List<WebAPI.SessionSegment>();
    [global::ProtoBuf.ProtoMember(2, Name=@"session_segment", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.SessionSegment> session_segment
    {
      get { return _session_segment; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
