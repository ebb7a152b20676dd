// Stand-in for the SBE terminal server (not available): answers a connector on 127.0.0.1 with the part's own codecs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBVENO.SbeConnector.Base;
using OBVENO.SbeConnector.Messages;

namespace SbeServerStandIn
{
    /// <summary>
    /// Frames are a MessageHeader and a body of TotalLength bytes. Logon checks the users added;
    /// securities, books and accounts are what the caller added; orders live while the server runs.
    /// A security's book is its added levels plus the resting limit orders held; subscribers get it
    /// with the best bid and offer, and each client the positions its fills make.
    /// </summary>
    public sealed class SbeServer : IDisposable
    {
        public sealed class Sec
        {
            public long Id; public string Code, Exchange; public SecurityStatus Type; public double Step = 0.25, Multiplier = 50;
            public readonly List<Tuple<MDEntryType, double, int>> Book = new List<Tuple<MDEntryType, double, int>>();
        }

        private sealed class Ord { public Stream Client; public long ExtId, OrderId, SecurityId; public int AccountId, Qty; public Side Side; public OrdType Type; public double Price; }

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        private readonly List<Sec> _securities = new List<Sec>();
        private readonly Dictionary<long, Ord> _orders = new Dictionary<long, Ord>();
        private readonly List<Stream> _clients = new List<Stream>();
        private readonly Dictionary<Stream, HashSet<long>> _subscriptions = new Dictionary<Stream, HashSet<long>>();
        private readonly Dictionary<Tuple<int, long>, Tuple<int, double>> _positions = new Dictionary<Tuple<int, long>, Tuple<int, double>>();
        private long _nextOrderId = 1000, _nextTradeId = 5000;

        public int AccountId = 7;
        public string AccountName = "SIM-1";
        public double Balance = 100000;

        /// <summary>Every message the server received, by template id, in order.</summary>
        public readonly List<int> Received = new List<int>();

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void AddUser(string login, string password) => _users[login] = password;

        public Sec AddSecurity(long id, string code, string exchange, SecurityStatus type = SecurityStatus.Active)
        {
            var s = new Sec { Id = id, Code = code, Exchange = exchange, Type = type };
            _securities.Add(s);
            return s;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(c => c.Dispose());
        }

