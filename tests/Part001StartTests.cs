using System;
using System.IO;
using OBVENO.Common;
using SyveFen;
using SyveFen.Spreads;
using Xunit;

namespace Tests.Part001
{
    // AppSession.Initialize itself needs WPF (Application.Current, AlertWindow) and its SQLite cache
    // can't open under Mono: these tests take its non-WPF steps (data folders, settings as JSON).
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
        public void DataFolders_And_Settings_ReadBack()
        {
            SettingsStorage.EnsureDirectories();
            Assert.True(Directory.Exists(_root));
            string logs = SettingsStorage.GetDataPath("Logs");
            Assert.Equal(Path.Combine(_root, "Logs"), logs);
            Assert.True(Directory.Exists(logs));

            // A settings class as JSON through SettingsStorage.
            var spread = new SpreadSettings { Formula = "ES-2*NQ", Type = SpreadSettings.SpreadType.Short, AutoTickSize = false, CustomTickSize = 0.25 };
            SettingsStorage.Save("spread", "Settings", JSONHelper.Serialize(spread));
            var read = JSONHelper.Deserialize<SpreadSettings>(SettingsStorage.Load("spread", "Settings"));
            Assert.Equal(new object[] { "ES-2*NQ", SpreadSettings.SpreadType.Short, false, 0.25 }, new object[] { read.Formula, read.Type, read.AutoTickSize, read.CustomTickSize });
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

        // MainSettings as the settings window writes it and AppSession.Initialize reads it back (the SQLite cache they
        // keep it in can't run under Mono: linq2db meets two ValueTask types there).
        [Fact]
        public void MainSettings_JsonRoundTrip()
        {
            string json = JSONHelper.Serialize<MainSettings>(new MainSettings { ValueAreaPercent = 85 });
            Assert.Equal(85, JSONHelper.Deserialize<MainSettings>(json).ValueAreaPercent);
            Assert.Equal(70, JSONHelper.Deserialize<MainSettings>("{}").ValueAreaPercent);
            // An out-of-range stored value is clamped on read.
            Assert.Equal(100, JSONHelper.Deserialize<MainSettings>("{\"ValueAreaPercent\":150}").ValueAreaPercent);
        }
    }
}
