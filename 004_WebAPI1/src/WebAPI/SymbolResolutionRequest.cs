/*
 * Carries a single required symbol string under protobuf tag 1, the only data in this request
 * message.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SymbolResolutionRequest")]
  public class SymbolResolutionRequest : global::ProtoBuf.IExtensible
  {
    private string _symbol;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"symbol", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string symbol
    {
      get { return _symbol; }
      set { _symbol = value; }
    }
  
    /// <summary>
    /// Stores unrecognized fields read from the wire so they are written back unchanged; allocated
    /// lazily.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
