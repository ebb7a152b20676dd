// Stand-in for the CQG web API server: a TLS websocket server on 127.0.0.1 that decodes ClientMsg and answers from what it was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using ProtoBuf;
using WebAPI;

namespace CqgWebApiServer
{
    public sealed class CqgServer : IDisposable
    {
        private readonly string _user, _password;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Session> _sessions = new List<Session>();
        private readonly Dictionary<uint, ContractMetadata> _contracts = new Dictionary<uint, ContractMetadata>();
        private readonly List<Tuple<Account, double>> _accounts = new List<Tuple<Account, double>>();
        private readonly Dictionary<uint, double> _margins = new Dictionary<uint, double>();
        // Working limit orders of every session, and the open lots of each account and contract.
        private readonly List<Tuple<Session, OrderStatus>> _book = new List<Tuple<Session, OrderStatus>>();
        private readonly Dictionary<Tuple<int, uint>, List<OpenPosition>> _lots = new Dictionary<Tuple<int, uint>, List<OpenPosition>>();
        private readonly Dictionary<Tuple<int, uint>, bool> _shortLots = new Dictionary<Tuple<int, uint>, bool>();
        private readonly Dictionary<uint, double> _lastPrices = new Dictionary<uint, double>();
        private long _orderIds, _tradeIds;
        private int _lotIds;
        // Self-signed certificate for CN=127.0.0.1 (test only, password "x"), made with openssl.
        private const string Pfx = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIp8uF2u3c3fYCAggAgIIDaI5mcAmPEx6wOxpVGf60a7mwyMwUjoEZTlWGY8bo6rc774CTEj/BOocL0nHFsJ1oNRRgyj7334fRaKDXkVjjfwmnKxdPJcilN6TP5LK47R1ukIq24giPSMeTyFaGHceB3+Hc7v14E6RgaspThijsQKyydABbtSHqwhZbH7jmsAdS3p9fVGRzaJb8uAeDgZk3p5cHl1C/rYwXm480fthtEROhhczW4yMhAgx/RIZvVwH5vMYMtLlYhvL9MWekryKA8gG1ENjnhclXdWpD/GL26hpmmBw7RrtvRI0O8MXNVqiWxlOpBELZNVkioRHQPCI9qdKyVIsTXlvdmxUMQ4ZVQ9qOqZ4GiFORL+ovQqx4j9k0LzItoTXjp+JxJPKX2Q+2y/3cXxNu9koK3xShDFkuF9Zpok6gubfUK+mWyFz7k6LZWoHT1YJY7kpGPZ9s1lTjEq7OHhZ577GRz5/woFQc+mBF1lk4qICnay8AxEmh/YcufUQE7Br3SQoTznv5ZPgLSH3vqdvlduoCULPJ8pIOZevdg6/Pv07BIvgk6QKmsDR13Tmj6GKuccLGxXAywaS/5gIBBr4kr9jbF/FZ8Nv4UIHHrWUrG+saH3C+HQqsn27dj8o5DYqagfEl1MMQkbwALz9qra7obTqSK1VB7mlCsNWRLKiMLZUUF9pc0q1BmM2U+yEwavT1coXVOf60RaIBslj9ocVUb4YugtxbFoNnfFMcRvkLuJn2/kdrUxQpJvljdUfaD2/tl1UKJuTYEAF+J8Z6bXsmJUUXnheJS5N/WGSZvk4NlEoRksGQG5DJrw4fTFFKxnGxA3VIXdF7Xhu5vFZdeRsZFU9WyMU7mMGVsIC60FJRZ33r/97Oo/TP3kU/8Il/SeMdtyAHQE3az3SO5Tmi/qfzDdpRbhlj5iV7qbNOFGINCPSo4uPj5N8nhpHY5KkqIJtZJgu2xWWJIC8FKVRBq62TvNnqn/EKvGgbw411ZQuL3uzqxBfu+aC8rS9jCjej9CgsKWoHFl/89w/W0c60d2V1a5XDbt/pe9pi3X+9kR7SXSbiz43A9mTZISXVkRaLXyz0e6RQbsZvv8nOmBbgSSYrCkK0XQGyy4+eWoP+FeIB8uCqzJp2+AIMxBkQwkDzBlP9dyJsjaK3JnB5M22prQQF5w7mMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECLZPInaMaAfYAgIIAASCBMikCXTkpfMKGth+MPG1cnxQKGtzq4c3Fevd6ZzkNclrYg5XJizXa9GKg18gseAtQj72AZ64D9r0AQc5Xr8LkIuTAVxhbEj0NFkt9iKNSil9T0NrPY5xmcJY+9gAQg/JJsJx9Sg38gIe7OqIuZ8RSF4aLe3qEwX/aCoMnxwtyK6DqN2nxkxpzEwHeC9Qf8g3UCyE4Owd8X7KM0Zb9qb+UuPWy+wzjShT46wQSM3Fbs4cbMZpzyclWox31SfVZU6TwBclCDwXoItLCu8xFPqJ/zQjvInGjjZ0/d0RrINXMum5isSJyEqRF8q0DjnXPfmtOCrx27tKSR+0PuhVHai+yhBjyDMkmuh2lI5t2NNUqG1CojaoAUBvDfL/4iy0J84iR3wZMlZmXPUh8WIDDf+7XeqoxLTze9CBJKKca1PxMj2C3XXU1RHvtJSRWN+0DD50nwMZOSWue5RQAA1lLvUHp+v85545cinzsmrt6fCn+tR1P0MVNsbMckXuJarvn5qDWrHQa5I+lKeXpxz2q7EMwI4ziuJt0hToR2br9xBG6qyU+EqJIAbp4zQ2Unb/pRU0cuXogGnsOmC9X7ONb1WIupUmyIw9hCvVnFxhj06UuZrc75qloi5nTuKVXb60jXSYtxignWu2hpEZnt24i700r6Lh5kx3BBfOugjUke0QFbQk4x/b5LhWqxWMS0R1TKNShzNkvOtybYnpna715CVjAo4COpTRG7CdO7xh/oKHg3FqhsFvzQTfC7mTAxQY4avZ/4a3F3qanGPTKGqR39+B2sQyoSQ76Q4dyaEOszQ4LFB1ZV7578cgRyCIVAs2D2/9vzJrJnt2EdmSOiC7nP1iufiY0szFPm5PHVYFbA4tcarj9MFdA5eb9VQMM4e62v1U/GSOv8cuADndC1ckaykp6pmTXE+oKtgTCuwCZbo8Fk5Vy3xF3xn/T6LLqCVnJSOzbfsUbJzRcR7TjFw2316l1FuNhvpcjXjYAr0rICRrUEbi7L4Dx3beU2obOkhAWVO2UJ5gwmPn7PjMGWGxOqorBqZA9YcBMjgN67kn753ifdqmwPOxqqXk3h4WFUfUSNtSm7gPFOY0PKTG7fdL7DptydRs17A/3WbbvPx+xCS7WS1trMpNsXLAEJG7FhCEe8Yuebd0syoxm28ia/PcG7/qURAsqPI2Ny+Ri1jrvNrnvUX9D4DEumHK4kV/ALo7oVxI/64wHamn9BJ2LDzQ09E8cUk3uMk/3XaGdATfO3icrQ0p9S47T2FugmK00fGW2EBr27Zz6dHQUpItLEBIctoB58wh1IW6gYkP1cW6ecLRK/Chk4ctBOckFBmWwRRN4oNGiJ1xtE3JJvBId4OS28yT86b2bGToPIppC+dAS4W2RdAwMUvsb5SB1bzteMg4s/UH4goxYfXx/EnzooRvrRdu6dPutyhZJ1/BplH2xogsrkrWG50m6Cg+D/MAB+A9yHfu1HWlUPUpq9JX5nH0ntOp1h+NmV9VpmC1crq1Pmpr36jFYLDpw2wMVdyr45zC/3JiZfGivgVc5SeeI8rCeLmFIe7hMOq0hpqlbqDXHxBImg6V70Demfe/UQSLZbdNbNHmOvCCeo6KPgE50Ny7PkLHYK+B26/9G7MCgQAxJTAjBgkqhkiG9w0BCRUxFgQUjP/E1N9MeBZ9hU9QkRVfdE3vsXIwMTAhMAkGBSsOAwIaBQAEFFYyAf0d9Iseoqt5ZJFnu+OLXTEWBAgGwphHkmcf4AICCAA=";

