/*
 * Edits a single trade in a modal dialog whose controls bind two-way to the Trade dependency
 * property. Save keeps the dialog open until the price is positive, then closes it with
 * DialogResult true. Cancel closes it with DialogResult false.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.View;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
  /// <summary>
  /// Interaction logic for TradeDialog.xaml
  /// </summary>
  public sealed partial class TradeDialog
  {
    public TradeDialog()
    {
      this.InitializeComponent();
    }

    public MyTrade Trade
    {
      get => (MyTrade)GetValue(TradeProperty);
      set => SetValue(TradeProperty, value);
    }

    private void Save_OnClick(object sender, RoutedEventArgs e)
    {
      // Zero and negative prices are both rejected, and the return keeps the dialog open so the
      // user can correct the value.
      if (Trade.Price <= 0)
      {
        WPFMessageBox.Show(
          this, 
          "Price can not be zero", 
          "ChangeMyTradeWindow", 
          MessageBoxButton.OK, 
          MessageBoxImage.Hand);

        return;
      }

      DialogResult = true;
      Close();
    }

    private void CancelOnClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    /// <summary>
    /// Two-way binding by default lets the XAML controls write edits straight back into the Trade
    /// object.
    /// </summary>
    public static readonly DependencyProperty TradeProperty = DependencyProperty.Register(
      nameof(Trade), 
      typeof(MyTrade), 
      typeof(TradeDialog), 
      new FrameworkPropertyMetadata(new MyTrade(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
  }
}
