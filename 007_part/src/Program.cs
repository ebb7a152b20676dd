/*
 * Bridges a Lua host to a FIX server. Lua-called entry points take a shared lock and pass their
 * string arguments on. Static dictionaries track subscriptions, accounts and per-order state for a
 * single logged-on client. Trades for an order whose external id is not yet known are held in an
 * OrderInfo and sent once that id arrives. Process keeps the Lua call running until the FIX server
 * reaches Stopped, and logout of the current client clears its subscriptions, orders and accounts.
 */
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.FixServer;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Per-order record holding the external id, which is 0 while unknown, and the trades waiting until
/// that id is set.
/// </summary>
internal class OrderInfo
{
    private Order _order;

    private long _extId;

    private List<MyTrade> _trades;

    public OrderInfo(long extId)
    {
        _extId = extId;
    }

    public void SetExtId(long extId)
    {
        _extId = extId;
    }

    public long GetExtId()
    {
        return _extId;
    }

    public void AddTrade(MyTrade trade)
    {
        if (_trades == null)
        {
            _trades = new List<MyTrade>();
        }
        _trades.Add(trade);
    }

    /// <summary>
    /// Hands over the held list and resets it to null, so each held trade is returned once; returns
    /// null when nothing was added since the last call.
    /// </summary>
    public List<MyTrade> GetTrades()
    {
        List<MyTrade> trades = _trades;
        _trades = null;
        return trades;
    }
}

internal partial class Server
{
    /// <summary>
    /// Lua state saved by Process and later read by LogLuaStack.
    /// </summary>
    private static unsafe lua_State* _luaState;

    /// <summary>
    /// Lock taken by the Lua entry points around their work.
    /// </summary>
    private static object _sync;

    private static FixServer _fixServer;

    /// <summary>
    /// The client accepted by OnLogin; null when none is logged on.
    /// </summary>
    private static ClientId _client;

    private static bool _started;

    private static string _commentDelimiter;

    private static bool _logTransactions;

    private static bool _logMarketData;

    private static bool _logFix;

    private static int _tplusLimit;

    private static Dictionary<Tuple<string, string>, Dictionary<int, Position>> _positionInfos;

    /// <summary>
    /// Subscribed security codes grouped by class code; read by IsSubscribed.
    /// </summary>
    private static Dictionary<string, HashSet<string>> _subscriptions;

    /// <summary>
    /// Keyed by order id; cleared when the current client logs out.
    /// </summary>
    private static Dictionary<long, OrderInfo> _orderInfos;

    private static Dictionary<string, string> _tradeAccounts;

    private static Dictionary<string, string> _classCodes;

    /// <summary>
    /// Class code strings keyed by (firm id, trading account id).
    /// </summary>
    private static Dictionary<Tuple<string, string>, string> _firmClassCodes;

    private unsafe static bool IsSubscribed(string secClass, string secCode)
    {
        HashSet<string> hashSet = null;
        bool result;
        if (!Server._subscriptions.TryGetValue(secClass, out hashSet))
        {
            result = false;
        }
        else
        {
            result = hashSet.Contains(secCode);
        }
        return result;
    }

    /// <summary>
    /// An exact (firm, account) match returns its string. Otherwise the strings of every entry with
    /// the same firm are concatenated in dictionary order. A failed TryGetValue sets text to null,
    /// so with no entry for the firm the result is null rather than empty.
    /// </summary>
    private static string TryGetClassCodes(string firmid, string trdaccid)
    {
        string text = "";
        if (!Server._firmClassCodes.TryGetValue(new Tuple<string, string>(firmid, trdaccid), out text))
        {
            foreach (KeyValuePair<Tuple<string, string>, string> current in Server._firmClassCodes)
            {
                if (current.Key.Item1 == firmid)
                {
                    text += current.Value;
                }
            }
        }
        if (Server._logTransactions)
        {
            Logger.LogDebug("TryGetClassCodes: {0}", new object[]
            {
                text
            });
        }
        return text;
    }

