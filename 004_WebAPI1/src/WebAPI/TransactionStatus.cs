/*
 * Defines a protobuf-net message that reports one order transaction. It carries a status code, a
 * transaction id and a UTC time, which are required, plus many optional scalars, strings and
 * lists. Each optional scalar or string sits in a nullable backing field. Its public property
 * returns the type default (0 or "") when the field is unset. A matching Specified property
 * reports and switches presence, and the ShouldSerialize and Reset methods built on it let
 * serializers write only the fields that are present. Unknown fields met while reading are kept in
 * the extension object reached through IExtensible.
 */
namespace WebAPI {
  [global::ProtoBuf.ProtoContract(Name=@"TransactionStatus")]
  [global::System.Serializable]
  public class TransactionStatus : global::ProtoBuf.IExtensible {

    /// <summary>
    /// Holds the raw status as a uint, not as the Status enum, so any number survives a round trip
    /// and callers cast it to Status themselves.
    /// </summary>
    private uint _status;
    /// <summary>
    /// The required fields are non-nullable and have no presence flag, so a value of 0 cannot be
    /// told apart from one that was never assigned.
    /// </summary>
    private ulong _trans_id;
    private long _trans_utc_time;
    /// <summary>
    /// Optional value fields start as null, and null means absent; the public getter turns absence
    /// into 0, so presence can only be read through the matching Specified property.
    /// </summary>
    private ulong? _ref_trans_id = default(ulong?);
    /// <summary>
    /// Optional strings also use null for absence. _cl_order_id is the only string here without a
    /// Specified property or an empty-string fallback.
    /// </summary>
    private string _orig_cl_order_id;
    private string _cl_order_id;
    private uint? _fill_qty = default(uint?);
    private int? _fill_price = default(int?);
    /// <summary>
    /// Created once with the instance and never replaced, so a reference taken from the trade
    /// getter stays valid; the serializer fills it by adding elements.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI.Trade> _trade = new global::System.Collections.Generic.List<WebAPI.Trade>();
    private uint? _prev_order_qty = default(uint?);
    private uint? _order_qty = default(uint?);
    private int? _prev_limit_price = default(int?);
    private int? _limit_price = default(int?);
    private int? _prev_stop_price = default(int?);
    private int? _stop_price = default(int?);
    private uint? _prev_visible_qty = default(uint?);
    private uint? _visible_qty = default(uint?);
    private uint? _prev_min_visible_qty = default(uint?);
    private uint? _min_visible_qty = default(uint?);
    private uint? _prev_fill_qty = default(uint?);
    private int? _prev_fill_price = default(int?);
    private uint? _prev_order_type = default(uint?);
    private uint? _order_type = default(uint?);
    /// <summary>
    /// Both instruction lists are repeated fields. An empty list is the only way to express "none",
    /// because lists have no presence flag.
    /// </summary>
    private readonly global::System.Collections.Generic.List<uint> _prev_exec_instruction = new global::System.Collections.Generic.List<uint>();
    private readonly global::System.Collections.Generic.List<uint> _exec_instruction = new global::System.Collections.Generic.List<uint>();
    private uint? _prev_duration = default(uint?);
    private uint? _duration = default(uint?);
    private long? _prev_good_thru_date = default(long?);
    private long? _good_thru_date = default(long?);
    private uint? _reject_code = default(uint?);
    private string _fill_counterparty;
    private string _route_cl_order_id;
    private string _text_message;
    private long? _prev_good_thru_utc_time = default(long?);
    private long? _good_thru_utc_time = default(long?);
    private uint? _client_regulatory_algorithm_id = default(uint?);
    private uint? _effective_regulatory_algorithm_id = default(uint?);
    /// <summary>
    /// Stays null until GetExtensionObject is called with createIfMissing true; it then holds field
    /// data this contract does not declare.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Names the codes that the uint status field carries. Each ProtoEnum Value equals the C#
    /// value, so a cast between the two keeps the number unchanged.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"Status")]
    public enum Status
    {
            
