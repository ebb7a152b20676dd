using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.FixServer;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Turns the QUIK rows handed to the Lua callbacks (the table at stack index 1) into FIX traffic.
/// </summary>
internal partial class Server
{
    private const int LUA_TTABLE = 5;

    private static int _transId;

    static Server()
    {
        Server._sync = new object();
        Server._commentDelimiter = "/";
        Server._tplusLimit = 2;
        Server._positionInfos = new Dictionary<Tuple<string, string>, Dictionary<int, Position>>();
        Server._subscriptions = new Dictionary<string, HashSet<string>>();
        Server._orderInfos = new Dictionary<long, OrderInfo>();
        Server._tradeAccounts = new Dictionary<string, string>();
        Server._classCodes = new Dictionary<string, string>();
        Server._firmClassCodes = new Dictionary<Tuple<string, string>, string>();
        Server._fixServer = new FixServer();
        Server._fixServer.Login += OnLogin;
        Server._fixServer.Logout += OnLogout;
        Server._fixServer.MarketDataRequest += OnMarketDataRequest;
        Server._fixServer.RequestForPositions += OnRequestForPositions;
        Server._fixServer.SecurityListRequest += OnSecurityListRequest;
        Server._fixServer.OrderRegisterRequest += OnOrderRegisterRequest;
        Server._fixServer.OrderCancelRequest += OnOrderCancelRequest;
    }

    /// <summary>
    /// Reads the module settings; a missing one keeps its default (FIX on 0.0.0.0:3099, comment
    /// delimiter "/", T+2 limits, logs off; a log setting is on when it is 1).
    /// </summary>
    internal static void Configure(Func<string, string> setting)
    {
        Server._fixServer.Address = setting("FixAddress") ?? Server._fixServer.Address;
        Server._fixServer.Port = int.Parse(setting("FixPort") ?? Server._fixServer.Port.ToString(), CultureInfo.InvariantCulture);
        Server._commentDelimiter = setting("CommentDelimiter") ?? "/";
        Server._tplusLimit = int.Parse(setting("TPlusLimit") ?? "2", CultureInfo.InvariantCulture);
        Server._logTransactions = setting("LogTransactions") == "1";
        Server._logMarketData = setting("LogMarketData") == "1";
        Server._logFix = setting("LogFix") == "1";
        Server._fixServer.LoggingLevel = Server._logFix ? LoggingLevel.Debug : LoggingLevel.Info;
    }

    private static void OnMarketDataRequest(MarketDataReq req)
    {
        lock (Server._sync)
        {
            HashSet<string> codes;
            if (!Server._subscriptions.TryGetValue(req.Filter.Exchange, out codes))
            {
                Server._subscriptions.Add(req.Filter.Exchange, codes = new HashSet<string>());
            }
            codes.Add(req.Filter.Code);
            Server.SetClassCode(req.Filter.Code, req.Filter.Exchange);
        }
    }

    /// <summary>
    /// Sends the held positions of the T+ limit chosen in the settings whose class is known.
    /// </summary>
    private static void OnRequestForPositions(PositionsReq req)
    {
        lock (Server._sync)
        {
            foreach (Dictionary<int, Position> positions in Server._positionInfos.Values)
            {
                Position position;
                if (positions.TryGetValue(Server._tplusLimit, out position) && !position.SecurityId.EndsWith("@", StringComparison.Ordinal))
                {
                    Server._fixServer.Send(req.Client, position);
                }
            }
        }
    }

