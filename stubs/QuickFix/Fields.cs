// Stand-in for the QuickFix library (QuickFIX/n): the FIX 4.4 fields that the connectors use, and their tags.
using System;

namespace QuickFix.Fields
{
    public sealed class Account : StringField { public Account() : base(1) { } public Account(string v) : base(1, v) { } }
    public sealed class AggregatedBook : BooleanField { public AggregatedBook() : base(266) { } public AggregatedBook(bool v) : base(266, v) { } }
    public sealed class AgreementID : StringField { public AgreementID() : base(914) { } public AgreementID(string v) : base(914, v) { } }
    public sealed class BeginSeqNo : IntField { public BeginSeqNo() : base(7) { } public BeginSeqNo(int v) : base(7, v) { } }
    public sealed class BeginString : StringField { public BeginString() : base(8) { } public BeginString(string v) : base(8, v) { } }
    public sealed class ClOrdID : StringField { public ClOrdID() : base(11) { } public ClOrdID(string v) : base(11, v) { } }
    public sealed class Commission : DecimalField { public Commission() : base(12) { } public Commission(decimal v) : base(12, v) { } }
    public sealed class ComplianceID : StringField { public ComplianceID() : base(376) { } public ComplianceID(string v) : base(376, v) { } }
    public sealed class CumQty : DecimalField { public CumQty() : base(14) { } public CumQty(decimal v) : base(14, v) { } }
    public sealed class EncryptMethod : IntField { public EncryptMethod() : base(98) { } public EncryptMethod(int v) : base(98, v) { } }
    public sealed class EndSeqNo : IntField { public EndSeqNo() : base(16) { } public EndSeqNo(int v) : base(16, v) { } }
    public sealed class ExecID : StringField { public ExecID() : base(17) { } public ExecID(string v) : base(17, v) { } }
    public sealed class ExecType : CharField { public ExecType() : base(150) { } public ExecType(char v) : base(150, v) { } public const char NEW = '0'; public const char FILL = '2'; public const char CANCELED = '4'; public const char REPLACED = '5'; public const char REJECTED = '8'; public const char PENDING_NEW = 'A'; public const char RESTATED = 'D'; public const char TRADE = 'F'; public const char ORDER_STATUS = 'I'; }
    public sealed class ExpireDate : StringField { public ExpireDate() : base(432) { } public ExpireDate(string v) : base(432, v) { } }
    public sealed class GapFillFlag : BooleanField { public GapFillFlag() : base(123) { } public GapFillFlag(bool v) : base(123, v) { } }
    public sealed class HandlInst : CharField { public HandlInst() : base(21) { } public HandlInst(char v) : base(21, v) { } }
    public sealed class Headline : StringField { public Headline() : base(148) { } public Headline(string v) : base(148, v) { } }
    public sealed class HeartBtInt : IntField { public HeartBtInt() : base(108) { } public HeartBtInt(int v) : base(108, v) { } }
    public sealed class LastPx : DecimalField { public LastPx() : base(31) { } public LastPx(decimal v) : base(31, v) { } }
    public sealed class LastQty : DecimalField { public LastQty() : base(32) { } public LastQty(decimal v) : base(32, v) { } }
    public sealed class LeavesQty : DecimalField { public LeavesQty() : base(151) { } public LeavesQty(decimal v) : base(151, v) { } }
    public sealed class LinesOfText : IntField { public LinesOfText() : base(33) { } public LinesOfText(int v) : base(33, v) { } }
    public sealed class ListExecInstType : CharField { public ListExecInstType() : base(433) { } public ListExecInstType(char v) : base(433, v) { } }
    public sealed class ListID : StringField { public ListID() : base(66) { } public ListID(string v) : base(66, v) { } }
    public sealed class LongQty : DecimalField { public LongQty() : base(704) { } public LongQty(decimal v) : base(704, v) { } }
    public sealed class MarginRatio : DecimalField { public MarginRatio() : base(898) { } public MarginRatio(decimal v) : base(898, v) { } }
    public sealed class MarketDepth : IntField { public MarketDepth() : base(264) { } public MarketDepth(int v) : base(264, v) { } }
    public sealed class MassStatusReqID : StringField { public MassStatusReqID() : base(584) { } public MassStatusReqID(string v) : base(584, v) { } }
    public sealed class MassStatusReqType : IntField { public MassStatusReqType() : base(585) { } public MassStatusReqType(int v) : base(585, v) { } }
    public sealed class MaturityMonthYear : StringField { public MaturityMonthYear() : base(200) { } public MaturityMonthYear(string v) : base(200, v) { } }
    public sealed class MDEntryDate : DateOnlyField { public MDEntryDate() : base(272) { } public MDEntryDate(DateTime v) : base(272, v) { } }
    public sealed class MDEntryOriginator : StringField { public MDEntryOriginator() : base(282) { } public MDEntryOriginator(string v) : base(282, v) { } }
    public sealed class MDEntryPositionNo : IntField { public MDEntryPositionNo() : base(290) { } public MDEntryPositionNo(int v) : base(290, v) { } }
    public sealed class MDEntryPx : DecimalField { public MDEntryPx() : base(270) { } public MDEntryPx(decimal v) : base(270, v) { } }
    public sealed class MDEntrySize : DecimalField { public MDEntrySize() : base(271) { } public MDEntrySize(decimal v) : base(271, v) { } }
    public sealed class MDEntryTime : TimeOnlyField { public MDEntryTime() : base(273) { } public MDEntryTime(DateTime v) : base(273, v) { } }
    public sealed class MDEntryType : CharField { public MDEntryType() : base(269) { } public MDEntryType(char v) : base(269, v) { } public const char BID = '0'; public const char OFFER = '1'; public const char TRADE = '2'; public const char OPENING_PRICE = '4'; public const char OPEN_INTEREST = 'C'; }
    public sealed class MDMkt : StringField { public MDMkt() : base(275) { } public MDMkt(string v) : base(275, v) { } }
    public sealed class MDReqID : StringField { public MDReqID() : base(262) { } public MDReqID(string v) : base(262, v) { } }
    public sealed class MDReqRejReason : CharField { public MDReqRejReason() : base(281) { } public MDReqRejReason(char v) : base(281, v) { } public const char INSUFFICIENT_PERMISSIONS = '3'; }
    public sealed class MDUpdateAction : CharField { public MDUpdateAction() : base(279) { } public MDUpdateAction(char v) : base(279, v) { } public const char NEW = '0'; public const char CHANGE = '1'; public const char DELETE = '2'; }
    public sealed class MDUpdateType : IntField { public MDUpdateType() : base(265) { } public MDUpdateType(int v) : base(265, v) { } }
    public sealed class MsgSeqNum : IntField { public MsgSeqNum() : base(34) { } public MsgSeqNum(int v) : base(34, v) { } }
    public sealed class MsgType : StringField { public MsgType() : base(35) { } public MsgType(string v) : base(35, v) { } public const string HEARTBEAT = "0"; public const string LOGON = "A"; public const string LOGOUT = "5"; }
    public sealed class NewSeqNo : IntField { public NewSeqNo() : base(36) { } public NewSeqNo(int v) : base(36, v) { } }
    public sealed class NoMDEntries : IntField { public NoMDEntries() : base(268) { } public NoMDEntries(int v) : base(268, v) { } }
    public sealed class NoMDEntryTypes : IntField { public NoMDEntryTypes() : base(267) { } public NoMDEntryTypes(int v) : base(267, v) { } }
    public sealed class NoPosAmt : IntField { public NoPosAmt() : base(753) { } public NoPosAmt(int v) : base(753, v) { } }
    public sealed class NoPositions : IntField { public NoPositions() : base(702) { } public NoPositions(int v) : base(702, v) { } }
    public sealed class NoRelatedSym : IntField { public NoRelatedSym() : base(146) { } public NoRelatedSym(int v) : base(146, v) { } }
    public sealed class OrderID : StringField { public OrderID() : base(37) { } public OrderID(string v) : base(37, v) { } }
    public sealed class OrderQty : DecimalField { public OrderQty() : base(38) { } public OrderQty(decimal v) : base(38, v) { } }
    public sealed class OrdStatus : CharField { public OrdStatus() : base(39) { } public OrdStatus(char v) : base(39, v) { } }
    public sealed class OrdType : CharField { public OrdType() : base(40) { } public OrdType(char v) : base(40, v) { } public const char MARKET = '1'; public const char LIMIT = '2'; public const char STOP = '3'; public const char STOP_LIMIT = '4'; public const char FOREX_MARKET = 'C'; }
    public sealed class OrigClOrdID : StringField { public OrigClOrdID() : base(41) { } public OrigClOrdID(string v) : base(41, v) { } }
    public sealed class OrigTime : DateTimeField { public OrigTime() : base(42) { } public OrigTime(DateTime v) : base(42, v) { } }
    public sealed class Password : StringField { public Password() : base(554) { } public Password(string v) : base(554, v) { } }
    public sealed class PosAmt : DecimalField { public PosAmt() : base(708) { } public PosAmt(decimal v) : base(708, v) { } }
    public sealed class PosAmtType : StringField { public PosAmtType() : base(707) { } public PosAmtType(string v) : base(707, v) { } }
    public sealed class PosReqID : StringField { public PosReqID() : base(710) { } public PosReqID(string v) : base(710, v) { } }
    public sealed class PosType : StringField { public PosType() : base(703) { } public PosType(string v) : base(703, v) { } }
    public sealed class Price : DecimalField { public Price() : base(44) { } public Price(decimal v) : base(44, v) { } }
    public sealed class QtyType : IntField { public QtyType() : base(854) { } public QtyType(int v) : base(854, v) { } }
    public sealed class QuoteEntryID : StringField { public QuoteEntryID() : base(299) { } public QuoteEntryID(string v) : base(299, v) { } }
    public sealed class RawData : StringField { public RawData() : base(96) { } public RawData(string v) : base(96, v) { } }
    public sealed class RefMsgType : StringField { public RefMsgType() : base(372) { } public RefMsgType(string v) : base(372, v) { } }
    public sealed class RefSeqNum : IntField { public RefSeqNum() : base(45) { } public RefSeqNum(int v) : base(45, v) { } }
    public sealed class RefTagID : IntField { public RefTagID() : base(371) { } public RefTagID(int v) : base(371, v) { } }
    public sealed class ResetSeqNumFlag : BooleanField { public ResetSeqNumFlag() : base(141) { } public ResetSeqNumFlag(bool v) : base(141, v) { } }
    public sealed class RoundLot : DecimalField { public RoundLot() : base(561) { } public RoundLot(decimal v) : base(561, v) { } }
    public sealed class SecurityDesc : StringField { public SecurityDesc() : base(107) { } public SecurityDesc(string v) : base(107, v) { } }
    public sealed class SecurityExchange : StringField { public SecurityExchange() : base(207) { } public SecurityExchange(string v) : base(207, v) { } }
    public sealed class SecurityID : StringField { public SecurityID() : base(48) { } public SecurityID(string v) : base(48, v) { } }
    public sealed class SecurityListRequestType : IntField { public SecurityListRequestType() : base(559) { } public SecurityListRequestType(int v) : base(559, v) { } }
    public sealed class SecurityReqID : StringField { public SecurityReqID() : base(320) { } public SecurityReqID(string v) : base(320, v) { } }
    public sealed class SecurityRequestType : IntField { public SecurityRequestType() : base(321) { } public SecurityRequestType(int v) : base(321, v) { } }
    public sealed class SecuritySubType : StringField { public SecuritySubType() : base(762) { } public SecuritySubType(string v) : base(762, v) { } }
    public sealed class SecurityType : StringField { public SecurityType() : base(167) { } public SecurityType(string v) : base(167, v) { } public const string FUTURE = "FUT"; public const string FORWARD = "FOR"; }
    public sealed class SenderCompID : StringField { public SenderCompID() : base(49) { } public SenderCompID(string v) : base(49, v) { } }
    public sealed class SendingTime : DateTimeField { public SendingTime() : base(52) { } public SendingTime(DateTime v) : base(52, v) { } }
    public sealed class SessionRejectReason : IntField { public SessionRejectReason() : base(373) { } public SessionRejectReason(int v) : base(373, v) { } }
    public sealed class Side : CharField { public Side() : base(54) { } public Side(char v) : base(54, v) { } public const char BUY = '1'; public const char SELL = '2'; }
    public sealed class StartCash : DecimalField { public StartCash() : base(921) { } public StartCash(decimal v) : base(921, v) { } }
    public sealed class StopPx : DecimalField { public StopPx() : base(99) { } public StopPx(decimal v) : base(99, v) { } }
    public sealed class SubscriptionRequestType : CharField { public SubscriptionRequestType() : base(263) { } public SubscriptionRequestType(char v) : base(263, v) { } }
    public sealed class Symbol : StringField { public Symbol() : base(55) { } public Symbol(string v) : base(55, v) { } }
    public sealed class TargetCompID : StringField { public TargetCompID() : base(56) { } public TargetCompID(string v) : base(56, v) { } }
    public sealed class TestReqID : StringField { public TestReqID() : base(112) { } public TestReqID(string v) : base(112, v) { } }
    public sealed class Text : StringField { public Text() : base(58) { } public Text(string v) : base(58, v) { } }
    public sealed class TimeInForce : CharField { public TimeInForce() : base(59) { } public TimeInForce(char v) : base(59, v) { } public const char DAY = '0'; public const char GOOD_TILL_CANCEL = '1'; public const char AT_THE_OPENING = '2'; public const char IMMEDIATE_OR_CANCEL = '3'; public const char FILL_OR_KILL = '4'; public const char GOOD_TILL_CROSSING = '5'; public const char GOOD_TILL_DATE = '6'; }
    public sealed class TotalNetValue : DecimalField { public TotalNetValue() : base(900) { } public TotalNetValue(decimal v) : base(900, v) { } }
    public sealed class TotNoOrders : IntField { public TotNoOrders() : base(68) { } public TotNoOrders(int v) : base(68, v) { } }
    public sealed class TransactTime : DateTimeField { public TransactTime() : base(60) { } public TransactTime(DateTime v) : base(60, v) { } }
    public sealed class Urgency : CharField { public Urgency() : base(61) { } public Urgency(char v) : base(61, v) { } }
    public sealed class URLLink : StringField { public URLLink() : base(149) { } public URLLink(string v) : base(149, v) { } }
    public sealed class Username : StringField { public Username() : base(553) { } public Username(string v) : base(553, v) { } }
    public static class Tags
    {
        public const int Account = 1, AggregatedBook = 266, AgreementID = 914, BeginSeqNo = 7, BeginString = 8, ClOrdID = 11, Commission = 12, ComplianceID = 376, CumQty = 14, EncryptMethod = 98, EndSeqNo = 16, ExecID = 17, ExecTransType = 20, ExecType = 150, ExpireDate = 432, GapFillFlag = 123, HandlInst = 21, Headline = 148, HeartBtInt = 108, LastPx = 31, LastQty = 32, LeavesQty = 151, LinesOfText = 33, ListExecInstType = 433, ListID = 66, LongQty = 704, MarginRatio = 898, MarketDepth = 264, MassStatusReqID = 584, MassStatusReqType = 585, MaturityMonthYear = 200, MDEntryDate = 272, MDEntryOriginator = 282, MDEntryPositionNo = 290, MDEntryPx = 270, MDEntrySize = 271, MDEntryTime = 273, MDEntryType = 269, MDMkt = 275, MDReqID = 262, MDReqRejReason = 281, MDUpdateAction = 279, MDUpdateType = 265, MsgSeqNum = 34, MsgType = 35, NewSeqNo = 36, NoMDEntries = 268, NoMDEntryTypes = 267, NoPosAmt = 753, NoPositions = 702, NoRelatedSym = 146, NoOrders = 73, NoMsgTypes = 384, OrderID = 37, OrderQty = 38, OrdStatus = 39, OrdType = 40, OrigClOrdID = 41, OrigTime = 42, Password = 554, PosAmt = 708, PosAmtType = 707, PosReqID = 710, PosType = 703, Price = 44, QtyType = 854, Quantity = 53, QuoteEntryID = 299, RawData = 96, RefMsgType = 372, RefSeqNum = 45, RefTagID = 371, ResetSeqNumFlag = 141, RoundLot = 561, SecurityDesc = 107, SecurityExchange = 207, SecurityID = 48, SecurityListRequestType = 559, SecurityReqID = 320, SecurityRequestType = 321, SecuritySubType = 762, SecurityType = 167, SenderCompID = 49, SendingTime = 52, SessionRejectReason = 373, Side = 54, StartCash = 921, StopPx = 99, SubscriptionRequestType = 263, Symbol = 55, TargetCompID = 56, TestReqID = 112, Text = 58, TimeInForce = 59, TotalNetValue = 900, TotNoOrders = 68, TransactTime = 60, Urgency = 61, URLLink = 149, Username = 553, SecureData = 91, SecureDataLen = 90, CheckSum = 10, BodyLength = 9;
    }
}
