// Stand-in for the QUIK terminal hosting the QuikFixServer Lua module: not QUIK, only its Lua side.
using System;
using System.IO;
using System.Threading;
using KeraLua;

/// <summary>
/// Runs QUIK's functions (Quik.lua), the settings script (args[0], optional), loads the module with
/// require as QUIK does, runs main on its own thread and then each input line as Lua, e.g.
/// OnOrder({order_num=1, ...}). EOF calls OnStop(1) and waits for main to end.
/// </summary>
public static class QuikHost
{
    private static readonly LuaFunction Open = l => Module1.luaopen_QuikFixServer(l);

    public static int Main(string[] args)
    {
        return Run(args.Length > 0 ? args[0] : null, Console.In);
    }

    public static int Run(string settings, TextReader input)
    {
        Lua lua = new Lua();
        using (StreamReader quik = new StreamReader(typeof(QuikHost).Assembly.GetManifestResourceStream("Quik.lua")))
            if (lua.DoString(quik.ReadToEnd())) return Fail(lua);
        if (settings != null && lua.DoFile(settings)) return Fail(lua);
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
        while ((line = input.ReadLine()) != null)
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