    /// <summary>
    /// Records the class of a code and sends the positions held while it was unknown; once the class
    /// is known, positions are read with it, so a repeat (every order callback) has nothing to send.
    /// </summary>
    private static void SetClassCode(string code, string cls)
    {
        string known;
        if (Server._classCodes.TryGetValue(code, out known) && known == cls)
        {
            return;
        }
        Server._classCodes[code] = cls;
        foreach (KeyValuePair<Tuple<string, string>, Dictionary<int, Position>> pair in Server._positionInfos)
        {
            foreach (KeyValuePair<int, Position> kind in pair.Value)
            {
                if (pair.Key.Item2 == code && kind.Value.SecurityId == code + "@")
                {
                    kind.Value.SecurityId = code + "@" + cls;
                    if (kind.Key == Server._tplusLimit)
                    {
                        Server.SendPosition(kind.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Answers from getSecurityInfo in the filter's class, or in each class of getClassesList when
    /// the filter names none; a code QUIK doesn't know gives an empty list. Futures (SPBFUT) tick
    /// cost is their STEPPRICE, other tick cost is the price step of a lot.
    /// </summary>
    private unsafe static void OnSecurityListRequest(SecurityListReq req)
    {
        lock (Server._sync)
        {
            lua_State* ls = Server._luaState;
            List<Security> securities = new List<Security>();
            string[] classes = { req.Filter.Exchange };
            if (string.IsNullOrEmpty(req.Filter.Exchange) && ls != null && Server.CallQuik(ls, "getClassesList"))
            {
                classes = (Server.PopString(ls) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            foreach (string cls in classes)
            {
                if (ls == null || !Server.CallQuik(ls, "getSecurityInfo", cls, req.Filter.Code))
                {
                    continue;
                }
                if (Module1.lua_type(ls, -1) == LUA_TTABLE)
                {
                    decimal step = Server.Num(ls, -1, "min_price_step"), lot = Server.Num(ls, -1, "lot_size");
                    Module1.lua_getfield(ls, -1, "name");
                    string name = Server.PopString(ls);
                    securities.Add(new Security
                    {
                        Code = req.Filter.Code,
                        Exchange = cls,
                        Instrument = name,
                        Type = cls == "SPBFUT" ? SecType.Future : (cls == "CETS" ? SecType.Forex : SecType.Stock),
                        TickSize = step,
                        TickCost = cls == "SPBFUT" ? Server.GetParam(cls, req.Filter.Code, "STEPPRICE") : step * lot,
                    });
                }
                Module1.lua_settop(ls, -2);
            }
            Server._fixServer.Send(req.Client, req.Id, securities);
        }
    }

    /// <summary>
    /// NEW_ORDER, or NEW_STOP_ORDER for stop types, on the trade account of the portfolio's client
    /// code, with the external id after the comment delimiter in CLIENT_CODE (QUIK hands it back
    /// in brokerref); QUIK answers through OnTransReply and OnOrder.
    /// </summary>
    private static void OnOrderRegisterRequest(OrderRegisterReq req)
    {
        Order order = req.Order;
        string[] sec = order.SecurityId.Split('@');
        bool stop = order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit;
        string account;
        lock (Server._sync)
        {
            if (!Server._tradeAccounts.TryGetValue(order.AccountID, out account))
            {
                account = order.AccountID;
            }
        }
        string error = Server.SendTransaction("ACTION", stop ? "NEW_STOP_ORDER" : "NEW_ORDER", "CLASSCODE", sec[1], "SECCODE", sec[0],
            "ACCOUNT", account, "CLIENT_CODE", order.AccountID + Server._commentDelimiter + order.UserExtId.ToString(CultureInfo.InvariantCulture),
            "OPERATION", order.Direction == OrderDirections.Sell ? "S" : "B", "TYPE", order.Type == OrderTypes.Market ? "M" : "L",
            "PRICE", order.Price.ToString(CultureInfo.InvariantCulture), "QUANTITY", order.QuantityToFill.ToString(CultureInfo.InvariantCulture),
            "STOPPRICE", stop ? order.TriggerPrice.ToString(CultureInfo.InvariantCulture) : null);
        if (!string.IsNullOrEmpty(error))
        {
            Server._fixServer.Send(req.Client, order, error);
        }
    }

    /// <summary>
    /// KILL_ORDER, or KILL_STOP_ORDER for stop types, by the order number; a refusal is logged.
    /// </summary>
    private static void OnOrderCancelRequest(OrderCancelReq req)
    {
        Order order = req.Order;
        string[] sec = order.SecurityId.Split('@');
        bool stop = order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit;
        string error = Server.SendTransaction("ACTION", stop ? "KILL_STOP_ORDER" : "KILL_ORDER", "CLASSCODE", sec[1], "SECCODE", sec[0],
            stop ? "STOP_ORDER_KEY" : "ORDER_KEY", order.Id);
        if (!string.IsNullOrEmpty(error))
        {
            Logger.LogWarn("Cancel order {0} error: {1}", new object[] { order.Id, error });
        }
    }

    /// <summary>
    /// Calls sendTransaction with a table of the name/value pairs (a null value is left out) and a
    /// new TRANS_ID; returns QUIK's answer, empty when the transaction is taken.
    /// </summary>
    private unsafe static string SendTransaction(params string[] fields)
    {
        lock (Server._sync)
        {
            lua_State* ls = Server._luaState;
            if (ls == null)
            {
                return "QUIK is not ready.";
            }
            Module1.lua_getglobal(ls, "sendTransaction");
            Module1.lua_createtable(ls, 0, fields.Length / 2 + 1);
            Module1.lua_pushstring(ls, (++Server._transId).ToString(CultureInfo.InvariantCulture));
            Module1.lua_setfield(ls, -2, "TRANS_ID");
            for (int i = 0; i < fields.Length; i += 2)
            {
                if (fields[i + 1] != null)
                {
                    Module1.lua_pushstring(ls, fields[i + 1]);
                    Module1.lua_setfield(ls, -2, fields[i]);
                }
            }
            if (Server._logTransactions)
            {
                Logger.LogDebug("sendTransaction: {0}", new object[] { string.Join(" ", fields) });
            }
            if (Module1.lua_pcallk(ls, 1, 1, 0, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                Server.LogLuaStack();
            }
            return Server.PopString(ls);
        }
    }

    private unsafe static string PopString(lua_State* ls)
    {
        sbyte* ptr = Module1.lua_tolstring(ls, -1, null);
        string value = ptr == null ? null : new string(ptr);
        Module1.lua_settop(ls, -2);
        return value;
    }

    private unsafe static void ProcessQuotes(sbyte* classCode, sbyte* secCode)
    {
        string cls = new string(classCode), sec = new string(secCode);
        if (Server._client == null || Server._luaState == null || !Server.IsSubscribed(cls, sec))
        {
            return;
        }
        lua_State* ls = Server._luaState;
        int top = Module1.lua_gettop(ls);
        if (!Server.CallQuik(ls, "getQuoteLevel2", cls, sec))
        {
            return;
        }
        Security security = new Security { Code = sec, Exchange = cls };
        List<MarketDepth> depths = new List<MarketDepth>();
        Server.ReadQuotes(ls, "bid", MarketDataType.Bid, security, depths);
        Server.ReadQuotes(ls, "offer", MarketDataType.Ask, security, depths);
        Module1.lua_settop(ls, top);
        if (Server._logMarketData)
        {
            Logger.LogDebug("OnQuote: {0} {1} {2}", new object[] { cls, sec, depths.Count });
        }
        Server._fixServer.Send(Server._client, security, depths);
    }

    private unsafe static void ReadQuotes(lua_State* ls, string side, MarketDataType type, Security security, List<MarketDepth> depths)
    {
        int count = (int)Server.Num(ls, -1, side + "_count");
        if (Module1.lua_getfield(ls, -1, side) == LUA_TTABLE)
        {
            for (int i = 1; i <= count; i++)
            {
                Module1.lua_geti(ls, -1, i);
                depths.Add(new MarketDepth { Security = security, Type = type, Price = Server.Num(ls, -1, "price"), Volume = (int)Server.Num(ls, -1, "quantity"), Time = DateTime.Now });
                Module1.lua_settop(ls, -2);
            }
        }
        Module1.lua_settop(ls, -2);
    }

    private unsafe static void ProcessSecurityChange(sbyte* classCode, sbyte* secCode)
    {
        string cls = new string(classCode), sec = new string(secCode);
        if (Server._client == null || Server._luaState == null || !Server.IsSubscribed(cls, sec))
        {
            return;
        }
        Security security = new Security
        {
            Code = sec,
            Exchange = cls,
            BestBidPrice = Server.GetParam(cls, sec, "BID"),
            BestBidVolume = (int)Server.GetParam(cls, sec, "BIDDEPTH"),
            BestAskPrice = Server.GetParam(cls, sec, "OFFER"),
            BestAskVolume = (int)Server.GetParam(cls, sec, "OFFERDEPTH"),
            MaxPrice = Server.GetParam(cls, sec, "PRICEMAX"),
            MinPrice = Server.GetParam(cls, sec, "PRICEMIN"),
            OpenInterest = (int)Server.GetParam(cls, sec, "NUMCONTRACTS"),
        };
        if (Server._logMarketData)
        {
            Logger.LogDebug("OnParam: {0}", new object[] { security });
        }
        Server._fixServer.Send(Server._client, security);
    }

    /// <summary>
    /// getParamEx(class, sec, name).param_value, or 0 when the call fails.
    /// </summary>
    private unsafe static decimal GetParam(string cls, string sec, string name)
    {
        lua_State* ls = Server._luaState;
        if (ls == null || !Server.CallQuik(ls, "getParamEx", cls, sec, name))
        {
            return 0m;
        }
        decimal value = Server.Num(ls, -1, "param_value");
        Module1.lua_settop(ls, -2);
        return value;
    }

    /// <summary>
    /// Calls a QUIK function with string arguments, leaving its one result on the stack; on an
    /// error it logs the error, pops it and returns false.
    /// </summary>
    private unsafe static bool CallQuik(lua_State* ls, string function, params string[] args)
    {
        Module1.lua_getglobal(ls, function);
        foreach (string arg in args)
        {
            Module1.lua_pushstring(ls, arg);
        }
        if (Module1.lua_pcallk(ls, args.Length, 1, 0, IntPtr.Zero, IntPtr.Zero) != 0)
        {
            Server.LogLuaStack();
            Module1.lua_settop(ls, -2);
            return false;
        }
        return true;
    }

    public unsafe static void ProcessTrade(lua_State* ls)
    {
        lock (Server._sync)
        {
            string cls = Server.Str(ls, "class_code"), sec = Server.Str(ls, "sec_code");
            if (Server._client == null || !Server.IsSubscribed(cls, sec))
            {
                return;
            }
            int flags = (int)Server.Num(ls, 1, "flags");
            Trade trade = new Trade
            {
                Id = (long)Server.Num(ls, 1, "trade_num"),
                Security = new Security { Code = sec, Exchange = cls },
                Price = Server.Num(ls, 1, "price"),
                Volume = (int)Server.Num(ls, 1, "qty"),
                Time = Server.Time(ls, "datetime"),
                OrderDirection = (flags & 1) != 0 ? TradeDirection.Sell : ((flags & 2) != 0 ? TradeDirection.Buy : TradeDirection.Unknown),
            };
            if (Server._logMarketData)
            {
                Logger.LogDebug("OnTrade: {0}", new object[] { trade });
            }
            Server._fixServer.Send(Server._client, trade);
        }
    }

    public unsafe static void ProcessOrder(lua_State* ls)
    {
        lock (Server._sync)
        {
            Order order = Server.ReadOrder(ls, false);
            long orderId = long.Parse(order.Id, CultureInfo.InvariantCulture);
            Server.SetClassCode(order.SecurityId.Split('@')[0], order.SecurityId.Split('@')[1]);
            Server._firmClassCodes[Tuple.Create(Server.Str(ls, "firmid"), order.AccountID)] = order.SecurityId.Split('@')[1];
            // The order goes out before any trades its external id releases.
            if (Server._client != null)
            {
                Server._fixServer.Send(Server._client, order);
            }
            if (order.UserExtId != 0L)
            {
                Server.TryAddExtId(orderId, order.UserExtId);
            }
        }
    }

    public unsafe static void ProcessStopOrder(lua_State* ls)
    {
        lock (Server._sync)
        {
            Order order = Server.ReadOrder(ls, true);
            if (Server._client != null)
            {
                Server._fixServer.Send(Server._client, order);
            }
        }
    }

    /// <summary>
    /// QUIK order flags: 1 active, 4 sell, 8 limit (else market); not active is done, filled or
    /// cancelled by its balance. The external id is the number after the comment delimiter in brokerref.
    /// </summary>
    private unsafe static Order ReadOrder(lua_State* ls, bool stop)
    {
        int flags = (int)Server.Num(ls, 1, "flags");
        Order order = new Order
        {
            Id = ((long)Server.Num(ls, 1, "order_num")).ToString(CultureInfo.InvariantCulture),
            AccountID = Server.Str(ls, "account"),
            SecurityId = Server.Str(ls, "sec_code") + "@" + Server.Str(ls, "class_code"),
            UserExtId = Server.ParseExtId(Server.Str(ls, "brokerref")),
            Direction = (flags & 4) != 0 ? OrderDirections.Sell : OrderDirections.Buy,
            Type = stop ? OrderTypes.StopLimit : ((flags & 8) != 0 ? OrderTypes.Limit : OrderTypes.Market),
            Price = Server.Num(ls, 1, "price"),
            TriggerPrice = stop ? Server.Num(ls, 1, "condition_price") : 0m,
            QuantityToFill = (int)Server.Num(ls, 1, "qty"),
            Unfilled = (int)Server.Num(ls, 1, "balance"),
            State = (flags & 1) != 0 ? OrderStates.Active : OrderStates.Done,
            Time = Server.Time(ls, stop ? "order_date_time" : "datetime"),
        };
        if (Server._logTransactions)
        {
            Logger.LogDebug("Order: {0} extId {1}", new object[] { order, order.UserExtId });
        }
        return order;
    }

    private static long ParseExtId(string brokerref)
    {
        string text = brokerref ?? "";
        int i = text.LastIndexOf(Server._commentDelimiter, StringComparison.Ordinal);
        long extId;
        long.TryParse(i < 0 ? text : text.Substring(i + Server._commentDelimiter.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out extId);
        return extId;
    }

    /// <summary>
    /// Status 3 is done and gives the order's external id; 2 and 4 up (but 15, accepted) are refusals.
    /// </summary>
    public unsafe static void ProcessTransReply(lua_State* ls)
    {
        lock (Server._sync)
        {
            int status = (int)Server.Num(ls, 1, "status");
            long orderId = (long)Server.Num(ls, 1, "order_num");
            long extId = Server.ParseExtId(Server.Str(ls, "brokerref"));
            string message = Server.Str(ls, "result_msg");
            if (Server._logTransactions)
            {
                Logger.LogDebug("OnTransReply: {0} {1} {2} {3}", new object[] { status, orderId, extId, message });
            }
            if (status == 3 && orderId != 0L && extId != 0L)
            {
                Server.TryAddExtId(orderId, extId);
            }
            else if ((status == 2 || (status > 3 && status != 15)) && Server._client != null)
            {
                Order order = new Order { UserExtId = extId, AccountID = Server.Str(ls, "account"), SecurityId = Server.Str(ls, "sec_code") + "@" + Server.Str(ls, "class_code"), State = OrderStates.Failed };
                Server._fixServer.Send(Server._client, order, message);
            }
        }
    }

    public unsafe static void ProcessMyTrade(lua_State* ls)
    {
        lock (Server._sync)
        {
            long orderId = (long)Server.Num(ls, 1, "order_num");
            MyTrade trade = new MyTrade
            {
                Id = ((long)Server.Num(ls, 1, "trade_num")).ToString(CultureInfo.InvariantCulture),
                OrderId = orderId.ToString(CultureInfo.InvariantCulture),
                AccountID = Server.Str(ls, "account"),
                SecurityId = Server.Str(ls, "sec_code") + "@" + Server.Str(ls, "class_code"),
                Price = Server.Num(ls, 1, "price"),
                Volume = (int)Server.Num(ls, 1, "qty"),
                Time = Server.Time(ls, "datetime"),
                OrderDirection = ((int)Server.Num(ls, 1, "flags") & 4) != 0 ? OrderDirections.Sell : OrderDirections.Buy,
                Comment = Server.Str(ls, "brokerref"),
            };
            if (Server.TrySetOrder(orderId, trade) && Server._client != null)
            {
                Server._fixServer.Send(Server._client, trade);
            }
        }
    }

    public unsafe static void ProcessEquityPortfolio(lua_State* ls)
    {
        lock (Server._sync)
        {
            if (Server._client == null || (int)Server.Num(ls, 1, "limit_kind") != Server._tplusLimit)
            {
                return;
            }
            string account;
            Server._tradeAccounts.TryGetValue(Server.Str(ls, "client_code"), out account);
            // The classes the client's trade account was seen in; 005 shows the portfolio for
            // securities of these classes.
            Portfolio portfolio = new Portfolio
            {
                AccountID = Server.Str(ls, "client_code"),
                DepoName = Server.TryGetClassCodes(Server.Str(ls, "firmid"), account) ?? Server.Str(ls, "tag"),
                Balance = Server.Num(ls, 1, "currentbal"),
                BalancePower = Server.Num(ls, 1, "currentlimit"),
                BlockedMargin = Server.Num(ls, 1, "locked"),
                Leverage = Server.Num(ls, 1, "leverage"),
            };
            Server._fixServer.Send(Server._client, portfolio);
        }
    }

    public unsafe static void ProcessDerivativePortfolio(lua_State* ls)
    {
        lock (Server._sync)
        {
            if (Server._client == null)
            {
                return;
            }
            Portfolio portfolio = new Portfolio
            {
                AccountID = Server.Str(ls, "trdaccid"),
                Balance = Server.Num(ls, 1, "cbplimit"),
                BlockedMargin = Server.Num(ls, 1, "cbplused"),
                BalancePower = Server.Num(ls, 1, "cbplplanned"),
                OpenPnL = Server.Num(ls, 1, "varmargin"),
                ClosedPnL = Server.Num(ls, 1, "accruedint"),
            };
            Server._fixServer.Send(Server._client, portfolio);
        }
    }

    /// <summary>
    /// Depo limits come once per limit kind; each is held under the client code, the chosen T+
    /// kind is sent. The row also gives the client's trade account.
    /// </summary>
    public unsafe static void ProcessEquityPosition(lua_State* ls)
    {
        lock (Server._sync)
        {
            Server._tradeAccounts[Server.Str(ls, "client_code")] = Server.Str(ls, "trdaccid");
            Server.HoldPosition(Server.ReadPosition(ls, "client_code", "currentbal", "openbal", "awg_position_price"), (int)Server.Num(ls, 1, "limit_kind"));
        }
    }

    /// <summary>
    /// Futures holdings are held as the chosen T+ kind, so one that comes before the logon or
    /// before its class is known goes out later.
    /// </summary>
    public unsafe static void ProcessDerivativePosition(lua_State* ls)
    {
        lock (Server._sync)
        {
            Position position = Server.ReadPosition(ls, "trdaccid", "totalnet", "startnet", "avrposnprice");
            position.UnrealizedPnL = Server.Num(ls, 1, "varmargin");
            Server.HoldPosition(position, Server._tplusLimit);
        }
    }

    /// <summary>
    /// Holds a position under its account and code; the chosen T+ kind is sent now when its class
    /// is known and a client is logged on, else by SetClassCode or the positions request.
    /// </summary>
    private static void HoldPosition(Position position, int kind)
    {
        Tuple<string, string> key = Tuple.Create(position.AccountID, position.SecurityId.Split('@')[0]);
        Dictionary<int, Position> positions;
        if (!Server._positionInfos.TryGetValue(key, out positions))
        {
            Server._positionInfos.Add(key, positions = new Dictionary<int, Position>());
        }
        positions[kind] = position;
        if (kind == Server._tplusLimit)
        {
            Server.SendPosition(position);
        }
    }

    private static void SendPosition(Position position)
    {
        if (Server._client != null && !position.SecurityId.EndsWith("@", StringComparison.Ordinal))
        {
            Server._fixServer.Send(Server._client, position);
        }
    }

    /// <summary>
    /// The class code of a limit row comes from the orders or subscriptions seen for its code
    /// ("SBER@" until one is seen); a known class is recorded for the row's firm and trade account.
    /// </summary>
    private unsafe static Position ReadPosition(lua_State* ls, string account, string volume, string openVolume, string price)
    {
        string sec = Server.Str(ls, "sec_code"), cls;
        if (Server._classCodes.TryGetValue(sec, out cls))
        {
            Server._firmClassCodes[Tuple.Create(Server.Str(ls, "firmid"), Server.Str(ls, "trdaccid"))] = cls;
        }
        return new Position
        {
            AccountID = Server.Str(ls, account),
            SecurityId = sec + "@" + cls,
            Volume = (int)Server.Num(ls, 1, volume),
            OpenVolume = (int)Server.Num(ls, 1, openVolume),
            AveragePrice = Server.Num(ls, 1, price),
        };
    }

    private unsafe static string Str(lua_State* ls, string field)
    {
        Module1.lua_getfield(ls, 1, field);
        sbyte* ptr = Module1.lua_tolstring(ls, -1, null);
        string value = ptr == null ? null : new string(ptr);
        Module1.lua_settop(ls, -2);
        return value;
    }

    private unsafe static decimal Num(lua_State* ls, int idx, string field)
    {
        Module1.lua_getfield(ls, idx, field);
        double value = Module1.lua_tonumberx(ls, -1, null);
        Module1.lua_settop(ls, -2);
        return (decimal)value;
    }

    /// <summary>
    /// A QUIK datetime table (year, month, day, hour, min, sec, ms); now when the row has none.
    /// </summary>
    private unsafe static DateTime Time(lua_State* ls, string field)
    {
        DateTime time = DateTime.Now;
        if (Module1.lua_getfield(ls, 1, field) == LUA_TTABLE)
        {
            time = new DateTime((int)Server.Num(ls, -1, "year"), (int)Server.Num(ls, -1, "month"), (int)Server.Num(ls, -1, "day"),
                (int)Server.Num(ls, -1, "hour"), (int)Server.Num(ls, -1, "min"), (int)Server.Num(ls, -1, "sec"), (int)Server.Num(ls, -1, "ms"));
        }
        Module1.lua_settop(ls, -2);
        return time;
    }
}
