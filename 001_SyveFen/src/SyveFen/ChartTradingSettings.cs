/*
 * Holds the user-editable settings for trading from a chart: how trades, orders and the position
 * are drawn (visibility, colours, offsets) and how orders are placed (one-click, stop type,
 * slippage, chart mode). Every property follows one pattern: the getter returns a private backing
 * field that starts at a fixed default, and the setter stores the new value and then calls
 * OnPropertyChanged with the property's name, so each subscriber to PropertyChanged learns of each
 * assignment. The localized category attributes group the properties under the resource keys
 * MyTrades, Orders, Position and Trading. PnLMode is the one public field, so changes to it are
 * not announced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using OBVENO.Common.Localization;

namespace SyveFen
{
  /// <summary>
  /// Implements INotifyPropertyChanged so listeners, such as data bindings, can react when a single
  /// setting changes instead of re-reading the whole object.
  /// </summary>
  public class ChartTradingSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// AutoDetection is value 0 and therefore the default of _tradingMode, which has no
    /// initializer.
    /// </summary>
    public enum TradingFromChartMode
    {
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "TradingFromChartModeAuto")] AutoDetection,
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "LBuyRSell")] LBuyRSell
    }

    /// <summary>
    /// Shared by ShowTrades, ShowOrders and ShowPosition; Visible is value 0, so all three backing
    /// fields start as Visible. The third member ties visibility to whether the chart trader is
    /// enabled, which this class does not check itself.
    /// </summary>
    public enum TradingObjectVisibility
    {
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Visible")] Visible,
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Hidden")] Hidden,
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "VisibleWhenChartTraderIsEnabled")] VisibleWhenChartTraderIsEnabled
    }

    /// <summary>
    /// Stop is value 0 and so is the default of _stopMode.
    /// </summary>
    public enum StopOrderMode
    {
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Stop")] Stop,
      [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "StopLimit")] StopLimit
    }

    /// <summary>
    /// Unlike the other enums, these members carry no localized display names; Money is value 0 and
    /// is the initial value of PnLMode.
    /// </summary>
    public enum PnlType
    {
      Money,
      Percent,
      Ticks,
      None
    }

    private bool _showText = true;
    private ChartTradingSettings.TradingObjectVisibility _showTradesOnChart;
    private System.Windows.Media.Color _tradesColor = Colors.Navy;
    /// <summary>
    /// Orders and position both default to an offset of 115, but the two values are stored and
    /// changed independently.
    /// </summary>
    private int _ordersOffset = 115;
    private System.Windows.Media.Color _limitsColor = Colors.SkyBlue;
    /// <summary>
    /// Built from explicit channels rather than a named colour; the first argument is alpha, so 255
    /// makes the default stop colour fully opaque.
    /// </summary>
    private System.Windows.Media.Color _stopColor = Color.FromArgb((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) 160, (byte) 162);
    private System.Windows.Media.Color _orderstextColor = Colors.Black;
    private ChartTradingSettings.TradingObjectVisibility _showOrdersOnChart;
    private System.Windows.Media.Color _positionPositiveVolumeColor = Colors.Lime;
    private int _positionOffset = 115;
    private System.Windows.Media.Color _positionNegativeVolumeColor = Colors.Red;
    private System.Windows.Media.Color _positiontextColor = Colors.White;
    private System.Windows.Media.Color _positionbackground = Colors.Black;
    private System.Windows.Media.Color _positionpositive = Colors.Green;
    private System.Windows.Media.Color _positionnegative = Colors.Red;
    private System.Windows.Media.Color _closepositionColor = Colors.SkyBlue;
    private ChartTradingSettings.TradingObjectVisibility _showPositionOnChart;
    /// <summary>
    /// Browsable(false) hides PnLMode from a property grid, and as a plain field it bypasses
    /// OnPropertyChanged, so assigning it raises no PropertyChanged event.
    /// </summary>
    [Browsable(false)]
    public ChartTradingSettings.PnlType PnLMode;
    private bool _oneclickMode;
    private ChartTradingSettings.StopOrderMode _stopMode;
    /// <summary>
    /// The setters for Slippage and both offsets accept any int, zero and negative included,
    /// without range checks.
    /// </summary>
    private int _slippage = 5;
    private ChartTradingSettings.TradingFromChartMode _tradingMode;

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "MyTrades")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Visibility")]
    public ChartTradingSettings.TradingObjectVisibility ShowTrades
    {
      get
      {
        return this._showTradesOnChart;
      }
      set
      {
        // Setters do not compare with the old value, so assigning the same value still raises
        // PropertyChanged.
        this._showTradesOnChart = value;
        this.OnPropertyChanged(nameof (ShowTrades));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "MyTrades")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "ShowText")]
    [Browsable(false)]
    public bool ShowText
    {
      get
      {
        return this._showText;
      }
      set
      {
        this._showText = value;
        this.OnPropertyChanged(nameof (ShowText));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "MyTrades")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Color")]
    public System.Windows.Media.Color TradesColor
    {
      get
      {
        return this._tradesColor;
      }
      set
      {
        this._tradesColor = value;
        this.OnPropertyChanged(nameof (TradesColor));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Orders")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Offset")]
    public int OrdersOffset
    {
      get
      {
        return this._ordersOffset;
      }
      set
      {
        this._ordersOffset = value;
        this.OnPropertyChanged(nameof (OrdersOffset));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Orders")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "LimitColor")]
    public System.Windows.Media.Color LimitColors
    {
      get
      {
        return this._limitsColor;
      }
      set
      {
        this._limitsColor = value;
        // The notified name is the property name LimitColors, not the singular display key
        // LimitColor.
        this.OnPropertyChanged(nameof (LimitColors));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Orders")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "StopColor")]
    public System.Windows.Media.Color StopColor
    {
      get
      {
        return this._stopColor;
      }
      set
      {
        this._stopColor = value;
        this.OnPropertyChanged(nameof (StopColor));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Orders")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "TextColor")]
    public System.Windows.Media.Color OrderstextColor
    {
      get
      {
        return this._orderstextColor;
      }
      set
      {
        this._orderstextColor = value;
        this.OnPropertyChanged(nameof (OrderstextColor));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Orders")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Visibility")]
    public ChartTradingSettings.TradingObjectVisibility ShowOrders
    {
      get
      {
        return this._showOrdersOnChart;
      }
      set
      {
        this._showOrdersOnChart = value;
        this.OnPropertyChanged(nameof (ShowOrders));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "PositionPositiveVolumeColors")]
    public System.Windows.Media.Color PositionPositiveVolumeColors
    {
      get
      {
        return this._positionPositiveVolumeColor;
      }
      set
      {
        this._positionPositiveVolumeColor = value;
        this.OnPropertyChanged(nameof (PositionPositiveVolumeColors));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Offset")]
    public int PositionOffset
    {
      get
      {
        return this._positionOffset;
      }
      set
      {
        this._positionOffset = value;
        this.OnPropertyChanged(nameof (PositionOffset));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "PositionNegativeVolumeColors")]
    public System.Windows.Media.Color PositionNegativeVolumeColors
    {
      get
      {
        return this._positionNegativeVolumeColor;
      }
      set
      {
        this._positionNegativeVolumeColor = value;
        // A string literal rather than nameof, so renaming the property would leave subscribers
        // receiving the old name unless this text is changed too.
        this.OnPropertyChanged("PositionNegativeVolumeColors");
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "TextColor")]
    public System.Windows.Media.Color PositionTextColors
    {
      get
      {
        return this._positiontextColor;
      }
      set
      {
        this._positiontextColor = value;
        // Also a literal; it must stay equal to PositionTextColors for subscribers that filter on
        // the property name.
        this.OnPropertyChanged("PositionTextColors");
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "BackGround")]
    public System.Windows.Media.Color PositionBackGround
    {
      get
      {
        return this._positionbackground;
      }
      set
      {
        this._positionbackground = value;
        this.OnPropertyChanged(nameof (PositionBackGround));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "PositivePnl")]
    public System.Windows.Media.Color PositionPositive
    {
      get
      {
        return this._positionpositive;
      }
      set
      {
        this._positionpositive = value;
        this.OnPropertyChanged(nameof (PositionPositive));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "NegativePnl")]
    public System.Windows.Media.Color PositionNegative
    {
      get
      {
        return this._positionnegative;
      }
      set
      {
        this._positionnegative = value;
        this.OnPropertyChanged(nameof (PositionNegative));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "CloseRegion")]
    public System.Windows.Media.Color ClosepositionColor
    {
      get
      {
        return this._closepositionColor;
      }
      set
      {
        this._closepositionColor = value;
        this.OnPropertyChanged(nameof (ClosepositionColor));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Position")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Visibility")]
    public ChartTradingSettings.TradingObjectVisibility ShowPosition
    {
      get
      {
        return this._showPositionOnChart;
      }
      set
      {
        this._showPositionOnChart = value;
        this.OnPropertyChanged(nameof (ShowPosition));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Trading")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "OneClickMode")]
    public bool OneClickMode
    {
      get
      {
        return this._oneclickMode;
      }
      set
      {
        this._oneclickMode = value;
        this.OnPropertyChanged(nameof (OneClickMode));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Trading")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "StopMode")]
    public ChartTradingSettings.StopOrderMode StopMode
    {
      get
      {
        return this._stopMode;
      }
      set
      {
        this._stopMode = value;
        this.OnPropertyChanged(nameof (StopMode));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Trading")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "Slippage")]
    public int Slippage
    {
      get
      {
        return this._slippage;
      }
      set
      {
        this._slippage = value;
        this.OnPropertyChanged(nameof (Slippage));
      }
    }

    [LocalizedCategory(typeof (SyveFen.Properties.Resources), "Trading")]
    [LocalizedDisplayName(typeof (SyveFen.Properties.Resources), "TradingFromChartMode")]
    public ChartTradingSettings.TradingFromChartMode TradingMode
    {
      get
      {
        return this._tradingMode;
      }
      set
      {
        this._tradingMode = value;
        this.OnPropertyChanged(nameof (TradingMode));
      }
    }

    /// <summary>
    /// Null until something subscribes, which is why OnPropertyChanged checks it before invoking.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Virtual so a derived class can add behaviour around each notification; every setter in this
    /// class funnels through it.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // With no subscribers the method returns early, so no event args object is created and no
      // null delegate is invoked.
      if (this.PropertyChanged == null)
        return;
      // Passes this instance as sender together with the property name, letting one handler that
      // watches several settings tell which one changed.
      this.PropertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
