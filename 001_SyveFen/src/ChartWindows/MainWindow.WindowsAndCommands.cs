/*
 * Opens the instrument-bound child windows of the main window and tracks each one in its own
 * collection. It also handles the language and theme commands, log export, the About, help and
 * visualizer dialogs, and portfolio edit and removal. Each Open method takes a settings object and
 * wraps it in a matcher. It uses the first instrument in AppSession.Instruments that the matcher
 * accepts, and returns quietly when none matches. Portfolio removal reads and changes the shared
 * positions, orders and portfolios lists under a lock on each list. The lock-free event accessors
 * and RaisePropertyChanged share the handler fields with the rest of the class.
 */
#pragma warning disable
namespace ChartWindows
{
    using OBVENO.Common.Logging;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using OBVENO.View;
    using OBVENO.View.Themes;
    using System.ComponentModel;
    using System.Windows;
    using System;
    using OBVENO.Common;
    using OBVENO.Types;
    using System.Windows.Input;
    using System.Globalization;
    using System.IO;
    using System.Diagnostics;
    using OBVENO.View.WPFMessageBox;
    using OBVENO.DataFeedsCore;
    using System.Linq;
    using System.Threading;
    
    public sealed partial class MainWindow : OBVENO.View.StyledWindow, OBVENO.Common.Logging.ILoggerSource, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The setting stays on the matcher, so the window is bound with the same object that was
        /// used to pick the instrument.
        /// </summary>
        public void OpenTapeWindow(SyveFen.TapeWindowSetting e)
        {
            TapeInstrumentMatcher matcher = new TapeInstrumentMatcher();

            matcher.TapeSetting = e;

            Instrument2 g = AppSession.Instruments.FirstOrDefault<Instrument2>(matcher.MatchesTapeInstrument);
            
            // If no loaded instrument matches the saved setting, no window is created and nothing
            // is added to OpenWindows.
            if (g == null)
            {
                return;
            }

            TapeWindow i = new TapeWindow();

            i.BindInstrument(g, matcher.TapeSetting);

            i.Show();
            // UpdateVisibility is called after Show, once the window exists on screen.
            i.UpdateVisibility();
            
            OpenWindows.Add(i);
        }
        
        /// <summary>
        /// Follows the same find, show and register steps as OpenTapeWindow, but the window is
        /// tracked in PanelLayouts.
        /// </summary>
        public void OpenSpreadTapeWindow(SyveFen.SpreadTapeWindowSettings e)
        {
            SpreadInstrumentMatcher matcher = new SpreadInstrumentMatcher();

            matcher.SpreadSetting = e;

            Instrument2 g = AppSession.Instruments.FirstOrDefault<Instrument2>(matcher.MatchesSpreadInstrument);
            
            if (g == null)
            {
                return;
            }
            
            ToolWindow i = new ToolWindow(g, matcher.SpreadSetting);

            i.Show();
            i.UpdateVisibility();
            
            PanelLayouts.Add(i);
        }
        
        public void OpenAllPriceWindow(SyveFen.AllPriceWindowSettings e)
        {
            AllPriceSettingsHolder matcher = new AllPriceSettingsHolder();

            matcher.AllPriceSetting = e;
            
            // The permission check runs before the instrument search, so in ViewMode no search is
            // made and no window opens.
            if (AppSession.GetAccountPermission() == AccountPermission.ViewMode)
            {
                return;
            }

            Instrument2 g = AppSession.Instruments.FirstOrDefault<Instrument2>(matcher.MatchesAllPriceInstrument);

            if (g == null)
            {
                return;
            }

            DialogWindow i = new DialogWindow(g, matcher.AllPriceSetting);

            i.Show();
            i.UpdateVisibility();
            
            AllPriceWindows.Add(i);
        }
        
        /// <summary>
        /// Unlike the other Open methods, this one calls no visibility method after Show; the
        /// window goes into ConnectorItems.
        /// </summary>
        public void OpenTradingDomWindow(SyveFen.TradingDOMSettings e)
        {            
            DomInstrumentMatcher matcher = new DomInstrumentMatcher();

            matcher.DomSetting = e;

            Instrument2 g = AppSession.Instruments.FirstOrDefault<Instrument2>(matcher.MatchesDomInstrument);
            
            if (g == null)
            {
                return;
            }
            
            ActiveWindow i = new ActiveWindow(g, matcher.DomSetting);

            i.Show();
            
            ConnectorItems.Add(i);
        }
        
        public void OpenLimitTapeWindow(SyveFen.LimitTapeWindowSettings e)
        {
            LimitInstrumentMatcher matcher = new LimitInstrumentMatcher();

            matcher.LimitSetting = e;

            Instrument2 g = AppSession.Instruments.FirstOrDefault<Instrument2>(matcher.MatchesLimitInstrument);
            
            if (g == null)
            {
                return;
            }

            AccountItem i = new AccountItem(g, matcher.LimitSetting);

            i.Show();
            // This window type uses ApplyTaskbarVisibility where the others use UpdateVisibility.
            i.ApplyTaskbarVisibility();

            AccountItems.Add(i);
        }
        
