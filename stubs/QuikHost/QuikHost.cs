// Stand-in for the QUIK terminal hosting the QuikFixServer Lua module: not QUIK, only its Lua side.
using System;
using System.Threading;
using KeraLua;

/// <summary>
/// Runs the settings script (args[0], optional), loads the module with require as QUIK does, runs
/// main on its own thread and then each input line as Lua, e.g. OnOrder({order_num=1, ...}).
/// getQuoteLevel2 and getParamEx answer from the tables quotes["CLASS|SEC"] and params["CLASS|SEC"].
/// EOF calls OnStop(1) and waits for main to end.
/// </summary>
public static class QuikHost
{
    private const string Quik = @"quotes, params = {}, {}
function getQuoteLevel2(c, s) return quotes[c .. '|' .. s] or { bid_count = '0', offer_count = '0' } end
function getParamEx(c, s, p) local t = params[c .. '|' .. s] or {}
  return { param_type = '1', param_value = tostring(t[p] or 0), param_image = tostring(t[p] or ''), result = t[p] and '1' or '0' } end";

    private static readonly LuaFunction Open = l => Module1.luaopen_QuikFixServer(l);

    public static int Main(string[] args)
    {
        Lua lua = new Lua();
        lua.DoString(Quik);
        if (args.Length > 0 && lua.DoFile(args[0])) return Fail(lua);
        lua.GetGlobal("package");
        lua.GetField(-1, "preload");
        lua.PushCFunction(Open);
        lua.SetField(-2, "QuikFixServer");
        lua.Pop(2);
        if (lua.DoString("require('QuikFixServer')")) return Fail(lua);
        Lua main = lua.NewThread();
        Thread thread = new Thread(() => { main.GetGlobal("main"); main.PCall(0, 0, 0); });
        thread.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (lua.DoString(line)) { Console.Error.WriteLine(lua.ToString(-1)); lua.Pop(1); }
        lua.DoString("OnStop(1)");
        thread.Join();
        return 0;
    }

    private static int Fail(Lua lua)
    {
        Console.Error.WriteLine(lua.ToString(-1));
        return 1;
    }
}
