/*
 * Defines a protobuf-net message that pairs a currency string with a fixed64 `double` rate. Both
 * fields are required, and unknown fields are kept in an extension object.
 */
using System;
using ProtoBuf;
using System.Xml.Serialization;

namespace WebAPI
{
  [global::System.Serializable, ProtoContract(Name=@"CurrencyRate")]
  public class CurrencyRate : global::ProtoBuf.IExtensible
  {
    private string _currency;

    /// <summary>
    /// Tags start at 2 here. Peers match fields by these numbers, so they must stay unchanged.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"currency", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string currency
    {
      get { return _currency; }
      set { _currency = value; }
    }
    private double _rate;
    
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"rate", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
    public double rate
    {
      get { return _rate; }
      set { _rate = value; }
    }
    
    /// <summary>
    /// Stores unknown fields from deserialization and is created only on request, allowing round
    /// trips without data loss.
    /// </summary>
    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
