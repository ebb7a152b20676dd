/*
 * Holds the user-editable settings for a five-band volume indicator and hands them to the chart.
 * GetPanel builds a MultiMarketPowerIndicator around this same instance, so the indicator works
 * from these settings. Each band has an on/off flag, a lower and upper volume bound, a line width
 * and a color, and each band's properties sit in their own localized category. Every setter clamps
 * or converts its input, stores it, and then calls CreateEvent from the base class. Colors are
 * kept as System.Drawing values in public fields, while the properties expose System.Windows.Media
 * colors.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
  using System;
  using System.Drawing;
  using System.Linq;

  using OBVENO.Common.Localization;
  using OBVENO.Types;

  using SyveFen.Chartingg;
  using SyveFen.Indicators.other;
  using SyveFen.Properties;

  public sealed class MultiMarketPowerSettings : ShowLegendedSettings
  {
    #region Fields

    /// <summary>
    /// Band 5 fields. volumeTo5 has no initializer, so it starts at 0. Bands 1 to 4 start with
    /// upper bounds of 5, 10, 20 and 40 and lower bounds of 0, 6, 11 and 21.
    /// </summary>
    private int volumeFrom5 = 41;
    private int volumeTo5;
    private int width5 = 2;
    private bool use5Filter = true;
    /// <summary>
    /// The color fields are public and hold System.Drawing colors. The ColorN properties below are
    /// WPF-typed views over them, so these fields can also be read directly without conversion.
    /// </summary>
    public Color _color5 = System.Drawing.Color.IndianRed;
    private int width4 = 2;
    private int volumeFrom4 = 21;
    private int volumeTo4 = 40;
    private bool use4Filter = true;
    public Color _color4 = System.Drawing.Color.Gray;
    private int width3 = 1;
    private int volumeFrom3 = 11;
    private int volumeTo3 = 20;
    private bool use3Filter = true;
    public Color _color3 = System.Drawing.Color.Green;
    private int width2 = 1;
    private int volumeFrom2 = 6;
    private int volumeTo2 = 10;
    private bool use2Filter = true;
    public Color _color2 = System.Drawing.Color.Red;
    /// <summary>
    /// Band 1 fields have no numeric suffix: width, volumeFrom and volumeTo back Width1, VolFrom1
    /// and VolTo1.
    /// </summary>
    private int width = 1;
    private int volumeFrom = 0;
    private int volumeTo = 5;
    private bool use1Filter = true;
    public Color _color1 = System.Drawing.Color.SkyBlue;

    #endregion

    /// <summary>
    /// Only the spread-chart flag is changed here; any other support flags keep what the base class
    /// gives them.
    /// </summary>
    public MultiMarketPowerSettings()
    {
      IsSupportedSpreadCharts = false;
    }

    #region Methods

    /// <summary>
    /// The panel's indicator gets this settings object and the chart. OverlayOnPrice is false, so
    /// the indicator is not overlaid on the price series.
    /// </summary>
    public override Panel GetPanel(ChartCore chart)
    {
      return new Panel
      {
        Indicator = new MultiMarketPowerIndicator(this, chart),
        OverlayOnPrice = false
      };
    }

    #region Properties

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter1))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Enabled))]
    public bool Use1Filter
    {
      get => use1Filter;
      set
      {
        // The flag is stored before CreateEvent is called, as in every setter here, so whatever
        // that call triggers already sees the new value.
        use1Filter = value;
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter1))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.LineWidth))]
    public int Width1
    {
      get => width;
      set
      {
        // Widths below 1 are raised to 1: 0 or -3 become 1, while 4 stays 4. This keeps each
        // band's line at least one unit wide.
        width = Math.Max(value, 1);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter1))]
    public int VolFrom1
    {
      get => volumeFrom;
      set
      {
        // Negative bounds become 0, so -10 is stored as 0. Each bound is clamped on its own and
        // the from/to pair is not compared, so a minimum above the maximum is stored as given.
        volumeFrom = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter1))]
    public int VolTo1
    {
      get => volumeTo;
      set
      {
        volumeTo = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter1))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
    public System.Windows.Media.Color Color1
    {
      // The getter converts the stored System.Drawing color on every read, so the property and the
      // public field never hold separate copies.
      get => ColorHelper.To(_color1);
      set
      {
        // The setter converts back to System.Drawing before storing, so _color1 always holds the
        // latest choice.
        _color1 = ColorHelper.To(value);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.LineWidth))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter2))]
    public int Width2
    {
      get => width2;
      set
      {
        width2 = Math.Max(value, 1);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter2))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Enabled))]
    public bool Use2Filter
    {
      get => use2Filter;
      set
      {
        use2Filter = value;
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter2))]
    public int VolFrom2
    {
      get => volumeFrom2;
      set
      {
        volumeFrom2 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter2))]
    public int VolTo2
    {
      get => volumeTo2;
      set
      {
        volumeTo2 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter2))]
    public System.Windows.Media.Color Color2
    {
      get => ColorHelper.To(_color2);
      set
      {
        _color2 = ColorHelper.To(value);
        CreateEvent();
      }
    }

    /// <summary>
    /// Band 3 is grouped under the Filter31 resource key, while the other bands use FilterN.
    /// Changing this key changes the category these properties appear under.
    /// </summary>
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.LineWidth))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter31))]
    public int Width3
    {
      get => width3;
      set
      {
        width3 = Math.Max(value, 1);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter31))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Enabled))]
    public bool Use3Filter
    {
      get => use3Filter;
      set
      {
        use3Filter = value;
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter31))]
    public int VolFrom3
    {
      get => volumeFrom3;
      set
      {
        volumeFrom3 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter31))]
    public int VolTo3
    {
      get => volumeTo3;
      set
      {
        volumeTo3 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter31))]
    public System.Windows.Media.Color Color3
    {
      get => ColorHelper.To(_color3);
      set
      {
        _color3 = ColorHelper.To(value);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.LineWidth))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter4))]
    public int Width4
    {
      get => width4;
      set
      {
        width4 = Math.Max(value, 1);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter4))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Enabled))]
    public bool Use4Filter
    {
      get => use4Filter;
      set
      {
        use4Filter = value;
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter4))]
    public int VolFrom4
    {
      get => volumeFrom4;
      set
      {
        volumeFrom4 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter4))]
    public int VolTo4
    {
      get => volumeTo4;
      set
      {
        volumeTo4 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter4))]
    public System.Windows.Media.Color Color4
    {
      get => ColorHelper.To(_color4);
      set
      {
        _color4 = ColorHelper.To(value);
        CreateEvent();
      }
    }

    /// <summary>
    /// Band 5 setters follow the same pattern as bands 1 to 4: widths clamp to at least 1 and
    /// bounds to at least 0.
    /// </summary>
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.LineWidth))]
    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter5))]
    public int Width5
    {
      get => width5;
      set
      {
        width5 = Math.Max(value, 1);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter5))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Enabled))]
    public bool Use5Filter
    {
      get => use5Filter;
      set
      {
        use5Filter = value;
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter5))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
    public int VolFrom5
    {
      get => volumeFrom5;
      set
      {
        volumeFrom5 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter5))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
    public int VolTo5
    {
      get => volumeTo5;
      set
      {
        volumeTo5 = Math.Max(value, 0);
        CreateEvent();
      }
    }

    [LocalizedCategory(typeof(Resources), nameof(Resources.Filter5))]
    [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
    public System.Windows.Media.Color Color5
    {
      get => ColorHelper.To(_color5);
      set
      {
        _color5 = ColorHelper.To(value);
        CreateEvent();
      }
    }

    #endregion

    /// <summary>
    /// The indicator's display name is looked up in the localized string table by a fixed numeric
    /// key rather than stored in a field.
    /// </summary>
    public override string ToString()
    {
      return ResourceStrings.LookupString(-1879465403);
    }

    #endregion
  }
}
