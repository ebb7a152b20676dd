/*
 * Filters and helper objects the main window uses to pick windows, orders, positions and
 * portfolios out of collections, and to copy results into its shared lists. Static predicates test
 * one object's disposed flag, state or volume. The nested classes hold their inputs in public
 * fields (a layout name, a portfolio, a target window), and these must be assigned before their
 * method runs. The collectors write into the window's orders and portfolios lists. LayoutRestorer
 * rebuilds the static Layouts name list, and BalloonNotifier shows a tray notification through the
 * Instance singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;
using Hardcodet.Wpf.TaskbarNotification;

namespace ChartWindows
{
    public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Persists the position through the session's data cache, passing false as-is as Save's
        /// second argument.
        /// </summary>
        private static void SavePosition(Position e)
        {
            AppSession.GetDataCache().Save(e, false);
        }

        /// <summary>
        /// Each Is...Alive or Is...Valid predicate returns true until its window is disposed, so
        /// closed windows drop out of a filtered sequence.
        /// </summary>
        private static bool IsWindowAlive(StyledWindow e)
        {
            return !e.IsDisposed;
        }

        /// <summary>
        /// IChartWindow exposes the disposed flag as lowercase isDisposed, while the concrete
        /// window types use IsDisposed.
        /// </summary>
        private static bool IsLayoutAlive(IChartWindow e)
        {
            return !e.isDisposed;
        }

        private static bool IsChildAlive(TickClusterWindow e)
        {
            return !e.IsDisposed;
        }

        private static bool IsToolAlive(SpreadTapeWindow e)
        {
            return !e.IsDisposed;
        }

        private static bool IsDialogAlive(AllPriceWindow e)
        {
            return !e.IsDisposed;
        }

        private static bool IsFloatingAlive(FloatLayoutWindow e)
        {
            return !e.IsDisposed;
        }

        /// <summary>
        /// Performs the same test as IsLayoutAlive.
        /// </summary>
        private static bool IsLayoutValid(IChartWindow e)
        {
            return !e.isDisposed;
        }

        private static bool IsChildValid(TickClusterWindow e)
        {
            return !e.IsDisposed;
        }

        private static bool IsToolValid(SpreadTapeWindow e)
        {
            return !e.IsDisposed;
        }

        private static bool IsDialogValid(AllPriceWindow e)
        {
            return !e.IsDisposed;
        }

        private static bool IsDockAlive(DialogLayoutWindow e)
        {
            return !e.IsDisposed;
        }

        private void ShowErrorMessage()
        {
            WPFMessageBox.Show(this, "You do not have access to chosen layouts", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Only orders in the Active state pass. Every other state is excluded.
        /// </summary>
        private static bool IsOrderActive(Order e)
        {
            return e.State == OrderStates.Active;
        }

        /// <summary>
        /// Only a zero volume is rejected, so any nonzero volume counts as open.
        /// </summary>
        private static bool IsPositionOpen(Position e)
        {
            return e.Volume != 0;
        }

        private sealed class ClassFilter
        {
            /// <summary>
            /// TimeZone must be assigned before this runs, because its Target is read for each
            /// instrument and compared with the instrument's Class.
            /// </summary>
            public bool MatchesClass(Instrument2 e)
            {
                return e.Class == this.TimeZone.Target;
            }

            public SyveFen.TimeDiff.TimeZoneItem TimeZone;
        }

        private sealed class LayoutNameFilter
        {
            /// <summary>
            /// Every overload rejects disposed windows first and only then compares names with
            /// string equality. A window named "Main" matches "Main" but not "main".
            /// </summary>
            public bool MatchesLayoutName(IChartWindow e)
            {
                return !e.isDisposed && e.LayoutName == this.ExpectedLayoutName;
            }

            public bool MatchesLayoutName(TickClusterWindow e)
            {
                return !e.IsDisposed && e.LayoutName == this.ExpectedLayoutName;
            }

            /// <summary>
            /// SpreadTapeWindow, FloatLayoutWindow and DialogLayoutWindow supply their name through
            /// GetLayoutName() instead of a LayoutName property.
            /// </summary>
            public bool MatchesLayoutName(SpreadTapeWindow e)
            {
                return !e.IsDisposed && e.GetLayoutName() == this.ExpectedLayoutName;
            }

            public bool MatchesLayoutName(AllPriceWindow e)
            {
                return !e.IsDisposed && e.LayoutName == this.ExpectedLayoutName;
            }

            public bool MatchesLayoutName(FloatLayoutWindow e)
            {
                return !e.IsDisposed && e.GetLayoutName() == this.ExpectedLayoutName;
            }

            public bool MatchesLayoutName(DialogLayoutWindow e)
            {
                return !e.IsDisposed && e.GetLayoutName() == this.ExpectedLayoutName;
            }

            public string ExpectedLayoutName;
        }

        private sealed class OrderCollector
        {
            /// <summary>
            /// Appends each order to the window's orders list in enumeration order. Both Window and
            /// Orders must be set first.
            /// </summary>
            public void CollectOrders()
            {
                foreach (Order item in this.Orders)
                {
                    this.Window.orders.Add(item);
                }
            }

            public MainWindow Window;

            public IEnumerable<Order> Orders;
        }

        private sealed class PortfolioFilter
        {
            /// <summary>
            /// Requires both the same portfolio and a nonzero volume. For example, a position in
            /// this portfolio with volume 0 is rejected.
            /// </summary>
            public bool IsPortfolioPositionOpen(Position e)
            {
                return e.Portfolio == this.Portfolio && e.Volume != 0;
            }

            public bool IsPortfolioOrderFilled(Order e)
            {
                // Passes orders that belong to this portfolio and are in the Active state.
                return e.Portfolio == this.Portfolio && e.State == OrderStates.Active;
            }

            public bool IsSamePortfolio(Position e)
            {
                return e.Portfolio == this.Portfolio;
            }

            public Portfolio Portfolio;
        }

        private sealed class PortfolioCollector
        {
            public void CollectUnlockedPortfolios()
            {
                // Locked portfolios are skipped. The lock on the shared portfolios list is taken
                // separately for each add, so other code that locks the same list sees whole
                // additions.
                foreach (Portfolio portfolio in this.Portfolios)
                {
                    if (!portfolio.IsLocked)
                    {
                        lock (this.Window.portfolios)
                        {
                            this.Window.portfolios.Add(portfolio);
                        }
                    }
                }
            }

            public MainWindow Window;

            public IEnumerable<Portfolio> Portfolios;
        }

        private sealed class BalloonNotifier
        {
            public void ShowBalloonTip()
            {
                // Does nothing once the tray icon is disposed. IsWarning selects the Error icon
                // and otherwise Info is used. Any exception is logged at debug level with the
                // exception text on a new line, and it is not rethrown.
                try
                {
                    if (!MainWindow.Instance.trayIcon.IsDisposed)
                    {
                        MainWindow.Instance.trayIcon.ShowBalloonTip(this.Title, this.Message, this.IsWarning ? BalloonIcon.Error : BalloonIcon.Info);
                    }
                }
                catch (Exception ex)
                {
                    MainWindow.Instance.LogDebug("ShowNotifyBallonTip: " + Environment.NewLine + "{0}", new object[]
                    {
                        ex
                    });
                }
            }

            public string Title;

            public string Message;

            public bool IsWarning;
        }

        private sealed partial class LayoutRestorer
        {
            public void RestoreLayouts()
            {
                // When ClearExisting is set, the static Layouts list is emptied first. Each name
                // is then added only if it is absent, so the names A, B, A on an empty list give
                // A, B.
                if (this.Context.ClearExisting)
                {
                    MainWindow.Layouts.Clear();
                }
                foreach (string name in this.LayoutNames)
                {
                    if (!MainWindow.Layouts.Contains(name))
                    {
                        MainWindow.Layouts.Add(name);
                    }
                }
            }

            /// <summary>
            /// RestoreLayouts reads ClearExisting from Context and reads LayoutNames. It does not
            /// read Workspace.
            /// </summary>
            public LoadContext Context;

            public SyveFen.WorkSpace Workspace;

            public List<string> LayoutNames;

            private static Func<Type, bool> IsLayoutType;

            private static Func<Type, Guid> GetLayoutTypeGuid;

            private static Func<Type, bool> IsWorkspaceType;
        }
    }
}
