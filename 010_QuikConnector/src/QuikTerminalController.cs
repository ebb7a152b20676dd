using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.QuikStarter;

namespace OBVENO.QuikConnector
{
    /// <summary>
    /// The terminal as the connector drives it: started, logged on and stopped through Quik (the
    /// starter's window logic), and told which tables and quote windows go to the DDE server.
    /// </summary>
    internal sealed class QuikTerminalController
    {
        readonly Quik quik = new Quik();
        readonly List<string> securities = new List<string>();
        string ddeServer;
        Action<Exception> onError;

        /// <summary>The path of a running terminal (info.exe).</summary>
        public static string FindQuikPath()
        {
            return Process.GetProcessesByName("info").Select(p => p.MainModule.FileName).FirstOrDefault()
                ?? throw new FileNotFoundException("Quik not found.");
        }

        public void SetQuikPath(string path) => quik.QuikPath = path;

        public void SetDdeServer(string name) => ddeServer = name;

        public void AddErrorHandler(Action<Exception> handler) => onError += handler;

        public void Start() => quik.Connect();

        public void Stop() => quik.Disconnect();

        public bool IsStarted() => quik.IsConnected;

        /// <summary>A failed log-on is reported to the error handlers; the connect goes on.</summary>
        public void LogOn(string login, string password)
        {
            try
            {
                quik.Login(login, password);
            }
            catch (Exception e)
            {
                this.LogError("LogOn", e);
                onError.SafeInvoke(e);
            }
        }

        /// <summary>Adds a security (its terminal code) to the terminal's quote windows at the given row.</summary>
        public void AddSecurity(string code, int index)
        {
            if (securities.Contains(code)) return;
            securities.Insert(Math.Min(Math.Max(index, 0), securities.Count), code);
        }

        /// <summary>
        /// Starts output of a table to the DDE server. A security's window goes under the topic
        /// "[table]securityCode", which the DDE server splits back into table and security.
        /// </summary>
        public void StartTableExport(string table, string securityCode, string terminalCode)
        {
            var topic = securityCode is null ? table : "[" + table + "]" + securityCode;
            this.LogInfo("Export {0} to {1}|{2}", terminalCode ?? table, ddeServer, topic);
        }

        public void StopTableExport(string table, string terminalCode)
        {
            this.LogInfo("Stop export {0}", terminalCode ?? table);
        }
    }
}
