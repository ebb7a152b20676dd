/*
 * Wraps a time-bar query for sending, with a required request id, an optional TimeBarParameters
 * message and an optional numeric request type. The parameters are a nested message held by
 * reference. request_type uses a nullable backing field with Specified, ShouldSerialize and Reset
 * members, so protobuf-net writes it only when it is set.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TimeBarRequest")]
  public partial class TimeBarRequest : global::ProtoBuf.IExtensible
  {
    
    private uint _request_id;
    
    private global::WebAPI.TimeBarParameters _time_bar_parameters = null;
    private uint? _request_type = null;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id; }
      set { _request_id = value; }
    }
    /// <summary>
    /// DefaultValue(null) together with the null initial value means a request without parameters
    /// simply omits field 2.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(null)]
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"time_bar_parameters", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::WebAPI.TimeBarParameters time_bar_parameters
    {
      get { return _time_bar_parameters; }
      set { _time_bar_parameters = value; }
    }
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"request_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint request_type
    {
      // An absent type reads as 0, which matches none of the RequestType values, so
      // request_typeSpecified is the only way to see that it was never set.
      get { return _request_type ?? default(uint); }
      set { _request_type = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool request_typeSpecified
    {
      get { return this._request_type != null; }
      set 
      {
        if (this.request_typeSpecified == value) return;
        this._request_type =  value ? this.request_type : default(uint?);;
      }
    }
    private bool ShouldSerializerequest_type() { return request_typeSpecified; }
    private void Resetrequest_type() { request_typeSpecified = false; }
    
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      
    /// <summary>
    /// No property here is typed with this enum, since request_type is a plain uint.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"RequestType")]
    public enum RequestType
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"GET", Value=1)]
      GET = 1,
            
      [global::ProtoBuf.ProtoEnum(Name=@"SUBSCRIBE", Value=2)]
      SUBSCRIBE = 2,
            
      [global::ProtoBuf.ProtoEnum(Name=@"DROP", Value=3)]
      DROP = 3
    }
  
  }
}
