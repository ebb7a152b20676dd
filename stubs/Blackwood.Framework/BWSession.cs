// Stand-in for Blackwood.Framework's session (the Blackwood broker API): answers what the caller sends with Garmedex messages, in process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Garmedex.Messages;
using Garmedex.Types;

namespace Blackwood.Framework
{
    public delegate void ConnectionChangeHandler(object source, bool isConnected, string text);
    public delegate void MessageHandler<in T>(object source, T message) where T : Message;
    public delegate void OrderHandler(object source, BWOrder order);

    public static class Log
    {
        public static string Folder { get; set; }
        public static bool PrintToLog { get; set; }
    }

    public class BWSession
    {
        public event ConnectionChangeHandler OnMarketDataClientPortalConnectionChange2, OnOrdersClientPortalConnectionChange2;
        public event MessageHandler<MsgAccount> OnAccountMessage3;
        public event MessageHandler<MsgPosition> OnPositionMessage3;
        public event MessageHandler<MsgOrder> OnRawOrderMessage;
        public event MessageHandler<MsgCancel> OnCancelMessage3;
        public event MessageHandler<MsgReject> OnRejectMessage3;
        public event MessageHandler<MsgExecution> OnExecutionMessage3;
        public event OrderHandler OnOrderMessage;

        // What the servers hold: each trader's password and buying power, each symbol's listing exchange.
        private static readonly Dictionary<string, Tuple<string, double>> Traders = new Dictionary<string, Tuple<string, double>>();
        private static readonly Dictionary<string, SECURITY_EXCHANGE> Listings = new Dictionary<string, SECURITY_EXCHANGE>();

        /// <summary>A trader the servers know; any other login or password is refused.</summary>
        public static void AddTrader(string login, string password, double buyingPower)
        {
            lock (Traders) Traders[login] = Tuple.Create(password, buyingPower);
        }

        /// <summary>The exchange a symbol is listed on.</summary>
        public static void AddListing(string symbol, SECURITY_EXCHANGE exchange)
        {
            lock (Listings) Listings[symbol] = exchange;
        }

        internal static SECURITY_EXCHANGE ListingOf(string symbol)
        {
            lock (Listings) return Listings.TryGetValue(symbol, out var e) ? e : SECURITY_EXCHANGE.EX_NONE;
        }

        private static bool LogsOn(string login, string password, out double buyingPower)
        {
            lock (Traders)
            {
                var ok = Traders.TryGetValue(login ?? "", out var t) && t.Item1 == password;
                buyingPower = ok ? t.Item2 : 0;
                return ok;
            }
        }

        private double _buyingPower;
        internal readonly object Sync = new object();
        private Task _tail = Task.FromResult(0);
        private readonly Dictionary<string, BWStock> _stocks = new Dictionary<string, BWStock>();
        private readonly Dictionary<string, double[]> _positions = new Dictionary<string, double[]>(); // qty, avg, closed
        private Dictionary<int, TraderDestination> _destinations;
        private bool _orders, _marketData;
        private int _orderIds, _execIds;

        /// <summary>Set by order routing login.</summary>
        public string Account { get; private set; }

        /// <summary>Events leave in order on a pool thread, as the API's own reader thread raises them.</summary>
        internal void Post(Action a) { lock (Sync) _tail = _tail.ContinueWith(t => a()); }

        public void ConnectToOrderRouting(string login, string password, IPAddress address, int port, bool a, bool b, bool c, bool d)
        {
            if (!LogsOn(login, password, out _buyingPower))
            {
                Post(() => OnOrdersClientPortalConnectionChange2?.Invoke(this, false, "Login refused"));
                return;
            }
            Account = login;
            _orders = true;
            Post(() => OnOrdersClientPortalConnectionChange2?.Invoke(this, true, "Orders connected " + address + ":" + port));
        }

