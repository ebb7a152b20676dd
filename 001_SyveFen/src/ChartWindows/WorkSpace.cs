/*
 * Restores a saved workspace onto the main window, and defines small helper objects that each
 * carry a few captured values into a predicate or an action. LayoutRestorer.LoadWindowSettings
 * reads Workspace and asks the owning MainWindow (Context.Owner) to reopen windows in a fixed
 * order: tick charts, tapes, spread tapes, limit tapes, all-price windows, trading DOMs, alerts,
 * plain charts, spread charts, news windows, and finally generic StyledWindow types found by
 * reflection and matched by type GUID. The matcher classes test an instrument's Name against a
 * saved setting's instrument field. The refresh and handler classes merge trades or positions into
 * shared collections under a lock, or apply connection, error, news and data-feed results to the
 * window. LayoutFilter selects windows that are not disposed and belong to a named layout.
 */
namespace ChartWindows
{
    using SyveFen;
    using SyveFen.other;
    using SyveFen.Properties;
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using OBVENO.Types;
    using OBVENO.View;
    using OBVENO.View.WPFMessageBox;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;

    public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged
    {
        private sealed partial class LayoutRestorer
        {
            /// <summary>
            /// Everything runs inside one try, so an exception in any step stops the steps after
            /// it, and the catch at the end only logs it. Generic saved windows are the exception:
            /// each one is guarded separately, so one bad entry does not stop the others.
            /// </summary>
            [CompilerGenerated]
            public void LoadWindowSettings()
            {
                TapeWindowSetting by;
                TickWindowSetting @as;

                try
                {
                    // Layout panel settings are optional. They are applied only when they are
                    // present and marked Visible.
                    if (this.Workspace.LayoutsSettings != null)
                    {
                        if (this.Workspace.LayoutsSettings.Visible)
                        {
                            this.Context.Owner.ApplyLayoutsPanelSettings(this.Workspace.LayoutsSettings);
                        }
                    }
                    // With CloseExisting set, the current windows are closed first, so the
                    // restored layout replaces them instead of being added to them.
                    if (this.Context.CloseExisting)
                    {
                        this.Context.Owner.CloseAllWindows();
                    }
                    // The enumerator is walked by hand and disposed in the finally, so it is
                    // released even if opening a window throws.
                    List<TickWindowSetting>.Enumerator enumerator = this.Workspace.tickCharts.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            TickWindowSetting current = enumerator.Current;
                            @as = current;
                            this.Context.Owner.OpenTickWindow(@as);
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }
                    List<TapeWindowSetting>.Enumerator enumerator2 = this.Workspace.tapes.GetEnumerator();
                    try
                    {
                        while (enumerator2.MoveNext())
                        {
                            TapeWindowSetting current2 = enumerator2.Current;
                            by = current2;
                            this.Context.Owner.OpenTapeWindow(by);
                        }
                    }
                    finally
                    {
                        enumerator2.Dispose();
                    }
                    List<SpreadTapeWindowSettings>.Enumerator enumerator3 = this.Workspace.sTapes.GetEnumerator();
                    try
                    {
                        while (enumerator3.MoveNext())
                        {
                            SpreadTapeWindowSettings cl = enumerator3.Current;
                            this.Context.Owner.OpenSpreadTapeWindow(cl);
                        }
                    }
                    finally
                    {
                        enumerator3.Dispose();
                    }
                    foreach (LimitTapeWindowSettings settings in this.Workspace.ltapes)
                    {
                        this.Context.Owner.OpenLimitTapeWindow(settings);
                    }
                    foreach (AllPriceWindowSettings settings2 in this.Workspace.aPrices)
                    {
                        this.Context.Owner.OpenAllPriceWindow(settings2);
                    }
                    foreach (TradingDOMSettings settings3 in this.Workspace.TradingDOMs)
                    {
                        this.Context.Owner.OpenTradingDomWindow(settings3);
                    }
                    if (this.Workspace.ShowAlert)
                    {
                        this.Context.Owner.RestoreAlertsWindow(this.Workspace.AlertWindow);
                    }
                    // Charts take two passes over the same list: every chart without
                    // SpreadSettings opens before any chart with them, whatever order they were
                    // saved in. For example, a saved list [spreadA, plainB] opens plainB first,
                    // then spreadA.
                    foreach (ChartWindowSetting settings4 in this.Workspace.charts)
                    {
                        if (settings4.SpreadSettings == null)
                        {
                            this.Context.Owner.OpenChartWindow(settings4);
                        }
                    }
                    foreach (ChartWindowSetting settings5 in this.Workspace.charts)
                    {
                        if (settings5.SpreadSettings != null)
                        {
                            this.Context.Owner.OpenChartWindow(settings5);
                        }
                    }
                    // News windows are built and shown here directly rather than through Owner,
                    // and UpdateVisibility runs only after Show.
                    foreach (SyveFen.View.NewsWindowSetting settings6 in this.Workspace.NewsWindows)
                    {
                        NewsWindow window = new NewsWindow(settings6);
                        window.Show();
                        window.UpdateVisibility();
                    }
                    // Builds a GUID-to-type map of StyledWindow subclasses from every assembly
                    // loaded in the current AppDomain. Saved generic windows are resolved against
                    // this map.
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    Func<Assembly, IEnumerable<Type>> selector = new Func<Assembly, IEnumerable<Type>>(this.FindWindowTypes);
                    // The key-selector delegate is created on first use and then reused from the
                    // field on later restores.
                    if (GetLayoutTypeGuid == null)
                    {
                        GetLayoutTypeGuid = new Func<Type, Guid>(GetTypeGuid);
                    }
                    // ToDictionary throws if two types report the same GUID. The outer catch then
                    // logs that, and the generic windows and the layout-button rebuild are
                    // skipped.
                    Dictionary<Guid, Type> dictionary = (from e in assemblies.SelectMany<Assembly, Type>(selector)
                        where IsNotNullType(e)
                        select e).ToDictionary<Type, Guid>(GetLayoutTypeGuid);
                    foreach (StyledWindowSettings settings7 in this.Workspace.WindowSettings)
                    {
                        try
                        {
                            Guid guid;
                            // WindowType must be a GUID string. Anything else is raised as an
                            // error and logged by the per-window catch below.
                            if (!Guid.TryParse(settings7.WindowType, out guid))
                            {
                                throw new InvalidOperationException(string.Format(ResourceStrings.LookupString(-1879459382), settings7.WindowType));
                            }
                            // A null result means no loaded StyledWindow subclass has this GUID,
                            // which is also reported as an error for this entry only.
                            Type type1 = dictionary.TryGetValue(guid);
                            if (type1 == null)
                            {
                                throw new InvalidOperationException(string.Format(ResourceStrings.LookupString(-1879443569), settings7.WindowType));
                            }
                            // Activator.CreateInstance needs a public parameterless constructor. A
                            // type without one throws here, is logged below, and the loop moves on
                            // to the next saved window.
                            StyledWindow window2 = (StyledWindow) Activator.CreateInstance(type1);
                            // The window is registered in OpenWindows before Load and Show run.
                            MainWindow.OpenWindows.Add(window2);
                            window2.Load(settings7);
                            window2.Show();
                        }
                        catch (Exception exception3)
                        {
                            LoggerHelper.LogError(this.Context.Owner, string.Format(ResourceStrings.LookupString(-1879443602), settings7.WindowType), exception3);
                        }
                    }
                    // The layout buttons are rebuilt only while the panel is still alive. A
                    // disposed panel is left alone.
                    if (!this.Context.Owner.layoutsPanel.IsDisposed)
                    {
                        this.Context.Owner.layoutsPanel.BuildLayoutButtons();
                    }
                }
                catch (Exception exception4)
                {
                    LoggerHelper.LogError(this.Context.Owner, ResourceStrings.LookupString(-1879459411), exception4);
                }
            }

            /// <summary>
            /// GetTypes runs eagerly inside the try, so a ReflectionTypeLoadException is caught
            /// here. The Where filter itself runs later, when SelectMany enumerates the result. On
            /// failure, the assembly name and each loader exception are logged, and an empty
            /// sequence is returned, so one unloadable assembly does not abort the restore.
            /// </summary>
            private IEnumerable<Type> FindWindowTypes(Assembly e)
            {
                IEnumerable<Type> enumerable;
                try
                {
                    if (IsWorkspaceType == null)
                    {
                        IsWorkspaceType = new Func<Type, bool>(IsStyledWindowType);
                    }
                    return e.GetTypes().Where<Type>(IsWorkspaceType);
                }
                catch (ReflectionTypeLoadException exception)
                {
                    LoggerHelper.LogError(this.Context.Owner, string.Format(ResourceStrings.LookupString(-1879459447), e.FullName), exception);
                    foreach (Exception exception2 in exception.LoaderExceptions)
                    {
                        LoggerHelper.LogError(this.Context.Owner, ResourceStrings.LookupString(-1879459497), exception2);
                    }
                    enumerable = Enumerable.Empty<Type>();
                }
                return enumerable;
            }

            /// <summary>
            /// Filters out null entries from the combined sequence of types before the dictionary
            /// is built.
            /// </summary>
            [CompilerGenerated]
            private static bool IsNotNullType(Type e)
            {
                return (e != null);
            }

            /// <summary>
            /// The dictionary key is Type.GUID, which is the value that a saved WindowType string
            /// must parse to.
            /// </summary>
            [CompilerGenerated]
            private static Guid GetTypeGuid(Type e)
            {
                return e.GUID;
            }

            /// <summary>
            /// IsSubclassOf is strict, so StyledWindow itself is excluded and only types derived
            /// from it qualify.
            /// </summary>
            [CompilerGenerated]
            private static bool IsStyledWindowType(Type e)
            {
                return e.IsSubclassOf(typeof(StyledWindow));
            }
        }

