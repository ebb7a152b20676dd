/*
 * Holds one tick-size rule tied to a price: a tick size, a tick value and a minimum price, each a
 * required double under fixed protobuf tags 1 to 3. Unlike the optional members in the other
 * messages, these use plain fields, so every value, including 0.0, counts as set and is written.
 */
namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TickSizeByPrice")]
  public class TickSizeByPrice : global::ProtoBuf.IExtensible
  {
    private double _tick_size;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"tick_size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double tick_size
    {
      get { return _tick_size; }
      set { _tick_size = value; }
    }
    private double _tick_value;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"tick_value", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double tick_value
    {
      get { return _tick_value; }
      set { _tick_value = value; }
    }
    private double _minimum_price;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"minimum_price", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double minimum_price
    {
      get { return _minimum_price; }
      set { _minimum_price = value; }
    }
  
    /// <summary>
    /// Retains fields with unknown tags across a read and rewrite; created only on request.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
