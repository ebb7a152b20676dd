namespace WebAPI
{
  /// <summary>Margin and open trade equity of one account in one currency.</summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CollateralStatus")]
  public class CollateralStatus : global::ProtoBuf.IExtensible
  {
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int account_id { get; set; }

    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"currency", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string currency { get; set; }

    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"total_margin", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double total_margin { get; set; }

    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"ote", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double ote { get; set; }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
