/*
 * Holds one tick-size entry keyed by an unsigned id, with its tick size and tick value as doubles,
 * all three required protobuf members. The id is written as a plain varint, since the
 * TwosComplement format applies no ZigZag mapping and an unsigned value needs none.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TickSizeByDateTillExpiration")]
  public class TickSizeByDateTillExpiration : global::ProtoBuf.IExtensible
  {
    private uint _id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint id
    {
      get { return _id; }
      set { _id = value; }
    }
    /// <summary>
    /// There is no nullable backing field, so 0.0 is a real value here and never means "missing".
    /// </summary>
    private double _tick_size;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"tick_size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double tick_size
    {
      get { return _tick_size; }
      set { _tick_size = value; }
    }
    private double _tick_value;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"tick_value", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double tick_value
    {
      get { return _tick_value; }
      set { _tick_value = value; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
