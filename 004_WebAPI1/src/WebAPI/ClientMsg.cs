namespace WebAPI
{
  /// <summary>
  /// Client-to-server envelope, the mirror of ServerMsg: session requests at 100 and up, repeated
  /// requests at 1 to 4.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ClientMsg")]
  public class ClientMsg : global::ProtoBuf.IExtensible
  {
    [global::ProtoBuf.ProtoMemberAttribute(100, IsRequired = false, Name=@"logon", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Logon logon { get; set; }

    [global::ProtoBuf.ProtoMemberAttribute(102, IsRequired = false, Name=@"logoff", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Logoff logoff { get; set; }

    [global::ProtoBuf.ProtoMemberAttribute(105, IsRequired = false, Name=@"obtain_demo_credentials", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public ObtainDemoCredentials obtain_demo_credentials { get; set; }

    [global::ProtoBuf.ProtoMemberAttribute(108, IsRequired = false, Name=@"pong", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public Pong pong { get; set; }

    private readonly global::System.Collections.Generic.List<InformationRequest> _information_request = new global::System.Collections.Generic.List<InformationRequest>();
    [global::ProtoBuf.ProtoMemberAttribute(1, Name=@"information_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<InformationRequest> information_request { get { return _information_request; } }

    private readonly global::System.Collections.Generic.List<OrderRequest> _order_request = new global::System.Collections.Generic.List<OrderRequest>();
    [global::ProtoBuf.ProtoMemberAttribute(2, Name=@"order_request", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<OrderRequest> order_request { get { return _order_request; } }

    private readonly global::System.Collections.Generic.List<TradeSubscription> _trade_subscription = new global::System.Collections.Generic.List<TradeSubscription>();
    [global::ProtoBuf.ProtoMemberAttribute(3, Name=@"trade_subscription", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TradeSubscription> trade_subscription { get { return _trade_subscription; } }

    private readonly global::System.Collections.Generic.List<MarketDataSubscription> _market_data_subscription = new global::System.Collections.Generic.List<MarketDataSubscription>();
    [global::ProtoBuf.ProtoMemberAttribute(4, Name=@"market_data_subscription", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<MarketDataSubscription> market_data_subscription { get { return _market_data_subscription; } }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
