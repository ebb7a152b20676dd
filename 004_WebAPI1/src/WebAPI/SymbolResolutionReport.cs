/*
 * Returns the outcome of a symbol lookup as a single required nested contract metadata message
 * under tag 1.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SymbolResolutionReport")]
  public class SymbolResolutionReport : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// No default instance is created, so this stays null until it is assigned or filled by
    /// deserialization.
    /// </summary>
    private WebAPI.ContractMetadata _contract_metadata;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"contract_metadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public WebAPI.ContractMetadata contract_metadata
    {
      get { return _contract_metadata; }
      set { _contract_metadata = value; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
