using System;
using System.Collections.Generic;
using OBVENO.Common;
using Xunit;

namespace Tests.Part001
{
    // HotKeysViewModel and HotKeyHandler don't load under Mono (a KeyCaptureWindow field, KeyEventArgs): these take
    // the steps SaveKeys/LoadKeys do (JSONHelper over the chord map, the shipped defaults).
    public class Part001HotkeyTests
    {
        // The test project has no WindowsBase reference, so keys go by name.
        private static KeyChord Chord(params string[] keys) => JSONHelper.Deserialize<KeyChord>("{\"Keys\":[\"" + string.Join("\",\"", keys) + "\"]}");

        [Fact]
        public void Chords_SavedAndReadBack()
        {
            // A fresh start reads the shipped defaults; a saved map is read back only if it carries their marker.
            IDictionary<string, KeyChord> keys = JSONHelper.Deserialize<Dictionary<string, KeyChord>>(SyveFen.Properties.Resources.Keys);
            keys["BuyMarket"] = Chord("LeftCtrl", "B");
            keys["CancelAll"] = Chord("LeftCtrl", "C");
            keys["CancelAll"].Reset();
            string json = JSONHelper.Serialize(keys);
            Assert.Contains("ResetToDefaultSettings", json);
            var back = JSONHelper.Deserialize<Dictionary<string, KeyChord>>(json);
            Assert.Equal("LeftCtrl + B", back["BuyMarket"].Name);
            Assert.Equal("", back["CancelAll"].Name);
        }
    }
}