        public void ConnectToMarketData(string login, string password, IPAddress address, int port, bool a)
        {
            if (!LogsOn(login, password, out _))
            {
                Post(() => OnMarketDataClientPortalConnectionChange2?.Invoke(this, false, "Login refused"));
                return;
            }
            _marketData = true;
            Post(() => OnMarketDataClientPortalConnectionChange2?.Invoke(this, true, "Market data connected " + address + ":" + port));
        }

        public void DisconnectFromMarketData()
        {
            if (!_marketData) return;
            _marketData = false;
            OnMarketDataClientPortalConnectionChange2?.Invoke(this, false, "Market data disconnected");
        }

        public void DisconnectFromOrders()
        {
            if (!_orders) return;
            _orders = false;
            OnOrdersClientPortalConnectionChange2?.Invoke(this, false, "Orders disconnected");
        }

        public void DisconnectFromBlackwood()
        {
            DisconnectFromMarketData();
            DisconnectFromOrders();
        }

        public BWStock GetStock(string symbol)
        {
            lock (Sync)
            {
                if (!_stocks.TryGetValue(symbol, out var s))
                    _stocks[symbol] = s = new BWStock(this, symbol);
                return s;
            }
        }

        /// <summary>Every feed but None, with every order type and time in force.</summary>
        public Dictionary<int, TraderDestination> GetTraderDestinations()
        {
            lock (Sync)
                return _destinations ?? (_destinations = (from FeedId f in Enum.GetValues(typeof(FeedId)) where f != FeedId.None
                    from OrderType t in Enum.GetValues(typeof(OrderType))
                    from TIMEOUT tif in Enum.GetValues(typeof(TIMEOUT))
                    select new TraderDestination
                    {
                        FeedID = new FEED { BWFeedID = f, FeedFixVal = f.ToString(), FeedName = f.ToString() },
                        OrderType = new ORDERTYPE { BWOrderType = t, OrderTypeName = t.ToString() },
                        TIF = new TIF { BWTIF = tif, TIFName = tif.ToString() }
                    }).Select((d, i) => new { d, i }).ToDictionary(x => x.i, x => x.d));
        }

        internal void Send(BWOrder o)
        {
            lock (Sync)
            {
                if (!_orders || o.Destination == null || o.Size == 0)
                {
                    Reject(o, REJECT_TYPE.REJECT_ORDER, !_orders ? "Not connected" : o.Size == 0 ? "Zero size" : "No trader destination");
                    return;
                }
                o.OrderID = ++_orderIds;
                o.Left = (int)o.Size;
                var st = GetStock(o.Symbol);
                st.Orders.Add(o);
                Post(() => OnOrderMessage?.Invoke(this, o));
                var m = ToMsg(o, OrderStatus.ostOpened);
                Post(() => OnRawOrderMessage?.Invoke(this, m));
                st.Match();
            }
        }

        /// <summary>The replacement comes back without OrderRef, under the same OrderID.</summary>
        internal void CancelReplace(BWOrder o, int size, double price, double stopPrice, OrderType type)
        {
            lock (Sync)
            {
                if (o.Left <= 0 || size <= 0)
                {
                    Reject(o, REJECT_TYPE.REJECT_CANCEL_REPLACE, "Order is not active");
                    return;
                }
                o.Size = (uint)(o.Executed + size);
                o.Left = size;
                o.Price = price;
                o.StopPrice = stopPrice;
                o.OrderType = type;
                o.Triggered = false;
                var m = ToMsg(o, OrderStatus.ostModified);
                m.OrderRef.Clear();
                m.OrderSize = size;
                Post(() => OnRawOrderMessage?.Invoke(this, m));
                GetStock(o.Symbol).Match();
            }
        }

