/*
 * Defines the protobuf-net message contracts for logging on, logging off and requesting or
 * reporting last statement balances. Each class maps its public properties onto numbered protobuf
 * fields. Optional scalar and string fields are kept in nullable backing fields, so a field that
 * was never set can be told apart from one set to its default. The serializer uses the matching
 * Specified, ShouldSerialize and Reset members to skip unset fields. Each class also keeps an
 * extension object, which lets fields it does not declare survive a read and a later write.
 */
namespace WebAPI {
  /// <summary>
  /// Report message whose only declared content is a repeated field 1 of Balance entries.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"LastStatementBalancesReport")]
  public class LastStatementBalancesReport : global::ProtoBuf.IExtensible
  {
    public LastStatementBalancesReport() {}
    
    /// <summary>
    /// The list is created empty and is readonly, with a getter only, so the property is never null
    /// and the deserializer adds decoded elements into this same list. Each element is written as a
    /// separate occurrence of field 1, and an empty list writes nothing.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI.Balance> _balance = new global::System.Collections.Generic.List<WebAPI.Balance>();
    [global::ProtoBuf.ProtoMember(1, Name=@"balance", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI.Balance> balance
    {
      get { return _balance; }
    }

    /// <summary>
    /// Starts as null. Extensible.GetExtensionObject creates it only when createIfMissing is true,
    /// so messages without unknown fields never allocate it.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  /// <summary>
  /// Declares no fields. An instance serializes to an empty message unless extension data was kept
  /// from an earlier read.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"LastStatementBalancesRequest")]
  public class LastStatementBalancesRequest : global::ProtoBuf.IExtensible
  {
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"LoggedOff")]
  public class LoggedOff : global::ProtoBuf.IExtensible
  {
    
    /// <summary>
    /// Required field 1, encoded as a varint because of TwosComplement. The property is a plain
    /// uint rather than the nested LogoffReason enum, so numbers outside that enum decode without
    /// error and comparing against it needs a cast.
    /// </summary>
    private uint _logoff_reason;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"logoff_reason", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint logoff_reason
    {
      get { return _logoff_reason; }
      set { _logoff_reason = value; }
    }
    private string _text_message;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string text_message
    {
      // Returns an empty string when the field is unset, so the getter alone cannot tell "absent"
      // from "sent empty". Check text_messageSpecified for that.
      get { return _text_message ?? ""; }
      set { _text_message = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool text_messageSpecified
    {
      get { return _text_message != null; }
      // Acts only when the requested state differs from the current one. Setting true while the
      // field is null stores the getter's "" and marks it present. Setting false while it holds
      // text clears it to null. Any other combination is a no-op.
      set { if (value == (_text_message == null)) _text_message = value ? (text_message) : null; }
    }
    /// <summary>
    /// protobuf-net finds these members by the ShouldSerialize and Reset name pattern. An unset
    /// field is omitted from the output, and Reset returns it to null.
    /// </summary>
    private bool ShouldSerializetext_message() { return text_messageSpecified; }
    private void Resettext_message() { text_messageSpecified = false; }
    
    private string _redirect_url;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"redirect_url", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string redirect_url
    {
      // Same unset-versus-empty rule as text_message: an empty string comes back both when the
      // field is absent and when it was sent empty.
      get { return _redirect_url ?? ""; }
      set { _redirect_url = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool redirect_urlSpecified
    {
      get { return _redirect_url != null; }
      set { if (value == (_redirect_url == null)) _redirect_url = value ? (redirect_url) : null; }
    }
    private bool ShouldSerializeredirect_url() { return redirect_urlSpecified; }
    private void Resetredirect_url() { redirect_urlSpecified = false; }
    
    /// <summary>
    /// Members run from 1 to 4 and there is no zero member, so default(LogoffReason) is not one of
    /// the named values.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"LogoffReason")]
    public enum LogoffReason
    {
            
      [global::ProtoBuf.ProtoEnum(Name=@"BY_REQUEST", Value=1)]
      BY_REQUEST = 1,
            
      [global::ProtoBuf.ProtoEnum(Name=@"REDIRECTED", Value=2)]
      REDIRECTED = 2,
            
      [global::ProtoBuf.ProtoEnum(Name=@"FORCED", Value=3)]
      FORCED = 3,
            
      [global::ProtoBuf.ProtoEnum(Name=@"REASSIGNED", Value=4)]
      REASSIGNED = 4
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Logoff")]
  public class Logoff : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Optional field 1. It follows the same null-backed pattern as in LoggedOff, so the message
    /// can be sent with no text at all.
    /// </summary>
    private string _text_message;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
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
      set { if (value == (_text_message == null)) _text_message = value ? (text_message) : null; }
    }
    private bool ShouldSerializetext_message() { return text_messageSpecified; }
    private void Resettext_message() { text_messageSpecified = false; }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Logon")]
  public class Logon : global::ProtoBuf.IExtensible
  {
    
    /// <summary>
    /// Required field. Unlike the optional strings, the getter has no fallback to "", so an
    /// unassigned value stays null.
    /// </summary>
    private string _user_name;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"user_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string user_name
    {
      get { return _user_name; }
      set { _user_name = value; }
    }
    /// <summary>
    /// Required field 2. It is stored and returned as given, with no transformation in this class.
    /// </summary>
    private string _password;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"password", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string password
    {
      get { return _password; }
      set { _password = value; }
    }
    private string _one_time_password;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"one_time_password", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string one_time_password
    {
      // Optional field 3. An unset value reads as "", and one_time_passwordSpecified reports
      // whether it will be written.
      get { return _one_time_password ?? ""; }
      set { _one_time_password = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool one_time_passwordSpecified
    {
      get { return _one_time_password != null; }
      set { if (value == (_one_time_password == null)) _one_time_password = value ? (one_time_password) : null; }
    }
    private bool ShouldSerializeone_time_password() { return one_time_passwordSpecified; }
    private void Resetone_time_password() { one_time_passwordSpecified = false; }
    
    private string _private_label;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"private_label", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string private_label
    {
      get { return _private_label ?? ""; }
      set { _private_label = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool private_labelSpecified
    {
      get { return _private_label != null; }
      set { if (value == (_private_label == null)) _private_label = value ? (private_label) : null; }
    }
    private bool ShouldSerializeprivate_label() { return private_labelSpecified; }
    private void Resetprivate_label() { private_labelSpecified = false; }
    
    /// <summary>
    /// Fields 5 and 6 are both required and, like user_name, have no empty-string fallback.
    /// </summary>
    private string _client_id;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"client_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string client_id
    {
      get { return _client_id; }
      set { _client_id = value; }
    }
    private string _client_version;
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"client_version", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string client_version
    {
      get { return _client_version; }
      set { _client_version = value; }
    }
    /// <summary>
    /// The nullable bool lets an explicit false be sent. When the field is unset the getter returns
    /// false but the field is not written, so the two cases differ on the wire.
    /// </summary>
    private bool? _drop_concurrent_session;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"drop_concurrent_session", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool drop_concurrent_session
    {
      get { return _drop_concurrent_session ?? false; }
      set { _drop_concurrent_session = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool drop_concurrent_sessionSpecified
    {
      get { return _drop_concurrent_session != null; }
      // The (bool?)null cast gives both branches of the conditional a common type. Setting true
      // while unset stores false, the getter's default.
      set { if (value == (_drop_concurrent_session == null)) _drop_concurrent_session = value ? (drop_concurrent_session) : (bool?)null; }
    }
    private bool ShouldSerializedrop_concurrent_session() { return drop_concurrent_sessionSpecified; }
    private void Resetdrop_concurrent_session() { drop_concurrent_sessionSpecified = false; }
    
    /// <summary>
    /// Optional field 8, read as 0 when unset. Assigning 0 still marks it present and writes it.
    /// </summary>
    private uint? _collapsing_level;
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"collapsing_level", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint collapsing_level
    {
      get { return _collapsing_level ?? 0; }
      set { _collapsing_level = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool collapsing_levelSpecified
    {
      get { return _collapsing_level != null; }
      set { if (value == (_collapsing_level == null)) _collapsing_level = value ? (collapsing_level) : (uint?)null; }
    }
    private bool ShouldSerializecollapsing_level() { return collapsing_levelSpecified; }
    private void Resetcollapsing_level() { collapsing_levelSpecified = false; }
    
    /// <summary>
    /// Minor version takes tag 9 and major version takes tag 10. Code that matches by tag must not
    /// swap them.
    /// </summary>
    private uint? _protocol_version_minor;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"protocol_version_minor", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint protocol_version_minor
    {
      // Returns 0 when unset, so a missing minor version and an explicit 0 look the same unless
      // protocol_version_minorSpecified is checked.
      get { return _protocol_version_minor ?? 0; }
      set { _protocol_version_minor = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool protocol_version_minorSpecified
    {
      get { return _protocol_version_minor != null; }
      set { if (value == (_protocol_version_minor == null)) _protocol_version_minor = value ? (protocol_version_minor) : (uint?)null; }
    }
    private bool ShouldSerializeprotocol_version_minor() { return protocol_version_minorSpecified; }
    private void Resetprotocol_version_minor() { protocol_version_minorSpecified = false; }
    
    private uint? _protocol_version_major;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"protocol_version_major", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint protocol_version_major
    {
      // Returns 0 when unset. Setting protocol_version_majorSpecified to true in that state stores
      // 0 and marks it present.
      get { return _protocol_version_major ?? 0; }
      set { _protocol_version_major = value; }
    }
    [global::System.Xml.Serialization.XmlIgnore]
    [global::System.ComponentModel.Browsable(false)]
    public bool protocol_version_majorSpecified
    {
      get { return _protocol_version_major != null; }
      set { if (value == (_protocol_version_major == null)) _protocol_version_major = value ? (protocol_version_major) : (uint?)null; }
    }
    private bool ShouldSerializeprotocol_version_major() { return protocol_version_majorSpecified; }
    private void Resetprotocol_version_major() { protocol_version_majorSpecified = false; }
  
    /// <summary>
    /// Keeps unknown fields from a received Logon, so they are written out again if the same
    /// instance is serialized.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