      /// <summary>
      /// Numbering starts at 1 and no member has the value 0, so casting an unassigned status (0)
      /// to Status gives a value with no name.
      /// </summary>
      [global::ProtoBuf.ProtoEnum(Name=@"IN_TRANSIT", Value=1)]
      IN_TRANSIT = 1,
            
      [global::ProtoBuf.ProtoEnum(Name=@"REJECTED", Value=2)]
      REJECTED = 2,
            
      [global::ProtoBuf.ProtoEnum(Name=@"ACK_PLACE", Value=3)]
      ACK_PLACE = 3,
            
      [global::ProtoBuf.ProtoEnum(Name=@"EXPIRED", Value=4)]
      EXPIRED = 4,
            
      [global::ProtoBuf.ProtoEnum(Name=@"IN_CANCEL", Value=5)]
      IN_CANCEL = 5,
            
      [global::ProtoBuf.ProtoEnum(Name=@"ACK_CANCEL", Value=6)]
      ACK_CANCEL = 6,
            
      [global::ProtoBuf.ProtoEnum(Name=@"REJECT_CANCEL", Value=7)]
      REJECT_CANCEL = 7,
            
      [global::ProtoBuf.ProtoEnum(Name=@"IN_MODIFY", Value=8)]
      IN_MODIFY = 8,
            
      [global::ProtoBuf.ProtoEnum(Name=@"ACK_MODIFY", Value=9)]
      ACK_MODIFY = 9,
            
      [global::ProtoBuf.ProtoEnum(Name=@"REJECT_MODIFY", Value=10)]
      REJECT_MODIFY = 10,
            
      [global::ProtoBuf.ProtoEnum(Name=@"FILL", Value=11)]
      FILL = 11,
            
      [global::ProtoBuf.ProtoEnum(Name=@"SUSPEND", Value=12)]
      SUSPEND = 12,
            
      [global::ProtoBuf.ProtoEnum(Name=@"FILL_CORRECT", Value=13)]
      FILL_CORRECT = 13,
            
      [global::ProtoBuf.ProtoEnum(Name=@"FILL_CANCEL", Value=14)]
      FILL_CANCEL = 14,
            
      [global::ProtoBuf.ProtoEnum(Name=@"FILL_BUST", Value=15)]
      FILL_BUST = 15,
            
      [global::ProtoBuf.ProtoEnum(Name=@"ACTIVEAT", Value=16)]
      ACTIVEAT = 16,
            
      [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECT", Value=17)]
      DISCONNECT = 17,
            
      [global::ProtoBuf.ProtoEnum(Name=@"SYNTHETIC_ACTIVATED", Value=18)]
      SYNTHETIC_ACTIVATED = 18,
            
      /// <summary>
      /// The highest member is 19. A new member needs its C# value and its ProtoEnum Value kept
      /// equal, or the two numberings drift apart.
      /// </summary>
      [global::ProtoBuf.ProtoEnum(Name=@"UPDATE", Value=19)]
      UPDATE = 19
    }
  
    /// <summary>
    /// Tag 1 is required, so it is written even when it is 0. TwosComplement on an unsigned field
    /// is a plain varint: for example 3 takes one byte and 300 takes two.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint status
    {
      get { return _status; }
      set { _status = value; }
    }

    /// <summary>
    /// A ulong varint grows with magnitude and needs up to 10 bytes near the top of its range. Tag
    /// numbers 1 to 37 are the wire identity of each field, so renumbering breaks reading of
    /// existing data.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"trans_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public ulong trans_id
    {
      get { return _trans_id; }
      set { _trans_id = value; }
    }

    /// <summary>
    /// ZigZag maps signed values to unsigned ones before varint encoding: 0→0, -1→1, 1→2, -2→3.
    /// Small negative times therefore stay short, whereas a plain varint spends 10 bytes on any
    /// negative long.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"trans_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long trans_utc_time
    {
      get { return _trans_utc_time; }
      set { _trans_utc_time = value; }
    }

