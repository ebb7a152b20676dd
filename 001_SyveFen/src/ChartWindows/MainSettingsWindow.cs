namespace ChartWindows
{
  using OBVENO.Common;
  using OBVENO.View;
  using System;
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Markup;
  using SyveFen;

  public sealed class MainSettingsWindow : StyledWindow, IComponentConnector
  {
    internal OBVENO.View.PropertyGrid SettingsGrid;

    private bool _contentLoaded;

    public MainSettingsWindow()
    {
      this.InitializeComponent();
      this.SettingsGrid.SelectedObject = AppSession.mainSettings;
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
      Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879492821), UriKind.Relative);
      Application.LoadComponent(this, resourceLocator);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      int num = connectionId;
      if (num == 1)
      {
        this.SettingsGrid = (OBVENO.View.PropertyGrid)target;
      }
      else
      {
        if (num != 2)
        {
          this._contentLoaded = true;
          return;
        }
        ((Button)target).Click += delegate(object o, RoutedEventArgs e)
        {
          AppSession.GetDataCache().SetValue(ResourceStrings.LookupString(-1879453736), JSONHelper.Serialize<MainSettings>(AppSession.mainSettings), false);
          AppSession.GetDataCache().Wait();
          base.Close();
        };
      }
    }
  }
}