        /// <summary>
        /// Predicate state for finding the instrument a saved tape refers to. The comparison is an
        /// exact, case-sensitive string equality on Name.
        /// </summary>
        [CompilerGenerated]
        private sealed class TapeInstrumentMatcher
        {
            public TapeWindowSetting TapeSetting;

            [CompilerGenerated]
            public bool MatchesTapeInstrument(Instrument2 e)
            {
                return (e.Name == this.TapeSetting.instrument);
            }
        }

        /// <summary>
        /// Same Name comparison as the tape matcher, but against a trading DOM's saved instrument.
        /// </summary>
        [CompilerGenerated]
        private sealed class DomInstrumentMatcher
        {
            public TradingDOMSettings DomSetting;

            [CompilerGenerated]
            public bool MatchesDomInstrument(Instrument2 e)
            {
                return (e.Name == this.DomSetting.instrument);
            }
        }

        /// <summary>
        /// Same Name comparison, against a limit tape's saved instrument.
        /// </summary>
        [CompilerGenerated]
        private sealed class LimitInstrumentMatcher
        {
            public LimitTapeWindowSettings LimitSetting;

            [CompilerGenerated]
            public bool MatchesLimitInstrument(Instrument2 e)
            {
                return (e.Name == this.LimitSetting.instrument);
            }
        }