        /// <summary>
        /// The getter returns the list held in logFilters itself, so changes made by a caller reach
        /// that field.
        /// </summary>
        public List<string> SupportedStyles
        {
            get
            {
                return this.logFilters;
            }
            set
            {
                this.logFilters = value;
            }
        }
        
        public ICommand ChangeLanguageCommand
        {
            get
            {
                // The command is created on first read and cached in PrimaryCommand, so every
                // binding gets the same instance.
                ICommand result = this.PrimaryCommand;

                if (result == null)
                {
                    result = (this.PrimaryCommand = new DelegateCommand<CultureInfo>(this.ChangeLanguage));
                }

                return result;
            }
        }
        
        public ICommand ChangeStyleCommand
        {
            get
            {
                ICommand result = this.SecondaryCommand;
                
                if (result == null)
                {
                    // The handler first stores the chosen style in user settings, then loads it as
                    // a relative theme URI on this window.
                    result = (this.SecondaryCommand = new DelegateCommand<string>(delegate(string e)
                    {
                        SyveFen.Properties.Settings.Default.UserStyle = e;
                        
                        ThemeSelector.SetCurrentThemeDictionary(this, new Uri(e, UriKind.Relative));
                        
                        // Assigning each connection flag its own value runs its setter again after
                        // the theme swap.
                        this.ServerIsConnected = this.ServerIsConnected;
                        
                        this.DataFeedIsConnected = this.DataFeedIsConnected;
                    }));
                }
                
                return result;
            }
        }
        
        private void ChangeLanguage(CultureInfo e)
        {
            // The culture is applied only when a current culture exists and differs from the
            // requested one. A null current culture or a repeat pick leaves the culture unchanged.
            if (SyveFen.Properties.Resources.GetCurrentCulture() != null && SyveFen.Properties.Resources.GetCurrentCulture().Equals(e) == false)
            {
                CultureResources.ApplyCulture(e);
            }
        }
        
        private void OpenAboutDialog(object sender, MouseButtonEventArgs args)
        {
            // On a double click the second press has ClickCount 2, so only the first press opens
            // the modal window.
            if (args.ClickCount != 1)
            {
                return;
            }
                
            ConnectionsWindow i = new ConnectionsWindow();

            i.Owner = this;

            i.ShowDialog();
        }
        
        private void ExportLog(object sender, RoutedEventArgs args)
        {
            Microsoft.Win32.SaveFileDialog i = new Microsoft.Win32.SaveFileDialog();
            
            i.FileName = ResourceStrings.LookupString(-1879458404);
            
            i.DefaultExt = ResourceStrings.LookupString(-1879458430);
            
            i.Filter = ResourceStrings.LookupString(-1879458442);

            Microsoft.Win32.SaveFileDialog o = i;
            string p;
            bool? flag = o.ShowDialog();
            List<string> list;

            // The export goes ahead only when ShowDialog returns true; a false or null result ends
            // it without writing.
            if ((flag.GetValueOrDefault() && flag != null) == false)
            {
                return;
            }
                
            p = o.FileName;
            
            // Each log entry becomes one line, built by formatting its time, source and message
            // into a resource-supplied pattern, in the order of logItems.
            list = (from item in this.logItems select string.Format(ResourceStrings.LookupString(-1879458722), item.StrTime, item.Source, item.Message)).ToList<string>();

            File.WriteAllLines(p, list);

            // The path just written is handed to Process.Start.
            Process.Start(p);
        }
        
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
        
        public event Action LoggingSettingsChanged
        {
            // The lock-free add reads the current delegate and combines it with the new handler.
            // It then swaps the result in only if the field still holds what was read, and retries
            // when another thread changed it in between.
            add
            {
                Action action = this.connectionChangedCallback;
                
                Action action2;
                
                do
                {
                    action2 = action;
                    
                    Action value2 = (Action)Delegate.Combine(action2, value);
                    
                    action = Interlocked.CompareExchange<Action>(ref this.connectionChangedCallback, value2, action2);
                    
                } while (action != action2);
            }
            remove
            {
                Action action = this.connectionChangedCallback;
                
                Action action2;
                
                do
                {
                    action2 = action;
                    
                    Action value2 = (Action)Delegate.Remove(action2, value);
                    
                    action = Interlocked.CompareExchange<Action>(ref this.connectionChangedCallback, value2, action2);
                    
                } while (action != action2);
            }
        }
        
