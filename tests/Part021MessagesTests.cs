using System;
using System.Collections.Generic;
using System.Linq;
using Garmedex.Messages;
using Garmedex.Types;
using Xunit;

namespace Tests.Part021
{
    public class MessagesTests
    {
        private static readonly MessageFactory F = new MessageFactory();

        private static T RoundTrip<T>(T m) where T : Message
        {
            var back = F.Parse(m.Serialize());
            Assert.IsType<T>(back);
            return (T)back;
        }

        [Fact]
        public void ConnectorMessageKindsRoundTrip()
        {
            var t = new DateTime(2024, 3, 5, 14, 30, 15, DateTimeKind.Local);
            var l1 = RoundTrip(new MsgLevel1 { Symbol = "MSFT", FeedID = 2, Bid = 10.25, BidSize = 300, Ask = 10.5, AskSize = 200, Time = t });
            Assert.Equal(("MSFT", 2, 10.25, 300, 10.5, 200, t), ((string)l1.Symbol, (int)l1.FeedID, l1.Bid.Value, l1.BidSize.Value, l1.Ask.Value, l1.AskSize.Value, l1.Time.Value));
            var l2 = RoundTrip(new MsgLevel2 { Symbol = "IBM", MarketMaker = "ARCA", Bid = 99.5, BidSize = 5, Time = t });
            Assert.Equal(("IBM", "ARCA", 99.5, 5, false), ((string)l2.Symbol, (string)l2.MarketMaker, l2.Bid.Value, l2.BidSize.Value, l2.Ask.IsSet));
            var tr = RoundTrip(new MsgTrade { Symbol = "IBM", Price = 101.75, TradeSize = 42, Time = t });
            Assert.Equal((101.75, 42, t), (tr.Price.Value, tr.TradeSize.Value, tr.Time.Value));
            var o = RoundTrip(new MsgOrder { Symbol = "IBM", OrderID = 7, OrderRef = "123", Side = OrderSide.Short, OrderType = OrderType.StopLimit, Status = OrderStatus.ostModified, Price = 1.5, StopPrice = 1.25, OrderSize = 100, ApplicationID = APPL_ID.APPL_INST, FIXTif = 'D' });
            Assert.Equal((7, "123", OrderSide.Short, OrderType.StopLimit, OrderStatus.ostModified, 1.5, 1.25, 100, APPL_ID.APPL_INST, 'D'),
                (o.OrderID.Value, o.OrderRef.Value, o.Side.Value, o.OrderType.Value, o.Status.Value, o.Price.Value, o.StopPrice.Value, o.OrderSize.Value, o.ApplicationID.Value, o.FIXTif.Value));
            Assert.False(o.ClOrdID.IsSet);
            var c = RoundTrip(new MsgCancel { Symbol = "IBM", OrderID = 7, OrderRef = "123", OrderSize = 60, CancelTime = t });
            Assert.Equal((7, "123", 60, t), (c.OrderID.Value, c.OrderRef.Value, c.OrderSize.Value, c.CancelTime.Value));
            var r = RoundTrip(new MsgReject { Symbol = "IBM", OrderRef = "9", Reason = "No route", RejectType = REJECT_TYPE.REJECT_CANCEL });
            Assert.Equal(("9", "No route", REJECT_TYPE.REJECT_CANCEL), (r.OrderRef.Value, r.Reason.Value, r.RejectType.Value));
            var e = RoundTrip(new MsgExecution { Symbol = "IBM", OrderRef = "123", ExecutionID = 55, ExecutionTime = t, Price = 9.99, ExecSize = 40, Side = OrderSide.Buy });
            Assert.Equal(("123", 55, t, 9.99, 40, true), (e.OrderRef.Value, e.ExecutionID.Value, e.ExecutionTime.Value, e.Price.Value, e.ExecSize.Value, e.IsBuy));
            var p = RoundTrip(new MsgPosition { Symbol = "IBM", PosSize = -40, AveragePriceNoOvernights = 9.5, Profit = 2.5, CloseProfit = -1 });
            Assert.Equal((-40, 9.5, 2.5, -1.0), (p.PosSize.Value, p.AveragePriceNoOvernights.Value, p.Profit.Value, p.CloseProfit.Value));
            var a = RoundTrip(new MsgAccount { BuyingPower = 5000, OpenProfit = 12.5, ClosedProfit = -3 });
            Assert.Equal((5000.0, 12.5, -3.0), (a.BuyingPower.Value, a.OpenProfit.Value, a.ClosedProfit.Value));
            var story = RoundTrip(new MsgNewsTradeStory { ResourceID = "R1", NewsData = "Fed holds rates" });
            Assert.Equal(("R1", "Fed holds rates"), (story.ResourceID.Value, story.NewsData.Value));
        }

