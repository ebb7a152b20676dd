namespace WebAPI
{
  /// <summary>
  /// Status of one order: the order itself, its state, the transactions that led there and the
  /// metadata of contracts not sent before.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"OrderStatus")]
  public class OrderStatus : global::ProtoBuf.IExtensible
  {
    [global::ProtoBuf.ProtoContract(Name=@"Status")]
    public enum Status
    {
      [global::ProtoBuf.ProtoEnum(Name=@"IN_TRANSIT", Value=1)] IN_TRANSIT = 1,
      [global::ProtoBuf.ProtoEnum(Name=@"REJECTED", Value=2)] REJECTED = 2,
      [global::ProtoBuf.ProtoEnum(Name=@"WORKING", Value=3)] WORKING = 3,
      [global::ProtoBuf.ProtoEnum(Name=@"EXPIRED", Value=4)] EXPIRED = 4,
      [global::ProtoBuf.ProtoEnum(Name=@"IN_CANCEL", Value=5)] IN_CANCEL = 5,
      [global::ProtoBuf.ProtoEnum(Name=@"IN_MODIFY", Value=6)] IN_MODIFY = 6,
      [global::ProtoBuf.ProtoEnum(Name=@"CANCELLED", Value=7)] CANCELLED = 7,
      [global::ProtoBuf.ProtoEnum(Name=@"FILLED", Value=8)] FILLED = 8,
      [global::ProtoBuf.ProtoEnum(Name=@"SUSPENDED", Value=9)] SUSPENDED = 9,
      [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECTED", Value=10)] DISCONNECTED = 10,
      [global::ProtoBuf.ProtoEnum(Name=@"ACTIVEAT", Value=11)] ACTIVEAT = 11
    }

    /// <summary>A Status member's number.</summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint status { get; set; }

    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string order_id { get; set; }

    /// <summary>Milliseconds from the logon base time.</summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"status_utc_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long status_utc_time { get; set; }

    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"remaining_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint remaining_qty { get; set; }

    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"order", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Order order { get; set; }

    private readonly global::System.Collections.Generic.List<TransactionStatus> _transaction_status = new global::System.Collections.Generic.List<TransactionStatus>();
    [global::ProtoBuf.ProtoMember(6, Name=@"transaction_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TransactionStatus> transaction_status { get { return _transaction_status; } }

    private readonly global::System.Collections.Generic.List<ContractMetadata> _contract_metadata = new global::System.Collections.Generic.List<ContractMetadata>();
    [global::ProtoBuf.ProtoMember(7, Name=@"contract_metadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<ContractMetadata> contract_metadata { get { return _contract_metadata; } }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
