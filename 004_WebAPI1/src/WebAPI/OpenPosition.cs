/*
 * Holds one open position (id, quantity, price, trade and statement dates, and an optional UTC
 * trade time) as a protobuf-net message contract, with fields 1 to 5 required and field 6
 * optional. The optional time sits in a nullable backing field, read through a plain getter and a
 * Specified flag that protobuf-net's ShouldSerialize and Reset hooks consult.
 */
namespace WebAPI
{
  
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"OpenPosition")]
  public class OpenPosition : global::ProtoBuf.IExtensible
  {
    private int _id;
    private uint _qty;
    private double _price;
    private long _trade_date;
    private long _statement_date;
    /// <summary>
    /// Null means field 6 is absent; the public getter reports that as 0, so only
    /// trade_utc_timeSpecified tells absent apart from a real 0.
    /// </summary>
    private long? _trade_utc_time;
    

    /// <summary>
    /// ZigZag maps signed values to small unsigned varints, e.g. -1 becomes 1 and 1 becomes 2, so
    /// negative ids stay short on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int id
    {
      get { return _id; }
      set { _id = value; }
    }

    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint qty
    {
      get { return _qty; }
      set { _qty = value; }
    }

    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"price", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double price
    {
      get { return _price; }
      set { _price = value; }
    }

    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"trade_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long trade_date
    {
      get { return _trade_date; }
      set { _trade_date = value; }
    }

    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long statement_date
    {
      get { return _statement_date; }
      set { _statement_date = value; }
    }

    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"trade_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long trade_utc_time
    {
        get { return _trade_utc_time ?? default(long); }
        set { _trade_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool trade_utc_timeSpecified
    {
        get { return _trade_utc_time != null; }
        set 
        {
            // Acts only when the flag really changes: true while absent stores 0, false while
            // present clears it, and any other call returns untouched.
            if (value != (_trade_utc_time == null)) return;
            _trade_utc_time = value ? this.trade_utc_time : (long?)null;
        }
    } 
    /// <summary>
    /// protobuf-net finds this by naming convention and writes field 6 only when it returns true.
    /// </summary>
    private bool ShouldSerializetrade_utc_time() { return trade_utc_timeSpecified; }
    /// <summary>
    /// Found by the same convention and clears field 6 back to absent.
    /// </summary>
    private void Resettrade_utc_time() { trade_utc_timeSpecified = false; }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Passes the field by ref so the extension store is created on first demand when
    /// createIfMissing is set.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  

}
