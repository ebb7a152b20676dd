/*
 * Builds the chart's history request and session layout from the current chart parameters, chooses
 * which template to use, and imports a template from a settings file. Importing clears the panels,
 * loads the stored JSON text, applies five string replacements in order, deserializes the result
 * and hands it to ApplyTemplate. Any failure along that path is logged, not thrown.
 */
#pragma warning disable 1591

namespace ChartWindows
{
    using SyveFen;
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.View;
    using System;
    using System.ComponentModel;
    using System.Windows.Markup;

    public sealed partial class ChartWindow : StyledWindow, ILoggerSource, IInstrumentObserver, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Passes the chart type as an int, along with the live source, period value, loader and
        /// reversal and tick settings.
        /// </summary>
        private TradeMarkerItem CreateHistoryRequest()
        {
            // The history window ends at Enddate and starts DaysToLoad days earlier, e.g. an end on day 10
            // with DaysToLoad 3 starts on day 7.
            return new TradeMarkerItem(
                Chart.Data.LiveSource,
                Chart.Parameters.GetPeriodValue(),
                chartLoader,
                Chart.Parameters.Enddate.AddDays(-Chart.Parameters.DaysToLoad),
                Chart.Parameters.Enddate,
                (int)Chart.Parameters.ChartType,
                Chart.Parameters.ReversalBarsProveValue,
                Chart.Parameters.TickTrend,
                Chart.Parameters.TickReversal);
        }

        private TradeSession CreateChartLayout()
        {
            // Describes the same time range as the history request, but as DaysToLoad plus Enddate
            // rather than start and end dates, and adds the tracked index and scale settings.
            return new TradeSession(
                Chart.Data.Instrument,
                eventSource.TrackedIndex,
                Chart.Parameters.DaysToLoad,
                Chart.Parameters.Enddate,
                Chart.Parameters.GetPeriodValue(),
                Chart.Parameters.ChartType,
                Chart.Parameters.ReversalBarsProveValue,
                Chart.Data.IsHistoryOnly,
                Chart.Parameters.TickTrend,
                Chart.Parameters.TickReversal,
                Chart.Parameters.ChartScale,
                Chart.Parameters.ScaleByLowerValue);
        }

        public ChartTemplate ResolveTemplate()
        {
            // The cached template is reused only when showVolume is set and one exists. Otherwise
            // a new template is built from OnTop and the trading settings on each call.
            if (showVolume && currentTemplate != null)
            {
                return currentTemplate;
            }

            return Chart.Data.CreateTemplate(OnTop, Chart.TradingManager.TradingSettings);
        }

        public void ImportTemplate(string fileName)
        {
            try
            {
                // ClearPanels runs inside the try, so its exceptions are logged the same way.
                Chart.Data.ClearPanels();
                string json = SettingsStorage.Load(fileName, ResourceStrings.LookupString(-1879441842));

                // The replacements run in sequence on the output of the previous one, so changing
                // their order can change the resulting text.
                string oldValue = ResourceStrings.LookupString(-1879441858);
                string newValue = ResourceStrings.LookupString(-1879441888);
                json = json.Replace(oldValue, newValue);

                oldValue = ResourceStrings.LookupString(-1879441901);
                newValue = ResourceStrings.LookupString(-1879441915);
                json = json.Replace(oldValue, newValue);

                oldValue = ResourceStrings.LookupString(-1879457291);
                newValue = ResourceStrings.LookupString(-1879457305);
                json = json.Replace(oldValue, newValue);

                oldValue = ResourceStrings.LookupString(-1879457324);
                newValue = ResourceStrings.LookupString(-1879457338);
                json = json.Replace(oldValue, newValue);

                oldValue = ResourceStrings.LookupString(-1879457350);
                newValue = ResourceStrings.LookupString(-1879457364);
                json = json.Replace(oldValue, newValue);

                ChartTemplate template = JSONHelper.Deserialize<ChartTemplate>(json);
                // A null result falls back to a default template, so ApplyTemplate always receives
                // an instance.
                if (template == null)
                {
                    template = new ChartTemplate();
                }

                ApplyTemplate(template);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. A failure after ClearPanels leaves the panels
                // cleared.
                LoggerHelper.LogDebug(this, ex.Message, new object[0]);
            }
        }
    }
}
