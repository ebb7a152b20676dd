/*
 * Manages named layouts and the main window's menu commands. Layouts holds the known layout names
 * and CurrentLayout holds the active one. RenameLayout, SwitchLayout and RemoveLayout first update
 * that list, then walk snapshots of the tracked window collections to retag, save, close or
 * re-show windows. Last, they rebuild the layouts panel's buttons if the panel still exists.
 * RemoveLayout ends in SwitchLayout on every path, so the close-and-refresh pass runs after each
 * removal. The other handlers open owned dialogs, start processes from looked-up strings, or show
 * the layouts panel, creating a new one once the old one is disposed.
 */
namespace ChartWindows
{
    using OBVENO.Common.Logging;
    using OBVENO.Types;
    using OBVENO.View;
    using OBVENO.View.WPFMessageBox;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Retags every window that carries oldName with newName and makes newName current. For
        /// example, with Layouts = [A], renaming A to B removes A and adds B, leaving [B]. If
        /// oldName equals the looked-up name checked below, it is added when missing and never
        /// removed.
        /// </summary>
        public void RenameLayout(string oldName, string newName)
        {
            LayoutNameFilter filter = new LayoutNameFilter();
            filter.ExpectedLayoutName = oldName;
            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879458902), new object[0]);
            CurrentLayout = newName;
            // Together with the next check, this keeps the looked-up layout name in the list while
            // any other old name ends up removed.
            if (!Layouts.Contains(filter.ExpectedLayoutName))
            {
                Layouts.Add(filter.ExpectedLayoutName);
            }
            if (filter.ExpectedLayoutName != ResourceStrings.LookupString(-1879447386) && Layouts.Contains(filter.ExpectedLayoutName))
            {
                Layouts.Remove(filter.ExpectedLayoutName);
            }
            if (!Layouts.Contains(newName))
            {
                Layouts.Add(newName);
            }

            // The filter runs before any window is retagged. Once LayoutName changes, the matches
            // would change, which is why ToList materializes each selection here.
            List<IChartWindow> charts = ConnectionProfiles.Where(filter.MatchesLayoutName).ToList();
            List<TickClusterWindow> clusters = SecurityGroups.Where(filter.MatchesLayoutName).ToList();
            List<SpreadTapeWindow> spreads = PanelLayouts.Where(filter.MatchesLayoutName).ToList();
            List<AllPriceWindow> allPrices = AllPriceWindows.Where(filter.MatchesLayoutName).ToList();
            List<FloatLayoutWindow> floats = ConnectorItems.Where(filter.MatchesLayoutName).ToList();
            List<DialogLayoutWindow> dialogs = AccountItems.Where(filter.MatchesLayoutName).ToList();
            List<StyledWindow> windows = OpenWindows.Where(window => !window.IsDisposed).ToList();

            // Open windows are matched by their own ILayoutItem tag rather than by the filter;
            // windows without that interface are skipped.
            foreach (StyledWindow window in windows)
            {
                ILayoutItem item = window as ILayoutItem;
                if (item != null && item.LayoutName == filter.ExpectedLayoutName)
                {
                    item.LayoutName = newName;
                    item.Save();
                }
            }
            // Each window kind is retagged through its own setter and then either saved or has its
            // visibility reapplied, matching what SwitchLayout does for the same kind.
            foreach (DialogLayoutWindow dialog in dialogs)
            {
                dialog.SetLayoutName(newName);
                dialog.ApplyTaskbarVisibility();
            }
            foreach (IChartWindow chart in charts)
            {
                chart.LayoutName = newName;
                chart.Save();
            }
            foreach (TickClusterWindow cluster in clusters)
            {
                cluster.LayoutName = newName;
                cluster.Save();
            }
            foreach (SpreadTapeWindow spread in spreads)
            {
                spread.SetLayoutName(newName);
                spread.UpdateVisibility();
            }
            foreach (AllPriceWindow allPrice in allPrices)
            {
                allPrice.LayoutName = newName;
                allPrice.UpdateVisibility();
            }
            foreach (FloatLayoutWindow floating in floats)
            {
                floating.SetLayoutName(newName);
                floating.ApplyVisibility();
            }
            // The panel is rebuilt only while it is alive; ShowLayoutMonitor creates a fresh one
            // on demand.
            if (!layoutsPanel.IsDisposed)
            {
                layoutsPanel.BuildLayoutButtons();
            }
        }

        /// <summary>
        /// Makes layoutName current, lists it if new and selects it in notificationList. It then
        /// reconciles every window with Layouts: a window whose layout name is not listed is
        /// closed, or restored for charts. Every window in the snapshots is then saved or has its
        /// visibility refreshed. This pass is what removes windows still tagged with a name that
        /// RemoveLayout took out.
        /// </summary>
        public void SwitchLayout(string layoutName)
        {
            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879458940) + layoutName, new object[0]);
            CurrentLayout = layoutName;
            if (!Layouts.Contains(layoutName))
            {
                Layouts.Add(layoutName);
            }
            notificationList.SelectedItem = layoutName;

            // Copying with ToList means the loops below do not enumerate the live collections, so
            // they stay valid if closing a window changes those collections.
            List<IChartWindow> charts = ConnectionProfiles.Where(IsLayoutAlive).ToList();
            List<TickClusterWindow> clusters = SecurityGroups.Where(IsChildAlive).ToList();
            List<SpreadTapeWindow> spreads = PanelLayouts.Where(IsToolAlive).ToList();
            List<AllPriceWindow> allPrices = AllPriceWindows.Where(IsDialogAlive).ToList();
            List<FloatLayoutWindow> floats = ConnectorItems.Where(IsFloatingAlive).ToList();
            List<DialogLayoutWindow> dialogs = AccountItems.Where(dialog => !dialog.IsDisposed).ToList();
            List<StyledWindow> windows = OpenWindows.Where(window => !window.IsDisposed).ToList();

            foreach (StyledWindow window in windows)
            {
                ILayoutItem item = window as ILayoutItem;
                if (item != null)
                {
                    if (!Layouts.Contains(item.LayoutName))
                    {
                        window.Close();
                    }
                    // Save runs whether or not the window was just closed.
                    item.Save();
                }
            }
            foreach (DialogLayoutWindow dialog in dialogs)
            {
                if (!Layouts.Contains(dialog.GetLayoutName()))
                {
                    dialog.Close();
                }
                dialog.ApplyTaskbarVisibility();
            }
            foreach (IChartWindow chart in charts)
            {
                if (!Layouts.Contains(chart.LayoutName))
                {
                    // Charts outside the listed layouts are restored instead of closed, then saved
                    // like the others.
                    chart.Restore();
                }
                chart.Save();
            }
            foreach (TickClusterWindow cluster in clusters)
            {
                if (!Layouts.Contains(cluster.LayoutName))
                {
                    cluster.Close();
                }
                cluster.Save();
            }
            foreach (SpreadTapeWindow spread in spreads)
            {
                if (!Layouts.Contains(spread.GetLayoutName()))
                {
                    spread.Close();
                }
                spread.UpdateVisibility();
            }
            foreach (AllPriceWindow allPrice in allPrices)
            {
                if (!Layouts.Contains(allPrice.LayoutName))
                {
                    allPrice.Close();
                }
                allPrice.UpdateVisibility();
            }
            foreach (FloatLayoutWindow floating in floats)
            {
                if (!Layouts.Contains(floating.GetLayoutName()))
                {
                    floating.Close();
                }
                floating.ApplyVisibility();
            }
            // Rows gets a snapshot but no disposed filter, unlike the collections above.
            foreach (NewsWindow row in Rows.ToList())
            {
                if (!Layouts.Contains(row.LayoutName))
                {
                    row.Close();
                }
                row.UpdateVisibility();
            }
            if (!layoutsPanel.IsDisposed)
            {
                layoutsPanel.BuildLayoutButtons();
            }
        }

        /// <summary>
        /// Drops layoutName and, if it was current, falls back to another layout. For example, with
        /// Layouts [A,B] and current A, removing A leaves [B] and switches to B. Removing B while A
        /// is current just reruns SwitchLayout(A), which closes B's windows.
        /// </summary>
        public void RemoveLayout(string layoutName)
        {
            LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879458960) + layoutName, new object[0]);
            if (Layouts.Contains(layoutName))
            {
                Layouts.Remove(layoutName);
            }
            if (layoutName == CurrentLayout)
            {
                if (Layouts.Count != 0)
                {
                    SwitchLayout(Layouts[0]);
                    return;
                }
                // With no layouts left, this switches to the looked-up default name, which
                // SwitchLayout adds back and makes current. Execution then falls through, so the
                // line below switches to that same name a second time.
                SwitchLayout(ResourceStrings.LookupString(-1879447386));
            }
            SwitchLayout(CurrentLayout);
        }

        /// <summary>
        /// Picks one of three modal dialogs. A successful account permission shows the slideshow;
        /// otherwise a demo account gets an information box, and any other account gets the spread
        /// dialog.
        /// </summary>
        private void OpenAccountDialog(object sender, RoutedEventArgs e)
        {
            if (AppSession.GetAccountPermission() == AccountPermission.Success)
            {
                SlideshowWindow slideshow = new SlideshowWindow();
                slideshow.Owner = this;
                slideshow.ShowDialog();
                return;
            }
            if (AppSession.AccountType == SyveFen.AccountType.Demo)
            {
                WPFMessageBox.Show(this, SyveFen.Properties.Resources.DemoAccountText(), string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            SpreadDialog dialog = new SpreadDialog();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Hands the looked-up string to Process.Start, which throws out of this handler if the
        /// process cannot be started.
        /// </summary>
        private void OpenLinkOne(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(ResourceStrings.LookupString(-1879458965));
        }

        private void OpenLinkTwo(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(ResourceStrings.LookupString(-1879459011));
        }

        private void OpenLinkThree(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(ResourceStrings.LookupString(-1879459077));
        }

        private void ShowAlerts(object sender, RoutedEventArgs e)
        {
            AppSession.Alerts.Show();
        }

        private void OpenOwnedOptionsDialog(object sender, RoutedEventArgs e)
        {
            PageManagerWindow window = new PageManagerWindow(this);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenOwnedToolDialog(object sender, RoutedEventArgs e)
        {
            TimeZoneWindow window = new TimeZoneWindow(this);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenPanelSetupDialog(object sender, RoutedEventArgs e)
        {
            TimeAndSales.Windows.ScreenerWindow window = new TimeAndSales.Windows.ScreenerWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenGridSetupDialog(object sender, RoutedEventArgs e)
        {
            AboutWindow2 window = new AboutWindow2();
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// While auto-connect is active, a message box is shown in place of the connections window.
        /// </summary>
        private void OpenLicenseInfoDialog(object sender, RoutedEventArgs e)
        {
            if (AppSession.IsAutoConnect())
            {
                WPFMessageBox.Show(this, SyveFen.Properties.Resources.ConnectionsUnavailableText(), SyveFen.Properties.Resources.ConnectionsUnavailableTitle(), MessageBoxButton.OK);
                return;
            }
            ConnectionsWindow window = new ConnectionsWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void OpenOwnedReportDialog(object sender, RoutedEventArgs e)
        {
            ReportWindow window = new ReportWindow(this);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Rebinding the layout store and rebuilding the buttons on every call keeps an existing
        /// panel in step with any layout changes made since it was built.
        /// </summary>
        public void ShowLayoutMonitor(object sender, RoutedEventArgs e)
        {
            if (layoutsPanel.IsDisposed)
            {
                layoutsPanel = new LayoutsPanelWindow();
            }
            layoutsPanel.SetLayoutStore(this);
            layoutsPanel.BuildLayoutButtons();
            layoutsPanel.Show();
        }

        /// <summary>
        /// Unlike the other handlers, this shows the window modelessly, so the method returns at
        /// once.
        /// </summary>
        private void OpenModelessInfoWindow(object sender, RoutedEventArgs e)
        {
            AboutWindow window = new AboutWindow();
            window.Owner = this;
            window.Show();
        }
    }
}
