// Stand-in for the QuickFix library (QuickFIX/n): the FIX 4.4 messages the connectors send and receive.
using QuickFix.Fields;

namespace QuickFix.FIX44
{
    public class Heartbeat : QuickFix.Message { public Heartbeat() : base("0") { } }
    public class TestRequest : QuickFix.Message { public TestRequest() : base("1") { } public TestRequest(TestReqID f) : this() { SetField(f); } }
    public class ResendRequest : QuickFix.Message { public ResendRequest() : base("2") { } }
    public class Reject : QuickFix.Message { public Reject() : base("3") { } }
    public class SequenceReset : QuickFix.Message { public SequenceReset() : base("4") { } public SequenceReset(NewSeqNo f) : this() { SetField(f); } }
    public class Logout : QuickFix.Message { public Logout() : base("5") { } }
    public class ExecutionReport : QuickFix.Message { public ExecutionReport() : base("8") { } }
    public class OrderCancelReject : QuickFix.Message { public OrderCancelReject() : base("9") { } }
    public class Logon : QuickFix.Message { public Logon() : base("A") { }
        protected override Group NewGroup(int t) => t == 384 ? new NoMsgTypesGroup() : (Group)null;
        public class NoMsgTypesGroup : Group { public NoMsgTypesGroup() : base(384, 372, new[] { 372 }) { } }
    }
    public class News : QuickFix.Message { public News() : base("B") { }
        protected override Group NewGroup(int t) => t == 33 ? new LinesOfTextGroup() : (Group)null;
        public class LinesOfTextGroup : Group { public LinesOfTextGroup() : base(33, 58, new[] { 58 }) { } }
    }
    public class NewOrderSingle : QuickFix.Message { public NewOrderSingle() : base("D") { } }
    public class NewOrderList : QuickFix.Message { public NewOrderList() : base("E") { }
        protected override Group NewGroup(int t) => t == 73 ? new NoOrdersGroup() : (Group)null;
        public class NoOrdersGroup : Group { public NoOrdersGroup() : base(73, 11, new[] { 11, 55, 207, 48, 167, 1, 54, 60, 40, 38, 59, 21, 44, 99 }) { } }
    }
    public class OrderCancelRequest : QuickFix.Message { public OrderCancelRequest() : base("F") { } }
    public class OrderCancelReplaceRequest : QuickFix.Message { public OrderCancelReplaceRequest() : base("G") { } }
    public class OrderStatusRequest : QuickFix.Message { public OrderStatusRequest() : base("H") { } }
    public class MarketDataRequest : QuickFix.Message { public MarketDataRequest() : base("V") { }
        protected override Group NewGroup(int t) => t == 267 ? new NoMDEntryTypesGroup() : t == 146 ? new NoRelatedSymGroup() : (Group)null;
        public class NoMDEntryTypesGroup : Group { public NoMDEntryTypesGroup() : base(267, 269, new[] { 269 }) { } }
        public class NoRelatedSymGroup : Group { public NoRelatedSymGroup() : base(146, 55, new[] { 55, 207, 167, 48 }) { } }
    }
    public class MarketDataSnapshotFullRefresh : QuickFix.Message { public MarketDataSnapshotFullRefresh() : base("W") { }
        protected override Group NewGroup(int t) => t == 268 ? new NoMDEntriesGroup() : (Group)null;
        public class NoMDEntriesGroup : Group { public NoMDEntriesGroup() : base(268, 269, new[] { 269, 270, 271, 272, 273, 290, 299, 275, 282, 1023 }) { } }
    }
    public class MarketDataIncrementalRefresh : QuickFix.Message { public MarketDataIncrementalRefresh() : base("X") { }
        protected override Group NewGroup(int t) => t == 268 ? new NoMDEntriesGroup() : (Group)null;
        public class NoMDEntriesGroup : Group { public NoMDEntriesGroup() : base(268, 279, new[] { 279, 269, 55, 207, 48, 270, 271, 272, 273, 290, 299, 275, 282, 1023 }) { } }
    }
    public class MarketDataRequestReject : QuickFix.Message { public MarketDataRequestReject() : base("Y") { } }
    public class SecurityDefinitionRequest : QuickFix.Message { public SecurityDefinitionRequest() : base("c") { } }
    public class SecurityDefinition : QuickFix.Message { public SecurityDefinition() : base("d") { } }
    public class SecurityListRequest : QuickFix.Message { public SecurityListRequest() : base("x") { } }
    public class SecurityList : QuickFix.Message { public SecurityList() : base("y") { }
        protected override Group NewGroup(int t) => t == 146 ? new NoRelatedSymGroup() : (Group)null;
        public class NoRelatedSymGroup : Group { public NoRelatedSymGroup() : base(146, 55, new[] { 55, 207, 107, 167, 898, 561, 48 }) { } }
    }
    public class OrderMassStatusRequest : QuickFix.Message { public OrderMassStatusRequest() : base("AF") { } }
    public class RequestForPositions : QuickFix.Message { public RequestForPositions() : base("AN") { } }
    public class PositionReport : QuickFix.Message { public PositionReport() : base("AP") { }
        protected override Group NewGroup(int t) => t == 702 ? new NoPositionsGroup() : t == 753 ? new NoPosAmtGroup() : (Group)null;
        public class NoPositionsGroup : Group { public NoPositionsGroup() : base(702, 703, new[] { 703, 704 }) { } }
        public class NoPosAmtGroup : Group { public NoPosAmtGroup() : base(753, 707, new[] { 707, 708 }) { } }
    }
    public class CollateralReport : QuickFix.Message { public CollateralReport() : base("BA") { } }
    public class MessageFactory : IMessageFactory
    {
        public QuickFix.Message Create(string beginString, string msgType)
        {
            switch (msgType)
            {
                case "0": return new Heartbeat();
                case "1": return new TestRequest();
                case "2": return new ResendRequest();
                case "3": return new Reject();
                case "4": return new SequenceReset();
                case "5": return new Logout();
                case "8": return new ExecutionReport();
                case "9": return new OrderCancelReject();
                case "A": return new Logon();
                case "B": return new News();
                case "D": return new NewOrderSingle();
                case "E": return new NewOrderList();
                case "F": return new OrderCancelRequest();
                case "G": return new OrderCancelReplaceRequest();
                case "H": return new OrderStatusRequest();
                case "V": return new MarketDataRequest();
                case "W": return new MarketDataSnapshotFullRefresh();
                case "X": return new MarketDataIncrementalRefresh();
                case "Y": return new MarketDataRequestReject();
                case "c": return new SecurityDefinitionRequest();
                case "d": return new SecurityDefinition();
                case "x": return new SecurityListRequest();
                case "y": return new SecurityList();
                case "AF": return new OrderMassStatusRequest();
                case "AN": return new RequestForPositions();
                case "AP": return new PositionReport();
                case "BA": return new CollateralReport();
                default: var m = new QuickFix.Message(); m.Header.SetField(new BeginString(beginString)); m.Header.SetField(new MsgType(msgType)); return m;
            }
        }
    }
}
