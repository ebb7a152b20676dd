/*
 * Exports historical spread bars to a semicolon-separated text file. Export stores the options
 * from the property grid on the window and queues a background job. That job asks
 * AppState.TradeService for history over the chosen range and time frame, using this window's
 * SpreadDataFeed as receiver. Bars come back through OnBarsReceived, which formats them and hands
 * the file write to the UI thread. Intermediate time reports from the instrument update the status
 * label the same way.
 */
using OBVENO.Indicators;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using SyveFen.Properties;

namespace TimeAndSales.Windows
{
    public sealed partial class SpreadExportWindow : Window
    {
        private SyveFen.SpreadInstrument instrument;

        private SpreadDataFeed dataFeed;

        private ExportOptions options;

        public SpreadExportWindow(SyveFen.SpreadInstrument SpreadInstrument)
        {
            this.InitializeComponent();
            this.instrument = SpreadInstrument;
            this.instrument.OnIntermediateTime += new Action<DateTime>(this.Instrument_IntermediateTime);
            this.dataFeed = new SpreadDataFeed();
            // Registers OnBarsReceived as the feed's callback, so history requested with this feed
            // is delivered here.
            this.dataFeed.SetCallback(new SpreadCallback(this.OnBarsReceived));
        }

        private void OnBarsReceived(object data, int count)
        {
            try
            {
                ExportJob job = new ExportJob { owner = this };
                job.lines = new List<string>();
                // Each bar becomes one line. For example, a bar with open 1.25, high 1.3, low 1.2
                // and close 1.28 gives its timestamp followed by ;1.25;1.3;1.2;1.28, with a dot as
                // decimal separator under any culture.
                foreach (RawBar bar in (List<RawBar>)data)
                {
                    string value = string.Format("{0};{1};{2};{3};{4}", new object[]
                    {
                        bar.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        bar.Open.ToString(CultureInfo.InvariantCulture),
                        bar.High.ToString(CultureInfo.InvariantCulture),
                        bar.Low.ToString(CultureInfo.InvariantCulture),
                        bar.Close.ToString(CultureInfo.InvariantCulture)
                    });
                    job.lines.Add(value);
                }
                // BeginInvoke queues the write and the control updates on the window's dispatcher
                // thread without blocking the feed callback.
                this.Dispatcher.BeginInvoke(new Action(job.WriteFile), new object[0]);
            }
            catch
            {
            }
        }

        private void Instrument_IntermediateTime(DateTime time)
        {
            TimeLabelUpdate update = new TimeLabelUpdate { Time = time, owner = this };
            this.Dispatcher.BeginInvoke(new Action(update.UpdateStatus), new object[0]);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.optionsGrid.SelectedObject = new ExportOptions();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            CalculationJob job = new CalculationJob();
            job.owner = this;
            job.options = (ExportOptions)this.optionsGrid.SelectedObject;
            // Kept on the window because WriteFile reads the output path from these options when
            // the bars arrive.
            this.options = job.options;
            // The click handler returns at once, while RequestHistory runs on a thread-pool
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(job.RunCalculation));
        }

        private sealed class ExportJob
        {
            public List<string> lines;

            public SpreadExportWindow owner;

            public void WriteFile()
            {
                // Sets the status text and re-enables the button, then writes all lines at once,
                // replacing any existing file at that path.
                this.owner.statusLabel.Content = ResourceStrings.Get(-1745261549);
                this.owner.exportButton.IsEnabled = true;
                File.WriteAllLines(this.owner.options.GetFilePath(), this.lines);
            }
        }

        private sealed class TimeLabelUpdate
        {
            public DateTime Time;

            public SpreadExportWindow owner;

            public void UpdateStatus()
            {
                this.owner.statusLabel.Content = this.Time.ToString(ResourceStrings.Get(-1745238868), CultureInfo.InvariantCulture);
            }
        }

        private sealed class CalculationJob
        {
            public ExportOptions options;

            public SpreadExportWindow owner;

            public void RunCalculation(object state)
            {
                BigTradeService service = AppState.TradeService;
                service.RequestHistory(this.owner.instrument, this.options.GetTimeFrame(), this.owner.dataFeed, this.options.GetFromDate(), this.options.GetToDate(), 0, 0, 0, 0);
            }
        }
    }
}
