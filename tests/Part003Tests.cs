using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using log4net.Layout;
using Hierarchy = log4net.Repository.Hierarchy.Hierarchy;
using Logger = OBVENO.Common.Logging.Logger;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using Xunit;

namespace Tests.Part003
{
    public class Part003Tests
    {
        private sealed class Source : BaseLoggerSource
        {
            private readonly string _name;
            public Source(string name, LoggingLevel level) { _name = name; LoggingLevel = level; }
            public override string ToString() => _name ?? base.ToString();
        }

        private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p003_" + Guid.NewGuid().ToString("N"))).FullName;

        private static string ReadShared(string path)
        {
            using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return new StreamReader(s).ReadToEnd();
        }

        [Fact]
        public void LoggerHelper_WritesToFileAppender_ByLevelOfSource()
        {
            var file = Path.Combine(TempDir(), "helper.log");
            var layout = new PatternLayout("%level %logger %message%newline%exception");
            layout.ActivateOptions();
            var appender = new FileAppender { File = file, Layout = layout, LockingModel = new FileAppender.MinimalLock() };
            appender.ActivateOptions();
            Logger.AddAppender(appender);
            try
            {
                var name = "Src" + Guid.NewGuid().ToString("N");
                var src = new Source(name, LoggingLevel.Warning);
                src.LogInfo("hidden {0}", 1);
                src.LogWarn("shown {0}", 2);
                src.LogError("failed", new InvalidOperationException("boom"));
                var text = ReadShared(file);
                Assert.DoesNotContain("hidden 1", text);
                Assert.Contains("WARN " + name + " shown 2", text);
                Assert.Contains("ERROR " + name + " failed", text);
                Assert.Contains("boom", text);
                src.LoggingLevel = LoggingLevel.Info;
                src.LogInfo("later {0}", 3);
                Assert.Contains("INFO " + name + " later 3", ReadShared(file));
                Assert.Contains(src, LoggerHelper.GetSources());
                var plain = new object();
                plain.LogInfo("plain {0}", 4);
                Assert.Contains("INFO System.Object plain 4", ReadShared(file));
                Assert.DoesNotContain(plain, LoggerHelper.GetSources());
                src.DisposeLogger();
                Assert.DoesNotContain(src, LoggerHelper.GetSources());
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly)).Root.RemoveAppender(appender);
                appender.Close();
            }
        }

        [Fact]
        public void SyncCollections_ConcurrentWriters_LoseNothing()
        {
            var dict = new SyncDictionary<int, int>();
            var set = new SyncHashSet<int>();
            var created = 0;
            Parallel.For(0, 8, t =>
            {
                for (var i = 0; i < 500; i++)
                {
                    dict.Add(t * 1000 + i, i);
                    set.Add(i);
                    dict.SafeGet(-1, k => { System.Threading.Interlocked.Increment(ref created); return 7; });
                }
            });
            Assert.Equal(8 * 500 + 1, dict.Count);
            Assert.Equal(500, set.Count);
            Assert.Equal(1, created);
            Assert.Equal(8 * 500 + 1, dict.Sync(d => d.Keys.Count));
            Assert.Throws<ArgumentException>(() => dict.Add(-1, 0));
            Assert.False(dict.Remove(new KeyValuePair<int, int>(-1, 6)));
        }

        [Fact]
        public void ServiceManager_RegisterGetUnregister()
        {
            var svc = new List<string> { "x" };
            ServiceManager.Register<IList<string>>(svc);
            try
            {
                Assert.Same(svc, ServiceManager.Get<IList<string>>());
                Assert.Throws<InvalidOperationException>(() => ServiceManager.Get<List<string>>());
                var ex = Assert.Throws<InvalidOperationException>(() => ServiceManager.Register<IList<string>>(svc));
                Assert.Contains("already registered", ex.Message);
            }
            finally
            {
                ServiceManager.UnRegister<IList<string>>();
            }
            Assert.Throws<InvalidOperationException>(() => ServiceManager.Get<IList<string>>());
            Assert.Throws<InvalidOperationException>(() => ServiceManager.UnRegister<IList<string>>());
        }
    }
}