    /// <summary>
    /// The setter stores any value, 0 included, and so marks the field present. The getter returns
    /// 0 when the field is absent.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"ref_trans_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public ulong ref_trans_id
    {
      get { return _ref_trans_id ?? default(ulong); }
      set { _ref_trans_id = value; }
    }
    /// <summary>
    /// Hidden from XmlSerializer and from designers. Its getter is the presence test for
    /// ref_trans_id.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool ref_trans_idSpecified
    {
      get { return _ref_trans_id != null; }
      set 
      {
        // The branch runs only when the requested presence differs from the current one. Example:
        // field null, value true; null==null is true and equals value, so the field becomes the
        // getter's 0. Field 7, value false; then it becomes null. Field 7, value true; nothing
        // changes.
        if (value == (_ref_trans_id == null))
          _ref_trans_id = value ? ref_trans_id : (ulong?)null;
      }
    }
    /// <summary>
    /// Serializers find this method by its name pattern and call it to skip the field when it is
    /// absent. It simply forwards to the Specified getter.
    /// </summary>
    private bool ShouldSerializeref_trans_id() { return ref_trans_idSpecified; }
    /// <summary>
    /// Clears the field by going through the Specified setter, which sets the backing field to
    /// null.
    /// </summary>
    private void Resetref_trans_id() { ref_trans_idSpecified = false; }


