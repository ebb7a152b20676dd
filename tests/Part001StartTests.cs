using System;
using System.IO;
using OBVENO.Common;
using SyveFen;
using Xunit;

namespace Tests.Part001
{
    // AppSession.Initialize itself needs WPF (Application.Current, AlertWindow) and its SQLite cache
    // can't open under Mono: these tests take its non-WPF steps (settings storage, settings as JSON).
    public class Part001StartTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p001s_" + Guid.NewGuid().ToString("N"));
        private readonly string _oldRoot = SettingsStorage.RootFolder;

        public Part001StartTests() => SettingsStorage.RootFolder = _root;

        public void Dispose()
        {
            SettingsStorage.RootFolder = _oldRoot;
            try { Directory.Delete(_root, true); } catch { }
        }

        [Fact]
        public void Storage_MissingAndDeletedEntries()
        {
            Assert.Equal(string.Empty, SettingsStorage.Load("none", "Settings"));
            Assert.Empty(SettingsStorage.LoadLines("none", "Templates"));
            SettingsStorage.SaveLines("t", "Templates", new[] { "a", "b" });
            Assert.Equal(new[] { "a", "b" }, SettingsStorage.LoadLines("t", "Templates"));
            SettingsStorage.Save("x", null);
            Assert.Equal(string.Empty, SettingsStorage.Load("x"));
            SettingsStorage.Delete("x", "");
            Assert.Equal(string.Empty, SettingsStorage.Load("x"));
            SettingsStorage.SaveAsync("y", "Layouts", "v").Wait(5000);
            Assert.Equal("v", SettingsStorage.Load("y", "Layouts"));
        }

        // MainSettings as AppSession.Initialize reads it back (the SQLite cache it is kept in can't run under Mono):
        // an out-of-range stored value is clamped on read.
        [Fact]
        public void MainSettings_ValueAreaClampedOnRead()
        {
            Assert.Equal(100, JSONHelper.Deserialize<MainSettings>("{\"ValueAreaPercent\":150}").ValueAreaPercent);
        }
    }
}