        [Fact]
        public void EqualMessagesHashAlikeAndNullOrEmptyValuesAreSafe()
        {
            Assert.Contains(new MsgTrade(), new HashSet<Message> { new MsgTrade() });
            BinaryProperty bin = (byte[])null;
            Assert.Equal(0, bin.Size());
            Assert.Single(new HashSet<StringProperty> { default(StringProperty) });

            var data = new MsgSymbolData();
            var copy = data.DeepCopy();
            copy.MarketBooks[1] = new MarketBook();
            copy.CombinedECNBooks[1] = new EcnComboBook();
            Assert.Equal((0, 0), (data.MarketBooks.Count, data.CombinedECNBooks.Count));
        }

        [Fact]
        public void CompressedContainerRoundTrip()
        {
            var inner = Enumerable.Range(1, 30).Select(i => (Message)new MsgTrade { Symbol = "S" + i, Price = i * 1.5, TradeSize = i }).ToList();
            var box = new MsgContainer { Compress = true, MsgCount = inner.Count, UserID = 4, Messages = new LinkedList<Message>(inner) };
            var bytes = box.Serialize();
            Assert.True(box.BinDataSize.Value < inner.Sum(m => m.Serialize().Length));
            Assert.Equal(0x78, box.BinData.Value[0]);
            var back = (MsgContainer)F.Parse(bytes);
            Assert.Equal(30, back.Messages.Count);
            Assert.Equal(inner.Select(m => ((MsgTrade)m).Symbol.Value + ((MsgTrade)m).Price), back.Messages.Cast<MsgTrade>().Select(m => m.Symbol.Value + m.Price));
        }

        [Fact]
        public void ParseHandlesPartialUnknownAndOldFormat()
        {
            var full = new MsgTrade { Symbol = "A", Price = 1 }.Serialize();
            Assert.Null(F.Parse(full, 0, full.Length - 1));
            var unknown = (byte[])full.Clone();
            BitConverter.GetBytes(2999).CopyTo(unknown, 8);
            var u = F.Parse(unknown);
            Assert.Equal(CS_MESSAGE.NONE, u.Type);
            Assert.Equal(full.Length, u.IncomingMessageLength);
            BitConverter.GetBytes(0).CopyTo(unknown, 4);
            Assert.Throws<MessageParseException>(() => F.Parse(unknown));

            var old = new MsgOrder { Symbol = "OLD", OrderRef = "77", Side = OrderSide.BUYSTOCKONLY, OrderSize = 10, Price = 2.5 }.ToByteArray(true);
            var m = F.Parse(old, 0, old.Length) as MsgOrder;
            Assert.NotNull(m);
            Assert.Equal(("OLD", "77", OrderSide.Buy, 10, 2.5), (m.Symbol.Value, m.OrderRef.Value, m.Side.Value, m.OrderSize.Value, m.Price.Value));

            var oldCr = new MsgCancelReplace { Symbol = "OLD", OrderBranch = "B1", CancelSymbol = "IBM", CancelOrderID = 9, CancelFirmName = "FIRM", CancelPrice = 2.5, ValidOrder = true }.ToByteArray(true);
            var cr = F.Parse(oldCr, 0, oldCr.Length) as MsgCancelReplace;
            Assert.NotNull(cr);
            Assert.Equal(("B1", "IBM", 9, "FIRM", 2.5, true), (cr.OrderBranch.Value, cr.CancelSymbol.Value, cr.CancelOrderID.Value, cr.CancelFirmName.Value, cr.CancelPrice.Value, cr.ValidOrder.Value));
        }

        [Fact]
        public void LogRowsTakeTheSetFields()
        {
            var table = new System.Data.DataTable();
            foreach (var col in new[] { "MsgType", "UserID", "OrderID", "AccountID", "Symbol", "ExecutionID", "Time", "Status", "Price", "Size", "Position", "Side", "Venue", "GiveUp", "OrderRef", "Sequence" })
                table.Columns.Add(col);
            var row = table.NewRow();
            new MsgExecution { Symbol = "IBM", OrderID = 3, OrderRef = "R42", ExecSize = 25, Price = 4.5, Side = OrderSide.Sell }.Populate(row);
            Assert.Equal(new object[] { "EXECUTION", "3", "IBM", "R42", "25", "4.5", "Sell" },
                new[] { row["MsgType"], row["OrderID"], row["Symbol"], row["OrderRef"], row["Size"], row["Price"], row["Side"] });
            Assert.Equal(DBNull.Value, row["ExecutionID"]);
            Assert.Contains("|Price=4|", new MsgExecution { Symbol = "IBM", Price = 4, OrderPrice = 5 }.ToString());
        }
    }
}