        /// <summary>
        /// The text shown for this window comes from a resource lookup, not from its title.
        /// </summary>
        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879458476);
        }
        
        private void OpenTapeVisualizer(object sender, RoutedEventArgs args)
        {
            SupportWindow i = new SupportWindow(SyveFen.ViewModel.Support.WindowType.TapeVizualizer);

            i.Owner = this;

            i.ShowDialog();
        }
        
        /// <summary>
        /// The connections window is shown modeless and owns the help window, so in WPF the help
        /// window closes when its owner closes.
        /// </summary>
        private void OpenHelpWindow(object sender, RoutedEventArgs args)
        {
            // The source list hands its owner to the connection dialog it opens, which saves into
            // its owner, a connections window.
            ConnectionsWindow connections = new ConnectionsWindow();
            connections.Owner = this;
            connections.Show();
            new HelpWindow(null) { Owner = connections }.Show();
        }
        
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Uses the same compare-and-swap retry loop as LoggingSettingsChanged, applied to
            // propertyChangedHandler.
            add
            {
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                
                PropertyChangedEventHandler propertyChangedEventHandler2;
                
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
                    
                    propertyChangedEventHandler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChangedHandler, value2, propertyChangedEventHandler2);
                    
                } while (propertyChangedEventHandler != propertyChangedEventHandler2);
            }
            remove
            {
                PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;
                
                PropertyChangedEventHandler propertyChangedEventHandler2;
                
                do
                {
                    propertyChangedEventHandler2 = propertyChangedEventHandler;
                    
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
                    
                    propertyChangedEventHandler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChangedHandler, value2, propertyChangedEventHandler2);
                    
                } while (propertyChangedEventHandler != propertyChangedEventHandler2);
            }
        }

        protected void RaisePropertyChanged(string e)
        {
            // The handler is copied to a local first, so a handler removed after the null check
            // can't leave a null delegate to be called.
            PropertyChangedEventHandler propertyChangedEventHandler = this.propertyChangedHandler;

            if (propertyChangedEventHandler == null)
            {
                return;
            }

            propertyChangedEventHandler(this, new PropertyChangedEventArgs(e));
        }
        
        /// <summary>
        /// Any exception while reading the selection or switching layout is logged against this
        /// window and not rethrown.
        /// </summary>
        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                ListBox listBox = sender as ListBox;

                if (listBox.SelectedItem == null)
                {
                    return;
                }

                string selectedStyle = listBox.SelectedItem.ToString();

                this.SwitchLayout(selectedStyle);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, string.Empty, ex);
            }
        }
        
        private void CanExecuteCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            // Every command routed through this handler is always enabled.
            args.CanExecute = true;
        }
        
        private void EditPortfolio(object sender, ExecutedRoutedEventArgs args)
        {
            // The editor works on a clone, so a cancelled dialog leaves the original portfolio
            // untouched.
            Portfolio portfolio = (Portfolio)args.Parameter;

            Portfolio portfolio2 = portfolio.Clone();

            PortfolioEditorWindow editor = new PortfolioEditorWindow(portfolio2);

            editor.Owner = this;
            
            bool? flag = editor.ShowDialog();
            
            if (flag == false)
            {
                return;
            }

            // Only the account list is copied back from the clone; any other change made in the
            // editor is dropped.
            portfolio.Accounts.Clear();
            
            portfolio.Accounts.AddRange(portfolio2.Accounts);
            
            AppSession.GetDataCache().Save(portfolio, true, false);
        }
        
        private void RemovePortfolio(object sender, ExecutedRoutedEventArgs args)
        {
            PortfolioFilter p = new PortfolioFilter();

            p.Portfolio = (Portfolio)args.Parameter;
            
            String coloredAccountId = string.Format(ResourceStrings.LookupString(-1879458494), SyveFen.Properties.Resources.RemovePortfolioGroup, p.Portfolio.AccountID);
            
            // The user must confirm with Yes before any check or change is made.
            MessageBoxResult messageBoxResult = WPFMessageBox.Show(this, coloredAccountId, base.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            if (messageBoxResult != MessageBoxResult.Yes)
            {
                return;
            }

            bool found;

            // Each shared list is locked only while it is read or changed, and one list's lock is
            // released before the next is taken.
            lock (this.positions)
            {
                found = this.positions.Any(p.IsPortfolioPositionOpen);
            }

            // Removal is refused while any position of the portfolio is open; the user is told and
            // nothing is changed.
            if (found)
            {
                WPFMessageBox.Show(this, ResourceStrings.LookupString(-1879458511), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);

                return;
            }

            lock (this.orders)
            {
                found = this.orders.Any(p.IsPortfolioOrderFilled);
            }

            // Removal is also refused if any order of the portfolio matches
            // IsPortfolioOrderFilled.
            if (found)
            {
                WPFMessageBox.Show(this, ResourceStrings.LookupString(-1879458558), ResourceStrings.LookupString(-1879446135), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The portfolio is flagged IsLocked and saved before it leaves the in-memory list.
            p.Portfolio.IsLocked = true;

            AppSession.GetDataCache().Save(p.Portfolio, false, false);

            lock (this.portfolios)
            {
                this.portfolios.Remove(p.Portfolio);
            }

            lock (this.positions)
            {
                // The matching positions are copied to an array first, because removing items from
                // positions while the Where query enumerates it would throw.
                Position[] array = this.positions.Where(p.IsSamePortfolio).ToArray<Position>();

                Position[] array2 = array;
                
                for (int i = 0; i < array2.Length; i++)
                {
                    Position item = array2[i];

                    this.positions.Remove(item);
                }
            }
        }
    }
}