        /// <summary>
        /// Merges a batch of trades into ParentWindow.MyTrades, skipping any trade already present.
        /// </summary>
        [CompilerGenerated]
        private sealed class MyTradeRefresh
        {
            public MainWindow ParentWindow;
            public IEnumerable<MyTrade> Trades;

            [CompilerGenerated]
            public void SyncTrades()
            {
                // Locking the collection keeps each existence check and its Add together, as seen
                // by other code that locks the same object.
                lock (this.ParentWindow.MyTrades)
                {
                    IEnumerator<MyTrade> enumerator = this.Trades.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            // A fresh matcher is created for every incoming trade, so the
                            // predicate always compares against the current trade.
                            MainWindow.MyTradeRefresh.TradeMatcher matcher = new MainWindow.MyTradeRefresh.TradeMatcher();
                            matcher.Parent = this;
                            matcher.Trade = enumerator.Current;
                            // A linear scan per incoming trade. Say the list holds Id 5 on account
                            // A: an incoming Id 5 on account B is added, while another Id 5 on
                            // account A is skipped.
                            if (this.ParentWindow.MyTrades.FirstOrDefault<MyTrade>(new Func<MyTrade, bool>(matcher.HasSameId)) == null)
                            {
                                this.ParentWindow.MyTrades.Add(matcher.Trade);
                            }
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                }
            }

