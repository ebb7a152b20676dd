/*
 * Mirrors orders from a remote connector onto a locally selected portfolio. Connector events feed
 * incoming orders into an observable list shown in the window and, when automatic placement is on,
 * copy each active order into a new order registered with the feed client. A source security that
 * is not yet known is resolved through an asynchronous securities search. Orders for it wait in a
 * pending list until the search result handler copies them. Status changes on a source order that
 * has a copy are forwarded, so cancelling the source cancels the copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.SbeConnector;
using OBVENO.View;
using SyveFen.other;
using Extensions = OBVENO.Common.Extensions;
using Action = System.Action;
using Alert = SyveFen.Alerts.Alert;
using Security = OBVENO.DataFeedsCore.Security;
using Order = OBVENO.DataFeedsCore.Order;


namespace ChartWindows
{
    public sealed partial class SbeTradingWindow : StyledWindow, ILoggerSource
    {
        private bool placeOrdersAutomatically;
        private bool alarm;
        private Portfolio portfolio;
        private readonly ObservableCollection<Order> orders = new ObservableCollection<Order>();
        /// <summary>
        /// Maps a source order's SecurityId to the local Security found for it; once an id is here,
        /// later orders for it are copied at once.
        /// </summary>
        private readonly Dictionary<string, Security> securities = new Dictionary<string, Security>();
        /// <summary>
        /// Orders held per SecurityId while its securities search is outstanding; the first order
        /// for an id creates the list and starts the search.
        /// </summary>
        private readonly Dictionary<string, List<Order>> pendingOrders = new Dictionary<string, List<Order>>();
        /// <summary>
        /// Links each source order to the copy registered for it, so later status changes on the
        /// source can reach the copy.
        /// </summary>
        private readonly Dictionary<Order, Order> copiedOrders = new Dictionary<Order, Order>();
        private readonly SbeConnector connector = new SbeConnector();
        /// <summary>
        /// Maps each issued search filter back to the SecurityId it was issued for, because the
        /// search result only reports the filter.
        /// </summary>
        private readonly SyncDictionary<SecurityFilter, string> filterSecurityIds = new SyncDictionary<SecurityFilter, string>();
        private LoggingLevel loggingLevel;

        public SbeTradingWindow()
        {
            InitializeComponent();
            OrdersList.ItemsSource = orders;
            connector.Connected += OnConnected;
            connector.Disconnected += delegate
            {
                // Connector events may arrive off the UI thread, so button updates are marshalled
                // through the Dispatcher.
                Extensions.GuiAsync(Dispatcher, (Action)delegate
                {
                    ConnectButton.IsEnabled = true;
                    ConnectButton.Content = "Connect";
                });
            };
            connector.Error += OnError;
            connector.NewOrders += OnNewOrders;
            connector.OrderChanged += OnOrderChanged;
            // Handles results for every search made through the shared feed client; results whose
            // filter this window did not issue are dropped by the filterSecurityIds check.
            AppSession.GetFeedClient().SearchSecuritiesResult += delegate(SecurityFilter filter, Exception error, IEnumerable<Security> foundSecurities)
            {
                Security security = foundSecurities.FirstOrDefault<Security>();
                if (security == null)
                {
                    return;
                }
                if (!filterSecurityIds.ContainsKey(filter))
                {
                    return;
                }
                string text = filterSecurityIds[filter];
                // Only the first result per SecurityId is kept, so the pending orders are copied
                // once.
                if (securities.ContainsKey(text))
                {
                    return;
                }
                securities.Add(text, security);
                List<Order> value = pendingOrders.TryGetValue(text);
                if (value == null)
                {
                    return;
                }
                // Flushes every order queued for this id, e.g. two orders for one id that arrived
                // before the search returned are both copied here.
                foreach (Order item in value)
                {
                    CopyOrder(item, security);
                }
            };
        }

        private void OnConnected()
        {
            Extensions.GuiAsync(Dispatcher, (Action)delegate
            {
                ConnectButton.IsEnabled = true;
                ConnectButton.Content = "Disconnect";
            });
        }

        private void OnError(Exception exception)
        {
            Extensions.GuiAsync(Dispatcher, (Action)delegate
            {
                ConnectButton.IsEnabled = true;
                ConnectButton.Content = "Connect";
            });
        }

        /// <summary>
        /// Shows an alert for the first new order when alarms are on, adds all orders to the list,
        /// then copies them if automatic placement is enabled.
        /// </summary>
        private void OnNewOrders(IEnumerable<Order> newOrders)
        {
            Alert alert;
            if (newOrders.Any<Order>())
            {
                if (alarm)
                {
                    alert = new Alert(MainWindow.CurrentLayout);
                    alert.Time = DateTime.Now;
                    alert.Instrument = "Alarm";
                    alert.Message = newOrders.First<Order>().ToString();
                    alert.SoundPath = "Alarm";
                    Alert value = alert;
                    AppSession.Alerts.ShowAlert(value);
                }
            }
            // Materialises the sequence once, because it is enumerated both in the Dispatcher
            // callback and in the copy loop below.
            Order[] ordersArray = (newOrders as Order[]) ?? newOrders.ToArray();
            Extensions.GuiAsync(Dispatcher, (Action)delegate
            {
                foreach (Order item in ordersArray)
                {
                    orders.Add(item);
                }
            });
            if (!placeOrdersAutomatically)
            {
                return;
            }
            // With no portfolio selected there is no target account, so nothing is copied and only
            // a warning is logged.
            if (portfolio == null)
            {
                LoggerHelper.LogWarn(this, "Please select portfolio.", new object[0]);
                return;
            }
            foreach (Order order in ordersArray)
            {
                // Only active orders get a copy; other states are passed to OnOrderChanged, which
                // acts only on orders already in copiedOrders.
                if (order.State == OrderStates.Active)
                {
                    CopyOrder(order);
                }
                else
                {
                    OnOrderChanged(order);
                }
            }
        }

        /// <summary>
        /// Alerts on every change when alarms are on, even for orders that were never copied.
        /// </summary>
        private void OnOrderChanged(Order changedOrder)
        {
            Alert alert;
            if (alarm)
            {
                alert = new Alert(MainWindow.CurrentLayout);
                alert.Time = DateTime.Now;
                alert.Instrument = "Alarm";
                alert.Message = changedOrder.ToString();
                alert.SoundPath = "Alarm";
                Alert alert2 = alert;
                AppSession.Alerts.ShowAlert(alert2);
            }
            Order order = copiedOrders.TryGetValue(changedOrder);
            if (order == null)
            {
                return;
            }
            // Canceled cancels the copy. None, Placed, Filled and PartlyFilled are deliberately
            // ignored, and any other status throws ArgumentOutOfRangeException.
            switch (changedOrder.Status())
            {
                case OrderStatus.Canceled:
                    AppSession.GetFeedClient().CancelOrder(order);
                    break;
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
                case OrderStatus.None:
                case OrderStatus.Placed:
                case OrderStatus.Filled:
                case OrderStatus.PartlyFilled:
                    break;
            }
        }

        private void ConnectButtonClick(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until OnConnected, OnError or the Disconnected handler
            // re-enables it with the matching caption.
            ConnectButton.IsEnabled = false;
            if (!connector.IsConnected)
            {
                connector.Address = SyveFen.Properties.Settings.Default.SbeAddress;
                connector.Port = 27564;
                connector.Login = LoginTextBox.Text;
                connector.Password = PasswordBox.Password;
                connector.Connect();
            }
            else
            {
                connector.Disconnect();
            }
        }

        private void PlaceOrdersCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            Nullable<bool> flag;
            flag = PlaceOrdersCheckBox.IsChecked;
            // An indeterminate (null) check state counts as off.
            placeOrdersAutomatically = ((flag != null) ? flag.GetValueOrDefault() : false);
        }

        /// <summary>
        /// Resolves the target security in three steps: a known security copies now, an outstanding
        /// search queues the order, otherwise a search is started.
        /// </summary>
        private void CopyOrder(Order sourceOrder)
        {
            Security security;
            security = securities.TryGetValue(sourceOrder.SecurityId);
            if (security != null)
            {
                CopyOrder(sourceOrder, security);
                return;
            }
            List<Order> value = pendingOrders.TryGetValue(sourceOrder.SecurityId);
            if (value != null)
            {
                value.Add(sourceOrder);
                return;
            }
            // Matches the source security's Code against the application's instrument names;
            // without a match the order cannot be mapped and is dropped with an error.
            Instrument2 instrument = AppSession.Instruments.FirstOrDefault(item => item.Name == sourceOrder.Security.Code);
            if (instrument == null)
            {
                LoggerHelper.LogError(this, "Instrument {0} not found.", new object[] { sourceOrder.Security });
                return;
            }
            // The pending list must exist before the search is sent, so orders arriving meanwhile
            // queue up instead of starting a second search.
            pendingOrders.Add(sourceOrder.SecurityId, new List<Order> { sourceOrder });
            SecurityFilter securityFilter = ContractHelper.ToSecurityFilter(instrument);
            filterSecurityIds.Add(securityFilter, sourceOrder.SecurityId);
            // The result arrives later in the SearchSecuritiesResult handler set up in the
            // constructor.
            AppSession.GetFeedClient().SearchSecurities(securityFilter, portfolio);
        }

        /// <summary>
        /// Builds the copy on the portfolio selected at copy time. Dictionary.Add throws if the
        /// same source order is copied twice.
        /// </summary>
        private void CopyOrder(Order sourceOrder, Security security)
        {
            copiedOrders.Add(sourceOrder, new Order
            {
                Portfolio = portfolio,
                Security = security,
                Direction = sourceOrder.Direction,
                Type = sourceOrder.Type,
                TriggerPrice = sourceOrder.TriggerPrice,
                Price = sourceOrder.Price,
                QuantityToFill = sourceOrder.QuantityToFill,
                Route = sourceOrder.Route,
                ExpiryDate = sourceOrder.ExpiryDate,
                OCOGroup = sourceOrder.OCOGroup
            });
            AppSession.GetFeedClient().RegisterOrder(copiedOrders[sourceOrder]);
        }

        /// <summary>
        /// Expects the settings object to be a PammWindowSettings; the cast throws
        /// InvalidCastException for any other type.
        /// </summary>
        protected override void LoadSettings(IStyledWindowSettings settings)
        {
            PammWindowSettings pammWindowSettings = (PammWindowSettings)settings;
            LoginTextBox.Text = pammWindowSettings.Login;
            PasswordBox.Password = pammWindowSettings.Password;
            // The restored check state is also what the checkbox handler reads into
            // placeOrdersAutomatically.
            PlaceOrdersCheckBox.IsChecked = new Nullable<bool>(pammWindowSettings.PlaceOrdersAutomatically);
            PortfolioSelector.SelectedValue = pammWindowSettings.AccountId;
            OrdersList.Load(pammWindowSettings.OrdersColumns);
            base.LoadSettings(pammWindowSettings);
        }

        /// <summary>
        /// Stores the account id from the selector and an indeterminate checkbox as false,
        /// mirroring LoadSettings.
        /// </summary>
        protected override IStyledWindowSettings SaveSettings()
        {
            Nullable<bool> flag;
            PammWindowSettings pammWindowSettings = new PammWindowSettings();
            pammWindowSettings.OrdersColumns = OrdersList.Save();
            pammWindowSettings.AccountId = PortfolioSelector.AccountId;
            pammWindowSettings.Login = LoginTextBox.Text;
            pammWindowSettings.Password = PasswordBox.Password;
            flag = PlaceOrdersCheckBox.IsChecked;
            pammWindowSettings.PlaceOrdersAutomatically = (flag != null) ? flag.GetValueOrDefault() : false;
            return pammWindowSettings;
        }

        public LoggingLevel LoggingLevel
        {
            get
            {
                return loggingLevel;
            }
            set
            {
                loggingLevel = value;
            }
        }

        /// <summary>
        /// Subscriptions are discarded and the event is never raised, so listeners are not told of
        /// logging changes.
        /// </summary>
        event Action ILoggerSource.LoggingSettingsChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public override string ToString()
        {
            return "PAMM client";
        }

        /// <summary>
        /// Becomes null when nothing is selected, which stops automatic placement in OnNewOrders.
        /// </summary>
        private void PortfolioSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            portfolio = (Portfolio)PortfolioSelector.SelectedItem;
        }

        private void AlertsCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            Nullable<bool> flag;
            flag = AlertsCheckBox.IsChecked;
            // Alarms drive the alerts in both OnNewOrders and OnOrderChanged; a null check state
            // means off.
            alarm = ((flag != null) ? flag.GetValueOrDefault() : false);
        }
    }
}
