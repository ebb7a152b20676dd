/*
 * Holds settings for an open-interest cluster indicator and lets listeners subscribe to changes in
 * the settings that affect its data. OIMode and CumulativeMode invoke the updateFilter delegate
 * before CreateEvent. ClustersMode instead reshapes the panel passed in through SetPanel.
 * Subscriptions are added and removed with a lock-free compare-and-swap loop, so concurrent
 * callers do not lose each other's handlers.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
  using System;
  using System.Drawing;
  using System.Threading;

  using OBVENO.Common;
  using OBVENO.Common.Localization;
  using OBVENO.Types;

  using SyveFen.Chartingg;
  using SyveFen.Indicators.other;
  using SyveFen.Properties;

  public sealed class OIAnalyzerSettings : ShowLegendedSettings
  {
    #region Nested types

    public enum Mode
    {
      Buys,
      Sells
    }

    #endregion

    #region Fields

    /// <summary>
    /// Stays null until SetPanel is called; ClustersMode only touches the panel once it is set.
    /// </summary>
    private IPanel panel;
    private Action updateFilter;
    private Mode mode;
    private bool clustersMode;
    private bool cumulativeMode = true;

    public Color BuyColor = System.Drawing.Color.Green;

    #endregion

    public OIAnalyzerSettings()
    {
      IsSupportedSpreadCharts = false;
      IsSupportedRussianMarket = true;
      IsSupportedAmericanMarket = false;
    }

    #region Methods

    public void SetPanel(IPanel _panel)
    {
      panel = _panel;
    }

    public void AddSettingsChanged(Action updateAction)
    {
      // The loop combines the handler with a snapshot, and CompareExchange publishes the result
      // only if updateFilter still equals that snapshot. If another thread swapped it first, the
      // returned value differs and the loop retries with the fresh delegate.
      var initialValue = updateFilter;

      Action comparand;
      do
      {
        comparand = initialValue;
        var desiredValue = (Action)Delegate.Combine(comparand, updateAction);
        initialValue = Interlocked.CompareExchange(ref updateFilter, desiredValue, comparand);
      }
      while (!ReferenceEquals(initialValue, comparand));
    }

    public void RemoveSettingsChanged(Action updateAction)
    {
      var initialValue = updateFilter;

      Action comparand;
      do
      {
        comparand = initialValue;
        // Delegate.Remove drops the last matching invocation. Removing a handler that was never
        // added leaves the list unchanged, and removing the only handler leaves null.
        var desiredValue = (Action)Delegate.Remove(comparand, updateAction);
        initialValue = Interlocked.CompareExchange(ref updateFilter, desiredValue, comparand);
      }
      while (!ReferenceEquals(initialValue, comparand));
    }

    public override Panel GetPanel(ChartCore chart)
    {
      return new Panel
      {
        Indicator = new OiClusterIndicator(chart.Data.CandleCreator, ToString(), chart, this),
        OverlayOnPrice = false
      };
    }

    #region Properties

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.BuyColor))]
    public System.Windows.Media.Color color
    {
      get => ColorHelper.To(BuyColor);
      set
      {
        BuyColor = ColorHelper.To(value);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Mode))]
    public Mode OIMode
    {
      get => mode;
      set
      {
        mode = value;
        // Subscribers are called after the new mode is stored and before CreateEvent.
        updateFilter.SafeInvoke();
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.ClustersMode))]
    public bool ClustersMode
    {
      get => clustersMode;
      set
      {
        clustersMode = value;
        if (panel != null)
        {
          // Turning clusters off restores digits and default drawing but leaves the height as it
          // was, e.g. 60 after an earlier switch on. This setter does not call updateFilter.
          if (!clustersMode)
          {
            panel.CustomDrawing = false;
            panel.ShowDigits = true;
          }
          else
          {
            panel.Height = 60;
            panel.CustomDrawing = true;
            panel.ShowDigits = false;
          }
        }

        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.CumulativeMode))]
    public bool CumulativeMode
    {
      get => cumulativeMode;
      set
      {
        cumulativeMode = value;
        updateFilter.SafeInvoke();
        CreateEvent();
      }
    }

    #endregion

    public override string ToString()
    {
      return ResourceStrings.LookupString(-1879465413);
    }

    #endregion
  }
}