    /// <summary>
    /// Records the external id for an order. If the order already has trades waiting, each gets an
    /// Order with this id and is sent to the current client. An order not seen before gets a new
    /// OrderInfo with no trades. Example: a trade for order 5 arrives first and is held by
    /// TrySetOrder; TryAddExtId(5, 77) then sends it with Id "5" and UserExtId 77.
    /// </summary>
    private static void TryAddExtId(long orderId, long extId)
    {
        OrderInfo orderInfo = null;
        if (Server._orderInfos.TryGetValue(orderId, out orderInfo))
        {
            // Zero marks an id not yet received, so this logs only its first arrival.
            if (orderInfo.GetExtId() == 0L)
            {
                Logger.LogInfo("Received extId {0} for orderId {1}.", new object[]
                {
                    extId,
                    orderId
                });
            }
            orderInfo.SetExtId(extId);
            try
            {
                // GetTrades empties the held list before the client check, so held trades leave
                // the OrderInfo whether or not they are sent.
                List<MyTrade> trades = orderInfo.GetTrades();
                if (Server._client != null && trades != null)
                {
                    Logger.LogInfo("Process delayed trades for orderId {0} extId {1} count {2}.", new object[]
                    {
                        orderId,
                        extId,
                        trades.Count
                    });
                    Order order = new Order();
                    order.UserExtId = extId;
                    long id = orderId;
                    order.Id = id.ToString();
                    // Every held trade gets the same order, carrying the external id, the order
                    // id as text and the trade's side.
                    for (int i = 0; i < trades.Count; i++)
                    {
                        MyTrade myTrade = trades[i];
                        order.Direction = myTrade.OrderDirection;
                        myTrade.Order = order;
                        Server._fixServer.Send(Server._client, myTrade);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Send order trades error.", ex);
            }
            return;
        }
        Logger.LogInfo("Received extId {0} for new orderId {1}.", new object[]
        {
            extId,
            orderId
        });
        orderInfo = new OrderInfo(extId);
        Server._orderInfos.Add(orderId, orderInfo);
    }

    /// <summary>
    /// When the order's external id is known, attaches an Order to the trade and returns true.
    /// Otherwise holds the trade in the OrderInfo, creating one with id 0 if needed, and returns
    /// false so that TryAddExtId can send it later.
    /// </summary>
    private static bool TrySetOrder(long orderId, MyTrade trade)
    {
        OrderInfo orderInfo = null;
        bool result;
        if (!Server._orderInfos.TryGetValue(orderId, out orderInfo))
        {
            Logger.LogInfo("Received new orderId {0} with empty extId.", new object[]
            {
                orderId
            });
            orderInfo = new OrderInfo(0L);
            Server._orderInfos.Add(orderId, orderInfo);
        }
        long extId = orderInfo.GetExtId();
        if (extId != 0L)
        {
            Order order = new Order();
            order.UserExtId = extId;
            long id = orderId;
            order.Id = id.ToString();
            order.Direction = trade.OrderDirection;
            trade.Order = order;
            result = true;
        }
        else
        {
            Logger.LogInfo("Add delayed trade for orderId {0} tradeId {1}.", new object[]
            {
                orderId,
                trade.Id
            });
            orderInfo.AddTrade(trade);
            result = false;
        }
        return result;
    }

    private static void OnLogin(ClientId client, string login, string password)
    {
        // Only credentials equal to the two fixed strings are accepted, and a later successful
        // login replaces the stored client.
        if (login == "<login>" && password == "<password>")
        {
            Server._client = client;
            Server._fixServer.SendLogon(client);
        }
        else
        {
            Server._fixServer.SendLogout(client, "Authorize error.");
        }
    }

    private static void OnLogout(ClientId obj)
    {
        // Reference comparison, so a logout from any other client leaves the shared state
        // untouched; position and class code maps are not cleared here.
        if ((object)Server._client == (object)obj)
        {
            Server._subscriptions.Clear();
            Server._orderInfos.Clear();
            Server._tradeAccounts.Clear();
            Server._client = null;
        }
    }

    private unsafe static void LogLuaStack()
    {
        // When the stack is non-empty, logs the top value converted to a string.
        if (Module1.lua_gettop(Server._luaState) > 0)
        {
            sbyte* ptr = Module1.lua_tolstring(Server._luaState, -1, null);
            Logger.LogWarn("Lua stack: {0}", new object[]
            {
                new string(ptr)
            });
        }
    }

    /// <summary>
    /// Reads the first two Lua arguments as strings, raising a Lua error if they are not, and
    /// passes the raw pointers to the overload while holding _sync.
    /// </summary>
    public unsafe static void ProcessSecurityChange(lua_State* ls)
    {
        lock (Server._sync)
        {
            sbyte* ptr = Module1.luaL_checklstring(ls, 1, null);
            sbyte* ptr2 = Module1.luaL_checklstring(ls, 2, null);
            Server.ProcessSecurityChange(ptr, ptr2);
        }
    }

    /// <summary>
    /// Same pattern as ProcessSecurityChange: two string arguments, checked by Lua, handled under
    /// _sync.
    /// </summary>
    public unsafe static void ProcessQuotes(lua_State* ls)
    {
        lock (Server._sync)
        {
            sbyte* ptr = Module1.luaL_checklstring(ls, 1, null);
            sbyte* ptr2 = Module1.luaL_checklstring(ls, 2, null);
            Server.ProcessQuotes(ptr, ptr2);
        }
    }

    public static void Start()
    {
        Exception ex = null;
        Logger.LogInfo("Starting...", new object[0]);
        try
        {
            // Any earlier client is dropped before the FIX server starts.
            Server._client = null;
            Server._fixServer.Start();
            Server._started = true;
            Logger.LogInfo("Started.", new object[0]);
        }
        catch (Exception ex2)
        {
            ex = ex2;
            Logger.LogError("Starting error.", ex);
        }
    }

    public static void Stop()
    {
        Exception ex = null;
        Logger.LogInfo("Stopping...", new object[0]);
        try
        {
            // Cleared before the server stops, so the flag reads false even if Stop then throws.
            Server._started = false;
            Server._client = null;
            Server._fixServer.Stop();
            Logger.LogInfo("Stopped.", new object[0]);
        }
        catch (Exception ex2)
        {
            ex = ex2;
            Logger.LogError("Stopping error.", ex);
        }
    }

    /// <summary>
    /// Saves the Lua state for other methods and reserves 2000 extra stack slots. It then polls
    /// every 10 ms until the FIX server reports Stopped, returning 0 results to Lua.
    /// </summary>
    public unsafe static int Process(lua_State* ls)
    {
        Logger.LogInfo("Process thread started.", new object[0]);
        Server._luaState = ls;
        Module1.lua_checkstack(ls, 2000);
        while (Server._fixServer.State != OBVENO.DataFeedsCore.SessionServer.ServerStates.Stopped)
        {
            Thread.Sleep(10);
        }
        Logger.LogInfo("Process thread stopped.", new object[0]);
        return 0;
    }
}