            [CompilerGenerated]
            internal sealed class TradeMatcher
            {
                public MainWindow.MyTradeRefresh Parent;
                public MyTrade Trade;

                /// <summary>
                /// Two trades count as the same only when both Id and Portfolio.AccountID match.
                /// Equal Ids on different accounts stay distinct.
                /// </summary>
                [CompilerGenerated]
                public bool HasSameId(MyTrade e)
                {
                    return ((e.Id == this.Trade.Id) && (e.Portfolio.AccountID == this.Trade.Portfolio.AccountID));
                }
            }
        }

        /// <summary>
        /// Predicate state for matching an all-price window's saved instrument by exact Name.
        /// </summary>
        private sealed class AllPriceSettingsHolder
        {
            public AllPriceWindowSettings AllPriceSetting;

            public bool MatchesAllPriceInstrument(Instrument2 e) => e.Name == this.AllPriceSetting.instrument;
        }

        /// <summary>
        /// Predicate state for matching a spread tape's saved instrument by exact Name.
        /// </summary>
        [CompilerGenerated]
        private sealed class SpreadInstrumentMatcher
        {
            public SpreadTapeWindowSettings SpreadSetting;

            [CompilerGenerated]
            public bool MatchesSpreadInstrument(Instrument2 e)
            {
                return (e.Name == this.SpreadSetting.instrument);
            }
        }

        /// <summary>
        /// Appends every position whose portfolio is not locked. Positions are not checked for
        /// duplicates, and positions in locked portfolios are dropped.
        /// </summary>
        [CompilerGenerated]
        private sealed class PositionRefresh
        {
            public MainWindow OwnerWindow;
            public IEnumerable<Position> Positions;

            [CompilerGenerated]
            public void AddUnlockedPositions()
            {
                foreach (Position position in this.Positions)
                {
                    if (!position.Portfolio.IsLocked)
                    {
                        bool flag = false;
                        try
                        {
                            // The lock is taken per position rather than for the whole loop. The
                            // ref flag becomes true only once the lock is held, so Exit runs only
                            // when Enter succeeded.
                            Monitor.Enter(this.OwnerWindow.positions, ref flag);
                            this.OwnerWindow.positions.Add(position);
                        }
                        finally
                        {
                            if (flag)
                            {
                                Monitor.Exit(this.OwnerWindow.positions);
                            }
                        }
                    }
                }
            }
        }

        [CompilerGenerated]
        private sealed class ConnectionResultHandler
        {
            public MainWindow ConnectionOwner;
            public ConnectionResult Result;

