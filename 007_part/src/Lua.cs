using OBVENO.Common.Logging;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The Lua state QUIK hands to the module; only ever used through a pointer.
/// </summary>
internal struct lua_State
{
}

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal unsafe delegate int lua_CFunction(lua_State* ls);

/// <summary>
/// The Lua 5.4 C API calls the module makes (native library shipped by the KeraLua package), and
/// the entry that require("QuikFixServer") calls.
/// </summary>
public static unsafe class Module1
{
    private const string Lib = "lua54";

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_gettop(lua_State* ls);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void lua_settop(lua_State* ls, int idx);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_checkstack(lua_State* ls, int n);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern sbyte* lua_tolstring(lua_State* ls, int idx, UIntPtr* len);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern sbyte* luaL_checklstring(lua_State* ls, int arg, UIntPtr* len);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double lua_tonumberx(lua_State* ls, int idx, int* isnum);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_getglobal(lua_State* ls, string name);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void lua_setglobal(lua_State* ls, string name);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_getfield(lua_State* ls, int idx, string k);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_geti(lua_State* ls, int idx, long n);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_type(lua_State* ls, int idx);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void lua_createtable(lua_State* ls, int narr, int nrec);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void lua_setfield(lua_State* ls, int idx, string k);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void lua_pushstring(lua_State* ls, string s);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void lua_pushcclosure(lua_State* ls, lua_CFunction fn, int n);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int lua_pcallk(lua_State* ls, int nargs, int nresults, int msgh, IntPtr ctx, IntPtr k);

    private static lua_CFunction[] _callbacks;

    /// <summary>
    /// Registers QUIK's callbacks as globals, takes the settings from the globals FixAddress,
    /// FixPort, CommentDelimiter, TPlusLimit, LogTransactions, LogMarketData, LogFix and starts the
    /// FIX server.
    /// </summary>
    public static int luaopen_QuikFixServer(IntPtr ptr)
    {
        lua_State* ls = (lua_State*)ptr;
        AppDomain.CurrentDomain.AssemblyResolve += LuaCallbacks.OnAssemblyResolve;
        AppDomain.CurrentDomain.UnhandledException += LuaCallbacks.OnUnhandledException;
        Server.Configure(name => GetGlobal(ls, name));
        _callbacks = new[]
        {
            Register(ls, "main", LuaCallbacks.Main), Register(ls, "OnQuote", LuaCallbacks.OnQuote),
            Register(ls, "OnParam", LuaCallbacks.OnParam), Register(ls, "OnTrade", LuaCallbacks.OnTrade),
            Register(ls, "OnOrder", LuaCallbacks.OnOrder), Register(ls, "OnStopOrder", LuaCallbacks.OnStopOrder),
            Register(ls, "OnTransReply", LuaCallbacks.OnTransReply), Register(ls, "OnMyTrade", LuaCallbacks.OnMyTrade),
            Register(ls, "OnMoneyLimit", LuaCallbacks.OnMoneyLimit), Register(ls, "OnDepoLimit", LuaCallbacks.OnDepoLimit),
            Register(ls, "OnFuturesClientHolding", LuaCallbacks.OnFuturesClientHolding),
            Register(ls, "OnFuturesLimitChange", LuaCallbacks.OnFuturesLimitChange),
            Register(ls, "OnStop", l => { LuaCallbacks.OnStop((int)lua_tonumberx(l, 1, null)); return 0; }),
        };
        Server.Start();
        return 0;
    }

    private static lua_CFunction Register(lua_State* ls, string name, lua_CFunction fn)
    {
        // A managed exception must not unwind through Lua's C frames.
        lua_CFunction safe = l =>
        {
            try { return fn(l); }
            catch (Exception ex) { Logger.LogError(name + " error.", ex); return 0; }
        };
        lua_pushcclosure(ls, safe, 0);
        lua_setglobal(ls, name);
        return safe;
    }

    private static string GetGlobal(lua_State* ls, string name)
    {
        lua_getglobal(ls, name);
        sbyte* ptr = lua_tolstring(ls, -1, null);
        string value = ptr == null ? null : new string(ptr);
        lua_settop(ls, -2);
        return value;
    }
}
