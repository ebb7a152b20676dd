/*
 * Sets up the tape for an instrument and moves its settings between the window and disk.
 * BindInstrument and LinkToChart assign the instrument and take the current layout. They then load
 * settings from a legacy TapeWindowSetting or, while ApplyDefaultLayout is still true, from the
 * default file, and finally request history. SetTitle reads a JSON settings file and picks the
 * newer or the legacy format from its contents, while SetSymbolLabel writes the current settings
 * in the newer format. ScheduleInstrumentSetup defers the same setup to the dispatcher for windows
 * restored from saved settings.
 */
namespace ChartWindows
{
    using Strings = SyveFen.Properties.Resources;
    using SyveFen;
    using SyveFen.NewTape;
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.View;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Forms;

    public sealed partial class TapeWindow : StyledWindow
    {
        public void BindInstrument(Instrument2 instrument, TapeWindowSetting setting)
        {
            // Assigning Instrument first creates _eventHub, which LoadHistory reads at the end.
            this.Instrument = instrument;
            this.LayoutName = MainWindow.CurrentLayout;
            this._viewmodel.SetInstrument(instrument);
            // A legacy setting takes priority over the default file; the default file is read only
            // when no setting is given and ApplyDefaultLayout is still true.
            if (setting != null)
            {
                this.LoadSettingsFromOldPlugin(setting);
            }
            else if (this.ApplyDefaultLayout)
            {
                this.LoadSettingsFromFile();
            }
            base.Title = instrument.Name + " " + Strings.Tape;
            this.LoadHistory();
        }

        public void LinkToChart(ChartWindow chartWindow, TapeWindowSetting setting)
        {
            // Follows the same order as BindInstrument, but takes the instrument from the chart's
            // data and keeps the chart in linkedChart.
            this.Instrument = chartWindow.Chart.Data.Instrument;
            this.LayoutName = MainWindow.CurrentLayout;
            this.linkedChart = chartWindow;
            this._viewmodel.SetInstrument(chartWindow.Chart.Data.Instrument);
            base.Title = chartWindow.Chart.Data.Instrument.Name + " " + Strings.Tape;
            // Each change of the chart's visible range re-requests big trades for that time span,
            // and the tape is enabled only when the chart reports a continuous range; once the
            // window is disposed the handler does nothing.
            chartWindow.Chart.Data.AddVisibleRangeHandler(delegate (DateTime s, DateTime f, bool isContinuous) {
                if (!this.IsDisposed)
                {
                    this._viewmodel.IsEnabled = isContinuous;
                    // The tracked index is reset before it is read, so the range request does not
                    // continue from the previous request's index.
                    this._eventHub.ResetTrackedIndex();
                    this.Instrument.RequestBigTrades(s, f, this._eventHub.TrackedIndex, this._viewmodel.SmartFilterSettings.MinFilter, this._viewmodel.SmartFilterSettings.MaxFilter);
                }
            });
            if (setting != null)
            {
                this.LoadSettingsFromOldPlugin(setting);
            }
            else if (this.ApplyDefaultLayout)
            {
                this.LoadSettingsFromFile();
            }
            this.LoadHistory();
        }

