namespace WebAPI
{
  /// <summary>Orders placed together under one compound rule (for example one-cancels-other).</summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CompoundOrder")]
  public class CompoundOrder : global::ProtoBuf.IExtensible
  {
    [global::ProtoBuf.ProtoContract(Name=@"CompoundType")]
    public enum CompoundType
    {
      [global::ProtoBuf.ProtoEnum(Name=@"OCO_COMPOUND", Value=2)] OCO_COMPOUND = 2
    }

    /// <summary>A CompoundType member's number.</summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint type { get; set; }

    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"cl_compound_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string cl_compound_id { get; set; }

    private readonly global::System.Collections.Generic.List<CompoundOrderEntry> _compound_order_entry = new global::System.Collections.Generic.List<CompoundOrderEntry>();
    [global::ProtoBuf.ProtoMember(3, Name=@"compound_order_entry", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<CompoundOrderEntry> compound_order_entry { get { return _compound_order_entry; } }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

  /// <summary>One order of a compound order.</summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CompoundOrderEntry")]
  public class CompoundOrderEntry : global::ProtoBuf.IExtensible
  {
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"order", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Order order { get; set; }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
