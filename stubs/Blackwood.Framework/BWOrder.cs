// Stand-in for Blackwood.Framework's order and stock objects (the Blackwood broker API): the stock keeps an in-process book and matches it.
using System;
using System.Collections.Generic;
using System.Linq;
using Garmedex.Messages;
using Garmedex.Types;

namespace Blackwood.Framework
{
    public class BWOrder
    {
        private readonly BWSession _session;

        public BWOrder(BWSession session, string symbol, OrderSide side, uint size, double price, double stopPrice,
            OrderType orderType, int tif, FeedId feedId, bool hidden, uint showSize)
        {
            _session = session;
            Symbol = symbol;
            Side = side;
            Size = size;
            Price = price;
            StopPrice = stopPrice;
            OrderType = orderType;
            TIF = tif;
            FeedId2 = feedId;
        }

        public string Symbol { get; }
        public OrderSide Side { get; }
        public uint Size { get; internal set; }
        public double Price { get; internal set; }
        public double StopPrice { get; internal set; }
        public OrderType OrderType { get; internal set; }
        public int TIF { get; }
        public FeedId FeedId2 { get; }
        public bool PartDontInit { get; set; }
        public string OrderRef { get; set; }
        public int OrderID { get; internal set; }
        public int Executed { get; internal set; }
        public int Left { get; internal set; }
        public TraderDestination Destination { get; private set; }
        internal bool Triggered;

        public void SetTraderDestination(TraderDestination destination) { Destination = destination; }
        public void Send() { _session.Send(this); }
        public void CancelReplace(int size, double price, double stopPrice, OrderType orderType) { _session.CancelReplace(this, size, price, stopPrice, orderType); }
        public void Cancel() { _session.Cancel(this, "Canceled by user"); }

        internal bool IsMarket => OrderType == OrderType.Market || OrderType == OrderType.Stop;
        internal bool Active => (OrderType != OrderType.Stop && OrderType != OrderType.StopLimit) || Triggered;
        internal bool IsBuy => Side == OrderSide.Buy || Side == OrderSide.Cover;
    }

    public class BWStock
    {
        private readonly BWSession _session;
        private readonly HashSet<FeedId> _l2Feeds = new HashSet<FeedId>();
        private bool _level1, _level2;
        internal readonly List<BWOrder> Orders = new List<BWOrder>();
        internal double Last;

        internal BWStock(BWSession session, string symbol) { _session = session; Symbol = symbol; }

        public string Symbol { get; }

        public event MessageHandler<MsgSymbolData> OnSymbolDataUpdate3;
        public event MessageHandler<MsgLevel1> OnLevel1Update3;
        public event MessageHandler<MsgInfo> OnInfo3;
        public event MessageHandler<MsgTrade> OnTrade3;
        public event MessageHandler<MsgLevel2> OnLevel2Update3;

        public void Subscribe()
        {
            lock (_session.Sync)
            {
                _level1 = true;
                var info = new MsgInfo { Symbol = Symbol, Name = Symbol, Exchange = BWSession.ListingOf(Symbol), Time = DateTime.Now };
                var data = new MsgSymbolData { Symbol = Symbol, Info = info };
                _session.Post(() => OnSymbolDataUpdate3?.Invoke(_session, data));
                _session.Post(() => OnInfo3?.Invoke(_session, info));
                Publish();
            }
        }

        public void Unsubscribe() { lock (_session.Sync) _level1 = false; }

        public void SubscribeLevel2() { lock (_session.Sync) { _level2 = true; Publish(); } }

        public void UnsubscribeLevel2() { lock (_session.Sync) _level2 = false; }

        /// <summary>Crosses the best buy and sell at the resting order's price, fires stops, then drops unfilled market orders.</summary>
        internal void Match()
        {
            while (true)
            {
                var act = Orders.Where(o => o.Active).ToList();
                var buy = act.Where(o => o.IsBuy).OrderByDescending(o => o.IsMarket ? double.MaxValue : o.Price).FirstOrDefault();
                var sell = act.Where(o => !o.IsBuy).OrderBy(o => o.IsMarket ? 0 : o.Price).FirstOrDefault();
                if (buy == null || sell == null || buy.IsMarket && sell.IsMarket || !buy.IsMarket && !sell.IsMarket && buy.Price < sell.Price)
                    break;
                var resting = sell.IsMarket || !buy.IsMarket && Orders.IndexOf(buy) < Orders.IndexOf(sell) ? buy : sell;
                double p = resting.Price;
                int q = Math.Min(buy.Left, sell.Left);
                Last = p;
                _session.Fill(buy, q, p);
                _session.Fill(sell, q, p);
                Orders.RemoveAll(o => o.Left <= 0);
                foreach (var o in Orders.Where(o => !o.Active && (o.IsBuy ? p >= o.StopPrice : p <= o.StopPrice)))
                    o.Triggered = true;
                if (_level1)
                {
                    var t = new MsgTrade { Symbol = Symbol, Price = p, TradeSize = q, Time = DateTime.Now };
                    _session.Post(() => OnTrade3?.Invoke(_session, t));
                }
            }
            foreach (var o in Orders.Where(o => o.Active && o.IsMarket).ToList())
                _session.Cancel(o, "No liquidity");
            Publish();
        }

        /// <summary>Best bid/ask overall as level 1, and per feed as level 2 rows (all zero once a feed has none).</summary>
        internal void Publish()
        {
            var book = Orders.Where(o => o.Active && !o.IsMarket).ToList();
            if (_level1)
            {
                var l1 = new MsgLevel1 { Symbol = Symbol, Time = DateTime.Now };
                Best(book, true, out var bid, out var bidSize);
                Best(book, false, out var ask, out var askSize);
                l1.Bid = bid; l1.BidSize = bidSize; l1.Ask = ask; l1.AskSize = askSize;
                _session.Post(() => OnLevel1Update3?.Invoke(_session, l1));
            }
            if (!_level2)
                return;
            foreach (var f in _l2Feeds.Union(book.Select(o => o.FeedId2)).ToList())
            {
                var rows = book.Where(o => o.FeedId2 == f).ToList();
                Best(rows, true, out var bid, out var bidSize);
                Best(rows, false, out var ask, out var askSize);
                var l2 = new MsgLevel2 { Symbol = Symbol, FeedID = (int)f, MarketMaker = f.ToString(), Bid = bid, BidSize = bidSize, Ask = ask, AskSize = askSize, Time = DateTime.Now };
                if (rows.Count > 0) _l2Feeds.Add(f); else _l2Feeds.Remove(f);
                _session.Post(() => OnLevel2Update3?.Invoke(_session, l2));
            }
        }

        private static void Best(List<BWOrder> book, bool buy, out double price, out int size)
        {
            var side = book.Where(o => o.IsBuy == buy).ToList();
            price = side.Count == 0 ? 0 : buy ? side.Max(o => o.Price) : side.Min(o => o.Price);
            var p = price;
            size = side.Where(o => o.Price == p).Sum(o => o.Left);
        }
    }
}