        /// <summary>Accepts a logon only with this user name and password.</summary>
        public CqgServer(string user, string password)
        {
            _user = user;
            _password = password;
            Certificate = new X509Certificate2(Convert.FromBase64String(Pfx), "x", X509KeyStorageFlags.Exportable);
        }

        /// <summary>The self-signed certificate the server presents; a client must choose to trust it.</summary>
        public X509Certificate2 Certificate { get; }

        /// <summary>A client quiet for this long gets a ping; zero sends none.</summary>
        public TimeSpan PingInterval { get; set; }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void AddAccount(int id, string name, string brokerageAccountId, double balance)
        {
            lock (_accounts)
                _accounts.Add(Tuple.Create(new Account { account_id = id, name = name, brokerage_account_id = brokerageAccountId }, balance));
        }

        /// <summary>A contract; each open lot of it holds the initial margin given here.</summary>
        public void AddContract(uint id, string symbol, string title, string description, string currency, double tickSize, double tickValue, double priceScale, double margin = 0)
        {
            lock (_contracts)
            {
                _margins[id] = margin;
                _contracts[id] = new ContractMetadata
                {
                    contract_id = id, contract_symbol = symbol, title = title, description = description, currency = currency,
                    tick_size = tickSize, tick_value = tickValue, correct_price_scale = priceScale, display_price_scale = 2,
                    cfi_code = "FXXXXX", instrument_group_name = symbol, short_instrument_group_name = symbol, instrument_group_description = description
                };
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Sends quotes (Quote.Type number, price, volume) to every session subscribed to the contract.</summary>
        public void SendQuotes(uint contractId, params (int type, int price, ulong volume)[] quotes)
        {
            foreach (var s in Sessions().Where(x => x.Subscribed.Contains(contractId)))
            {
                var md = new RealTimeMarketData { contract_id = contractId };
                md.quote.AddRange(quotes.Select(q => new Quote { type = (uint)q.type, price = q.price, volume = q.volume, quote_utc_time = s.Now() }));
                var msg = new ServerMsg();
                msg.real_time_market_data.Add(md);
                s.Send(msg);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            foreach (var s in Sessions()) s.Close();
        }

        private Session[] Sessions() { lock (_sessions) return _sessions.ToArray(); }

        /// <summary>Nets a fill into the account's lots, oldest first; returns the lots it touched, closed ones with quantity 0. Under the _book lock.</summary>
        private List<OpenPosition> AddLot(int account, uint contract, long signedQty, double price)
        {
            var key = Tuple.Create(account, contract);
            List<OpenPosition> lots;
            if (!_lots.TryGetValue(key, out lots)) _lots[key] = lots = new List<OpenPosition>();
            var touched = new List<OpenPosition>();
            bool isShort;
            _shortLots.TryGetValue(key, out isShort);
            var sign = lots.Count == 0 ? 0 : isShort ? -1 : 1;
            while (signedQty != 0 && lots.Count > 0 && sign != Math.Sign(signedQty))
            {
                var lot = lots[0];
                var take = Math.Min(lot.qty, (uint)Math.Abs(signedQty));
                lot.qty -= take;
                signedQty += sign * take;
                touched.Add(lot);
                if (lot.qty == 0) lots.RemoveAt(0);
            }
            if (signedQty != 0)
            {
                var lot = new OpenPosition { id = ++_lotIds, qty = (uint)Math.Abs(signedQty), price = price };
                lots.Add(lot);
                touched.Add(lot);
                _shortLots[key] = signedQty < 0;
            }
            return touched;
        }

        private PositionStatus Position(int account, uint contract, IEnumerable<OpenPosition> lots, bool snapshot)
        {
            bool isShort;
            _shortLots.TryGetValue(Tuple.Create(account, contract), out isShort);
            var ps = new PositionStatus { account_id = account, contract_id = contract, is_short_open_position = isShort, is_snapshot = snapshot };
            ps.open_position.AddRange(lots.Select(l => new OpenPosition { id = l.id, qty = l.qty, price = l.price, trade_date = l.trade_date, statement_date = l.statement_date }));
            return ps;
        }

        /// <summary>The account's margin (initial margin per open lot) and open trade equity at each contract's last trade price. Under the _book lock.</summary>
        private CollateralStatus Collateral(int account)
        {
            double margin = 0, ote = 0;
            foreach (var e in _lots.Where(x => x.Key.Item1 == account))
            {
                ContractMetadata c;
                lock (_contracts) { c = _contracts[e.Key.Item2]; margin += _margins[e.Key.Item2] * e.Value.Sum(l => (double)l.qty); }
                var sign = _shortLots.TryGetValue(e.Key, out var isShort) && isShort ? -1 : 1;
                ote += e.Value.Sum(l => (_lastPrices[e.Key.Item2] - l.price) * sign * l.qty) * c.tick_value / c.tick_size;
            }
            return new CollateralStatus { account_id = account, currency = "USD", total_margin = margin, ote = ote };
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    var s = new Session(this, client);
                    lock (_sessions) _sessions.Add(s);
                    new Thread(s.Run) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        private sealed class Session
        {
            private readonly CqgServer _server;
            private readonly TcpClient _client;
            private readonly Dictionary<string, OrderStatus> _orders = new Dictionary<string, OrderStatus>();
            private Stream _stream;
            private DateTime _baseTime;
            private bool _logged;
            public readonly HashSet<uint> Subscribed = new HashSet<uint>();
            public readonly HashSet<uint> Scopes = new HashSet<uint>();

            public Session(CqgServer server, TcpClient client) { _server = server; _client = client; }

            public long Now() => (long)(DateTime.UtcNow - _baseTime).TotalMilliseconds;

            public void Close() { try { _client.Close(); } catch (Exception) { } }

            public void Run()
            {
                try
                {
                    var ssl = new SslStream(_client.GetStream());
                    ssl.AuthenticateAsServer(_server.Certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    _stream = ssl;
                    Handshake();
                    while (true)
                    {
                        // pings go out from this thread when the client is quiet for an interval
                        var us = (int)(_server.PingInterval.TotalMilliseconds * 1000);
                        if (us > 0 && !_client.Client.Poll(us, SelectMode.SelectRead))
                        {
                            Send(new ServerMsg { ping = new Ping { token = "p", ping_utc_time = Now() } });
                            continue;
                        }
                        int op;
                        var data = ReadFrame(out op);
                        if (op == 8) { Write(0x88, new byte[0]); break; }
                        if (op == 9) { Write(0x8A, data); continue; }
                        if (op != 2) continue;
                        ClientMsg msg;
                        using (var mem = new MemoryStream(data)) msg = Serializer.Deserialize<ClientMsg>(mem);
                        Handle(msg);
                    }
                }
                catch (Exception) { } // connection closed
                finally
                {
                    Close();
                    lock (_server._sessions) _server._sessions.Remove(this);
                }
            }

            private void Handshake()
            {
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    var b = _stream.ReadByte();
                    if (b < 0) throw new EndOfStreamException();
                    head.Append((char)b);
                }
                var key = head.ToString().Split('\n').Select(l => l.Trim())
                    .First(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Substring(18).Trim();
                string accept;
                using (var sha = SHA1.Create())
                    accept = Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var resp = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                lock (this) { _stream.Write(resp, 0, resp.Length); _stream.Flush(); }
            }

            private byte[] ReadExact(int n)
            {
                var buf = new byte[n];
                for (int read = 0, r; read < n; read += r)
                    if ((r = _stream.Read(buf, read, n - read)) <= 0) throw new EndOfStreamException();
                return buf;
            }

            // One message; continuation frames are joined to the first.
            private byte[] ReadFrame(out int op)
            {
                op = -1;
                var payload = new MemoryStream();
                while (true)
                {
                    var h = ReadExact(2);
                    if (op < 0) op = h[0] & 0x0F;
                    long len = h[1] & 0x7F;
                    if (len == 126) { var e = ReadExact(2); len = (e[0] << 8) | e[1]; }
                    else if (len == 127) { var e = ReadExact(8); len = 0; foreach (var x in e) len = (len << 8) | x; }
                    var mask = (h[1] & 0x80) != 0 ? ReadExact(4) : null;
                    var data = ReadExact((int)len);
                    if (mask != null) for (int i = 0; i < data.Length; i++) data[i] ^= mask[i % 4];
                    payload.Write(data, 0, data.Length);
                    if ((h[0] & 0x80) != 0) return payload.ToArray();
                }
            }

            private void Write(byte head, byte[] data)
            {
                var f = new MemoryStream();
                f.WriteByte(head);
                if (data.Length < 126) f.WriteByte((byte)data.Length);
                else if (data.Length < 65536) { f.WriteByte(126); f.WriteByte((byte)(data.Length >> 8)); f.WriteByte((byte)data.Length); }
                else { f.WriteByte(127); for (int i = 7; i >= 0; i--) f.WriteByte((byte)((long)data.Length >> (8 * i))); }
                f.Write(data, 0, data.Length);
                lock (this) { _stream.Write(f.ToArray(), 0, (int)f.Length); _stream.Flush(); }
            }

            public void Send(ServerMsg msg)
            {
                using (var mem = new MemoryStream())
                {
                    Serializer.Serialize(mem, msg);
                    if (mem.Length == 0) return; // nothing to answer
                    try { Write(0x82, mem.ToArray()); } catch (Exception) { Close(); }
                }
            }

            private void Handle(ClientMsg m)
            {
                var r = new ServerMsg();
                if (m.logon != null)
                {
                    var ok = m.logon.user_name == _server._user && m.logon.password == _server._password;
                    _baseTime = DateTime.UtcNow;
                    _logged = ok;
                    r.logon_result = new LogonResult
                    {
                        result_code = (uint)(ok ? LogonResult.ResultCode.SUCCESS : LogonResult.ResultCode.FAILURE),
                        base_time = _baseTime.ToString("yyyyMMdd-HH:mm:ss.ffff"),
                        protocol_version_major = m.logon.protocol_version_major,
                        protocol_version_minor = m.logon.protocol_version_minor,
                        text_message = ok ? "Logged on" : "Invalid user name or password"
                    };
                }
                if (m.obtain_demo_credentials != null) // the sign-up service is not reachable from here: it refuses
                    r.obtain_demo_credentials_result = new ObtainDemoCredentialsResult { result_code = (uint)ObtainDemoCredentialsResult.ResultCode.FAILURE, text_message = "Demo sign-up is not available" };
                if (_logged)
                {
                    if (m.logoff != null)
                    {
                        _logged = false;
                        r.logged_off = new LoggedOff { logoff_reason = (uint)LoggedOff.LogoffReason.BY_REQUEST };
                    }
                    foreach (var q in m.information_request) r.information_report.Add(Information(q));
                    foreach (var t in m.trade_subscription)
                    {
                        r.trade_subscription_status.Add(new TradeSubscriptionStatus { id = t.id, status_code = (uint)TradeSubscriptionStatus.StatusCode.SUCCESS });
                        lock (Scopes) foreach (var scope in t.subscription_scope) if (t.subscribe) Scopes.Add(scope); else Scopes.Remove(scope);
                        if (t.subscribe)
                        {
                            lock (_server._book)
                            {
                                if (t.subscription_scope.Contains((uint)TradeSubscription.SubscriptionScope.POSITIONS))
                                    r.position_status.AddRange(_server._lots.Select(x => _server.Position(x.Key.Item1, x.Key.Item2, x.Value, true)));
                                if (t.subscription_scope.Contains((uint)TradeSubscription.SubscriptionScope.COLLATERAL))
                                    lock (_server._accounts) r.collateral_status.AddRange(_server._accounts.Select(a => _server.Collateral(a.Item1.account_id)));
                            }
                            var c = new TradeSnapshotCompletion { subscription_id = t.id };
                            c.subscription_scope.AddRange(t.subscription_scope);
                            r.trade_snapshot_completion.Add(c);
                        }
                    }
                    foreach (var s in m.market_data_subscription) r.market_data_subscription_status.Add(Subscribe(s));
                    foreach (var o in m.order_request) lock (_server._book) OrderRequest(o, r); // one book for every session
                }
                Send(r);
            }

            private InformationReport Information(InformationRequest q)
            {
                var rep = new InformationReport { id = q.id, status_code = (uint)InformationReport.StatusCode.SUCCESS, is_report_complete = true };
                if (q.accounts_request != null)
                {
                    var ss = new SalesSeries { number = "1", name = "Stand-in" };
                    lock (_server._accounts) ss.account.AddRange(_server._accounts.Select(a => a.Item1));
                    var b = new Brokerage { id = 1, name = "Stand-in" };
                    b.sales_series.Add(ss);
                    rep.accounts_report = new AccountsReport();
                    rep.accounts_report.brokerage.Add(b);
                }
                else if (q.last_statement_balances_request != null)
                {
                    rep.last_statement_balances_report = new LastStatementBalancesReport();
                    lock (_server._accounts)
                        rep.last_statement_balances_report.balance.AddRange(_server._accounts.Select(a => new Balance
                        { id = a.Item1.account_id, account_id = a.Item1.account_id, currency = "USD", balance = a.Item2, total_value = a.Item2, cash_excess = a.Item2 }));
                }
                else if (q.symbol_resolution_request != null)
                {
                    ContractMetadata c;
                    lock (_server._contracts) c = _server._contracts.Values.FirstOrDefault(x => x.contract_symbol == q.symbol_resolution_request.symbol);
                    if (c == null) { rep.status_code = (uint)InformationReport.StatusCode.NOT_FOUND; rep.text_message = "Unknown symbol"; }
                    else rep.symbol_resolution_report = new SymbolResolutionReport { contract_metadata = c };
                }
                else { rep.status_code = (uint)InformationReport.StatusCode.FAILURE; rep.text_message = "Not supported"; }
                return rep;
            }

            private MarketDataSubscriptionStatus Subscribe(MarketDataSubscription s)
            {
                bool known;
                lock (_server._contracts) known = _server._contracts.ContainsKey(s.contract_id);
                if (!known)
                    return new MarketDataSubscriptionStatus { contract_id = s.contract_id, level = s.level, status_code = (uint)MarketDataSubscriptionStatus.StatusCode.INVALID_PARAMS, text_message = "Unknown contract" };
                lock (Subscribed) { if (s.level == 0) Subscribed.Remove(s.contract_id); else Subscribed.Add(s.contract_id); }
                return new MarketDataSubscriptionStatus { contract_id = s.contract_id, level = s.level, status_code = (uint)MarketDataSubscriptionStatus.StatusCode.SUCCESS };
            }

            private void OrderRequest(OrderRequest q, ServerMsg r)
            {
                var news = q.new_order != null ? new[] { q.new_order.order }
                    : q.new_compound_order != null ? q.new_compound_order.compound_order.compound_order_entry.Select(e => e.order).Where(o => o != null).ToArray() : new Order[0];
                foreach (var o in news)
                {
                    ContractMetadata c;
                    lock (_server._contracts) c = _server._contracts.TryGetValue(o.contract_id, out c) ? c : null;
                    if (c == null) { r.order_request_reject.Add(new OrderRequestReject { request_id = q.request_id, reject_code = 1, text_message = "Unknown contract" }); continue; }
                    var st = new OrderStatus { order = o, order_id = Interlocked.Increment(ref _server._orderIds).ToString(), remaining_qty = o.qty };
                    st.contract_metadata.Add(c);
                    _orders[st.order_id] = st;
                    r.order_status.Add(Status(st, OrderStatus.Status.WORKING, TransactionStatus.Status.ACK_PLACE, o.cl_order_id, null));
                    Match(st, r);
                }
                var id = q.cancel_order?.order_id ?? q.modify_order?.order_id;
                if (id == null) return;
                OrderStatus os;
                if (!_orders.TryGetValue(id, out os) || os.status != (uint)OrderStatus.Status.WORKING)
                {
                    r.order_request_reject.Add(new OrderRequestReject { request_id = q.request_id, reject_code = 2, text_message = "Order is not working" });
                    return;
                }
                if (q.cancel_order != null)
                {
                    os.order.cl_order_id = q.cancel_order.cl_order_id;
                    r.order_status.Add(Status(os, OrderStatus.Status.CANCELLED, TransactionStatus.Status.ACK_CANCEL, q.cancel_order.cl_order_id, q.cancel_order.orig_cl_order_id));
                    return;
                }
                var m = q.modify_order;
                os.order.cl_order_id = m.cl_order_id;
                if (m.qty != 0) os.order.qty = os.remaining_qty = m.qty;
                os.order.limit_price = m.limit_price;
                os.order.stop_price = m.stop_price;
                if (m.duration != 0) os.order.duration = m.duration;
                os.order.good_thru_date = m.good_thru_date;
                r.order_status.Add(Status(os, OrderStatus.Status.WORKING, TransactionStatus.Status.ACK_MODIFY, m.cl_order_id, m.orig_cl_order_id));
                Match(os, r);
            }

            /// <summary>
            /// Fills a market or limit order against the working limit orders of the other side it crosses, best price
            /// first, at the resting order's price; what is left of a limit order rests. Each owner gets its order's
            /// status, and sessions trading on the accounts get their positions and collateral.
            /// </summary>
            private void Match(OrderStatus st, ServerMsg r)
            {
                var o = st.order;
                var buy = o.side == (uint)Order.Side.BUY;
                var updates = new List<Tuple<Session, ServerMsg>>();
                lock (_server._book)
                {
                    _server._book.RemoveAll(x => x.Item2.status != (uint)OrderStatus.Status.WORKING || x.Item2 == st);
                    if (o.order_type != (uint)Order.OrderType.MKT && o.order_type != (uint)Order.OrderType.LMT) return;
                    var crossing = _server._book.Where(x => x.Item2.order.contract_id == o.contract_id && x.Item2.order.side != o.side
                            && (o.order_type == (uint)Order.OrderType.MKT || (buy ? o.limit_price >= x.Item2.order.limit_price : o.limit_price <= x.Item2.order.limit_price)))
                        .OrderBy(x => buy ? x.Item2.order.limit_price : -x.Item2.order.limit_price).ToList();
                    foreach (var rest in crossing.TakeWhile(x => st.remaining_qty > 0))
                    {
                        var qty = Math.Min(st.remaining_qty, rest.Item2.remaining_qty);
                        var price = rest.Item2.order.limit_price;
                        double realPrice;
                        lock (_server._contracts) realPrice = price * _server._contracts[o.contract_id].correct_price_scale;
                        _server._lastPrices[o.contract_id] = realPrice;
                        foreach (var side in new[] { Tuple.Create(this, st), rest })
                        {
                            var owner = side.Item1;
                            var fill = owner.Status(side.Item2, side.Item2.remaining_qty == qty ? OrderStatus.Status.FILLED : OrderStatus.Status.WORKING, TransactionStatus.Status.FILL, side.Item2.order.cl_order_id, null);
                            fill.remaining_qty -= qty;
                            var t = fill.transaction_status.Last();
                            t.fill_qty = qty;
                            t.fill_price = price;
                            t.trade.Add(new Trade { trade_id = Interlocked.Increment(ref _server._tradeIds).ToString(), contract_id = o.contract_id, trade_utc_time = t.trans_utc_time, price = price, side = side.Item2.order.side, qty = qty });
                            if (fill != st) updates.Add(Tuple.Create(owner, new ServerMsg { order_status = { fill } }));
                            var lots = _server.AddLot(side.Item2.order.account_id, o.contract_id, side.Item2.order.side == (uint)Order.Side.BUY ? qty : -(long)qty, realPrice);
                            foreach (var s in _server.Sessions())
                            {
                                var m = new ServerMsg();
                                lock (s.Scopes)
                                {
                                    if (s.Scopes.Contains((uint)TradeSubscription.SubscriptionScope.POSITIONS))
                                        m.position_status.Add(_server.Position(side.Item2.order.account_id, o.contract_id, lots, false));
                                    if (s.Scopes.Contains((uint)TradeSubscription.SubscriptionScope.COLLATERAL))
                                        m.collateral_status.Add(_server.Collateral(side.Item2.order.account_id));
                                }
                                updates.Add(Tuple.Create(s, m));
                            }
                        }
                    }
                    if (st.remaining_qty > 0 && o.order_type == (uint)Order.OrderType.LMT) _server._book.Add(Tuple.Create(this, st));
                }
                // this session's own updates follow its order's status in the answer
                foreach (var u in updates)
                    if (u.Item1 == this) { r.order_status.AddRange(u.Item2.order_status); r.position_status.AddRange(u.Item2.position_status); r.collateral_status.AddRange(u.Item2.collateral_status); }
                    else u.Item1.Send(u.Item2);
            }

            private OrderStatus Status(OrderStatus os, OrderStatus.Status status, TransactionStatus.Status trans, string clId, string origClId)
            {
                os.status = (uint)status;
                os.status_utc_time = Now();
                if (status == OrderStatus.Status.CANCELLED) os.remaining_qty = 0;
                var t = new TransactionStatus { status = (uint)trans, trans_id = (ulong)os.transaction_status.Count + 1, trans_utc_time = os.status_utc_time, cl_order_id = clId };
                if (origClId != null) t.orig_cl_order_id = origClId;
                os.transaction_status.Add(t);
                return os;
            }
        }
    }
}
