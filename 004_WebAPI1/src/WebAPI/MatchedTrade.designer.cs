namespace WebAPI
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MatchedTrade")]
  public class MatchedTrade : global::ProtoBuf.IExtensible
  {
    private uint _qty;

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint qty
    {
      get { return _qty; }
      set { _qty = value; }
    }

    private bool? _is_short = default(bool?);

    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"is_short", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_short
    {
      get { return _is_short ?? default(bool); }
      set { _is_short = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool is_shortSpecified
    {
      get { return _is_short != null; }
      set
      {
        if (value == (_is_short == null)) _is_short = value ? is_short : (bool?)null;
      }
    }
    private bool ShouldSerializeis_short() { return is_shortSpecified; }
    private void Resetis_short() { is_shortSpecified = false; }

    private double _price;

    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"price", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public double price
    {
      get { return _price; }
      set { _price = value; }
    }

    private long _trade_date;

    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"trade_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long trade_date
    {
      get { return _trade_date; }
      set { _trade_date = value; }
    }

    private long _statement_date;

    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"statement_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long statement_date
    {
      get { return _statement_date; }
      set { _statement_date = value; }
    }

    private long? _trade_utc_time = default(long?);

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
        if (value == (_trade_utc_time == null)) _trade_utc_time = value ? trade_utc_time : (long?)null;
      }
    }
    private bool ShouldSerializetrade_utc_time() { return trade_utc_timeSpecified; }
    private void Resettrade_utc_time() { trade_utc_timeSpecified = false; }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
