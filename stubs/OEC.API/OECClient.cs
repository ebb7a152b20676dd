// Stand-in for the OEC broker API's client (OEC.API.OECClient): talks to the in-process OECServer and raises the API's events from what was sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OEC.Data;

namespace OEC.API
{
    public class OECClient : IDisposable
    {
        private readonly ThreadingPolicy _policy;
        private readonly object _sync = new object();
        private Task _tail = Task.FromResult(0);
        internal Account Account;
        internal readonly HashSet<Contract> Quotes = new HashSet<Contract>(), Doms = new HashSet<Contract>();
        internal readonly List<Subscription> TickSubscriptions = new List<Subscription>();

        public OECClient(ThreadingPolicy policy) { _policy = policy; }

        public event Action OnLoginComplete;
        public event Action<FailReason> OnLoginFailed;
        public event Action<bool> OnDisconnected;
        public event Action<Exception> OnError;
        public event Action<Account, Currency> OnAccountSummaryChanged, OnBalanceChanged;
        public event Action<Account, Position> OnAvgPositionChanged;
        public event Action<SymbolLookupCriteria, ContractList> OnSymbolLookupReceived;
        public event Action<Contract, Price> OnPriceTick;
        public event Action<Subscription, Ticks> OnTicksReceived;
        public event Action<Contract> OnDOMChanged;
        public event Action<Order, OrderState> OnOrderStateChanged;
        public event Action<Order, Fill> OnOrderFilled;

        public string UUID { get; set; }
        public int EventBatchInterval { get; set; }
        public string PriceHost { get; set; }
        public bool RemoteHostingEnabled { get; set; }

        /// <summary>One route per exchange the server lists.</summary>
        public IReadOnlyDictionary<string, Route> Routes
        {
            get { lock (OECServer.Sync) return OECServer.Contracts.Select(c => c.Exchange.Name).Distinct().ToDictionary(n => n, n => new Route()); }
        }

        public IEnumerable<Order> Orders { get { lock (OECServer.Sync) return Account?.Orders.ToArray() ?? new Order[0]; } }

        public void SetLoggingConfig(LoggingConfiguration config) { Log.Level = config.Level; }

        public void Connect(string host, int port, string user, string password, bool secure)
        {
            Log.Debug("Connecting to {0}:{1} as {2}", host, port, user);

            lock (OECServer.Sync)
            {
                if (!OECServer.Users.TryGetValue(user ?? "", out var u) || u.Item1 != password)
                {
                    Fire(() => OnLoginFailed?.Invoke(FailReason.InvalidUserOrPassword));
                    return;
                }

                Account = u.Item2;
                OECServer.Clients.Add(this);
                Fire(() => OnLoginComplete?.Invoke());
                Fire(() => OnAccountSummaryChanged?.Invoke(Account, OECServer.Usd));

                foreach (var p in Account.Positions.Values)
                    Fire(() => OnAvgPositionChanged?.Invoke(Account, p));
            }
        }

        public void Disconnect()
        {
            Dispose();
            Fire(() => OnDisconnected?.Invoke(false));
        }

        public void Dispose()
        {
            lock (OECServer.Sync)
                OECServer.Clients.Remove(this);
        }

        public void SymbolLookup(SymbolLookupCriteria criteria)
        {
            var list = new ContractList();

            lock (OECServer.Sync)
                list.AddRange(OECServer.Contracts.Where(c => c.Symbol.StartsWith(criteria.SearchText ?? "", StringComparison.OrdinalIgnoreCase)));

            Fire(() => OnSymbolLookupReceived?.Invoke(criteria, list));
        }

        public Subscription SubscribeTicks(Contract contract, DateTime from)
        {
            var s = new Subscription { Contract = contract };
            lock (OECServer.Sync) TickSubscriptions.Add(s);
            return s;
        }

        public void CancelSubscription(Subscription s) { lock (OECServer.Sync) TickSubscriptions.Remove(s); }
        public void Subscribe(Contract contract) { lock (OECServer.Sync) Quotes.Add(contract); }
        public void Unsubscribe(Contract contract) { lock (OECServer.Sync) Quotes.Remove(contract); }
        public void SubscribeDOM(Contract contract) { lock (OECServer.Sync) Doms.Add(contract); }
        public void UnsubscribeDOM(Contract contract) { lock (OECServer.Sync) Doms.Remove(contract); }

        public NewOrderDraft CreateDraft() => new NewOrderDraft();

