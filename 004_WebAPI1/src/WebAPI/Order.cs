/*
 * Defines one protobuf-net message whose properties map to numbered wire fields. Required scalars
 * sit in plain backing fields. Each optional scalar sits in a nullable field and comes with a
 * matching Specified flag plus private ShouldSerialize and Reset methods, so the serializer can
 * tell "absent" apart from "zero". Repeated fields are exposed as readonly lists that callers fill
 * in place, and fields this class does not know are kept in an extension object. The nested enums
 * are named after several fields, but those properties are typed uint, so nothing here checks that
 * a value matches an enum member.
 */
using System;

namespace WebAPI
{
  using System.Collections.Generic;
  using ProtoBuf;
  using System.Xml.Serialization;
  using System.ComponentModel;

  /// <summary>
  /// Serializable allows the .NET binary and runtime formatters, and the ProtoContract name is the
  /// message name protobuf-net uses for this type, for example when it generates a schema.
  /// </summary>
  [global::System.Serializable, ProtoContract(Name="Order")]
  public class Order : IExtensible
  {
    /// <summary>
    /// The list is created once and has no setter, so it is never null; protobuf-net and callers
    /// add to this same instance rather than replacing it.
    /// </summary>
    private readonly List<uint> _exec_instruction = new List<uint>();
    private readonly List<UserAttribute> _user_attribute = new List<UserAttribute>();
    /// <summary>
    /// ZigZag keeps small negative numbers short on the wire: 0 becomes 0, -1 becomes 1, 1 becomes
    /// 2, -2 becomes 3. Plain varint encoding would spend ten bytes on any negative int.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name="account_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int account_id
    {
      get { return this._account_id; }
      set { this._account_id = value; }
    }
    /// <summary>
    /// ZigZag on a long follows the same mapping as account_id, so a negative time value still
    /// encodes compactly.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name="when_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long when_utc_time
    {
      get { return this._when_utc_time; }
      set { this._when_utc_time = value; }
    }
    /// <summary>
    /// For an unsigned value, TwosComplement is the plain varint encoding, so no ZigZag mapping is
    /// needed.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name="contract_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint contract_id
    {
      get { return this._contract_id; }
      set { this._contract_id = value; }
    }
    /// <summary>
    /// Default format for a string is length-prefixed UTF-8. The property has no null check, so the
    /// value stays null until a caller or deserializer assigns one.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name="cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string cl_order_id
    {
      get { return this._cl_order_id; }
      set { this._cl_order_id = value; }
    }
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name="order_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint order_type
    {
      get { return this._order_type; }
      set { this._order_type = value; }
    }
    /// <summary>
    /// Repeated field with no IsPacked flag, so each element is written with its own tag for field
    /// 6. An empty list writes nothing at all.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, Name="exec_instruction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public List<uint> exec_instruction
    {
      get { return this._exec_instruction; }
    }