    /// <summary>
    /// The getter yields "" when the field is unset, so only orig_cl_order_idSpecified separates an
    /// absent id from one set to an empty string.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"orig_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string orig_cl_order_id
    {
      get { return _orig_cl_order_id ?? ""; }
      set { _orig_cl_order_id = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool orig_cl_order_idSpecified
    {
      get { return _orig_cl_order_id != null; }
      set 
      {
        // Setting true on an absent string stores the getter's "", which makes it present with
        // empty text. Setting false stores null.
        if (value == (_orig_cl_order_id == null))
          _orig_cl_order_id = value ? orig_cl_order_id : (string)null;
      }
    }
    private bool ShouldSerializeorig_cl_order_id() { return orig_cl_order_idSpecified; }
    private void Resetorig_cl_order_id() { orig_cl_order_idSpecified = false; }

    /// <summary>
    /// Required, and returned exactly as stored. Unlike the optional strings it has no fallback, so
    /// it reads null until assigned.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string cl_order_id
    {
      get { return _cl_order_id; }
      set { _cl_order_id = value; }
    }

    /// <summary>
    /// fill_qty and fill_price (tags 7 and 8) are independent optionals, each with its own flag, so
    /// either can be present without the other.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"fill_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint fill_qty
    {
      get { return _fill_qty ?? default(uint); }
      set { _fill_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool fill_qtySpecified
    {
      get { return _fill_qty != null; }
      set 
      {
        if (value == (_fill_qty == null))
          _fill_qty = value ? fill_qty : (uint?)null;
      }
    }
    private bool ShouldSerializefill_qty() { return fill_qtySpecified; }
    private void Resetfill_qty() { fill_qtySpecified = false; }

    /// <summary>
    /// Signed prices use ZigZag; for example -5 is encoded as 9 and 5 as 10, so each fits in one
    /// byte.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"fill_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int fill_price
    {
      get { return _fill_price ?? default(int); }
      set { _fill_price = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool fill_priceSpecified
    {
      get { return _fill_price != null; }
      set 
      {
        if (value == (_fill_price == null))
          _fill_price = value ? fill_price : (int?)null;
      }
    }
    private bool ShouldSerializefill_price() { return fill_priceSpecified; }
    private void Resetfill_price() { fill_priceSpecified = false; }

    /// <summary>
    /// Tag 9 has no setter and no presence flag. Reading into an instance that already holds trades
    /// adds to them rather than replacing them, so reuse an instance only after clearing the list.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, Name=@"trade", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.Trade> trade
    {
      get { return _trade; }
    }
  

    /// <summary>
    /// Tags 10 and 11 open a run of prev_/current pairs. Each member of a pair has its own nullable
    /// field, so a message may carry only the current value, only the previous one, or both.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"prev_order_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint prev_order_qty
    {
      get { return _prev_order_qty ?? default(uint); }
      set { _prev_order_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_order_qtySpecified
    {
      get { return _prev_order_qty != null; }
      set 
      {
        if (value == (_prev_order_qty == null))
          _prev_order_qty = value ? prev_order_qty : (uint?)null;
      }
    }
    private bool ShouldSerializeprev_order_qty() { return prev_order_qtySpecified; }
    private void Resetprev_order_qty() { prev_order_qtySpecified = false; }

    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"order_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint order_qty
    {
      get { return _order_qty ?? default(uint); }
      set { _order_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool order_qtySpecified
    {
      get { return _order_qty != null; }
      set 
      {
        if (value == (_order_qty == null))
          _order_qty = value ? order_qty : (uint?)null;
      }
    }
    private bool ShouldSerializeorder_qty() { return order_qtySpecified; }
    private void Resetorder_qty() { order_qtySpecified = false; }

    /// <summary>
    /// Prices are whole numbers; this class applies no scaling to them.
    /// </summary>
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"prev_limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int prev_limit_price
    {
      get { return _prev_limit_price ?? default(int); }
      set { _prev_limit_price = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_limit_priceSpecified
    {
      get { return _prev_limit_price != null; }
      set 
      {
        if (value == (_prev_limit_price == null))
          _prev_limit_price = value ? prev_limit_price : (int?)null;
      }
    }
    private bool ShouldSerializeprev_limit_price() { return prev_limit_priceSpecified; }
    private void Resetprev_limit_price() { prev_limit_priceSpecified = false; }

    /// <summary>
    /// Same optional pattern as prev_limit_price. A read of 0 may mean absent, so check
    /// limit_priceSpecified first.
    /// </summary>
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"limit_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int limit_price
    {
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
        if (value == (_limit_price == null))
          _limit_price = value ? limit_price : (int?)null;
      }
    }
    private bool ShouldSerializelimit_price() { return limit_priceSpecified; }
    private void Resetlimit_price() { limit_priceSpecified = false; }

    /// <summary>
    /// Stop prices (tags 14 and 15) follow the same signed ZigZag layout as the limit prices above.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"prev_stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int prev_stop_price
    {
      get { return _prev_stop_price ?? default(int); }
      set { _prev_stop_price = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_stop_priceSpecified
    {
      get { return _prev_stop_price != null; }
      set 
      {
        if (value == (_prev_stop_price == null))
          _prev_stop_price = value ? prev_stop_price : (int?)null;
      }
    }
    private bool ShouldSerializeprev_stop_price() { return prev_stop_priceSpecified; }
    private void Resetprev_stop_price() { prev_stop_priceSpecified = false; }

    [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"stop_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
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
        if (value == (_stop_price == null))
          _stop_price = value ? stop_price : (int?)null;
      }
    }
    private bool ShouldSerializestop_price() { return stop_priceSpecified; }
    private void Resetstop_price() { stop_priceSpecified = false; }

    /// <summary>
    /// Visible quantities are unsigned varints. Like every optional here, a present 0 and an absent
    /// value both read as 0 through the getter.
    /// </summary>
    [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"prev_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint prev_visible_qty
    {
      get { return _prev_visible_qty ?? default(uint); }
      set { _prev_visible_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_visible_qtySpecified
    {
      get { return _prev_visible_qty != null; }
      set 
      {
        if (value == (_prev_visible_qty == null))
          _prev_visible_qty = value ? prev_visible_qty : (uint?)null;
      }
    }
    private bool ShouldSerializeprev_visible_qty() { return prev_visible_qtySpecified; }
    private void Resetprev_visible_qty() { prev_visible_qtySpecified = false; }

    [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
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
        if (value == (_visible_qty == null))
          _visible_qty = value ? visible_qty : (uint?)null;
      }
    }
    private bool ShouldSerializevisible_qty() { return visible_qtySpecified; }
    private void Resetvisible_qty() { visible_qtySpecified = false; }

    /// <summary>
    /// Tags 18 and 19 repeat the visible-quantity pattern for the minimum visible quantity.
    /// </summary>
    [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"prev_min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint prev_min_visible_qty
    {
      get { return _prev_min_visible_qty ?? default(uint); }
      set { _prev_min_visible_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_min_visible_qtySpecified
    {
      get { return _prev_min_visible_qty != null; }
      set 
      {
        if (value == (_prev_min_visible_qty == null))
          _prev_min_visible_qty = value ? prev_min_visible_qty : (uint?)null;
      }
    }
    private bool ShouldSerializeprev_min_visible_qty() { return prev_min_visible_qtySpecified; }
    private void Resetprev_min_visible_qty() { prev_min_visible_qtySpecified = false; }

    [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"min_visible_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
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
        if (value == (_min_visible_qty == null))
          _min_visible_qty = value ? min_visible_qty : (uint?)null;
      }
    }
    private bool ShouldSerializemin_visible_qty() { return min_visible_qtySpecified; }
    private void Resetmin_visible_qty() { min_visible_qtySpecified = false; }

    /// <summary>
    /// The previous fill quantity and price (tags 20 and 21) mirror fill_qty and fill_price, with
    /// separate presence flags.
    /// </summary>
    [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"prev_fill_qty", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint prev_fill_qty
    {
      get { return _prev_fill_qty ?? default(uint); }
      set { _prev_fill_qty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_fill_qtySpecified
    {
      get { return _prev_fill_qty != null; }
      set 
      {
        if (value == (_prev_fill_qty == null))
          _prev_fill_qty = value ? prev_fill_qty : (uint?)null;
      }
    }
    private bool ShouldSerializeprev_fill_qty() { return prev_fill_qtySpecified; }
    private void Resetprev_fill_qty() { prev_fill_qtySpecified = false; }

    [global::ProtoBuf.ProtoMember(21, IsRequired = false, Name=@"prev_fill_price", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int prev_fill_price
    {
      get { return _prev_fill_price ?? default(int); }
      set { _prev_fill_price = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_fill_priceSpecified
    {
      get { return _prev_fill_price != null; }
      set 
      {
        if (value == (_prev_fill_price == null))
          _prev_fill_price = value ? prev_fill_price : (int?)null;
      }
    }
    private bool ShouldSerializeprev_fill_price() { return prev_fill_priceSpecified; }
    private void Resetprev_fill_price() { prev_fill_priceSpecified = false; }

    /// <summary>
    /// Order types are raw uint codes; no enum for them is declared in this class.
    /// </summary>
    [global::ProtoBuf.ProtoMember(22, IsRequired = false, Name=@"prev_order_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint prev_order_type
    {
      get { return _prev_order_type ?? default(uint); }
      set { _prev_order_type = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_order_typeSpecified
    {
      get { return _prev_order_type != null; }
      set 
      {
        if (value == (_prev_order_type == null))
          _prev_order_type = value ? prev_order_type : (uint?)null;
      }
    }
    private bool ShouldSerializeprev_order_type() { return prev_order_typeSpecified; }
    private void Resetprev_order_type() { prev_order_typeSpecified = false; }

    [global::ProtoBuf.ProtoMember(23, IsRequired = false, Name=@"order_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint order_type
    {
      get { return _order_type ?? default(uint); }
      set { _order_type = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool order_typeSpecified
    {
      get { return _order_type != null; }
      set 
      {
        if (value == (_order_type == null))
          _order_type = value ? order_type : (uint?)null;
      }
    }
    private bool ShouldSerializeorder_type() { return order_typeSpecified; }
    private void Resetorder_type() { order_typeSpecified = false; }

    /// <summary>
    /// Neither list is marked packed, so each element is written as its own tag-24 or tag-25 entry
    /// rather than as one length-prefixed block.
    /// </summary>
    [global::ProtoBuf.ProtoMember(24, Name=@"prev_exec_instruction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<uint> prev_exec_instruction
    {
      get { return _prev_exec_instruction; }
    }
  
    [global::ProtoBuf.ProtoMember(25, Name=@"exec_instruction", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<uint> exec_instruction
    {
      get { return _exec_instruction; }
    }
  

    /// <summary>
    /// Durations are uint codes stored with the same nullable-plus-Specified pattern as the other
    /// optionals.
    /// </summary>
    [global::ProtoBuf.ProtoMember(26, IsRequired = false, Name=@"prev_duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint prev_duration
    {
      get { return _prev_duration ?? default(uint); }
      set { _prev_duration = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_durationSpecified
    {
      get { return _prev_duration != null; }
      set 
      {
        if (value == (_prev_duration == null))
          _prev_duration = value ? prev_duration : (uint?)null;
      }
    }
    private bool ShouldSerializeprev_duration() { return prev_durationSpecified; }
    private void Resetprev_duration() { prev_durationSpecified = false; }

    [global::ProtoBuf.ProtoMember(27, IsRequired = false, Name=@"duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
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
        if (value == (_duration == null))
          _duration = value ? duration : (uint?)null;
      }
    }
    private bool ShouldSerializeduration() { return durationSpecified; }
    private void Resetduration() { durationSpecified = false; }

    /// <summary>
    /// Dates are signed longs encoded with ZigZag, so negative values stay compact, the same as
    /// trans_utc_time.
    /// </summary>
    [global::ProtoBuf.ProtoMember(28, IsRequired = false, Name=@"prev_good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long prev_good_thru_date
    {
      get { return _prev_good_thru_date ?? default(long); }
      set { _prev_good_thru_date = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_good_thru_dateSpecified
    {
      get { return _prev_good_thru_date != null; }
      set 
      {
        if (value == (_prev_good_thru_date == null))
          _prev_good_thru_date = value ? prev_good_thru_date : (long?)null;
      }
    }
    private bool ShouldSerializeprev_good_thru_date() { return prev_good_thru_dateSpecified; }
    private void Resetprev_good_thru_date() { prev_good_thru_dateSpecified = false; }

    [global::ProtoBuf.ProtoMember(29, IsRequired = false, Name=@"good_thru_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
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
        if (value == (_good_thru_date == null))
          _good_thru_date = value ? good_thru_date : (long?)null;
      }
    }
    private bool ShouldSerializegood_thru_date() { return good_thru_dateSpecified; }
    private void Resetgood_thru_date() { good_thru_dateSpecified = false; }

    /// <summary>
    /// The getter returns 0 when no code is present, so use reject_codeSpecified to decide whether
    /// a rejection code was sent.
    /// </summary>
    [global::ProtoBuf.ProtoMember(30, IsRequired = false, Name=@"reject_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint reject_code
    {
      get { return _reject_code ?? default(uint); }
      set { _reject_code = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool reject_codeSpecified
    {
      get { return _reject_code != null; }
      set 
      {
        if (value == (_reject_code == null))
          _reject_code = value ? reject_code : (uint?)null;
      }
    }
    private bool ShouldSerializereject_code() { return reject_codeSpecified; }
    private void Resetreject_code() { reject_codeSpecified = false; }

    /// <summary>
    /// fill_counterparty, route_cl_order_id and text_message share the string pattern: "" when
    /// unset, and presence only through Specified.
    /// </summary>
    [global::ProtoBuf.ProtoMember(31, IsRequired = false, Name=@"fill_counterparty", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string fill_counterparty
    {
      get { return _fill_counterparty ?? ""; }
      set { _fill_counterparty = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool fill_counterpartySpecified
    {
      get { return _fill_counterparty != null; }
      set 
      {
        if (value == (_fill_counterparty == null))
          _fill_counterparty = value ? fill_counterparty : (string)null;
      }
    }
    private bool ShouldSerializefill_counterparty() { return fill_counterpartySpecified; }
    private void Resetfill_counterparty() { fill_counterpartySpecified = false; }

    [global::ProtoBuf.ProtoMember(32, IsRequired = false, Name=@"route_cl_order_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string route_cl_order_id
    {
      get { return _route_cl_order_id ?? ""; }
      set { _route_cl_order_id = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool route_cl_order_idSpecified
    {
      get { return _route_cl_order_id != null; }
      set 
      {
        if (value == (_route_cl_order_id == null))
          _route_cl_order_id = value ? route_cl_order_id : (string)null;
      }
    }
    private bool ShouldSerializeroute_cl_order_id() { return route_cl_order_idSpecified; }
    private void Resetroute_cl_order_id() { route_cl_order_idSpecified = false; }

    [global::ProtoBuf.ProtoMember(33, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string text_message
    {
      get { return _text_message ?? ""; }
      set { _text_message = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool text_messageSpecified
    {
      get { return _text_message != null; }
      set 
      {
        if (value == (_text_message == null))
          _text_message = value ? text_message : (string)null;
      }
    }
    private bool ShouldSerializetext_message() { return text_messageSpecified; }
    private void Resettext_message() { text_messageSpecified = false; }

    /// <summary>
    /// The UTC good-thru times (tags 34 and 35) are ZigZag longs, separate from the good-thru date
    /// fields above; each has its own presence flag.
    /// </summary>
    [global::ProtoBuf.ProtoMember(34, IsRequired = false, Name=@"prev_good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long prev_good_thru_utc_time
    {
      get { return _prev_good_thru_utc_time ?? default(long); }
      set { _prev_good_thru_utc_time = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool prev_good_thru_utc_timeSpecified
    {
      get { return _prev_good_thru_utc_time != null; }
      set 
      {
        if (value == (_prev_good_thru_utc_time == null))
          _prev_good_thru_utc_time = value ? prev_good_thru_utc_time : (long?)null;
      }
    }
    private bool ShouldSerializeprev_good_thru_utc_time() { return prev_good_thru_utc_timeSpecified; }
    private void Resetprev_good_thru_utc_time() { prev_good_thru_utc_timeSpecified = false; }

    [global::ProtoBuf.ProtoMember(35, IsRequired = false, Name=@"good_thru_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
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
        if (value == (_good_thru_utc_time == null))
          _good_thru_utc_time = value ? good_thru_utc_time : (long?)null;
      }
    }
    private bool ShouldSerializegood_thru_utc_time() { return good_thru_utc_timeSpecified; }
    private void Resetgood_thru_utc_time() { good_thru_utc_timeSpecified = false; }

    /// <summary>
    /// The two regulatory algorithm ids (tags 36 and 37) are independent optional uints, so either
    /// can be present alone.
    /// </summary>
    [global::ProtoBuf.ProtoMember(36, IsRequired = false, Name=@"client_regulatory_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint client_regulatory_algorithm_id
    {
      get { return _client_regulatory_algorithm_id ?? default(uint); }
      set { _client_regulatory_algorithm_id = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool client_regulatory_algorithm_idSpecified
    {
      get { return _client_regulatory_algorithm_id != null; }
      set 
      {
        if (value == (_client_regulatory_algorithm_id == null))
          _client_regulatory_algorithm_id = value ? client_regulatory_algorithm_id : (uint?)null;
      }
    }
    private bool ShouldSerializeclient_regulatory_algorithm_id() { return client_regulatory_algorithm_idSpecified; }
    private void Resetclient_regulatory_algorithm_id() { client_regulatory_algorithm_idSpecified = false; }

    [global::ProtoBuf.ProtoMember(37, IsRequired = false, Name=@"effective_regulatory_algorithm_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint effective_regulatory_algorithm_id
    {
      get { return _effective_regulatory_algorithm_id ?? default(uint); }
      set { _effective_regulatory_algorithm_id = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool effective_regulatory_algorithm_idSpecified
    {
      get { return _effective_regulatory_algorithm_id != null; }
      set 
      {
        if (value == (_effective_regulatory_algorithm_id == null))
          _effective_regulatory_algorithm_id = value ? effective_regulatory_algorithm_id : (uint?)null;
      }
    }
    private bool ShouldSerializeeffective_regulatory_algorithm_id() { return effective_regulatory_algorithm_idSpecified; }
    private void Reseteffective_regulatory_algorithm_id() { effective_regulatory_algorithm_idSpecified = false; }

    /// <summary>
    /// Explicit IExtensible implementation. It passes the field by reference so the library helper
    /// can create and store the extension object on first demand; with createIfMissing false it may
    /// return null.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

}
