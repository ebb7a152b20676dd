/*
 * Lets the user pick a data source by name and opens that source's connection window. The list
 * comes from the dictionary passed in, or from a default set of one parameter object per
 * connection kind, keyed by its Type. Before connecting to a source that supports trading, the
 * connect handler may show up to two warnings with a "don't show again" option, one about
 * server-side OCO and one about stop orders, and records each shown warning in TradeNameStore so
 * it is not shown again. Any exception in that path is only logged at debug level.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SyveFen.ConnectionWindows;
using OBVENO.Common.Logging;
using OBVENO.View;
using OBVENO.View.WPFMessageBox.Controls;

namespace ChartWindows
{
    public sealed partial class HelpWindow : StyledWindow
    {
        /// <summary>
        /// Keyed by source name; the list shows these keys, and the selected key is looked up here
        /// on connect.
        /// </summary>
        private readonly Dictionary<string, IConnectionParams> connections;

        public HelpWindow() : this(null) { }

        /// <summary>Lists the given sources by name; without any, one of each kind the program connects to.</summary>
        public HelpWindow(Dictionary<string, IConnectionParams> sources)
        {
            InitializeComponent();
            connections = sources ?? new Dictionary<string, IConnectionParams>();
            // Duplicate Type values are skipped, so the first parameter object of each Type is the
            // one kept.
            if (sources == null)
                foreach (IConnectionParams p in new IConnectionParams[] { new CQGConnectionParams(), new RithmicConnectionParams(), new RithmicPlusConnectionParams(), new IBConnectionParams(), new IQFeedConnectionParams(), new OECConnectionParams(), new NinjaConnectionParams(), new PlazaConnectionParams(), new QuikConnectionParams(), new SmartComConnectionParams(), new TransaqConnectionParams(), new SBEConnectionParams(), new FixConnectionParams(), new BlackwoodConnectionParams(), new T4ConnectionParams(), new TTConnectionParams(), new DemoParams() })
                    if (!connections.ContainsKey(p.Type)) connections.Add(p.Type, p);
            SourceList.ItemsSource = connections.Keys;
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sourceName = (string) SourceList.SelectedItem;
                // With nothing selected, sourceName is null and ContainsKey throws; the catch
                // below logs it and the window stays open.
                if (connections.ContainsKey(sourceName))
                {
                    var connectionParams = connections[sourceName];
                    if (connectionParams.GetDataFeedConnector().IsSupportedTradingFunctions)
                    {
                        // The warning key is the source name plus a fixed suffix, so the choice is
                        // remembered per source and per warning.
                        if (!connectionParams.GetDataFeedConnector().IsSupportedServerOCO &&
                            !TradeNameStore.ContainsName(sourceName + ResourceStrings.LookupString(-1879456618)))
                        {
                            var dontShowAgainWindow = new DontShowAgainWindow(
                                    sourceName + ResourceStrings.LookupString(-1879456618), string.Format(SyveFen.Properties.Resources.ServerOcoWarningFormat(), sourceName,
                                        ResourceStrings.LookupString(-1879456636)))
                                {
                                    Owner = this
                                };
                            bool? @boolean = dontShowAgainWindow.ShowDialog();
                            // Only an explicit false cancels the connect; true or null goes on and
                            // records the warning as shown.
                            if (@boolean == false)
                            {
                                return;
                            }

                            TradeNameStore.AddName(sourceName + ResourceStrings.LookupString(-1879456618));
                        }

                        if (!connectionParams.GetDataFeedConnector().IsSupportedStopOrders &&
                            !TradeNameStore.ContainsName(sourceName + ResourceStrings.LookupString(-1879456666)))
                        {
                            var dontShowAgainWindow = new DontShowAgainWindow(
                                    sourceName + ResourceStrings.LookupString(-1879456666),
                                    SyveFen.Properties.Resources.StopOrdersWarning());
                            dontShowAgainWindow.Owner = this;
                            bool? @boolean = dontShowAgainWindow.ShowDialog();
                            if (@boolean == false)
                            {
                                return;
                            }

                            TradeNameStore.AddName(sourceName + ResourceStrings.LookupString(-1879456666));
                        }
                    }

                    // The connection window is given this window's owner, because this window
                    // closes right after.
                    connections[sourceName].ShowConnectionWindow(Owner, true);
                    Close();
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
