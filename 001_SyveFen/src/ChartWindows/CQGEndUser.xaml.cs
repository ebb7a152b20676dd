/*
 * Requests a CQG demo account for the signed-in user from a background thread and then runs a
 * one-minute progress bar before closing itself. The Request button queues RequestDemoAccount on
 * the thread pool, which clears CanClose so Window_Closing refuses to close the window while the
 * request runs. A handler subscribed on AppSession.GetSoundPlayer() receives the reply, shows any
 * error, or saves a CQG connection built from the returned credentials. An EventWaitHandle lets
 * the worker wait for that reply, and Dispatcher calls carry progress updates and the final Close
 * back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using SyveFen.ConnectionWindows;
using OBVENO.Common;
using OBVENO.Types;
using OBVENO.View;

namespace ChartWindows
{
    public sealed partial class LicenseDialog : StyledWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Read by Window_Closing; false blocks every attempt to close the window, including the
        /// title bar button.
        /// </summary>
        private bool canClose = true;

        public LicenseDialog()
        {
            InitializeComponent();
            // Binds the XAML to this window itself, so elements can bind to CanClose.
            DataContext = this;
        }

        public bool CanClose
        {
            get => canClose;
            set
            {
                canClose = value;
                OnPropertyChanged(ResourceStrings.LookupString(-1879457042));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RequestButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs the request off the UI thread because RequestDemoAccount blocks for up to 5
            // seconds and then for 60 more.
            ThreadPool.QueueUserWorkItem(RequestWorker);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RequestDemoAccount()
        {
            try
            {
                CanClose = false;
                var name = AppSession.Login;
                // Both names sent with the request are the login cut at the first separator found,
                // or the whole login if there is none.
                var separatorIndex = name.IndexOf(ResourceStrings.LookupString(-1879457057), StringComparison.Ordinal);
                if (separatorIndex != -1)
                {
                    name = name.Substring(0, separatorIndex);
                }

                // Signalled by the handler once the reply to this request has been handled, which
                // releases the WaitOne below.
                var resultReceived = new EventWaitHandle(false, EventResetMode.AutoReset);
                var requestParam = new CQGRequestParam
                {
                    Email = AppSession.Login,
                    FirstName = name,
                    LastName = name
                };

                Action<CQGRequestParam, CQGResult> handler = (param, result) =>
                {
                    // Replies to other requests reach every subscriber, so only the reply to this
                    // exact parameter object is handled.
                    if (ReferenceEquals(param, requestParam))
                    {
                        // A non-empty message is treated as an error; an empty one means the
                        // result carries usable credentials.
                        if (result.Message != string.Empty)
                        {
                            OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, result.Message,
                                ResourceStrings.LookupString(-1879446135),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                        }
                        else
                        {
                            var connectionParams = new CQGConnectionParams();
                            connectionParams.Login = result.Login;
                            connectionParams.Password = result.Password;
                            connectionParams.Host = ResourceStrings.LookupString(-1879457005);
                            connectionParams.ConnectOnStartUp = true;
                            connectionParams.IsDataFeedSource = true;
                            var connectionWindowParameters = new ConnectionWindowParameters
                            {
                                connections = new List<IConnectionParams> {connectionParams}
                            };
                            // The JSON of the connection list is passed to
                            // EncryptionHelper.Encrypt with AppSession.GetBackupUrl() as the
                            // second argument, and the result is stored through SettingsStorage.
                            var text = EncryptionHelper.Encrypt(JSONHelper.Serialize(connectionWindowParameters), AppSession.GetBackupUrl());
                            SettingsStorage.Save(ResourceStrings.LookupString(-1879457015), string.Empty, text);
                        }

                        resultReceived.Set();
                    }
                };

                AppSession.GetSoundPlayer().SubscribeOrderResult(handler);
                AppSession.GetSoundPlayer().SendRequest(requestParam);
                // Waits at most 5 seconds; on a timeout the code goes on, and the handler is still
                // removed on the next line.
                resultReceived.WaitOne(5000);
                AppSession.GetSoundPlayer().UnsubscribeOrderResult(handler);

                var start = DateTime.Now;
                while (DateTime.Now < start.AddSeconds(60d))
                {
                    Thread.Sleep(50);
                    // Maps elapsed time onto 0 to 100 over 60 seconds, e.g. 30 s elapsed gives 30
                    // * 100 / 60 = 50.
                    var progress = (DateTime.Now - start).TotalSeconds * 100d / 60d;
                    OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => RequestProgress.Value = progress);
                }
            }
            catch (Exception ex)
            {
                OBVENO.View.WPFMessageBox.WPFMessageBox.Show(this, ex.Message, ResourceStrings.LookupString(-1879446135),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Sets the field rather than the property, so no PropertyChanged is raised;
            // Window_Closing reads only the field, so the Close queued next is allowed.
            canClose = true;
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, Close);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!canClose)
            {
                e.Cancel = true;
            }
        }

        [MethodId]
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
            propertyChangedEventHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RequestWorker(object state)
        {
            RequestDemoAccount();
        }
    }
}