        public Order SendOrder(NewOrderDraft draft)
        {
            lock (OECServer.Sync)
            {
                var o = Accept(draft);
                Match(o);
                return o;
            }
        }

        /// <summary>Both legs work; a fill of one cancels the other.</summary>
        public void SendOCOOrders(NewOrderDraft draft1, NewOrderDraft draft2)
        {
            lock (OECServer.Sync)
            {
                var o1 = Accept(draft1);
                var o2 = Accept(draft2);
                o1.Linked = o2;
                o2.Linked = o1;
                Match(o1);
                Match(o2);
            }
        }

        public void CancelOrder(Order order)
        {
            lock (OECServer.Sync)
            {
                if (order.CurrentState != OrderState.Working && order.CurrentState != OrderState.PartialFilled)
                {
                    Fire(() => OnError?.Invoke(new InvalidOperationException("Order " + order.ID + " is not working.")));
                    return;
                }

                Cancel(order);
            }
        }

        private void Fire(Action a)
        {
            lock (_sync)
                _tail = _tail.ContinueWith(t => _policy.Post(() => a()));
        }

        private static IEnumerable<OECClient> Of(Account a) => OECServer.Clients.Where(c => c.Account == a).ToArray();

        private Order Accept(NewOrderDraft d)
        {
            var invalid = d.GetInvalidParts();

            if (invalid != OrderParts.None)
                throw new ArgumentException("Invalid order parts: " + invalid);

            var o = new Order
            {
                ID = ++OECServer.LastId, Account = d.Account, Contract = d.Contract, Comments = d.Comments, Timestamp = DateTime.Now,
                Quantity = d.Quantity, IsBuySide = d.Side == OrderSide.Buy, Type = d.Type, Price = d.Price, Price2 = d.Price2
            };

            Log.Debug("Order {0} {1} {2} {3} @ {4}/{5}", o.ID, d.Side, o.Quantity, o.Contract.Symbol, o.Price, o.Price2);
            d.Account.Orders.Add(o);
            SetState(o, OrderState.Sent, null);
            SetState(o, OrderState.Working, null);
            return o;
        }

        private static void SetState(Order o, OrderState state, string comments)
        {
            var old = o.CurrentState;
            o.States.Current = new OrderStateItem { State = state, Comments = comments };

            foreach (var c in Of(o.Account))
                c.Fire(() => c.OnOrderStateChanged?.Invoke(o, old));
        }

        private static void Cancel(Order o)
        {
            SetState(o, OrderState.CancelPending, null);
            SetState(o, OrderState.Completed, "Cancelled");
        }

        /// <summary>
        /// A working order trades against the best opposite quote: market at once, limit at its price or better,
        /// stops once the quote reaches the trigger. The fill is capped by the quoted volume.
        /// </summary>
        internal static void Match(Order o)
        {
            if (o.CurrentState != OrderState.Working && o.CurrentState != OrderState.PartialFilled)
                return;

            var q = o.Contract.CurrentPrice;
            var px = o.IsBuySide ? q.AskPrice : q.BidPrice;
            var vol = o.IsBuySide ? q.AskVol : q.BidVol;

            if (px <= 0)
                return;

            if ((o.Type == OrderType.Stop || o.Type == OrderType.StopLimit) && !o.Triggered)
            {
                if (o.IsBuySide ? px < o.Price : px > o.Price)
                    return;

                o.Triggered = true;
            }

            var limit = o.Type == OrderType.Limit ? o.Price : o.Type == OrderType.StopLimit ? o.Price2 : (double?)null;

            if (limit != null && (o.IsBuySide ? px > limit : px < limit))
                return;

            var left = o.Quantity - o.Fills.TotalQuantity;
            var fill = new Fill { ID = ++OECServer.LastId, Timestamp = DateTime.Now, Price = px, Quantity = vol > 0 ? Math.Min(vol, left) : left };

            o.Fills.Add(fill);
            SetState(o, fill.Quantity < left ? OrderState.PartialFilled : OrderState.Filled, null);

            var a = o.Account;
            var pos = a.Positions.TryGetValue(o.Contract, out var p) ? p : a.Positions[o.Contract] = new Position { Contract = o.Contract };
            var net = pos.Net;
            var signed = o.IsBuySide ? fill.Quantity : -fill.Quantity;
            var volume = net.Volume + signed;

            if (net.Volume != 0 && Math.Sign(net.Volume) != Math.Sign(signed))
            {
                var gain = (px - net.Price) * Math.Min(Math.Abs(net.Volume), fill.Quantity) * Math.Sign(net.Volume) * o.Contract.ContractSize;
                pos.NetGain += gain;
                a.TotalBalance.Cash += gain;
                a.TotalBalance.RealizedPnL += gain;
            }

            if (volume == 0)
                net.Price = 0;
            else if (Math.Sign(volume) != Math.Sign(net.Volume))
                net.Price = px;
            else if (Math.Abs(volume) > Math.Abs(net.Volume))
                net.Price = (net.Price * Math.Abs(net.Volume) + px * fill.Quantity) / Math.Abs(volume);

            net.Volume = volume;

            foreach (var c in Of(a))
            {
                c.Fire(() => c.OnOrderFilled?.Invoke(o, fill));
                c.Fire(() => c.OnAvgPositionChanged?.Invoke(a, pos));
                c.Fire(() => c.OnBalanceChanged?.Invoke(a, OECServer.Usd));
            }

            if (o.CurrentState == OrderState.Filled && o.Linked != null && o.Linked.CurrentState == OrderState.Working)
                Cancel(o.Linked);
        }

