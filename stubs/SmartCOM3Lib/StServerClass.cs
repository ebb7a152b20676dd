// Stand-in for SmartCOM3Lib (the SmartCOM broker API): StServerClass talks to the in-process StServer and raises the API's events from what was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartCOM3Lib
{
    public enum StPortfolioStatus { StPortfolioStatus_Broker }
    public enum StOrder_Action { StOrder_Action_Buy = 1, StOrder_Action_Sell, StOrder_Action_Short, StOrder_Action_Cover }
    public enum StOrder_Type { StOrder_Type_Market = 1, StOrder_Type_Limit, StOrder_Type_Stop, StOrder_Type_StopLimit }
    public enum StOrder_Validity { StOrder_Validity_Day = 1, StOrder_Validity_Gtc }
    public enum StOrder_State { StOrder_State_Pending, StOrder_State_Open, StOrder_State_Partial, StOrder_State_Filled, StOrder_State_Cancel, StOrder_State_SystemReject, StOrder_State_ContragentReject }

    public delegate void ConnectedHandler();
    public delegate void TextHandler(string text);
    public delegate void AddPortfolioHandler(int row, int nrows, string portfolioName, string portfolioExch, StPortfolioStatus status);
    public delegate void UpdatePortfolioHandler(string portfolio, double cash, double leverage, double commission, double saldo);
    public delegate void AddSymbolHandler(int row, int nrows, string symbol, string longName, string shortName, string type, int minLot, int lotSize, double punkt, double step, string secExtId, string secExchName, DateTime expiryDate, double minPrice, double maxPrice);
    public delegate void UpdatePositionHandler(string portfolio, string symbol, double avPrice, double amount, double pl);
    public delegate void OrderFailedHandler(int cookie, string reason, string code);
    public delegate void UpdateOrderHandler(int row, int nrows, string portfolio, string symbol, StOrder_State state, StOrder_Action action, StOrder_Type type, StOrder_Validity validity, double price, double amount, double stop, double unfilled, DateTime datetime, string orderid, string orderno, int cookie);
    public delegate void AddTradeHandler(int row, int nrows, string portfolio, string symbol, DateTime datetime, double price, double amount, string tradeno, StOrder_Action action, string orderno);
    public delegate void UpdateQuotesHandler(string symbol, int row, int nrows, double bid, double bidSize, double ask, double askSize);
    public delegate void UpdateBidAskHandler(string symbol, DateTime datetime, double open, double high, double low, double close, double last, double volume, double size, double bid, double ask, double bidSize, double askSize, double openInt, double goBuy, double goSell, double goBase, double goBaseBacked, double highLimit, double lowLimit, int tradingStatus, double volat, double theorPrice);
    public delegate void AddTickHandler(string symbol, DateTime datetime, double price, double volume, string tradeno, StOrder_Action action);
    public delegate void DelOrdersHandler(int cookie, string reason);

    public class StServerClass
    {
        private readonly object _sync = new object();
        private Task _tail = Task.FromResult(0);
        internal StServer.User User;
        internal readonly HashSet<string> Ticks = new HashSet<string>(), BidAsks = new HashSet<string>(), Quotes = new HashSet<string>(), Portfolios = new HashSet<string>();

        public event ConnectedHandler Connected;
        public event TextHandler Disconnected, OrderCancelSucceeded, OrderChanged, NonSystemOrderCanceled;
        public event AddPortfolioHandler AddPortfolio;
        public event UpdatePortfolioHandler UpdatePortfolio;
        public event AddSymbolHandler AddSymbol;
        public event UpdatePositionHandler UpdatePosition;
        public event DelOrdersHandler DelOrders;
        public event OrderFailedHandler Error;
        public event UpdateOrderHandler UpdateOrder;
        public event AddTradeHandler AddTrade;
        public event UpdateQuotesHandler UpdateQuotes;
        public event UpdateBidAskHandler UpdateBidAsk;
        public event AddTickHandler AddTick;

        /// <summary>Events leave in order on a pool thread, as the API's own thread raises them.</summary>
        private void Fire(Action a) { lock (_sync) _tail = _tail.ContinueWith(t => a()); }

        public void connect(string ip, int port, string login, string password)
        {
            lock (StServer.Sync)
            {
                if (!StServer.Users.TryGetValue(login ?? "", out var u) || u.Password != password)
                {
                    Fire(() => Disconnected?.Invoke("Invalid login or password"));
                    return;
                }

                User = u;
                StServer.Clients.Add(this);
                Fire(() => Connected?.Invoke());
            }
        }

        public void disconnect()
        {
            lock (StServer.Sync)
                StServer.Clients.Remove(this);

            Fire(() => Disconnected?.Invoke("Disconnected by user"));
        }

        public void GetSymbols()
        {
            lock (StServer.Sync)
            {
                var all = StServer.Symbols.ToArray();

                for (var i = 0; i < all.Length; i++)
                {
                    var (s, row) = (all[i], i);
                    Fire(() => AddSymbol?.Invoke(row, all.Length, s.Symbol, s.Name, s.ShortName, s.SecClass, s.MinLot, s.LotSize, s.StepPrice, s.PriceStep, s.Symbol, s.Market, s.SettleDate, s.MinPrice, s.MaxPrice));
                }
            }
        }

        public void GetPrortfolioList()
        {
            lock (StServer.Sync)
            {
                var all = User.Portfolios.Values.ToArray();

                for (var i = 0; i < all.Length; i++)
                {
                    var (p, row) = (all[i], i);
                    Fire(() => AddPortfolio?.Invoke(row, all.Length, p.Name, p.Exchange, StPortfolioStatus.StPortfolioStatus_Broker));
                }
            }
        }

        public void ListenPortfolio(string portfolio)
        {
            lock (StServer.Sync)
            {
                Portfolios.Add(portfolio);
                var p = User.Portfolios[portfolio];
                SendPortfolio(p);

                foreach (var pos in p.Positions)
                    SendPosition(p, pos.Key);
            }
        }

        public void GetMyOrders(int onlyActive, string portfolio)
        {
            lock (StServer.Sync)
            {
                var all = User.Portfolios[portfolio].Orders.Where(o => onlyActive == 0 || o.IsWorking).ToArray();

                for (var i = 0; i < all.Length; i++)
                    SendOrder(all[i], i, all.Length);
            }
        }

        public void GetMyTrades(string portfolio)
        {
            lock (StServer.Sync)
            {
                var all = User.Portfolios[portfolio].Trades.ToArray();

                for (var i = 0; i < all.Length; i++)
                    SendTrade(all[i], i, all.Length);
            }
        }

        public void ListenTicks(string symbol) { lock (StServer.Sync) Ticks.Add(symbol); }
        public void CancelTicks(string symbol) { lock (StServer.Sync) Ticks.Remove(symbol); }
        public void ListenBidAsks(string symbol) { lock (StServer.Sync) BidAsks.Add(symbol); }
        public void CancelBidAsks(string symbol) { lock (StServer.Sync) BidAsks.Remove(symbol); }
        public void ListenQuotes(string symbol) { lock (StServer.Sync) Quotes.Add(symbol); }
        public void CancelQuotes(string symbol) { lock (StServer.Sync) Quotes.Remove(symbol); }

        /// <summary>cookie is the caller's own order number; it comes back with every state of the order.</summary>
        public void PlaceOrder(string portfolio, string symbol, StOrder_Action action, StOrder_Type type, StOrder_Validity validity, double price, double amount, double stop, int cookie)
        {
            lock (StServer.Sync)
            {
                var s = StServer.Symbols.FirstOrDefault(x => x.Symbol == symbol);

                if (s == null || amount <= 0 || !User.Portfolios.TryGetValue(portfolio, out var p))
                {
                    Fire(() => Error?.Invoke(cookie, "Order rejected: unknown symbol or portfolio, or no amount", "1"));
                    return;
                }

                var o = new StServer.Order
                {
                    Portfolio = p, Symbol = s, Action = action, Type = type, Validity = validity, Price = price, Amount = amount, Stop = stop,
                    Cookie = cookie, OrderId = (++StServer.LastId).ToString(), Time = DateTime.Now
                };

                p.Orders.Add(o);
                StServer.Publish(o);
                o.State = StOrder_State.StOrder_State_Open;
                o.OrderNo = (++StServer.LastId).ToString();
                StServer.Publish(o);
                StServer.Match(o);
            }
        }

        public void MoveOrder(string portfolio, string orderid, double targetPrice)
        {
            lock (StServer.Sync)
            {
                var o = User.Portfolios[portfolio].Orders.FirstOrDefault(x => x.OrderId == orderid && x.IsWorking);

                if (o == null)
                {
                    Fire(() => Error?.Invoke(0, "Order " + orderid + " not found", "2"));
                    return;
                }

                if (o.Type == StOrder_Type.StOrder_Type_Stop)
                    o.Stop = targetPrice;
                else
                    o.Price = targetPrice;

                Fire(() => OrderChanged?.Invoke(orderid));
                StServer.Publish(o);
                StServer.Match(o);
            }
        }

        public void CancelOrder(string portfolio, string symbol, string orderid)
        {
            lock (StServer.Sync)
            {
                var o = User.Portfolios[portfolio].Orders.FirstOrDefault(x => x.OrderId == orderid && x.IsWorking);

                if (o == null)
                {
                    Fire(() => Error?.Invoke(0, "Order " + orderid + " not found", "2"));
                    return;
                }

                o.State = StOrder_State.StOrder_State_Cancel;
                StServer.Publish(o);
            }
        }

        internal void SendOrder(StServer.Order o, int row, int rows)
        {
            var (state, price, stop, left) = (o.State, o.Price, o.Stop, o.Amount - o.Filled);
            Fire(() => UpdateOrder?.Invoke(row, rows, o.Portfolio.Name, o.Symbol.Symbol, state, o.Action, o.Type, o.Validity, price, o.Amount, stop, left, o.Time, o.OrderId, o.OrderNo, o.Cookie));
        }

        internal void SendTrade(StServer.Trade t, int row, int rows)
        {
            Fire(() => AddTrade?.Invoke(row, rows, t.Order.Portfolio.Name, t.Order.Symbol.Symbol, t.Time, t.Price, t.Amount, t.TradeNo, t.Order.Action, t.Order.OrderNo));
        }

        internal void SendPortfolio(StServer.Portfolio p)
        {
            var (cash, pl) = (p.Cash, p.Positions.Values.Sum(x => x.Item3));
            Fire(() => UpdatePortfolio?.Invoke(p.Name, cash, 1, 0, cash + pl));
        }

        internal void SendPosition(StServer.Portfolio p, string symbol)
        {
            var x = p.Positions[symbol];
            Fire(() => UpdatePosition?.Invoke(p.Name, symbol, x.Item2, x.Item1, x.Item3));
        }

        internal void SendBidAsk(StServer.Instrument s)
        {
            var (bid, bidVol, ask, askVol, last) = (s.Bid, s.BidVol, s.Ask, s.AskVol, s.Last);
            Fire(() => UpdateBidAsk?.Invoke(s.Symbol, DateTime.Now, 0, 0, 0, 0, last, 0, 0, bid, ask, bidVol, askVol, 0, 0, 0, 0, 0, s.MaxPrice, s.MinPrice, 0, 0, 0));
        }

        internal void SendQuotes(string symbol, double[] bids, double[] bidSizes, double[] asks, double[] askSizes)
        {
            var rows = Math.Max(bids.Length, asks.Length);

            for (var i = 0; i < rows; i++)
            {
                var row = i;
                Fire(() => UpdateQuotes?.Invoke(symbol, row, rows, row < bids.Length ? bids[row] : 0, row < bids.Length ? bidSizes[row] : 0, row < asks.Length ? asks[row] : 0, row < asks.Length ? askSizes[row] : 0));
            }
        }

        internal void SendTick(string symbol, double price, double volume, string tradeNo, StOrder_Action action)
        {
            Fire(() => AddTick?.Invoke(symbol, DateTime.Now, price, volume, tradeNo, action));
        }
    }
}
