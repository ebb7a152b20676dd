namespace WebAPI
{
  /// <summary>Outcome of a password change.</summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PasswordChangeResult")]
  public class PasswordChangeResult : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