        internal static void RaisePrice(Contract c, Ticks ticks)
        {
            foreach (var client in OECServer.Clients.ToArray())
            {
                if (ticks == null && client.Quotes.Contains(c))
                    client.Fire(() => client.OnPriceTick?.Invoke(c, c.CurrentPrice));

                foreach (var s in client.TickSubscriptions.Where(s => s.Contract == c && ticks != null))
                    client.Fire(() => client.OnTicksReceived?.Invoke(s, ticks));
            }
        }

        internal static void RaiseDom(Contract c)
        {
            foreach (var client in OECServer.Clients.Where(x => x.Doms.Contains(c)).ToArray())
                client.Fire(() => client.OnDOMChanged?.Invoke(c));
        }
    }

    /// <summary>
    /// The in-process server behind every OECClient: users with their accounts, the listed contracts and their
    /// market data, which a test or a run publishes through the methods below.
    /// </summary>
    public static class OECServer
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<string, Tuple<string, Account>> Users = new Dictionary<string, Tuple<string, Account>>();
        internal static readonly List<Contract> Contracts = new List<Contract>();
        internal static readonly List<OECClient> Clients = new List<OECClient>();
        internal static readonly Currency Usd = new Currency();
        internal static int LastId;

        public static Account AddUser(string login, string password, double cash)
        {
            var a = new Account { Spec = login };
            a.TotalBalance.Cash = cash;
            lock (Sync) Users[login] = Tuple.Create(password, a);
            return a;
        }

        public static void AddContract(Contract contract) { lock (Sync) Contracts.Add(contract); }

        private static Contract Find(string symbol) => Contracts.First(c => c.Symbol == symbol);

        /// <summary>New best bid and ask: raised to quote subscribers, then working orders trade against it.</summary>
        public static void SetQuote(string symbol, double bid, int bidVol, double ask, int askVol)
        {
            lock (Sync)
            {
                var c = Find(symbol);
                var p = c.CurrentPrice;
                p.BidPrice = bid; p.BidVol = bidVol; p.AskPrice = ask; p.AskVol = askVol;
                p.LastDateTime = DateTime.Now;
                OECClient.RaisePrice(c, null);

                foreach (var o in Users.Values.SelectMany(u => u.Item2.Orders).Where(o => o.Contract == c).ToArray())
                    OECClient.Match(o);
            }
        }

        public static void AddTrade(string symbol, double price, int volume)
        {
            lock (Sync)
            {
                var c = Find(symbol);
                c.CurrentPrice.LastDateTime = DateTime.Now;
                OECClient.RaisePrice(c, new Ticks { PriceList = new[] { price }, TimestampList = new[] { DateTime.Now }, VolumeList = new[] { volume } });
            }
        }

        /// <summary>Replaces the contract's book (levels best first) and raises it to book subscribers.</summary>
        public static void SetDOM(string symbol, double[] bids, long[] bidSizes, double[] asks, long[] askSizes)
        {
            lock (Sync)
            {
                var c = Find(symbol);
                var d = c.DOM;
                d.BidLevels = bids; d.BidSizes = bidSizes; d.BidExchanges = bids.Select(b => c.Exchange.Name).ToArray();
                d.AskLevels = asks; d.AskSizes = askSizes; d.AskExchanges = asks.Select(b => c.Exchange.Name).ToArray();
                d.LastUpdate = DateTime.Now;
                OECClient.RaiseDom(c);
            }
        }
    }
}
