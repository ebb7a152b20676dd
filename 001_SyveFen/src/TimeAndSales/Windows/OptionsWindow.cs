namespace TimeAndSales.Windows
{
    /// <summary>The all-price window's options: its view settings (price scale, period ...) in a property grid.</summary>
    public sealed class OptionsWindow : System.Windows.Window
    {
        public OptionsWindow(AllPriceWindow owner)
        {
            Owner = owner;
            Width = 350;
            Height = 450;
            Content = new Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid { SelectedObject = owner.DataContext };
        }
    }
}
