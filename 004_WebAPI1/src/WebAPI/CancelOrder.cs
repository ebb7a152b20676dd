namespace WebAPI
{
  /// <summary>Cancels a working order; cl_order_id is the cancel request's own client id.</summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CancelOrder")]
  public class CancelOrder : global::ProtoBuf.IExtensible
  {
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string order_id { get; set; }

    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int account_id { get; set; }

    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string orig_cl_order_id { get; set; }

    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string cl_order_id { get; set; }

    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long when_utc_time { get; set; }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
