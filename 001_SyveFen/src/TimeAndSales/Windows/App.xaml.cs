/*
 * Routes unhandled exceptions from the UI dispatcher and from the app domain into one handler that
 * traces them and, unless the process is ending, shows an error box. Startup also applies the
 * saved culture, and exit saves the user settings.
 */
using System;
using System.Diagnostics;
using System.Windows;

// ReSharper disable once CheckNamespace
namespace TimeAndSales.Windows
{
    public sealed partial class MainApplication : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
       
            DispatcherUnhandledException += (sender, args) =>
                                            {
                                                ThreadException(args.Exception, false);
                                                // Marking the exception handled lets the app keep
                                                // running; false means the error box is shown.
                                                args.Handled = true;
                                            };

            AppDomain.CurrentDomain.UnhandledException += AppDomainCurrentDomainUnhandledException;

            // The user culture wins; the default is used only when it is null.
            CommonResources.SetCultureInfo(SyveFen.Properties.Settings.Default.UserCulture ?? SyveFen.Properties.Settings.Default.DefaultCulture);
        }

        private static void AppDomainCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A thrown object that is not an Exception casts to null, and ThreadException then
            // does nothing.
            var exception = e.ExceptionObject as Exception;
            var isTerminating = e.IsTerminating;
            ThreadException(exception, isTerminating);
        }


        private static void ThreadException(Exception exception, bool isTerminating)
        {
            if (exception == null)
                return;
            
			Trace.TraceError(exception.ToString());

            // While the domain is terminating, only the trace entry is written.
            if (!isTerminating)
                MessageBox.Show(string.Format(System.Globalization.CultureInfo.CurrentCulture, "General error:\n{0}",
                                              exception), "MBT", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SyveFen.Properties.Settings.Default.Save();
            base.OnExit(e);
        }
    }
}
