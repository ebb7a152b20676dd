namespace ChartWindows
{
  using Microsoft.Win32;
  using System;
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Media;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Markup;
  using System.Windows.Shapes;
  using OBVENO.Common.Logging;
  using OBVENO.View;
  using SyveFen.other;

  public sealed class SoundSettingsWindow : StyledWindow, IComponentConnector, IStyleConnector
  {
    internal Button SaveButton;

    internal Button CancelButton;

    internal ListView SoundsList;

    internal Border SoundBorder;

    private bool _contentLoaded;

    public SoundSettingsWindow()
    {
      this.InitializeComponent();
      try
      {
        this.DataContext = AppSession.SoundsSettings;
      }
      catch
      {
      }
    }

    private void OkClick(object sender, RoutedEventArgs e)
    {
      try
      {
        AppSession.SoundsSettings.Save();
      }
      catch
      {
      }
      base.Close();
    }

    private void SelectFile(object sender, RoutedEventArgs e)
    {
      try
      {
        if (((FrameworkElement)sender).DataContext is SoundFileSetting setting)
        {
          OpenFileDialog dialog = new OpenFileDialog();
          dialog.DefaultExt = ResourceStrings.LookupString(-1879503818);
          dialog.InitialDirectory = setting.Path;
          dialog.Filter = ResourceStrings.LookupString(-1879503814);
          dialog.FileName = setting.Path;
          if (dialog.ShowDialog().GetValueOrDefault(false))
          {
            setting.Path = dialog.FileName;
          }
        }
      }
      catch
      {
      }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
      {
        return;
      }
      this._contentLoaded = true;
      Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879502861), UriKind.Relative);
      Application.LoadComponent(this, resourceLocator);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      int num = connectionId;
      switch (num)
      {
      case 1:
        this.SaveButton = (Button)target;
        this.SaveButton.Click += new RoutedEventHandler(this.OkClick);
        break;
      case 2:
        this.CancelButton = (Button)target;
        this.CancelButton.Click += delegate(object o, RoutedEventArgs r)
        {
          base.Close();
        };
        break;
      case 3:
        this.SoundsList = (ListView)target;
        break;
      case 4:
      case 5:
      case 6:
        this._contentLoaded = true;
        break;
      case 7:
        this.SoundBorder = (Border)target;
        break;
      default:
        this._contentLoaded = true;
        break;
      }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IStyleConnector.Connect(int connectionId, object target)
    {
      int num = connectionId;
      switch (num)
      {
      case 4:
        ((Polygon)target).MouseUp += delegate(object obj, MouseButtonEventArgs e)
        {
          try
          {
            SoundFileSetting setting = ((FrameworkElement)obj).DataContext as SoundFileSetting;
            SoundPlayer mediaPlayer = new SoundPlayer();
            mediaPlayer.SoundLocation = setting.Path;
            SoundPlayer soundPlayer = mediaPlayer;
            soundPlayer.Play();
          }
          catch (Exception exception)
          {
            LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879503845), exception);
          }
        };
        break;
      case 5:
        ((Image)target).MouseUp += delegate(object o, MouseButtonEventArgs e)
        {
          if (((FrameworkElement)o).DataContext is SoundFileSetting setting)
          {
            try
            {
              OpenFileDialog dialog = new OpenFileDialog();
              dialog.DefaultExt = ResourceStrings.LookupString(-1879503818);
              dialog.InitialDirectory = setting.Path;
              dialog.Filter = ResourceStrings.LookupString(-1879503814);
              dialog.FileName = setting.Path;
              if (dialog.ShowDialog().GetValueOrDefault(false))
              {
                setting.Path = dialog.FileName;
              }
            }
            catch
            {
            }
          }
        };
        break;
      case 6:
        ((Button)target).Click += this.SelectFile;
        break;
      }
    }
  }
}