        internal void Cancel(BWOrder o, string reason)
        {
            lock (Sync)
            {
                if (o.Left <= 0)
                {
                    Reject(o, REJECT_TYPE.REJECT_CANCEL, "Order is not active");
                    return;
                }
                var m = new MsgCancel
                {
                    Symbol = o.Symbol, OrderID = o.OrderID, OrderRef = o.OrderRef, Side = o.Side, OrderType = o.OrderType,
                    Price = o.Price, StopPrice = o.StopPrice, OrderSize = o.Left, Timeout = o.TIF, FeedID = (int)o.FeedId2,
                    CancelTime = DateTime.Now, Origin = reason
                };
                o.Left = 0;
                var st = GetStock(o.Symbol);
                st.Orders.Remove(o);
                Post(() => OnCancelMessage3?.Invoke(this, m));
                st.Publish();
            }
        }

        private void Reject(BWOrder o, REJECT_TYPE type, string reason)
        {
            var m = new MsgReject
            {
                Symbol = o.Symbol, OrderID = o.OrderID, OrderRef = o.OrderRef, Side = o.Side, Price = o.Price,
                StopPrice = o.StopPrice, RejSize = (int)o.Size, RejectType = type, Reason = reason, RejectTime = DateTime.Now
            };
            Post(() => OnRejectMessage3?.Invoke(this, m));
        }

        /// <summary>A fill of q at price p: execution, then position and account (buying power: the trader's, plus closed profit, less the cost of open positions).</summary>
        internal void Fill(BWOrder o, int q, double p)
        {
            o.Left -= q;
            o.Executed += q;
            var buy = o.Side == OrderSide.Buy || o.Side == OrderSide.Cover;
            if (!_positions.TryGetValue(o.Symbol, out var pos))
                _positions[o.Symbol] = pos = new double[3];
            double s = buy ? q : -q, qty = pos[0];
            if (qty == 0 || Math.Sign(qty) == Math.Sign(s))
                pos[1] = (pos[1] * Math.Abs(qty) + p * q) / (Math.Abs(qty) + q);
            else
            {
                pos[2] += Math.Min(q, Math.Abs(qty)) * (p - pos[1]) * Math.Sign(qty);
                if (Math.Abs(s) > Math.Abs(qty)) pos[1] = p;
            }
            pos[0] = qty + s;
            if (pos[0] == 0) pos[1] = 0;
            var ex = new MsgExecution
            {
                Symbol = o.Symbol, OrderID = o.OrderID, OrderRef = o.OrderRef, ExecutionID = ++_execIds, ExecutionTime = DateTime.Now,
                Price = p, ExecSize = q, Left = o.Left, Side = o.Side, PositionSize = (int)pos[0], FeedID = (int)o.FeedId2,
                OrderSize = (int)o.Size, OrderPrice = o.Price
            };
            var mp = new MsgPosition
            {
                Symbol = o.Symbol, PosSize = (int)pos[0], AveragePriceNoOvernights = pos[1], Price = pos[1],
                Profit = pos[0] * (p - pos[1]), CloseProfit = pos[2], LastTradePrice = p, LastExecutionTime = DateTime.Now
            };
            double open = 0;
            foreach (var kv in _positions)
                open += kv.Value[0] * (_stocks[kv.Key].Last - kv.Value[1]);
            var ma = new MsgAccount
            {
                ClosedProfit = _positions.Values.Sum(v => v[2]), OpenProfit = open,
                BuyingPower = _buyingPower + _positions.Values.Sum(v => v[2] - Math.Abs(v[0] * v[1])),
                OpenShares = (int)_positions.Values.Sum(v => Math.Abs(v[0]))
            };
            Post(() => OnExecutionMessage3?.Invoke(this, ex));
            Post(() => OnPositionMessage3?.Invoke(this, mp));
            Post(() => OnAccountMessage3?.Invoke(this, ma));
        }

        private static MsgOrder ToMsg(BWOrder o, OrderStatus status) => new MsgOrder
        {
            Symbol = o.Symbol, OrderID = o.OrderID, OrderRef = o.OrderRef, Side = o.Side, OrderType = o.OrderType,
            Price = o.Price, StopPrice = o.StopPrice, OrderSize = (int)o.Size, Executed = o.Executed, Status = status,
            Timeout = o.TIF, FeedID = (int)o.FeedId2, Time = DateTime.Now
        };
    }
}