    /// <summary>
    /// Required, so the value is always written, even 0. The nested Duration enum lists codes 1 to
    /// 8, but any uint is accepted here.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name="duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint duration
    {
      get { return this._duration; }
      set { this._duration = value; }
    }
    /// <summary>
    /// Optional field: the value is written only while the nullable backing field holds a value, as
    /// checked through good_thru_dateSpecified.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name="good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long good_thru_date
    {
      // When unset, this reads 0, the same as an explicit 0, so callers must check
      // good_thru_dateSpecified to tell the two apart.
      get { return this._good_thru_date ?? default(long); }
      // Assigning any value, including 0, makes the field present.
      set { this._good_thru_date = value; }
    }
    /// <summary>
    /// XmlIgnore keeps this flag out of XmlSerializer output, and Browsable(false) hides it from
    /// property grids; it only reports or toggles presence.
    /// </summary>
    [XmlIgnore]
    [Browsable(false)]
    public bool good_thru_dateSpecified
    {
      get { return this._good_thru_date != null; }
      // The backing field changes only when presence flips. Setting true while absent stores 0.
      // Setting false clears the value to null. Setting true while already present keeps the
      // current value; for example, a stored 42 stays 42.
      set
      {
        bool shouldExist = value;
        bool exists = this._good_thru_date != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._good_thru_date = default(long);
          }
          else
          {
            this._good_thru_date = null;
          }
        }
      }
    }
    /// <summary>
    /// Found by name through the ShouldSerialize convention; returning false makes the serializer
    /// skip field 8.
    /// </summary>
    private bool ShouldSerializegood_thru_date()
    {
      return this.good_thru_dateSpecified;
    }
    /// <summary>
    /// Found by name through the Reset convention; it returns the field to absent rather than
    /// storing 0.
    /// </summary>
    private void Resetgood_thru_date()
    {
      good_thru_dateSpecified = false;
    }

    /// <summary>
    /// Required uint; the nested Side enum names the values 1 and 2, but nothing here enforces that
    /// range.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name="side", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint side
    {
      get { return this._side; }
      set { this._side = value; }
    }
    /// <summary>
    /// Optional signed price stored as int? and ZigZag-encoded, so -3 goes on the wire as 5. It
    /// uses the same presence pattern as good_thru_date.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name="limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int limit_price
    {
      get { return this._limit_price ?? default(int); }
      set { this._limit_price = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool limit_priceSpecified
    {
      get { return this._limit_price != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._limit_price != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            // Marks the price present with the value 0, which the getter cannot tell apart from an
            // unset price.
            this._limit_price = default(int);
          }
          else
          {
            this._limit_price = null;
          }
        }
      }
    }
    private bool ShouldSerializelimit_price()
    {
      return this.limit_priceSpecified;
    }
    private void Resetlimit_price()
    {
      limit_priceSpecified = false;
    }

    /// <summary>
    /// Optional signed int with the same ZigZag encoding and presence handling as limit_price, on
    /// field 11.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name="stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int stop_price
    {
      get { return this._stop_price ?? default(int); }
      set { this._stop_price = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool stop_priceSpecified
    {
      get { return this._stop_price != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._stop_price != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._stop_price = default(int);
          }
          else
          {
            this._stop_price = null;
          }
        }
      }
    }
    private bool ShouldSerializestop_price()
    {
      return this.stop_priceSpecified;
    }
    private void Resetstop_price()
    {
      stop_priceSpecified = false;
    }

    /// <summary>
    /// Required, so it is always written. Being a uint, it cannot hold a negative quantity.
    /// </summary>
    [global::ProtoBuf.ProtoMember(12, IsRequired = true, Name="qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint qty
    {
      get { return this._qty; }
      set { this._qty = value; }
    }
    /// <summary>
    /// Optional uint, written as a plain varint only when visible_qtySpecified is true.
    /// </summary>
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name="visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint visible_qty
    {
      get { return this._visible_qty ?? default(uint); }
      set { this._visible_qty = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool visible_qtySpecified
    {
      get { return this._visible_qty != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._visible_qty != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._visible_qty = default(uint);
          }
          else
          {
            this._visible_qty = null;
          }
        }
      }
    }
    private bool ShouldSerializevisible_qty()
    {
      return this.visible_qtySpecified;
    }
    private void Resetvisible_qty()
    {
      visible_qtySpecified = false;
    }

    /// <summary>
    /// Optional uint on field 14, with the same presence pattern as visible_qty.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name="min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint min_visible_qty
    {
      get { return this._min_visible_qty ?? default(uint); }
      set { this._min_visible_qty = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool min_visible_qtySpecified
    {
      get { return this._min_visible_qty != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._min_visible_qty != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._min_visible_qty = default(uint);
          }
          else
          {
            this._min_visible_qty = null;
          }
        }
      }
    }
    private bool ShouldSerializemin_visible_qty()
    {
      return this.min_visible_qtySpecified;
    }
    private void Resetmin_visible_qty()
    {
      min_visible_qtySpecified = false;
    }

    /// <summary>
    /// Required bool, always written, so false is sent explicitly rather than left out.
    /// </summary>
    [global::ProtoBuf.ProtoMember(15, IsRequired = true, Name="is_manual", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_manual
    {
      get { return this._is_manual; }
      set { this._is_manual = value; }
    }
    /// <summary>
    /// Optional bool stored as bool?, which gives three states: absent, false and true. The getter
    /// turns absent into false, so use is_closeSpecified to detect absence.
    /// </summary>
    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name="is_close", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_close
    {
      get { return this._is_close ?? default(bool); }
      set { this._is_close = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool is_closeSpecified
    {
      get { return this._is_close != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._is_close != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._is_close = default(bool);
          }
          else
          {
            this._is_close = null;
          }
        }
      }
    }
    private bool ShouldSerializeis_close()
    {
      return this.is_closeSpecified;
    }
    private void Resetis_close()
    {
      is_closeSpecified = false;
    }

    /// <summary>
    /// Optional bool on field 17 with the same three-state storage as is_close.
    /// </summary>
    [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name="is_aggressive", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool is_aggressive
    {
      get { return this._is_aggressive ?? default(bool); }
      set { this._is_aggressive = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool is_aggressiveSpecified
    {
      get { return this._is_aggressive != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._is_aggressive != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._is_aggressive = default(bool);
          }
          else
          {
            this._is_aggressive = null;
          }
        }
      }
    }
    private bool ShouldSerializeis_aggressive()
    {
      return this.is_aggressiveSpecified;
    }
    private void Resetis_aggressive()
    {
      is_aggressiveSpecified = false;
    }

    /// <summary>
    /// Signed optional int, ZigZag-encoded, so a negative offset stays short on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name="trail_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int trail_offset
    {
      get { return this._trail_offset ?? default(int); }
      set { this._trail_offset = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool trail_offsetSpecified
    {
      get { return this._trail_offset != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._trail_offset != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._trail_offset = default(int);
          }
          else
          {
            this._trail_offset = null;
          }
        }
      }
    }
    private bool ShouldSerializetrail_offset()
    {
      return this.trail_offsetSpecified;
    }
    private void Resettrail_offset()
    {
      trail_offsetSpecified = false;
    }

    /// <summary>
    /// Optional uint; the nested TrailingPeg enum names the values 1 to 3, but the property accepts
    /// any uint.
    /// </summary>
    [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name="trailing_peg", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint trailing_peg
    {
      get { return this._trailing_peg ?? default(uint); }
      set { this._trailing_peg = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool trailing_pegSpecified
    {
      get { return this._trailing_peg != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._trailing_peg != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._trailing_peg = default(uint);
          }
          else
          {
            this._trailing_peg = null;
          }
        }
      }
    }
    private bool ShouldSerializetrailing_peg()
    {
      return this.trailing_pegSpecified;
    }
    private void Resettrailing_peg()
    {
      trailing_pegSpecified = false;
    }

    /// <summary>
    /// Optional uint on field 20, written only while trigger_qtySpecified is true.
    /// </summary>
    [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name="trigger_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint trigger_qty
    {
      get { return this._trigger_qty ?? default(uint); }
      set { this._trigger_qty = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool trigger_qtySpecified
    {
      get { return this._trigger_qty != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._trigger_qty != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._trigger_qty = default(uint);
          }
          else
          {
            this._trigger_qty = null;
          }
        }
      }
    }
    private bool ShouldSerializetrigger_qty()
    {
      return this.trigger_qtySpecified;
    }
    private void Resettrigger_qty()
    {
      trigger_qtySpecified = false;
    }

    /// <summary>
    /// Optional long, ZigZag-encoded like when_utc_time, and written only while it has a value.
    /// </summary>
    [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name="activation_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long activation_utc_time
    {
      get { return this._activation_utc_time ?? default(long); }
      set { this._activation_utc_time = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool activation_utc_timeSpecified
    {
      get { return this._activation_utc_time != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._activation_utc_time != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._activation_utc_time = default(long);
          }
          else
          {
            this._activation_utc_time = null;
          }
        }
      }
    }
    private bool ShouldSerializeactivation_utc_time()
    {
      return this.activation_utc_timeSpecified;
    }
    private void Resetactivation_utc_time()
    {
      activation_utc_timeSpecified = false;
    }

    /// <summary>
    /// Optional long on field 22, with the same encoding and presence rules as activation_utc_time.
    /// </summary>
    [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name="suspension_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long suspension_utc_time
    {
      get { return this._suspension_utc_time ?? default(long); }
      set { this._suspension_utc_time = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool suspension_utc_timeSpecified
    {
      get { return this._suspension_utc_time != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._suspension_utc_time != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._suspension_utc_time = default(long);
          }
          else
          {
            this._suspension_utc_time = null;
          }
        }
      }
    }
    private bool ShouldSerializesuspension_utc_time()
    {
      return this.suspension_utc_timeSpecified;
    }
    private void Resetsuspension_utc_time()
    {
      suspension_utc_timeSpecified = false;
    }

    /// <summary>
    /// Repeated embedded messages: each UserAttribute is written as its own length-delimited entry
    /// under tag 23. Like exec_instruction, the list is filled in place.
    /// </summary>
    [global::ProtoBuf.ProtoMember(23, Name="user_attribute", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<UserAttribute> user_attribute
    {
      get { return this._user_attribute; }
    }

    /// <summary>
    /// Field 24 is separate from good_thru_date on field 8; each has its own presence flag, and
    /// neither one affects the other.
    /// </summary>
    [global::ProtoBuf.ProtoMember(24, IsRequired = false, Name="good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long good_thru_utc_time
    {
      get { return this._good_thru_utc_time ?? default(long); }
      set { this._good_thru_utc_time = value; }
    }
    [XmlIgnore]
    [Browsable(false)]
    public bool good_thru_utc_timeSpecified
    {
      get { return this._good_thru_utc_time != null; }
      set
      {
        bool shouldExist = value;
        bool exists = this._good_thru_utc_time != null;
        if (shouldExist != exists)
        {
          if (shouldExist)
          {
            this._good_thru_utc_time = default(long);
          }
          else
          {
            this._good_thru_utc_time = null;
          }
        }
      }
    }
    private bool ShouldSerializegood_thru_utc_time()
    {
      return this.good_thru_utc_timeSpecified;
    }
    private void Resetgood_thru_utc_time()
    {
      good_thru_utc_timeSpecified = false;
    }

    /// <summary>
    /// Non-nullable fields back the required properties and start at 0, false or null. Nullable
    /// fields back the optional properties, where null means absent.
    /// </summary>
    private int _account_id;
    private long? _activation_utc_time;
    private long? _good_thru_date;
    private long? _good_thru_utc_time;
    private bool? _is_close;
    private bool _is_manual;
    private bool? _is_aggressive;
    private int? _limit_price;
    private uint _contract_id;
    private uint _qty;
    private uint _duration;
    private uint? _min_visible_qty;
    private int? _trail_offset;
    private uint? _trigger_qty;
    private uint _order_type;
    private uint _side;
    private uint? _trailing_peg;
    private uint? _visible_qty;
    private string _cl_order_id;
    private long _when_utc_time;
    private int? _stop_price;
    private long? _suspension_utc_time;
    /// <summary>
    /// Holds field data that this class does not declare, so it can be written back out. It stays
    /// null until the Extensible helper creates it.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;

    /// <summary>
    /// Named codes for the uint duration property; protobuf-net writes each member as the Value
    /// given in its ProtoEnum attribute.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Duration")]
    public enum Duration
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"DAY", Value=1)]
      DAY = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"GTC", Value=2)]
      GTC = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"GTD", Value=3)]
      GTD = 3,
      
      [global::ProtoBuf.ProtoEnum(Name=@"GTT", Value=4)]
      GTT = 4,
      
      [global::ProtoBuf.ProtoEnum(Name=@"FAK", Value=5)]
      FAK = 5,
      
      [global::ProtoBuf.ProtoEnum(Name=@"FOK", Value=6)]
      FOK = 6,
      
      [global::ProtoBuf.ProtoEnum(Name=@"ATO", Value=7)]
      ATO = 7,
      
      [global::ProtoBuf.ProtoEnum(Name=@"ATC", Value=8)]
      ATC = 8
    }
    
    /// <summary>
    /// Names the codes that exec_instruction may carry. The list itself holds raw uint values, so a
    /// caller converts between the enum and uint by hand.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ExecInstruction")]
    public enum ExecInstruction
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"AON", Value=1)]
      AON = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"ICEBERG", Value=2)]
      ICEBERG = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"QT", Value=3)]
      QT = 3,
      
      [global::ProtoBuf.ProtoEnum(Name=@"TRAIL", Value=4)]
      TRAIL = 4,
      
      [global::ProtoBuf.ProtoEnum(Name=@"FUNARI", Value=5)]
      FUNARI = 5,
      
      [global::ProtoBuf.ProtoEnum(Name=@"MIT", Value=6)]
      MIT = 6,
      
      [global::ProtoBuf.ProtoEnum(Name=@"MLM", Value=7)]
      MLM = 7
    }
    
    /// <summary>
    /// Codes 1 to 4 for the uint order_type property, which is required and so always written.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"OrderType")]
    public enum OrderType
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"MKT", Value=1)]
      MKT = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"LMT", Value=2)]
      LMT = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"STP", Value=3)]
      STP = 3,
      
      [global::ProtoBuf.ProtoEnum(Name=@"STL", Value=4)]
      STL = 4
    }
    
    /// <summary>
    /// Two codes for the uint side property; a 0 left from construction matches neither member.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Side")]
    public enum Side
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"BUY", Value=1)]
      BUY = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"SELL", Value=2)]
      SELL = 2
    }
    
    /// <summary>
    /// Codes 1 to 3 for the optional uint trailing_peg property.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TrailingPeg")]
    public enum TrailingPeg
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"BESTBID", Value=1)]
      BESTBID = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"BESTASK", Value=2)]
      BESTASK = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"LASTTRADE", Value=3)]
      LASTTRADE = 3
    }

    /// <summary>
    /// Explicit IExtensible implementation. It passes the field by ref so the helper can create and
    /// store the extension object the first time createIfMissing is true. When createIfMissing is
    /// false, it returns whatever is stored, which may be null.
    /// </summary>
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
    {
      return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
    }
  }

}
