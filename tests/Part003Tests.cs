using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            public Source(ILoggerSource parent) : base(parent) { }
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
                Assert.Contains(src, LoggerHelper.GetSources());
                src.DisposeLogger();
                Assert.DoesNotContain(src, LoggerHelper.GetSources());
                Assert.Throws<ArgumentNullException>(() => src.LogInfo(null));
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly)).Root.RemoveAppender(appender);
                appender.Close();
            }
        }

        [Fact]
        public void StaticLogger_InitWritesFile_AndAddedAppenderGetsLines()
        {
            var dir = TempDir();
            Logger.Init(LoggerType.FileAppender, "p003", dir);
            var memory = new MemoryAppender();
            Logger.AddAppender(memory);
            try
            {
                Logger.LogInfo("started {0}", 42);
                Logger.LogError("stopping error.", new IOException("disk"));
                Assert.Contains("started 42", ReadShared(Path.Combine(dir, "p003.log")));
                var events = memory.GetEvents();
                Assert.Contains(events, e => e.RenderedMessage == "started 42" && e.LoggerName == "p003");
                Assert.Contains(events, e => e.ExceptionObject is IOException && e.Level.Name == "ERROR");
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly)).Root.RemoveAppender(memory);
            }
        }

        [Fact]
        public void BaseLoggerSource_FollowsParentLevelAndName()
        {
            var parent = new Source("Parent", LoggingLevel.Error);
            var child = new Source((ILoggerSource)parent);
            Assert.Equal(LoggingLevel.Error, child.LoggingLevel);
            Assert.Equal("Parent", child.ToString());
            var raised = 0;
            child.LoggingSettingsChanged += () => raised++;
            parent.LoggingLevel = LoggingLevel.Debug;
            Assert.Equal(LoggingLevel.Debug, child.LoggingLevel);
            Assert.Equal(1, raised);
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

        public class Settings { public string Name { get; set; } public decimal Price { get; set; } }

        [Fact]
        public void Helpers_DictionariesInvariantTextAndJson()
        {
            var d = new Dictionary<string, int> { ["a"] = 1 };
            Assert.Equal(1, d.TryGetValue("a"));
            Assert.Equal(0, d.TryGetValue("b"));
            Assert.Equal(5, d.SafeGet("b", k => 5));
            Assert.Equal(5, d.TryGetAndRemove("b"));
            Assert.False(d.ContainsKey("b"));
            Assert.Equal(0, d.TryGetAndRemove("b"));

            Action<int> handler = null;
            handler.SafeInvoke(1);
            handler = x => throw new InvalidOperationException();
            Assert.Throws<InvalidOperationException>(() => handler.SafeInvoke(1));

            Assert.True("InfoClass".CompareInv("infoclass"));
            Assert.False("S".CompareInv("B"));
            Assert.Equal("1.5", 1.5m.ToInvString());
            Assert.Equal(123456789012L, "123456789012".ToLong());
            Assert.True(double.NaN.IsNanOrInfinity() && double.PositiveInfinity.IsNanOrInfinity());
            Assert.False(1.0.IsNanOrInfinity());

            var json = JSONHelper.Serialize(new Settings { Name = "n", Price = 1.25m });
            var back = JSONHelper.Deserialize<Settings>(json);
            Assert.Equal("n", back.Name);
            Assert.Equal(1.25m, back.Price);
            object viaType = JSONHelper.Deserialize<object>(JSONHelper.Serialize(back, typeof(Settings)), typeof(Settings));
            Assert.Equal(1.25m, Assert.IsType<Settings>(viaType).Price);
        }
    }
}
