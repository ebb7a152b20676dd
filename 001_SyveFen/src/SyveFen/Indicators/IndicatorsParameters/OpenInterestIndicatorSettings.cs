/*
 * Stores the line appearance and calculation options for an open-interest indicator, and creates
 * that indicator from the chart's candle source and instrument. Color and Width are public fields
 * that can be read directly. Each is wrapped by a property whose setter converts or clamps the
 * value and then calls CreateEvent.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
  using System;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Linq;
  using System.ComponentModel;

  using OBVENO.Common.Localization;
  using OBVENO.Types;

  using SyveFen.Chartingg;
  using SyveFen.Indicators.OtherIndicatorsSource;
  using SyveFen.Indicators.other;
  using SyveFen.Properties;

  public sealed class OpenInterestIndicatorSettings : ShowLegendedSettings
  {
    #region Nested types

    public enum OpenInterestMode
    {
      ByBar,
      Session,
      Cumulative
    }

    #endregion

    #region Fields

    /// <summary>
    /// Color
    /// </summary>
    public Color Color = System.Drawing.Color.SlateBlue;
    /// <summary>
    /// Width
    /// </summary>
    public int Width = 1;
    /// <summary>
    /// limit, mode and style have no initializers, so they start at 0, ByBar and DashStyle.Solid.
    /// </summary>
    private int limit;
    private OpenInterestMode mode;
    private DashStyle style;

    #endregion

    #region Methods

    public OpenInterestIndicatorSettings()
    {
      IsSupportedSpreadCharts = false;
      IsSupportedAmericanMarket = false;
    }

    /// <summary>
    /// The indicator receives ToString() as its name along with this instance. OverlayOnPrice is
    /// not set here, so the panel keeps its default.
    /// </summary>
    public override Panel GetPanel(ChartCore chart)
    {
      return new Panel
      {
        Indicator = new OpenInterestIndicator(chart.Data.CandleCreator, ToString(), this, chart.Data.Instrument)
      };
    }

    #region Properties

    [LocalizedCategory(typeof(Resources), nameof(Resources.Colors))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
    public System.Windows.Media.Color color
    {
      get => ColorHelper.To(Color);
      set
      {
        Color = ColorHelper.To(value);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Mode))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Calculation))]
    public OpenInterestMode Mode
    {
      get => mode;
      set
      {
        mode = value;
        CreateEvent();
      }
    }

    [DisplayName("Limit")]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Calculation))]
    public int Limit
    {
      get => limit;
      set
      {
        // Limit is stored unclamped, so negative values are accepted as given.
        limit = value;
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.LineSettings))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Width))]
    public int width
    {
      get => Width;
      set
      {
        // The clamp applies only through this property; assigning the public Width field directly
        // bypasses it.
        Width = Math.Max(value, 1);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.DashStyle))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.LineSettings))]
    public DashStyle Style
    {
      get => style;
      set
      {
        style = value;
        CreateEvent();
      }
    }


    #endregion

    public override string ToString()
    {
      return ResourceStrings.LookupString(-1879465431);
    }

    #endregion
  }
}