        /// <summary>Sends a trade print to every client subscribed to the security.</summary>
        public void PublishTrade(long securityId, double price, int volume)
        {
            List<Stream> to;
            lock (_clients)
                to = _clients.Where(c => _subscriptions[c].Contains(securityId)).ToList();
            foreach (var c in to)
                Send(c, MarketDataIncrementalRefreshSingle.BlockLength, MarketDataIncrementalRefreshSingle.TemplateId, 0, b =>
                {
                    var m = new MarketDataIncrementalRefreshSingle();
                    m.WrapForEncode(b, MessageHeader.Length);
                    m.TransactTime = (ulong)DateTime.Now.Ticks;
                    m.EntryType = MDEntryType.TRADE;
                    m.SecurityId = securityId;
                    m.Price = price;
                    m.Volume = volume;
                    m.TradeId = Interlocked.Increment(ref _nextTradeId);
                    return m.Size;
                });
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var stream = new NetworkStream(_listener.AcceptSocket(), true);
                    lock (_clients)
                    {
                        _clients.Add(stream);
                        _subscriptions[stream] = new HashSet<long>();
                    }
                    new Thread(() => ReadLoop(stream)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        private void ReadLoop(Stream s)
        {
            var header = new MessageHeader();
            try
            {
                while (true)
                {
                    var head = ReadExactly(s, MessageHeader.Length);
                    header.Wrap(new DirectBuffer(head), 0, 0);
                    var frame = new byte[MessageHeader.Length + header.TotalLength];
                    Array.Copy(head, frame, head.Length);
                    Array.Copy(ReadExactly(s, header.TotalLength), 0, frame, MessageHeader.Length, header.TotalLength);
                    lock (Received)
                        Received.Add(header.TemplateId);
                    if (!Handle(s, new DirectBuffer(frame), header.TemplateId, header.BlockLength))
                        break;
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (_clients)
                _clients.Remove(s);
            s.Dispose();
        }

        /// <summary>Answers one message; false closes the connection.</summary>
        private bool Handle(Stream s, DirectBuffer b, int templateId, int block)
        {
            const int o = MessageHeader.Length;
            switch (templateId)
            {
                case Logon.TemplateId:
                {
                    var m = new Logon();
                    m.WrapForDecode(b, o, block, 3);
                    var login = Text(m.GetLogin, Logon.LoginLength);
                    var password = Text(m.GetPassword, Logon.PasswordLength);
                    if (!_users.TryGetValue(login, out var p) || p != password)
                    {
                        SendLogout(s, "Invalid login or password");
                        return false;
                    }
                    Send(s, Logon.BlockLength, Logon.TemplateId, 0, x =>
                    {
                        var r = new Logon();
                        r.WrapForEncode(x, o);
                        r.HeartBtInt = m.HeartBtInt;
                        return r.Size;
                    });
                    return true;
                }
                case Logout.TemplateId:
                    SendLogout(s, string.Empty);
                    return false;
                case Heartbeat.TemplateId:
                {
                    var m = new Heartbeat();
                    m.WrapForDecode(b, o, block, 3);
                    var id = m.RequestId;
                    Send(s, Heartbeat.BlockLength, Heartbeat.TemplateId, 0, x =>
                    {
                        var r = new Heartbeat();
                        r.WrapForEncode(x, o);
                        r.RequestId = id;
                        return r.Size;
                    });
                    return true;
                }
                case AccountsRequest.TemplateId:
                {
                    var m = new AccountsRequest();
                    m.WrapForDecode(b, o, block, 3);
                    var id = m.RequestId;
                    Send(s, AccountsReport.BlockLength, AccountsReport.TemplateId, 3 + 55, x =>
                    {
                        var r = new AccountsReport();
                        r.WrapForEncode(x, o);
                        r.RequestId = id;
                        var e = r.EntriesCount(1).Next();
                        e.Id = AccountId;
                        var name = new byte[AccountsReport.EntriesGroup.AccountLength];
                        Encoding.UTF8.GetBytes(AccountName, 0, AccountName.Length, name, 0);
                        e.SetAccount(name, 0);
                        e.Currency = CurrencyType.USD;
                        return r.Size;
                    });
                    Send(s, AccountReport.BlockLength, AccountReport.TemplateId, 3 + 9, x =>
                    {
                        var r = new AccountReport();
                        r.WrapForEncode(x, o);
                        r.AccountId = AccountId;
                        var e = r.EntriesCount(1).Next();
                        e.Type = AccountValueType.Balance;
                        e.Value = Balance;
                        return r.Size;
                    });
                    return true;
                }
                case SecurityListRequest.TemplateId:
                {
                    var m = new SecurityListRequest();
                    m.WrapForDecode(b, o, block, 3);
                    var id = m.RequestId;
                    var code = Text(m.GetCode, SecurityListRequest.CodeLength);
                    var exchange = Text(m.GetExchange, SecurityListRequest.ExchangeLength);
                    var securityId = m.SecurityId;
                    var found = _securities.Where(x => securityId != 0 ? x.Id == securityId
                        : x.Code.StartsWith(code, StringComparison.OrdinalIgnoreCase) && (exchange.Length == 0 || x.Exchange == exchange)).ToList();
                    if (found.Count == 0)
                    {
                        Send(s, SecurityListReject.BlockLength, SecurityListReject.TemplateId, 0, x =>
                        {
                            var r = new SecurityListReject();
                            r.WrapForEncode(x, o);
                            r.RequestId = id;
                            r.SetText(Bytes("Unknown security", SecurityListReject.TextLength), 0);
                            return r.Size;
                        });
                        return true;
                    }
                    Send(s, SecurityList.BlockLength, SecurityList.TemplateId, 3 + 182 * found.Count, x =>
                    {
                        var r = new SecurityList();
                        r.WrapForEncode(x, o);
                        r.RequestId = id;
                        var g = r.NoRelatedSymCount(found.Count);
                        foreach (var sec in found)
                        {
                            var e = g.Next();
                            e.SecurityId = sec.Id;
                            e.SetCode(Bytes(sec.Code, SecurityList.NoRelatedSymGroup.CodeLength), 0);
                            e.SetExchange(Bytes(sec.Exchange, SecurityList.NoRelatedSymGroup.ExchangeLength), 0);
                            e.Type = sec.Type;
                            e.MinPriceIncrement = sec.Step;
                            e.ContractMultiplier = sec.Multiplier;
                            e.FirstTrade = DateTime.Today.Ticks;
                            e.LastTrade = DateTime.Today.AddMonths(3).Ticks;
                            e.MaxTradePrice = 1000000;
                            e.SetCurrency(Bytes("USD", SecurityList.NoRelatedSymGroup.CurrencyLength), 0);
                        }
                        return r.Size;
                    });
                    return true;
                }
                case MarketDataRequest.TemplateId:
                {
                    var m = new MarketDataRequest();
                    m.WrapForDecode(b, o, block, 3);
                    var id = m.RequestId;
                    var sec = _securities.FirstOrDefault(x => x.Id == m.SecurityId);
                    if (sec == null)
                    {
                        Send(s, MarketDataRequestReject.BlockLength, MarketDataRequestReject.TemplateId, 0, x =>
                        {
                            var r = new MarketDataRequestReject();
                            r.WrapForEncode(x, o);
                            r.RequestId = id;
                            r.Reason = MDReqRejReason.UNKNOWN_SYMBOL;
                            r.SetText(Bytes("Unknown security", MarketDataRequestReject.TextLength), 0);
                            return r.Size;
                        });
                        return true;
                    }
                    lock (_clients)
                    {
                        if (m.IsSubscribe == BooleanType.TRUE)
                            _subscriptions[s].Add(sec.Id);
                        else
                            _subscriptions[s].Remove(sec.Id);
                    }
                    if (m.IsSubscribe != BooleanType.TRUE)
                        return true;
                    var book = Levels(sec);
                    Send(s, MarketDataSnapshotFullRefresh.BlockLength, MarketDataSnapshotFullRefresh.TemplateId, 3 + 15 * book.Count, x =>
                    {
                        var r = new MarketDataSnapshotFullRefresh();
                        r.WrapForEncode(x, o);
                        r.TransactTime = (ulong)DateTime.Now.Ticks;
                        r.SecurityId = sec.Id;
                        var g = r.EntriesCount(book.Count);
                        foreach (var level in book)
                        {
                            var e = g.Next();
                            e.EntryType = level.Item1;
                            e.Price = level.Item2;
                            e.Volume = level.Item3;
                        }
                        return r.Size;
                    });
                    SendBest(s, sec, book);
                    return true;
                }
                case NewOrder.TemplateId:
                case OrderCancelReplaceRequest.TemplateId:
                {
                    var m = templateId == NewOrder.TemplateId ? new NewOrder() : new OrderCancelReplaceRequest();
                    m.WrapForDecode(b, o, block, 3);
                    var ord = new Ord { Client = s, ExtId = m.ExtId, SecurityId = m.SecurityId, AccountId = m.AccountId, Qty = m.OrderQty, Side = m.Side, Type = m.OrdType, Price = m.Price };
                    string error = null;
                    if (m is OrderCancelReplaceRequest r)
                    {
                        lock (_orders)
                            if (_orders.TryGetValue(r.OldExtId, out var old))
                            {
                                _orders.Remove(r.OldExtId);
                                SendRefresh(s, old, OrdState.Done, 0, 0);
                                BookChanged(old);
                            }
                            else
                                error = "Unknown order";
                    }
                    if (error == null && ord.Side != Side.BUY && ord.Side != Side.SELL)
                        error = "Invalid side";
                    else if (error == null && (ord.Type < OrdType.MARKET_ORDER || ord.Type > OrdType.STOP_LIMIT_ORDER))
                        error = "Invalid order type";
                    else if (error == null && _securities.All(x => x.Id != ord.SecurityId))
                        error = "Unknown security";
                    else if (error == null && (ord.AccountId != AccountId || ord.Qty <= 0))
                        error = "Invalid account or quantity";
                    if (error != null)
                    {
                        SendReject(s, ord.ExtId, error);
                        return true;
                    }
                    ord.OrderId = Interlocked.Increment(ref _nextOrderId);
                    lock (_orders)
                        _orders[ord.ExtId] = ord;
                    SendReport(s, ord, OrdState.Active, m.TimeInForce);
                    if (ord.Type == OrdType.MARKET_ORDER)
                        Fill(ord);
                    else
                        BookChanged(ord);
                    return true;
                }
                case OrderCancelRequest.TemplateId:
                {
                    var m = new OrderCancelRequest();
                    m.WrapForDecode(b, o, block, 3);
                    Ord ord;
                    lock (_orders)
                        if (_orders.TryGetValue(m.ExtId, out ord))
                            _orders.Remove(m.ExtId);
                    if (ord == null)
                        SendReject(s, m.ExtId, "Unknown order");
                    else
                    {
                        SendRefresh(s, ord, OrdState.Done, 0, 0);
                        BookChanged(ord);
                    }
                    return true;
                }
                default: // OrdersRequest and others: nothing to report
                    return true;
            }
        }

        /// <summary>Executes a market order in full at the opposite best (its own price when that side is empty).</summary>
        private void Fill(Ord ord)
        {
            var s = ord.Client;
            lock (_orders)
                _orders.Remove(ord.ExtId);
            var sec = _securities.First(x => x.Id == ord.SecurityId);
            var best = Best(Levels(sec), ord.Side == Side.BUY ? MDEntryType.OFFER : MDEntryType.BID);
            var price = best?.Item2 ?? ord.Price;
            SendRefresh(s, ord, OrdState.Done, price, ord.Qty);
            Send(s, TradeReport.BlockLength, TradeReport.TemplateId, 1, x =>
            {
                var r = new TradeReport();
                r.WrapForEncode(x, MessageHeader.Length);
                r.Time = (ulong)DateTime.Now.Ticks;
                r.ExtId = ord.ExtId;
                r.TradeId = Interlocked.Increment(ref _nextTradeId);
                r.Side = ord.Side;
                r.Price = price;
                r.Volume = ord.Qty;
                r.SetComment(new byte[0], 0, 0);
                return r.Size;
            });
            BookChanged(ord);
            SendPosition(ord, price);
        }

        /// <summary>The added levels and the resting limit orders, summed per side and price.</summary>
        private List<Tuple<MDEntryType, double, int>> Levels(Sec sec)
        {
            List<Tuple<MDEntryType, double, int>> resting;
            lock (_orders)
                resting = _orders.Values.Where(x => x.SecurityId == sec.Id && x.Type == OrdType.LIMIT_ORDER)
                    .Select(x => Tuple.Create(x.Side == Side.BUY ? MDEntryType.BID : MDEntryType.OFFER, x.Price, x.Qty)).ToList();
            return sec.Book.Concat(resting).GroupBy(l => Tuple.Create(l.Item1, l.Item2))
                .Select(g => Tuple.Create(g.Key.Item1, g.Key.Item2, g.Sum(l => l.Item3))).ToList();
        }

        private static Tuple<MDEntryType, double, int> Best(List<Tuple<MDEntryType, double, int>> book, MDEntryType side)
        {
            var levels = book.Where(l => l.Item1 == side).OrderBy(l => side == MDEntryType.BID ? -l.Item2 : l.Item2);
            return levels.FirstOrDefault();
        }

        /// <summary>After a limit order came or went: its level's new volume, then the best bid and offer, to subscribers.</summary>
        private void BookChanged(Ord ord)
        {
            if (ord.Type != OrdType.LIMIT_ORDER)
                return;
            var sec = _securities.First(x => x.Id == ord.SecurityId);
            var book = Levels(sec);
            var type = ord.Side == Side.BUY ? MDEntryType.BID : MDEntryType.OFFER;
            var volume = book.Where(l => l.Item1 == type && l.Item2 == ord.Price).Sum(l => l.Item3);
            List<Stream> to;
            lock (_clients)
                to = _clients.Where(c => _subscriptions[c].Contains(sec.Id)).ToList();
            foreach (var c in to)
            {
                Send(c, MarketDataIncrementalRefresh.BlockLength, MarketDataIncrementalRefresh.TemplateId, 3 + 15, x =>
                {
                    var r = new MarketDataIncrementalRefresh();
                    r.WrapForEncode(x, MessageHeader.Length);
                    r.TransactTime = (ulong)DateTime.Now.Ticks;
                    r.SecurityId = sec.Id;
                    var e = r.EntriesCount(1).Next();
                    e.EntryType = type;
                    e.Price = ord.Price;
                    e.Volume = volume;
                    e.UpdateAction = volume == 0 ? MDUpdateAction.Delete : MDUpdateAction.Change;
                    return r.Size;
                });
                SendBest(c, sec, book);
            }
        }

        private static void SendBest(Stream s, Sec sec, List<Tuple<MDEntryType, double, int>> book)
        {
            foreach (var level in new[] { Best(book, MDEntryType.BID), Best(book, MDEntryType.OFFER) }.Where(l => l != null))
                Send(s, MarketDataIncrementalRefreshSingle.BlockLength, MarketDataIncrementalRefreshSingle.TemplateId, 0, x =>
                {
                    var m = new MarketDataIncrementalRefreshSingle();
                    m.WrapForEncode(x, MessageHeader.Length);
                    m.TransactTime = (ulong)DateTime.Now.Ticks;
                    m.EntryType = level.Item1;
                    m.SecurityId = sec.Id;
                    m.Price = level.Item2;
                    m.Volume = level.Item3;
                    return m.Size;
                });
        }

        /// <summary>The account's position in the security after a fill: signed volume and average price.</summary>
        private void SendPosition(Ord ord, double price)
        {
            var key = Tuple.Create(ord.AccountId, ord.SecurityId);
            var signed = ord.Side == Side.BUY ? ord.Qty : -ord.Qty;
            Tuple<int, double> pos;
            lock (_positions)
            {
                var old = _positions.TryGetValue(key, out var x) ? x : Tuple.Create(0, 0d);
                var volume = old.Item1 + signed;
                var avg = volume == 0 ? 0 : Math.Sign(volume) != Math.Sign(old.Item1) ? price
                    : Math.Abs(volume) > Math.Abs(old.Item1) ? (old.Item2 * Math.Abs(old.Item1) + price * ord.Qty) / Math.Abs(volume) : old.Item2;
                _positions[key] = pos = Tuple.Create(volume, avg);
            }
            Send(ord.Client, PositionReport.BlockLength, PositionReport.TemplateId, 3 + 9 * 2, x =>
            {
                var r = new PositionReport();
                r.WrapForEncode(x, MessageHeader.Length);
                r.AccountId = ord.AccountId;
                r.SecurityId = ord.SecurityId;
                var g = r.EntriesCount(2);
                var e = g.Next();
                e.Type = PositionValueType.Volume;
                e.Value = pos.Item1;
                e = g.Next();
                e.Type = PositionValueType.AvgPrice;
                e.Value = pos.Item2;
                return r.Size;
            });
        }

        private static void SendReport(Stream s, Ord ord, OrdState state, TimeInForce tif) =>
            Send(s, OrderReport.BlockLength, OrderReport.TemplateId, 2, x =>
            {
                var r = new OrderReport();
                r.WrapForEncode(x, MessageHeader.Length);
                r.AccountId = ord.AccountId;
                r.SecurityId = ord.SecurityId;
                r.Time = (ulong)DateTime.Now.Ticks;
                r.ExtId = ord.ExtId;
                r.OrderId = ord.OrderId;
                r.Side = ord.Side;
                r.OrdType = ord.Type;
                r.Price = ord.Price;
                r.OrderQty = ord.Qty;
                r.LeavesQty = ord.Qty;
                r.TimeInForce = tif;
                r.State = state;
                r.SetOCOGroup(new byte[0], 0, 0);
                r.SetComment(new byte[0], 0, 0);
                return r.Size;
            });

        private static void SendRefresh(Stream s, Ord ord, OrdState state, double tradePrice, int filled) =>
            Send(s, OrderRefresh.BlockLength, OrderRefresh.TemplateId, 0, x =>
            {
                var r = new OrderRefresh();
                r.WrapForEncode(x, MessageHeader.Length);
                r.ExtId = ord.ExtId;
                r.OrderId = ord.OrderId;
                r.OrdType = ord.Type;
                r.LeavesQty = ord.Qty - filled;
                r.Balance = ord.Qty - filled;
                r.FilledQuantity = filled;
                r.TradePrice = tradePrice;
                r.State = state;
                return r.Size;
            });

        private static void SendReject(Stream s, long extId, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            Send(s, OrderReject.BlockLength, OrderReject.TemplateId, 1 + bytes.Length, x =>
            {
                var r = new OrderReject();
                r.WrapForEncode(x, MessageHeader.Length);
                r.ExtId = extId;
                r.SetText(bytes, 0, bytes.Length);
                return r.Size;
            });
        }

        private static void SendLogout(Stream s, string text) =>
            Send(s, Logout.BlockLength, Logout.TemplateId, 0, x =>
            {
                var r = new Logout();
                r.WrapForEncode(x, MessageHeader.Length);
                r.SetText(Bytes(text, Logout.TextLength), 0);
                return r.Size;
            });

        /// <summary>Encodes a body of the block plus extra bytes after the header and writes the frame.</summary>
        private static void Send(Stream s, ushort block, ushort templateId, int extra, Func<DirectBuffer, int> body)
        {
            var b = new DirectBuffer(MessageHeader.Length + block + extra);
            var size = body(b);
            var h = new MessageHeader();
            h.Wrap(b, 0, 0);
            h.BlockLength = block;
            h.TemplateId = templateId;
            h.SchemaId = 1;
            h.Version = 3;
            h.TotalLength = (ushort)size;
            lock (s)
                s.Write(b.Buffer, 0, MessageHeader.Length + size);
        }

        private static byte[] Bytes(string text, int length)
        {
            var bytes = new byte[length];
            Encoding.UTF8.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        private static string Text(Func<byte[], int, int> get, int length)
        {
            var bytes = new byte[length];
            var n = get(bytes, 0);
            var end = Array.IndexOf(bytes, (byte)0, 0, n);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? n : end);
        }

        private static byte[] ReadExactly(Stream s, int count)
        {
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = s.Read(data, read, count - read)) == 0)
                    throw new IOException("closed");
            return data;
        }
    }
}
