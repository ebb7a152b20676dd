/*
 * Bridges Lua host callbacks to Server: each On* handler forwards its lua_State pointer to the
 * matching Server method and returns 0, which under the Lua C function convention means no results
 * are pushed. Main instead returns whatever Server.Process yields, and OnStop ignores its result
 * code. Two runtime handlers load dependent DLLs from the requesting assembly's folder and log
 * unhandled exceptions, and defining DEBUG keeps their Debug.WriteLine calls compiled in.
 */
#define DEBUG

internal class LuaCallbacks
{
    internal static void OnStop(int result)
    {
        Server.Stop();
    }

    internal static unsafe int Main(lua_State* ls)
    {
        return Server.Process(ls);
    }

    internal static unsafe int OnQuote(lua_State* ls)
    {
        Server.ProcessQuotes(ls);
        return 0;
    }

    internal static unsafe int OnMoneyLimit(lua_State* ls)
    {
        Server.ProcessEquityPortfolio(ls);
        return 0;
    }

    internal static unsafe int OnDepoLimit(lua_State* ls)
    {
        Server.ProcessEquityPosition(ls);
        return 0;
    }

    internal static unsafe int OnFuturesClientHolding(lua_State* ls)
    {
        Server.ProcessDerivativePosition(ls);
        return 0;
    }

    internal static unsafe int OnFuturesLimitChange(lua_State* ls)
    {
        Server.ProcessDerivativePortfolio(ls);
        return 0;
    }

    internal static unsafe int OnParam(lua_State* ls)
    {
        Server.ProcessSecurityChange(ls);
        return 0;
    }

    internal static unsafe int OnTrade(lua_State* ls)
    {
        Server.ProcessTrade(ls);
        return 0;
    }

    internal static unsafe int OnTransReply(lua_State* ls)
    {
        Server.ProcessTransReply(ls);
        return 0;
    }

    internal static unsafe int OnOrder(lua_State* ls)
    {
        Server.ProcessOrder(ls);
        return 0;
    }

    internal static unsafe int OnStopOrder(lua_State* ls)
    {
        Server.ProcessStopOrder(ls);
        return 0;
    }

    internal static unsafe int OnMyTrade(lua_State* ls)
    {
        Server.ProcessMyTrade(ls);
        return 0;
    }

    internal static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
    {
        try
        {
            // Without a requesting assembly there is no folder to search, so resolution is left to
            // the runtime.
            if (args.RequestingAssembly == (System.Reflection.Assembly)null)
            {
                return null;
            }

            string name;
            string str = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
            name = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(args.RequestingAssembly.Location), str);
            if (System.IO.File.Exists(name))
            {
                return System.Reflection.Assembly.LoadFrom(name);
            }
        }
        catch (System.Exception ex)
        {
            // Failures are only logged, and the method falls through to null.
            System.Diagnostics.Debug.WriteLine(ex);
        }

        return null;
    }

    internal static void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs args)
    {
        // Only logs the exception object, which need not be an Exception.
        System.Diagnostics.Debug.WriteLine(args.ExceptionObject);
    }
}
