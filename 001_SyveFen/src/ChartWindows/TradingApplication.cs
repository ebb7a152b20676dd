namespace ChartWindows
{
  using OBVENO.Common.Logging;
  using OBVENO.View.Themes;
  using System;
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Globalization;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Markup;
  using System.Windows.Media.Animation;
  using System.Windows.Threading;
  using SyveFen.Properties;

  public sealed class TradingApplication : Application
  {
    private bool _contentLoaded;

    public TradingApplication()
    {
      FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
      DependencyProperty desiredFrameRateProperty = Timeline.DesiredFrameRateProperty;
      Type typeFromHandle = typeof(Timeline);
      FrameworkPropertyMetadata frameworkPropertyMetadata = new FrameworkPropertyMetadata();
      frameworkPropertyMetadata.DefaultValue = 30;
      desiredFrameRateProperty.OverrideMetadata(typeFromHandle, frameworkPropertyMetadata);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void LoadStartupComponent()
    {
      if (this._contentLoaded)
      {
        return;
      }
      this._contentLoaded = true;
      this.StartupUri = new Uri(ResourceStrings.LookupString(-1879446559), UriKind.Relative);
      Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879446562), UriKind.Relative);
      Application.LoadComponent(this, resourceLocator);
    }

    [STAThread]
    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public static void Main()
    {
      TradingApplication app = new TradingApplication();
      app.LoadStartupComponent();
      app.Run();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);
      AppSession.Initialize();
      base.DispatcherUnhandledException += delegate(object sender, DispatcherUnhandledExceptionEventArgs args)
      {
        HandleException(args.Exception, false);
        args.Handled = true;
      };
      AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
      TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
      CultureResources.ApplyCulture(Settings.Default.UserCulture ?? Settings.Default.DefaultCulture);
    }

    private static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Exception exception = e.ExceptionObject as Exception;
      bool isTerminating = e.IsTerminating;
      HandleException(exception, isTerminating);
    }

    private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
      HandleException(e.Exception, false);
    }

    private static void HandleException(Exception pic, bool isTerminating)
    {
      Logger.LogError(ResourceStrings.LookupString(-1879447401), pic);
      bool flag = pic == null;
      if (!flag)
      {
        bool flag2 = isTerminating;
        if (!flag2)
        {
          try
          {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string format = ResourceStrings.LookupString(-1879447412);
            object[] array = new object[]
            {
              pic
            };
            OBVENO.View.WPFMessageBox.WPFMessageBox.Show(string.Format(culture, format, array), ResourceStrings.LookupString(-1879447453), MessageBoxButton.OK, MessageBoxImage.Hand);
          }
          catch (Exception)
          {
          }
        }
      }
    }

    protected override void OnExit(ExitEventArgs e)
    {
      Settings.Default.Save();
      base.OnExit(e);
    }

    public static void ApplyUserTheme(FrameworkElement e)
    {
      Settings defaultSettings = Settings.Default;
      bool naturally = defaultSettings.UserStyle.StartsWith(ResourceStrings.LookupString(-1879447457));
      if (naturally)
      {
        defaultSettings.UserStyle = defaultSettings.UserStyle.Replace(ResourceStrings.LookupString(-1879447457), ResourceStrings.LookupString(-1879447519));
      }
      defaultSettings.UserStyle = defaultSettings.UserStyle.Replace(ResourceStrings.LookupString(-1879447546), ResourceStrings.LookupString(-1879446543));
      bool flag = !string.IsNullOrWhiteSpace(defaultSettings.UserStyle);
      if (flag)
      {
        ThemeSelector.SetCurrentThemeDictionary(e, new Uri(defaultSettings.UserStyle, UriKind.Relative));
      }
      else
      {
        defaultSettings.UserStyle = ThemeSelector.Themes[0];
      }
    }
  }
}
