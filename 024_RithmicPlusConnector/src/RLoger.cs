/*
 * Appends timestamped lines to a daily log file in a logs folder beside the application, but only
 * when Log.txt in the base directory holds exactly "true". Each instance reads that switch once
 * when constructed. AddLog writes under that instance's lock and ignores every error.
 */
using System;
using System.IO;
using System.Threading;

namespace RithmicPlusConnector
{
    public class RLoger
    {
        /// <summary>
        /// Shared across instances and raised once for each instance created while logging is
        /// enabled.
        /// </summary>
        private static int _iLogerCount = 0;
        private bool Log = false;
        private readonly object locker = new object();

        public RLoger()
        {
            try
            {
                string sLog = File.ReadAllText($"{AppDomain.CurrentDomain.BaseDirectory}Log.txt");
                // The whole file must equal "true", so a trailing newline leaves logging off.
                if (sLog == "true")
                    Log = true;

            }
            catch { }
            try
            {
                if (!Log) return;
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "logs\\"))
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "logs\\");
                _iLogerCount++;
            }
            catch { }
        }

        public void AddLog(string text)
        {

            try
            {
                if (!Log) return;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(locker, ref lockTaken);
                    string path = $"{AppDomain.CurrentDomain.BaseDirectory}logs\\" + DateTime.Now.ToString("dd-MM-yyyy") + ".log";
                    using (var logs = new StreamWriter(path, true))
                    {
                        // The count printed is its value at write time, not at construction.
                        logs.WriteLine($"{DateTime.Now } # {_iLogerCount}: {text}");
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(locker);
                }
            }
            catch { }
        }


    }
}
