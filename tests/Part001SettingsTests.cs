using System.Collections.ObjectModel;
using OBVENO.Common;
using SyveFen.other;
using Xunit;

namespace Tests.Part001
{
    // Sounds as SoundsSettings.Save/Load write and read them (JSONHelper). AppSession, the windows, the alerts and
    // colour settings (WPF Color) and WorkSpace (ChartWindowSetting's WPF WindowState) don't load under Mono.
    public class Part001SettingsTests
    {
        [Fact]
        public void Sounds_EventsAndSwitch_ReadBack()
        {
            var s = new SoundsSettings { Enabled = false, Settings = new ObservableCollection<SoundFileSetting> {
                new SoundFileSetting { Event = "fill", Path = "snd/bell.wav", Enabled = true },
                new SoundFileSetting { Event = "cancel", Path = "", Enabled = false } } };
            try
            {
                string json = JSONHelper.Serialize<SoundsSettings>(s);
                s.Enabled = true;
                var read = JSONHelper.Deserialize<SoundsSettings>(json);
                Assert.Equal(new[] { "fill|snd/bell.wav|True|bell", "cancel||False|" },
                    System.Linq.Enumerable.Select(read.Settings, x => x.Event + "|" + x.Path + "|" + x.Enabled + "|" + x.SoundFileName));
                // The switch is one for all sounds: reading the saved "off" turns it off.
                Assert.False(new SoundsSettings().Enabled);
                Assert.DoesNotContain("SoundFileName", json);
            }
            finally { s.Enabled = true; }
        }
    }
}
