/*
 * Restores a chart window from saved files and keeps its chart redrawn as it changes.
 * ApplySettings loads a settings file, rewrites text in it, turns it into a ChartWindowSetting,
 * copies its values into the chart parameters and reloads the chart with the embedded template;
 * ParseTemplate reads a template file on its own. Chart change notices pass from QueueChange into
 * the shared pendingChanges list, and chartUpdateSignal wakes the ProcessChanges loop, which turns
 * the batch into flags, rescales and asks chartRefresher for a redraw. Its two events add and
 * remove handlers with a lock-free compare-and-swap loop.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.View;
using SyveFen;
using SyveFen.Chartingg;

namespace ChartWindows
{
    public sealed partial class ChartWindow : StyledWindow, ILayoutItem, ILoggerSource, IInstrumentObserver, IChartWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Any failure, including a missing file, bad JSON or a null result, is logged and not
        /// thrown. Parameters copied before the failing step stay applied, and the chart is not
        /// reloaded.
        /// </summary>
        public void ApplySettings(string fileName)
        {
            try
            {
                var content1 = SettingsStorage.Load(fileName, ResourceStrings.LookupString(-1879457394));
                string oldValue = ResourceStrings.LookupString(-1879457410);
                string oldValue1 = ResourceStrings.LookupString(-1879457443);
                // Six text replacements run in a fixed order, each on the output of the one
                // before. A pair can therefore match text that an earlier pair wrote. The JSON is
                // only parsed after all six have run.
                string value = content1.Replace(oldValue, oldValue1);
                string oldValue2 = ResourceStrings.LookupString(-1879441858);
                string oldValue3 = ResourceStrings.LookupString(-1879441888);
                value = value.Replace(oldValue2, oldValue3);
                oldValue2 = ResourceStrings.LookupString(-1879441901);
                oldValue3 = ResourceStrings.LookupString(-1879441915);
                value = value.Replace(oldValue2, oldValue3);
                oldValue2 = ResourceStrings.LookupString(-1879457291);
                oldValue3 = ResourceStrings.LookupString(-1879457305);
                value = value.Replace(oldValue2, oldValue3);
                oldValue2 = ResourceStrings.LookupString(-1879457324);
                oldValue3 = ResourceStrings.LookupString(-1879457338);
                value = value.Replace(oldValue2, oldValue3);
                oldValue2 = ResourceStrings.LookupString(-1879457350);
                oldValue3 = ResourceStrings.LookupString(-1879457364);
                value = value.Replace(oldValue2, oldValue3);
                // If the text deserializes to null, the first property read below throws, and that
                // exception is logged by the catch.
                var windowSetting = JSONHelper.Deserialize<ChartWindowSetting>(value);
                this.Chart.Parameters.SecondsBarsPeriod = windowSetting.SecondsBarsPeriod;
                this.Chart.Parameters.Width = windowSetting.Width;
                this.Chart.Parameters.MinuteInterval = windowSetting.MinuteInterval;
                this.Chart.Parameters.ChartType = windowSetting.ChartType;
                this.Chart.Parameters.TickPeriod = windowSetting.TickPeriod;
                this.Chart.Parameters.RangePeriod = windowSetting.RangePeriod;
                this.Chart.Parameters.DaysToLoad = windowSetting.DaysToLoad;
                this.Chart.Parameters.VolumePeriod = windowSetting.VolumePeriod;
                this.Chart.Parameters.CustomMinutesInterval = windowSetting.CustomMinutesInterval;
                this.Chart.Parameters.DeltaPeriod = windowSetting.DeltaPeriod;
                this.Chart.Parameters.OrderFlowFilter = windowSetting.OrderFlowFilter;
                this.Chart.Parameters.CumulativeTradesFilter = windowSetting.CumulativeTradesFilter;
                this.Chart.Parameters.MaxCumulativeTradesFilter = windowSetting.MaxCumulativeTradesFilter;
                this.Chart.Parameters.ReversalBarsProveValue = windowSetting.ReversalBarsProveValue;
                this.Chart.Parameters.ReversalBarsValue = windowSetting.ReversalBarsValue;
                // Each drawing object is given the chart before the list is assigned to Chart.Data
                // below. A null DrawingObjectses throws here, after the first fifteen parameters
                // are already set.
                foreach (var item in windowSetting.DrawingObjectses)
                {
                    item.Init(this.Chart);
                }
                this.Chart.Parameters.OpenOffset = windowSetting.OpenOffset;
                this.Chart.Parameters.TickTrend = windowSetting.TickTrend;
                this.Chart.Parameters.TickReversal = windowSetting.TickReversal;
                // Chart scale comes from the embedded template (GetWindowSettings saves it there), not from the top-level settings.
                this.Chart.Parameters.ChartScale = windowSetting.template.ChartScale;
                this.Chart.Parameters.ScaleByLowerValue = windowSetting.template.ScaleByLowerValue;
                this.Chart.Data.DrawingObjects = windowSetting.DrawingObjectses;
                // The template is passed with false, after every parameter and drawing object is
                // in place, so the reload sees the restored values.
                LoadChart(false, windowSetting.template);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, string.Empty, ex);
            }
        }

        /// <summary>
        /// Never throws and never returns null. A load or parse failure, or JSON that yields null,
        /// gives a new default ChartTemplate.
        /// </summary>
        public ChartTemplate ParseTemplate(string fileName)
        {
            string text = string.Empty;
            var def = new ChartTemplate();
            try
            {
                string content1 = SettingsStorage.Load(fileName, ResourceStrings.LookupString(-1879441842));
                text = content1;
                ChartTemplate def0 = JSONHelper.Deserialize<ChartTemplate>(text);
                if (def0 != null)
                {
                    def = def0;
                }
                else
                {
                    def = new ChartTemplate();
                }
            }
            catch
            {

            }
            return def;
        }

        /// <summary>
        /// Safe to call from any thread. Notices queued before the loop wakes are handled together
        /// in one pass.
        /// </summary>
        private void QueueChange(ChartControl.ChartChangedArgs args)
        {
            lock (this.pendingChanges)
            {
                // DomChanged notices are dropped and do not wake the loop.
                if (args == ChartControl.ChartChangedArgs.DomChanged)
                {
                    return;
                }

                this.pendingChanges.Add(args);
            }

            // The signal is set after the lock is released, so the woken loop can take the lock at
            // once to drain the list.
            this.chartUpdateSignal.Set();
        }

        /// <summary>
        /// Runs forever on a background thread. Each wake drains every pending notice into flags
        /// under the lock, then rescales and requests one redraw. Any exception is logged and
        /// the loop keeps waiting for further notices.
        /// </summary>
        private void ProcessChanges()
        {
            while (true)
            {
            try
            {
                while (true)
                {
                    // One wake handles every notice queued so far. Ten notices queued before the
                    // wake give one pass and at most one redraw request.
                    this.chartUpdateSignal.WaitOne();
                    bool needsUpdateMain = false;
                    bool mouseMoved = false;
                    bool needsUpdateObjects = false;
                    bool updateIndicators = false;
                    bool updatevisual = false;
                    bool crosshair = false;
                    bool fullRedraw = false;
                    bool needsUpdateBar = false;
                    lock (this.pendingChanges)
                    {
                        foreach (var args in this.pendingChanges)
                        {
                            // Layout changes force a rescale and a full redraw. They also reach
                            // the final else below, so they set needsUpdateMain as well.
                            if (args == ChartControl.ChartChangedArgs.SizeChanged
                                || args == ChartControl.ChartChangedArgs.ChartCoordinatesChanged
                                || args == ChartControl.ChartChangedArgs.VisualParameters
                                || args == ChartControl.ChartChangedArgs.Panels
                                || args == ChartControl.ChartChangedArgs.CandlesCountChanged)
                            {
                                updatevisual = true;
                                fullRedraw = true;
                            }
                            else if (args == ChartControl.ChartChangedArgs.NewHighLow)
                            {
                                needsUpdateBar = true;
                            }
                            // A global crosshair notice only counts while the hovered painting
                            // mode is Candles. Either way it also falls to the final else and
                            // marks the main layer for update.
                            if (args == ChartControl.ChartChangedArgs.GlobalCrosshair && this.Chart.Parameters.HoveredPaintingMode == PaintingMode.Candles)
                            {
                                crosshair = true;
                            }
                            // Only mouse moves, drawing object changes and indicator changes skip
                            // the main layer update. Every other notice falls through to the final
                            // else.
                            if (args == ChartControl.ChartChangedArgs.MousePositionChanged)
                            {
                                mouseMoved = true;
                            }
                            else if (args == ChartControl.ChartChangedArgs.DrawingObjects)
                            {
                                needsUpdateObjects = true;
                            }
                            else if (args == ChartControl.ChartChangedArgs.Indicators)
                            {
                                // Indicator changes are only redrawn when the last bar is the one
                                // being shown. For example, with 100 candles this needs
                                // НомерПоследнейСвечки to be 99.
                                if (this.Chart.Parameters.НомерПоследнейСвечки == this.Chart.Data.Candles.Count - 1)
                                {
                                    updateIndicators = true;
                                }
                            }
                            else if (args == ChartControl.ChartChangedArgs.CandlesCountChanged)
                            {
                                if (this.Chart.Parameters.НомерПоследнейСвечки == this.Chart.Data.Candles.Count - 1) //to keep showing last bar always
                                {
                                    needsUpdateMain = true;
                                }
                            }
                            else
                            {
                                needsUpdateMain = true;
                            }
                        }
                        // The list is cleared even when the chart is hidden below, so notices
                        // received while hidden are discarded, not replayed later.
                        this.pendingChanges.Clear();
                    }

                    if (this.Chart.IsVisible)
                    {
                        if (updatevisual)
                        {
                            // Rescale, then recompute coordinates, then recompute proportional
                            // data. Each step uses the result of the step before it.
                            this.Chart.AutoScaleChart();
                            this.Chart.UpdateCoordinates();
                            this.Chart.Data.RecalculateProportional();
                            needsUpdateMain = true;
                            this.lastAutoScaleTime = DateTime.Now;
                        }
                        else if (needsUpdateBar)
                        {
                            // The sleep only runs when the last autoscale is over 50 ms old. For
                            // example, 80 ms after the last autoscale the thread waits 30 ms
                            // before rescaling; at 20 ms it rescales at once.
                            if (DateTime.Now > this.lastAutoScaleTime.AddMilliseconds(50))
                            {
                                Thread.Sleep(30);
                            }
                            Trace.WriteLine(ResourceStrings.LookupString(-1879457479));
                            this.Chart.AutoScaleChart();
                            needsUpdateMain = true;
                            this.lastAutoScaleTime = DateTime.Now;
                        }

                        // With no flag set, for example when only an ignored crosshair notice
                        // arrived, nothing is redrawn and the loop waits again.
                        if (!needsUpdateMain && !mouseMoved && !needsUpdateObjects && !updateIndicators && !crosshair)
                        {
                            continue;
                        }
                        if (crosshair)
                        {
                            // The mouse layer is refreshed on this thread, then RefreshChart is
                            // queued on the UI thread through DispatchRedraw.
                            this.Chart.Drawer.UpdateMouseLayout();
                            this.DispatchRedraw();
                        }
                        if (needsUpdateMain)
                        {
                            this.Chart.Drawer.NeedUpdateMain = true;
                        }
                        // The argument is true for layout changes, mouse moves or drawing object
                        // changes. It is false when only the main layer or the indicators changed.
                        this.chartRefresher.RequestRedraw(fullRedraw || mouseMoved || needsUpdateObjects);
                    }
                }
            }
            catch (Exception ex)
            {
                // Because this catch sits inside the outer loop, the thread returns to waiting on
                // the signal after an error.
                LoggerHelper.LogError(this, string.Empty, ex);
            }
            }
        }

        /// <summary>
        /// Does nothing while the window itself is hidden. Otherwise RefreshChart is queued through
        /// GuiAsync. Exceptions are swallowed.
        /// </summary>
        private void DispatchRedraw()
        {
            try
            {
                if (!this.IsVisible)
                {
                    return;
                }

                this.Dispatcher.GuiAsync(new Action(this.RefreshChart));
            }
            catch
            {

            }
        }

        #region Implementation of ILoggerSource

        public LoggingLevel LoggingLevel
        {
            get
            {
                return this.logLevel;
            }
            set
            {
                this.logLevel = value;
            }
        }

        #endregion

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// Add and remove read the field, build a new combined delegate and swap it in only if the
        /// field still holds the value read. If another thread changed it in between, the loop
        /// retries with the newer value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var handler = this.propertyChangedHandler;
                PropertyChangedEventHandler newHandler;
                do
                {
                    newHandler = handler;
                    var value2 = (PropertyChangedEventHandler)Delegate.Combine(newHandler, value);
                    handler = Interlocked.CompareExchange(ref this.propertyChangedHandler, value2, newHandler);
                }
                while (handler != newHandler);
            }
            remove
            {
                var handler = this.propertyChangedHandler;
                PropertyChangedEventHandler newHandler;
                do
                {
                    newHandler = handler;
                    var value2 = (PropertyChangedEventHandler)Delegate.Remove(newHandler, value);
                    handler = Interlocked.CompareExchange(ref this.propertyChangedHandler, value2, newHandler);
                }
                while (handler != newHandler);
            }
        }
        
        /// <summary>
        /// The field is copied to a local first, so a handler removed on another thread after the
        /// null check cannot make the call fail.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = this.propertyChangedHandler;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Window state is restored after the base call, once the window's native handle
            // exists.
            this.RestoreWindowState();
        }

        #endregion

        /// <summary>
        /// Handlers are kept in captionHandler, using the same retry loop as PropertyChanged.
        /// </summary>
        public event Action LoggingSettingsChanged
        {
            add
            {
                var handler = this.captionHandler;
                Action newHandler;
                do
                {
                    newHandler = handler;
                    var value2 = (Action)Delegate.Combine(newHandler, value);
                    handler = Interlocked.CompareExchange(ref this.captionHandler, value2, newHandler);
                }
                while (handler != newHandler);
            }
            remove
            {
                var handler = this.captionHandler;
                Action newHandler;
                do
                {
                    newHandler = handler;
                    var value2 = (Action)Delegate.Remove(newHandler, value);
                    handler = Interlocked.CompareExchange(ref this.captionHandler, value2, newHandler);
                }
                while (handler != newHandler);
            }
        }

        /// <summary>
        /// Returns the caption field as it stands.
        /// </summary>
        public override string ToString()
        {
            return this.caption;
        }
    }
}
