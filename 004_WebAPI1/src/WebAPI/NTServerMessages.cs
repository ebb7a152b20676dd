/*
 * Defines protobuf-net message contracts for two requests, one that changes fields of an existing
 * order and one that carries a batch of user attributes. In ModifyOrder, tags 1 to 5 are required
 * and stored in plain fields, while tags 6 to 17 are optional and stored in nullable fields, where
 * null means the field is absent. For each optional field, the public getter turns null into the
 * type's default, the matching Specified property reports whether a value is present, and the
 * ShouldSerialize and Reset methods expose that presence to the serializer. Both classes keep an
 * extension object so the serializer has somewhere to put fields it does not recognise.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
namespace WebAPI
{
  /// <summary>
  /// The wire format identifies each member only by its ProtoMember tag number, so existing tags
  /// must not be renumbered or reused when members are added or renamed.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ModifyOrder")]
  public class ModifyOrder : global::ProtoBuf.IExtensible
  {
    private string _order_id;
    private int _account_id;
    private string _orig_cl_order_id;
    private string _cl_order_id;
    private long _when_utc_time;
    /// <summary>
    /// Nullable backing fields hold the optional members. A non-null value, including zero or
    /// false, is what the Specified and ShouldSerialize members treat as present.
    /// </summary>
    private uint? _qty;
    private uint? _visible_qty;
    private uint? _min_visible_qty;
    private int? _limit_price;
    private int? _stop_price;
    private long? _activation_utc_time;
    private bool? _remove_activation_time;
    private long? _suspension_utc_time;
    private bool? _remove_suspension_utc_time;
    private uint? _duration;
    private long? _good_thru_date;
    private long? _good_thru_utc_time;
    /// <summary>
    /// Storage for unrecognised fields, filled through the IExtensible implementation at the end of
    /// the class.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;

    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string order_id
    {
      get { return _order_id; }
      set { _order_id = value; }
    }
    /// <summary>
    /// ZigZag maps signed values to small unsigned varints, so small negative numbers stay short on
    /// the wire; for example, -1 is encoded as 1 and 1 as 2.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int account_id
    {
      get { return _account_id; }
      set { _account_id = value; }
    }
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string orig_cl_order_id
    {
      get { return _orig_cl_order_id; }
      set { _orig_cl_order_id = value; }
    }
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string cl_order_id
    {
      get { return _cl_order_id; }
      set { _cl_order_id = value; }
    }
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long when_utc_time
    {
      get { return _when_utc_time; }
      set { _when_utc_time = value; }
    }
    /// <summary>
    /// Unsigned optional fields use TwosComplement, which is the plain varint form, because there
    /// are no negative values to fold.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint qty
    {
      // An unset qty reads back as 0, the same as an explicit 0, so callers that need to tell the
      // two apart must check qtySpecified.
      get { return _qty ?? default(uint); }
      // Any assignment, including 0, makes the field present; only qtySpecified = false or
      // Resetqty makes it absent again.
      set { _qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool qtySpecified
    {
      get { return _qty != null; }
      set
      {
        bool shouldExist = value;
        // The setter acts only when presence actually changes, so it never overwrites a real
        // value. For example, after qty = 5, setting qtySpecified = true leaves 5 in place, but
        // setting it false and then true leaves 0.
        if (shouldExist != qtySpecified)
        {
          if (value)
            _qty = default(uint);
          else
            _qty = null;
        }
      }
    }
    /// <summary>
    /// Following the ShouldSerialize and Reset naming conventions lets the serializer and component
    /// tooling skip the field when it is unset and clear it on reset. Both methods defer to
    /// qtySpecified, so presence is decided in one place.
    /// </summary>
    private bool ShouldSerializeqty() { return qtySpecified; }
    private void Resetqty() { qtySpecified = false; }

    /// <summary>
    /// visible_qty, at tag 7, follows the same nullable pattern as qty.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint visible_qty
    {
      get { return _visible_qty ?? default(uint); }
      set { _visible_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool visible_qtySpecified
    {
      get { return _visible_qty != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != visible_qtySpecified)
        {
          if (value)
            _visible_qty = default(uint);
          else
            _visible_qty = null;
        }
      }
    }
    private bool ShouldSerializevisible_qty() { return visible_qtySpecified; }
    private void Resetvisible_qty() { visible_qtySpecified = false; }

    /// <summary>
    /// min_visible_qty, at tag 8, follows the same nullable pattern as qty.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint min_visible_qty
    {
      get { return _min_visible_qty ?? default(uint); }
      set { _min_visible_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool min_visible_qtySpecified
    {
      get { return _min_visible_qty != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != min_visible_qtySpecified)
        {
          if (value)
            _min_visible_qty = default(uint);
          else
            _min_visible_qty = null;
        }
      }
    }
    private bool ShouldSerializemin_visible_qty() { return min_visible_qtySpecified; }
    private void Resetmin_visible_qty() { min_visible_qtySpecified = false; }

    /// <summary>
    /// Prices use ZigZag signed encoding, so a negative value round-trips without expanding to a
    /// ten-byte varint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int limit_price
    {
      // An unset limit_price reads back as 0, which cannot be told apart from an explicit zero
      // price without checking limit_priceSpecified.
      get { return _limit_price ?? default(int); }
      set { _limit_price = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool limit_priceSpecified
    {
      get { return _limit_price != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != limit_priceSpecified)
        {
          if (value)
            _limit_price = default(int);
          else
            _limit_price = null;
        }
      }
    }
    private bool ShouldSerializelimit_price() { return limit_priceSpecified; }
    private void Resetlimit_price() { limit_priceSpecified = false; }

    /// <summary>
    /// stop_price, at tag 10, uses the same signed ZigZag and nullable pattern as limit_price.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int stop_price
    {
      get { return _stop_price ?? default(int); }
      set { _stop_price = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool stop_priceSpecified
    {
      get { return _stop_price != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != stop_priceSpecified)
        {
          if (value)
            _stop_price = default(int);
          else
            _stop_price = null;
        }
      }
    }
    private bool ShouldSerializestop_price() { return stop_priceSpecified; }
    private void Resetstop_price() { stop_priceSpecified = false; }

    /// <summary>
    /// activation_utc_time is optional and sits next to the separate boolean remove_activation_time
    /// flag at tag 12, so the two carry distinct values on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"activation_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long activation_utc_time
    {
      get { return _activation_utc_time ?? default(long); }
      set { _activation_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool activation_utc_timeSpecified
    {
      get { return _activation_utc_time != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != activation_utc_timeSpecified)
        {
          if (value)
            _activation_utc_time = default(long);
          else
            _activation_utc_time = null;
        }
      }
    }
    private bool ShouldSerializeactivation_utc_time() { return activation_utc_timeSpecified; }
    private void Resetactivation_utc_time() { activation_utc_timeSpecified = false; }

    /// <summary>
    /// The boolean is nullable, so there are three states: absent, explicitly false and true. Only
    /// a present value is written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"remove_activation_time", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool remove_activation_time
    {
      // An absent flag reads as false, so use remove_activation_timeSpecified to tell an unset
      // flag from an explicit false.
      get { return _remove_activation_time ?? default(bool); }
      set { _remove_activation_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool remove_activation_timeSpecified
    {
      get { return _remove_activation_time != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != remove_activation_timeSpecified)
        {
          if (value)
            _remove_activation_time = default(bool);
          else
            _remove_activation_time = null;
        }
      }
    }
    private bool ShouldSerializeremove_activation_time() { return remove_activation_timeSpecified; }
    private void Resetremove_activation_time() { remove_activation_timeSpecified = false; }

    /// <summary>
    /// suspension_utc_time follows the same pattern, paired with the remove_suspension_utc_time
    /// flag at tag 14.
    /// </summary>
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"suspension_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long suspension_utc_time
    {
      get { return _suspension_utc_time ?? default(long); }
      set { _suspension_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool suspension_utc_timeSpecified
    {
      get { return _suspension_utc_time != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != suspension_utc_timeSpecified)
        {
          if (value)
            _suspension_utc_time = default(long);
          else
            _suspension_utc_time = null;
        }
      }
    }
    private bool ShouldSerializesuspension_utc_time() { return suspension_utc_timeSpecified; }
    private void Resetsuspension_utc_time() { suspension_utc_timeSpecified = false; }

    /// <summary>
    /// Has the same three-state behaviour as remove_activation_time: absent, explicitly false or
    /// true.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"remove_suspension_utc_time", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool remove_suspension_utc_time
    {
      get { return _remove_suspension_utc_time ?? default(bool); }
      set { _remove_suspension_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool remove_suspension_utc_timeSpecified
    {
      get { return _remove_suspension_utc_time != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != remove_suspension_utc_timeSpecified)
        {
          if (value)
            _remove_suspension_utc_time = default(bool);
          else
            _remove_suspension_utc_time = null;
        }
      }
    }
    private bool ShouldSerializeremove_suspension_utc_time() { return remove_suspension_utc_timeSpecified; }
    private void Resetremove_suspension_utc_time() { remove_suspension_utc_timeSpecified = false; }

    /// <summary>
    /// duration is an unsigned optional varint at tag 15; when unset it reads back as 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint duration
    {
      get { return _duration ?? default(uint); }
      set { _duration = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool durationSpecified
    {
      get { return _duration != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != durationSpecified)
        {
          if (value)
            _duration = default(uint);
          else
            _duration = null;
        }
      }
    }
    private bool ShouldSerializeduration() { return durationSpecified; }
    private void Resetduration() { durationSpecified = false; }

    /// <summary>
    /// good_thru_date and good_thru_utc_time, at tags 16 and 17, are separate optional signed
    /// fields, and each keeps its own presence.
    /// </summary>
    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long good_thru_date
    {
      get { return _good_thru_date ?? default(long); }
      set { _good_thru_date = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool good_thru_dateSpecified
    {
      get { return _good_thru_date != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != good_thru_dateSpecified)
        {
          if (value)
            _good_thru_date = default(long);
          else
            _good_thru_date = null;
        }
      }
    }
    private bool ShouldSerializegood_thru_date() { return good_thru_dateSpecified; }
    private void Resetgood_thru_date() { good_thru_dateSpecified = false; }

    [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long good_thru_utc_time
    {
      get { return _good_thru_utc_time ?? default(long); }
      set { _good_thru_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool good_thru_utc_timeSpecified
    {
      get { return _good_thru_utc_time != null; }
      set
      {
        bool shouldExist = value;
        if (shouldExist != good_thru_utc_timeSpecified)
        {
          if (value)
            _good_thru_utc_time = default(long);
          else
            _good_thru_utc_time = null;
        }
      }
    }
    private bool ShouldSerializegood_thru_utc_time() { return good_thru_utc_timeSpecified; }
    private void Resetgood_thru_utc_time() { good_thru_utc_timeSpecified = false; }

    /// <summary>
    /// The explicit interface implementation hands the serializer the extension storage. The
    /// library creates that storage in extensionObject only when createIfMissing is true, so
    /// messages without unknown fields allocate none.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// A request with one required identifier and a repeated attribute field.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ModifyUserAttributeRequest")]
  public class ModifyUserAttributeRequest : global::ProtoBuf.IExtensible
  {
    public ModifyUserAttributeRequest() {}
    
    private uint _request_id;
    /// <summary>
    /// The list is readonly and created up front, so user_attribute is never null. The serializer
    /// adds decoded items into this same instance through the getter, because the property has no
    /// setter.
    /// </summary>
    private readonly global::System.Collections.Generic.List<UserAttribute> _user_attribute = new global::System.Collections.Generic.List<UserAttribute>();
    /// <summary>
    /// request_id is a required unsigned varint at tag 1. Because it is a plain uint, an unset
    /// value reads as 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id; }
      set { _request_id = value; }
    }
    /// <summary>
    /// A repeated field at tag 2 with no IsRequired flag; an empty list puts no entries on the
    /// wire, and each item is written as a nested UserAttribute message.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, Name=@"user_attribute", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<UserAttribute> user_attribute
    {
      get { return _user_attribute; }
    }

    /// <summary>
    /// Holds extension data for this message and is filled lazily in the same way as in
    /// ModifyOrder.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
