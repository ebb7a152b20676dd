using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests.Part011
{
    public class QuikStarterTests
    {
        /// <summary>Runs ILoadQuik's Main; its log also goes to Trace, which is caught here.</summary>
        static string Run(params string[] args)
        {
            var text = new StringWriter();
            var listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
            try
            {
                var watch = Stopwatch.StartNew();
                Assembly.Load("ILoadQuik").EntryPoint.Invoke(null, new object[] { args });
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return text.ToString();
        }

        [Fact]
        public void WithoutPathLogsErrorAndEnds()
        {
            Assert.Contains("Path to Quik not specified.", Run());
        }

        [Fact]
        public void WithPathLooksForTheTerminalThere()
        {
            var path = Path.Combine(Path.GetTempPath(), "no-quik-here", "info.exe");
            var log = Run(path, "user", "pwd");
            Assert.Contains("Connect to Quik proc '" + path + "'", log);
            Assert.Contains("Quik not found.", log);
        }
    }
}
