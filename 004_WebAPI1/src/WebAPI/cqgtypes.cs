/*
 * Defines protobuf-net contract classes that describe how objects map to tagged protocol-buffer
 * fields: SalesSeries pairs two required strings with a list of Account entries, ServerMsg carries
 * many optional or repeated message parts, SessionDay holds days of week plus four optional signed
 * offsets, and SessionHoliday holds a required date and name. Nothing here reads or writes bytes
 * itself; the protobuf-net serializer reads these attributes, fills properties on decode, and
 * reads them back on encode. All four classes implement IExtensible so that fields with tags they
 * do not declare are kept in a per-instance extension object rather than dropped.
 */
namespace WebAPI
{
  /// <summary>
  /// The tag numbers in ProtoMember, not the property names, identify fields on the wire, so
  /// renaming a property keeps compatibility while changing a number breaks it with any peer using
  /// the old number.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SalesSeries")]
  public class SalesSeries : global::ProtoBuf.IExtensible
  {
    public SalesSeries() {}
    
    /// <summary>
    /// Plain reference field with no default, so number stays null until it is set or decoded.
    /// </summary>
    private string _number;
    /// <summary>
    /// IsRequired = true makes the serializer treat this field as always present, unlike the
    /// nullable-backed optional members further down.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"number", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string number
    {
      get { return _number; }
      set { _number = value; }
    }
    private string _name;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string name
    {
      get { return _name; }
      set { _name = value; }
    }
    /// <summary>
    /// Created once and readonly, so account is never null and callers add items instead of
    /// replacing the list; protobuf-net appends each decoded element to this existing instance.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Account> _account = new global::System.Collections.Generic.List<Account>();
    [global::ProtoBuf.ProtoMember(3, Name=@"account", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<Account> account
    {
      get { return _account; }
    }
  
    /// <summary>
    /// Holds fields whose tags this class does not declare; Extensible.GetExtensionObject creates
    /// the store only when createIfMissing is true, so round-tripped unknown data survives
    /// re-serialization.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
  /// <summary>
  /// ServerMsg can carry several parts in one message, and nothing in the class limits it to one,
  /// so a consumer has to check every member rather than stop at the first non-null one.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ServerMsg")]
  public class ServerMsg : global::ProtoBuf.IExtensible
  {
    public ServerMsg() {}
    
    /// <summary>
    /// Backing list for user_message (tag 104), declared ahead of the properties but initialised
    /// here so the getter never returns null.
    /// </summary>
    private readonly global::System.Collections.Generic.List<UserMessage> _user_message = new global::System.Collections.Generic.List<UserMessage>();
    /// <summary>
    /// Tags 100 to 110 are single optional message parts; DefaultValue(null) marks null as the
    /// default, so an unset part is simply not written.
    /// </summary>
    [global::ProtoBuf.ProtoMemberAttribute(100, IsRequired = false, Name=@"logon_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public LogonResult logon_result { get; set; }
  
    [global::ProtoBuf.ProtoMemberAttribute(101, IsRequired = false, Name=@"restore_session_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public RestoreSessionResult restore_session_result { get; set; }
  
    [global::ProtoBuf.ProtoMemberAttribute(102, IsRequired = false, Name=@"logged_off", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public LoggedOff logged_off { get; set; }
  
    [global::ProtoBuf.ProtoMemberAttribute(103, IsRequired = false, Name=@"password_change_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public PasswordChangeResult password_change_result { get; set; }
  
    /// <summary>
    /// Repeated field with a getter only: an empty list writes nothing, and each decoded
    /// UserMessage is appended to this list.
    /// </summary>
    [global::ProtoBuf.ProtoMemberAttribute(104, Name=@"user_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<UserMessage> user_message
    {
      get { return _user_message; }
    }
  
    /// <summary>
    /// Same optional pattern as the other single parts: null means absent.
    /// </summary>
    [global::ProtoBuf.ProtoMemberAttribute(105, IsRequired = false, Name=@"obtain_demo_credentials_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public ObtainDemoCredentialsResult obtain_demo_credentials_result { get; set; }
  
    [global::ProtoBuf.ProtoMemberAttribute(106, IsRequired = false, Name=@"user_session_state_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public UserSessionStateResult user_session_state_result { get; set; }
  
    /// <summary>
    /// The order of the two attributes makes no difference; ping behaves like the other optional
    /// parts.
    /// </summary>
    [global::System.ComponentModel.DefaultValue(null)]
    [global::ProtoBuf.ProtoMemberAttribute(107, IsRequired = false, Name=@"ping", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Ping ping { get; set; }
  
    [global::System.ComponentModel.DefaultValue(null)]
    [global::ProtoBuf.ProtoMemberAttribute(108, IsRequired = false, Name=@"pong", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public Pong pong { get; set; }
  
    /// <summary>
    /// Optional part; stays null unless the received message contained tag 109.
    /// </summary>
    [global::ProtoBuf.ProtoMemberAttribute(109, IsRequired = false, Name=@"logon_routine_server", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public LogonRoutineServer logon_routine_server { get; set; }
  
    [global::System.ComponentModel.DefaultValue(null)]
    [global::ProtoBuf.ProtoMemberAttribute(110, IsRequired = false, Name=@"password_change_routine_server", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public PasswordChangeRoutineServer password_change_routine_server { get; set; }
  
    /// <summary>
    /// Tags 1 to 13 are repeated lists, so one ServerMsg may bring several reports of each kind; on
    /// decode the items land in these lists in the order they arrive.
    /// </summary>
    private readonly global::System.Collections.Generic.List<InformationReport> _information_report = new global::System.Collections.Generic.List<InformationReport>();
    [global::ProtoBuf.ProtoMemberAttribute(1, Name=@"information_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<InformationReport> information_report
    {
      get { return _information_report; }
    }
  
    private readonly global::System.Collections.Generic.List<OrderRequestReject> _order_request_reject = new global::System.Collections.Generic.List<OrderRequestReject>();
    [global::ProtoBuf.ProtoMemberAttribute(2, Name=@"order_request_reject", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<OrderRequestReject> order_request_reject
    {
      get { return _order_request_reject; }
    }
  
    private readonly global::System.Collections.Generic.List<TradeSubscriptionStatus> _trade_subscription_status = new global::System.Collections.Generic.List<TradeSubscriptionStatus>();
    [global::ProtoBuf.ProtoMemberAttribute(3, Name=@"trade_subscription_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TradeSubscriptionStatus> trade_subscription_status
    {
      get { return _trade_subscription_status; }
    }
  
    private readonly global::System.Collections.Generic.List<TradeSnapshotCompletion> _trade_snapshot_completion = new global::System.Collections.Generic.List<TradeSnapshotCompletion>();
    [global::ProtoBuf.ProtoMemberAttribute(4, Name=@"trade_snapshot_completion", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TradeSnapshotCompletion> trade_snapshot_completion
    {
      get { return _trade_snapshot_completion; }
    }
  
    private readonly global::System.Collections.Generic.List<OrderStatus> _order_status = new global::System.Collections.Generic.List<OrderStatus>();
    [global::ProtoBuf.ProtoMemberAttribute(5, Name=@"order_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<OrderStatus> order_status
    {
      get { return _order_status; }
    }
  
    private readonly global::System.Collections.Generic.List<PositionStatus> _position_status = new global::System.Collections.Generic.List<PositionStatus>();
    [global::ProtoBuf.ProtoMemberAttribute(6, Name=@"position_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<PositionStatus> position_status
    {
      get { return _position_status; }
    }
  
    private readonly global::System.Collections.Generic.List<CollateralStatus> _collateral_status = new global::System.Collections.Generic.List<CollateralStatus>();
    [global::ProtoBuf.ProtoMemberAttribute(7, Name=@"collateral_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<CollateralStatus> collateral_status
    {
      get { return _collateral_status; }
    }
  
    /// <summary>
    /// Same getter-only list pattern: to send nothing for this tag, leave the list empty rather
    /// than setting it to null, which the property does not allow.
    /// </summary>
    private readonly global::System.Collections.Generic.List<MarketDataSubscriptionStatus> _market_data_subscription_status = new global::System.Collections.Generic.List<MarketDataSubscriptionStatus>();
    [global::ProtoBuf.ProtoMemberAttribute(8, Name=@"market_data_subscription_status", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<MarketDataSubscriptionStatus> market_data_subscription_status
    {
      get { return _market_data_subscription_status; }
    }
  
    private readonly global::System.Collections.Generic.List<RealTimeMarketData> _real_time_market_data = new global::System.Collections.Generic.List<RealTimeMarketData>();
    [global::ProtoBuf.ProtoMemberAttribute(9, Name=@"real_time_market_data", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<RealTimeMarketData> real_time_market_data
    {
      get { return _real_time_market_data; }
    }
  
    private readonly global::System.Collections.Generic.List<ReadUserAttributeResult> _read_user_attribute_result = new global::System.Collections.Generic.List<ReadUserAttributeResult>();
    [global::ProtoBuf.ProtoMemberAttribute(10, Name=@"read_user_attribute_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<ReadUserAttributeResult> read_user_attribute_result
    {
      get { return _read_user_attribute_result; }
    }
  
    private readonly global::System.Collections.Generic.List<ModifyUserAttributeResult> _modify_user_attribute_result = new global::System.Collections.Generic.List<ModifyUserAttributeResult>();
    [global::ProtoBuf.ProtoMemberAttribute(11, Name=@"modify_user_attribute_result", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<ModifyUserAttributeResult> modify_user_attribute_result
    {
      get { return _modify_user_attribute_result; }
    }
  
    private readonly global::System.Collections.Generic.List<TimeAndSalesReport> _time_and_sales_report = new global::System.Collections.Generic.List<TimeAndSalesReport>();
    [global::ProtoBuf.ProtoMemberAttribute(12, Name=@"time_and_sales_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TimeAndSalesReport> time_and_sales_report
    {
      get { return _time_and_sales_report; }
    }
  
    /// <summary>
    /// The last repeated field; the same append-on-decode rule applies to it.
    /// </summary>
    private readonly global::System.Collections.Generic.List<TimeBarReport> _time_bar_report = new global::System.Collections.Generic.List<TimeBarReport>();
    [global::ProtoBuf.ProtoMemberAttribute(13, Name=@"time_bar_report", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TimeBarReport> time_bar_report
    {
      get { return _time_bar_report; }
    }
  
    /// <summary>
    /// Per-instance store for unknown tags, as in SalesSeries, so fields unknown to this class are
    /// not lost.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
      /// <summary>
      /// Overrides ToString by delegating to the ReflectionToString helper on this instance.
      /// </summary>
      public override string ToString() { return global::OBVENO.Common.StringExtensions.ReflectionToString(this); }
        
  }
  
  /// <summary>
  /// SessionDay keeps each offset in a nullable field, so absence can be told apart from zero
  /// through the matching Specified property.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionDay")]
  public class SessionDay : global::ProtoBuf.IExtensible
  {
    public SessionDay() {}
    
    /// <summary>
    /// TwosComplement writes each enum value as a plain varint; the list is never null and repeated
    /// entries are appended in wire order.
    /// </summary>
    private readonly global::System.Collections.Generic.List<DayOfWeek> _day_of_week = new global::System.Collections.Generic.List<DayOfWeek>();
    [global::ProtoBuf.ProtoMemberAttribute(1, Name=@"day_of_week", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<DayOfWeek> day_of_week
    {
      get { return _day_of_week; }
    }
  
    /// <summary>
    /// Null means the offset was never set or received; the getter then returns 0, so read
    /// pre_open_offsetSpecified to tell "unset" from a real 0.
    /// </summary>
    private long? _pre_open_offset;
    /// <summary>
    /// ZigZag encoding keeps small negative offsets short on the wire, for example -1 becomes 1 and
    /// 1 becomes 2, instead of the ten bytes a negative two's-complement varint takes.
    /// </summary>
    [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = false, Name=@"pre_open_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long pre_open_offset
    {
      get { return _pre_open_offset ?? default(long); }
      set { _pre_open_offset = value; }
    }
    /// <summary>
    /// XmlIgnore and Browsable(false) keep this flag out of XML serialization and designer property
    /// lists; it only reports or changes whether the offset holds a value.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool pre_open_offsetSpecified
    {
      // True exactly when the backing field holds a value, including a stored 0.
      get { return _pre_open_offset != null; }
      // Acts only when the requested state differs from the current one: setting true on an unset
      // field stores the getter's 0, setting false clears it to null, and setting the current
      // state again changes nothing.
      set { if (value == (_pre_open_offset == null)) _pre_open_offset = value ? this.pre_open_offset : (long?)null; }
    }
    /// <summary>
    /// protobuf-net calls ShouldSerialize and Reset methods named after the member, so an unset
    /// offset is skipped on encode and Reset clears it back to null.
    /// </summary>
    private bool ShouldSerializepre_open_offset() => pre_open_offsetSpecified;
    private void Resetpre_open_offset() => pre_open_offsetSpecified = false;
  
    /// <summary>
    /// Same nullable pattern as pre_open_offset: null means absent and the getter falls back to 0.
    /// </summary>
    private long? _open_offset;
    [global::ProtoBuf.ProtoMemberAttribute(3, IsRequired = false, Name=@"open_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long open_offset
    {
      get { return _open_offset ?? default(long); }
      set { _open_offset = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool open_offsetSpecified
    {
      get { return _open_offset != null; }
      // Setting true when the field is unset stores 0; setting false clears it to null.
      set { if (value == (_open_offset == null)) _open_offset = value ? this.open_offset : (long?)null; }
    }
    private bool ShouldSerializeopen_offset() => open_offsetSpecified;
    private void Resetopen_offset() => open_offsetSpecified = false;
  
    /// <summary>
    /// Same nullable, ZigZag-encoded pattern under tag 4.
    /// </summary>
    private long? _close_offset;
    [global::ProtoBuf.ProtoMemberAttribute(4, IsRequired = false, Name=@"close_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long close_offset
    {
      get { return _close_offset ?? default(long); }
      set { _close_offset = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool close_offsetSpecified
    {
      get { return _close_offset != null; }
      // Acts only when the requested state differs from the current one, as in the other Specified
      // setters.
      set { if (value == (_close_offset == null)) _close_offset = value ? this.close_offset : (long?)null; }
    }
    private bool ShouldSerializeclose_offset() => close_offsetSpecified;
    private void Resetclose_offset() => close_offsetSpecified = false;
  
    /// <summary>
    /// Same pattern under tag 5; the four offsets are independent, so any subset may be present.
    /// </summary>
    private long? _post_close_offset;
    [global::ProtoBuf.ProtoMemberAttribute(5, IsRequired = false, Name=@"post_close_offset", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long post_close_offset
    {
      get { return _post_close_offset ?? default(long); }
      set { _post_close_offset = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool post_close_offsetSpecified
    {
      get { return _post_close_offset != null; }
      // Turning this flag on after it was off yields a stored 0, not any earlier value.
      set { if (value == (_post_close_offset == null)) _post_close_offset = value ? this.post_close_offset : (long?)null; }
    }
    private bool ShouldSerializepost_close_offset() => post_close_offsetSpecified;
    private void Resetpost_close_offset() => post_close_offsetSpecified = false;
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
  /// <summary>
  /// SessionHoliday has no explicit constructor, so it uses the default one, and both fields are
  /// marked required.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionHoliday")]
  public class SessionHoliday : global::ProtoBuf.IExtensible
  {
    
    /// <summary>
    /// Plain long rather than nullable, so an unset date reads as 0 and cannot be told apart from a
    /// real 0.
    /// </summary>
    private long _holiday_date;
    /// <summary>
    /// ZigZag encoding also applies here, so a negative date value stays compact on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMemberAttribute(1, IsRequired = true, Name=@"holiday_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long holiday_date
    {
      get { return _holiday_date; }
      set { _holiday_date = value; }
    }
    /// <summary>
    /// Null until set or decoded, even though the field is marked required.
    /// </summary>
    private string _holiday_name;
    [global::ProtoBuf.ProtoMemberAttribute(2, IsRequired = true, Name=@"holiday_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string holiday_name
    {
      get { return _holiday_name; }
      set { _holiday_name = value; }
    }
    /// <summary>
    /// Per-instance store for unknown tags, so fields this class does not declare still survive
    /// re-serialization.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
  
}