            /// <summary>
            /// Connected plays the connect sound, sets ServerIsConnected, logs success and returns
            /// early. Every other result falls through to the disconnect handling at the end.
            /// </summary>
            [CompilerGenerated]
            public void HandleConnectionResult()
            {
                if (this.Result == ConnectionResult.Connected)
                {
                    SoundsSettings.Connect();
                    this.ConnectionOwner.ServerIsConnected = true;
                    MainWindow.LogToView("SYVEFEN: " + SyveFen.Properties.Resources.ServerName(), SyveFen.Properties.Resources.ConnectedMessage(), false);
                    return;
                }
                // A second connection and a kick each show a modal error box. Any other
                // non-Connected result is logged with its error flag set to true instead.
                if (this.Result == ConnectionResult.SecondConnection)
                {
                    WPFMessageBox.Show(this.ConnectionOwner, SyveFen.Properties.Resources.SecondConnectionMessage(), SyveFen.Properties.Resources.ErrorCaption(), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (this.Result == ConnectionResult.Kicked)
                {
                    WPFMessageBox.Show(this.ConnectionOwner, "Your workspace has been unassigned by administrator", SyveFen.Properties.Resources.ErrorCaption(), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    MainWindow.LogToView("SYVEFEN: " + SyveFen.Properties.Resources.ServerName(), SyveFen.Properties.Resources.ConnectionFailedMessage(), true);
                }
                // Reached for every result except Connected, so the disconnect sound and the false
                // flag follow each failure case.
                SoundsSettings.Disconnect();
                this.ConnectionOwner.ServerIsConnected = false;
            }
        }

        private sealed class ConnectionErrorHandler
        {
            public MainWindow Owner;
            public string Message;

            /// <summary>
            /// Shows the stored message modally over Owner, with the error caption and the Hand
            /// icon.
            /// </summary>
            public void ShowError() => WPFMessageBox.Show(this.Owner, this.Message, SyveFen.Properties.Resources.ErrorCaption(), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private sealed class NewsHandler
        {
            public News News;

            /// <summary>
            /// Forwards the captured news item to the session's market data store.
            /// </summary>
            public void DisplayNews() => AppSession.GetMarketDataStore().AddNews(this.News);
        }

        [CompilerGenerated]
        private sealed class ConnectionStateHandler
        {
            public MainWindow StatusOwner;
            public TradingCore.TradingCoreConnectionState State;
            public string Tooltip;

            /// <summary>
            /// Only Disconnected and Connected change DataFeedIsConnected, so any other state keeps
            /// the previous value. The tooltip is updated for every state.
            /// </summary>
            [CompilerGenerated]
            public void UpdateConnectionStatus()
            {
                if (this.State == TradingCore.TradingCoreConnectionState.Disconnected)
                {
                    this.StatusOwner.DataFeedIsConnected = false;
                }
                if (this.State == TradingCore.TradingCoreConnectionState.Connected)
                {
                    this.StatusOwner.DataFeedIsConnected = true;
                }
                this.StatusOwner.dataFeedStatusText.ToolTip = this.Tooltip;
            }
        }

        [CompilerGenerated]
        private sealed class InstrumentLookup
        {
            public Instrument2 Instrument;
            public string InstrumentName;

            /// <summary>
            /// Exact, case-sensitive match on InstrumentName.
            /// </summary>
            [CompilerGenerated]
            public bool MatchesName(Instrument2 e)
            {
                return e.Name == this.InstrumentName;
            }

            /// <summary>
            /// Selects current, non-spread instruments of the same Class as Instrument. Instrument
            /// must be set before this runs.
            /// </summary>
            [CompilerGenerated]
            public bool MatchesSymbolClass(Instrument2 e)
            {
                return (e.Type != SymbolType.Spread) && (e.Class == this.Instrument.Class) && e.IsCurrent;
            }
        }

        [CompilerGenerated]
        private sealed partial class LayoutFilter
        {
            /// <summary>
            /// Each predicate below excludes disposed windows and then requires the window's layout
            /// name to equal LayoutName exactly.
            /// </summary>
            public string LayoutName;

            [CompilerGenerated]
            public bool MatchesActiveLayout(IChartWindow e)
            {
                return (!e.isDisposed && (e.LayoutName == this.LayoutName));
            }

            [CompilerGenerated]
            public bool MatchesLayoutWindow(TickClusterWindow e)
            {
                return (!e.IsDisposed && (e.LayoutName == this.LayoutName));
            }

            /// <summary>
            /// Tool windows, active windows and account items expose their layout name through
            /// GetLayoutName(), whereas the other window kinds use a LayoutName member.
            /// </summary>
            public bool MatchesToolWindow(ToolWindow e) => !e.IsDisposed && e.GetLayoutName() == this.LayoutName;
            public bool MatchesDialogWindow(DialogWindow e) => !e.IsDisposed && e.LayoutName == this.LayoutName;
            public bool MatchesActiveWindow(ActiveWindow e) => !e.IsDisposed && e.GetLayoutName() == this.LayoutName;
            public bool MatchesAccountItem(AccountItem e) => !e.IsDisposed && e.GetLayoutName() == this.LayoutName;
            public bool MatchesDetachedWindow(NewsWindow e) => !e.IsDisposed && e.LayoutName == this.LayoutName;
        }
    }
}
