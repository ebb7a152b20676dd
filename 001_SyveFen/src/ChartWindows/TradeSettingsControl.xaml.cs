/*
 * A user control that carries one trade as a two-way bindable property and fills its portfolio and
 * security pickers from the session data cache, but only when running outside the designer.
 */
namespace ChartWindows
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public sealed partial class TradeSettingsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The property name comes from the resource string table. Two-way binding is the default,
        /// so a binding on Trade writes changes back to its source without declaring a mode.
        /// </summary>
        public static readonly DependencyProperty TradeProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879482543), typeof(OBVENO.DataFeedsCore.MyTrade),
            typeof(TradeSettingsControl),
            new FrameworkPropertyMetadata(((object)(new OBVENO.DataFeedsCore.MyTrade())), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TradeSettingsControl()
        {
            // This must run first, because it creates PortfolioBox and SecurityBox, which the next
            // lines fill.
            this.InitializeComponent();
            // In the designer the data cache is not touched, so the pickers stay empty there. At
            // run time both lists are set once, during construction.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
            }
            else
            {
                this.PortfolioBox.ItemsSource = AppSession.GetDataCache().GetPortfolios();
                this.SecurityBox.ItemsSource = AppSession.GetDataCache().GetSecurities();
            }

        }

        public OBVENO.DataFeedsCore.MyTrade Trade
        {
            get => (OBVENO.DataFeedsCore.MyTrade)this.GetValue(TradeProperty);
            set => this.SetValue(TradeProperty, value);
        }
    }
}