        public void SetTitle(string fileName)
        {
            try
            {
                string folderPath = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457997));
                string path = Path.Combine(folderPath, fileName);
                string json = File.ReadAllText(path);
                TapeWindowSetting setting = JSONHelper.Deserialize<TapeWindowSetting>(json);
                // All four legacy location and size values being zero is taken as the mark of a
                // WPFTapeSettings file, so the same JSON is parsed a second time as that type; any
                // non-zero value sends it down the legacy path.
                if (setting.location.X == 0 && setting.location.Y == 0 && setting.Width == 0.0 && setting.Height == 0.0)
                {
                    WPFTapeSettings settings = JSONHelper.Deserialize<WPFTapeSettings>(json);
                    if (settings.Columns != null)
                    {
                        // Columns are replaced only when present, so a file without them keeps the
                        // current column set.
                        this.TapeList.Load(settings.Columns);
                    }
                    this._viewmodel.AlertSettings = settings.AlertSettings;
                    this._viewmodel.SmartFilterSettings = settings.CalculationSettings;
                    this._viewmodel.ColorSettings.SetSettings(settings.ColorSettings);
                    this._viewmodel.RebuildItems();
                    this.UpdateWidth();
                }
                else
                {
                    this.ApplyPluginSettings(setting);
                }
            }
            catch (Exception exception)
            {
                LoggerHelper.LogError(this, string.Empty, exception);
            }
        }

        public void SetSymbolLabel(string fileName)
        {
            try
            {
                string folderPath = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457997));
                string path = Path.Combine(folderPath, fileName);
                // The cast matches this class's SaveSettings override, which returns
                // WPFTapeSettings; the result is the format SetTitle's first branch reads.
                string json = JSONHelper.Serialize<WPFTapeSettings>((WPFTapeSettings) this.SaveSettings());
                File.WriteAllText(path, json);
            }
            catch (Exception exception)
            {
                LoggerHelper.LogError(this, string.Empty, exception);
            }
        }

        /// <summary>
        /// Posting to the dispatcher lets setup run on the UI thread even when it is started from
        /// the instrument's GetDataFinished event in LoadSettings.
        /// </summary>
        private void ScheduleInstrumentSetup()
        {
            OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, new Action(this.SetupInstrument));
        }

        private void SetupInstrument()
        {
            this._viewmodel.SetInstrument(this.Instrument);
            // LoadSettings clears ApplyDefaultLayout before it schedules this method, so restored
            // settings are not overwritten by the default file.
            if (this.ApplyDefaultLayout)
            {
                this.LoadSettingsFromFile();
            }
            base.Title = this.Instrument.Name + " " + Strings.Tape;
            this.LoadHistory();
        }

        private void LoadHistory()
        {
            // Passes 50 with the hub's tracked index and the current filter bounds; unlike the
            // request in LinkToChart, no time span is given.
            this.Instrument.RequestBigTrades(50, this._eventHub.TrackedIndex, this._viewmodel.SmartFilterSettings.MinFilter, this._viewmodel.SmartFilterSettings.MaxFilter);
        }

        private void LoadSettingsFromFile()
        {
            string folderPath = SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879457997));
            string path = Path.Combine(folderPath, ResourceStrings.LookupString(-1879458001));
            // If the default file exists it is loaded through SetTitle; otherwise all built-in
            // columns stay except the market-maker column, and the width is recomputed.
            if (File.Exists(path))
            {
                this.SetTitle(ResourceStrings.LookupString(-1879458001));
            }
            else
            {
                this.TapeList.RemoveColumn(this.MarketMakerColumn);
                this.UpdateWidth();
            }
        }

        private void LoadSettingsFromOldPlugin(TapeWindowSetting setting)
        {
            // A manual startup location lets the saved Top and Left take effect instead of WPF's
            // automatic placement.
            base.WindowStartupLocation = WindowStartupLocation.Manual;
            this.LayoutName = setting.LayoutName;
            base.Topmost = setting.OnTop;
            // Legacy settings come from either a WPF window or a Windows Forms window. The Forms
            // branch maps location, size and FormWindowState onto WPF properties, and a Normal
            // state leaves the current WindowState unchanged.
            if (setting.IsWPFWindow)
            {
                if (setting.WindowPosition != null)
                {
                    // A stored WindowPosition is used in place of the separate Top, Left, Width,
                    // Height and state values.
                    base.WindowPosition = setting.WindowPosition;
                }
                else
                {
                    base.Top = setting.Top;
                    base.Left = setting.Left;
                    base.Width = setting.Width;
                    base.Height = setting.Height;
                    base.WindowState = setting.WindowState;
                }
            }
            else
            {
                base.Top = setting.location.Y;
                base.Left = setting.location.X;
                base.Width = setting.size.Width;
                base.Height = setting.size.Height;
                if (setting.State == FormWindowState.Maximized)
                {
                    base.WindowState = WindowState.Maximized;
                }
                if (setting.State == FormWindowState.Minimized)
                {
                    base.WindowState = WindowState.Minimized;
                }
            }
            this.ApplyPluginSettings(setting);
        }

        private void ApplyPluginSettings(TapeWindowSetting setting)
        {
            // Each column whose flag is false is removed and the others are left alone, so this
            // can only narrow the column set; the bid and ask columns share one flag.
            if (!setting.settings.AShowTimeColumn)
            {
                this.TapeList.RemoveColumn(this.TimeColumn);
            }
            if (!setting.settings.BShowPriceColumn)
            {
                this.TapeList.RemoveColumn(this.PriceColumn);
            }
            if (!setting.settings.CShowUpDownColumn)
            {
                this.TapeList.RemoveColumn(this.UpDownColumn);
            }
            if (!setting.settings.DShowVolumeColumn)
            {
                this.TapeList.RemoveColumn(this.VolumeColumn);
            }
            if (!setting.settings.EShowBidAskPriceColumn)
            {
                this.TapeList.RemoveColumn(this.BidColumn);
                this.TapeList.RemoveColumn(this.AskColumn);
            }
            if (!setting.settings.FShowBidAskSizesColumn)
            {
                this.TapeList.RemoveColumn(this.BidAskSizesColumn);
            }
            if (!setting.settings.H1ShowMMColumn)
            {
                this.TapeList.RemoveColumn(this.MarketMakerColumn);
            }
            if (!setting.settings.HShowAverageColumn)
            {
                this.TapeList.RemoveColumn(this.AverageColumn);
            }
            if (!setting.settings.HShowSpeedColumn)
            {
                this.TapeList.RemoveColumn(this.SpeedColumn);
            }
            this._viewmodel.SmartFilterSettings = setting.filtersSettings;
            WPFTapeColorSettings colorSettings = new WPFTapeColorSettings();
            // Scales the legacy font size by 4/3, the ratio of WPF device-independent units to
            // points (96/72), so 9 becomes 12; the value is changed on the passed setting object
            // itself.
            setting.settings.FontSize *= 1.3333333333333333;
            colorSettings.SetSettings(setting.settings);
            this._viewmodel.ColorSettings.SetSettings(colorSettings);
            this._viewmodel.AlertSettings = setting.AlertSettings;
            // Rebuilding and resizing come last so they see the final filters, colors and columns.
            this._viewmodel.RebuildItems();
            this.UpdateWidth();
        }
    }
}
