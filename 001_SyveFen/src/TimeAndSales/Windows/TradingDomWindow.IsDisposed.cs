namespace TimeAndSales.Windows
{
    public sealed partial class TradingDomWindow
    {
        /// <summary>Set once the window is closed; closed windows are left out of the saved workspace.</summary>
        public bool IsDisposed { get; private set; }

        protected override void OnClosed(System.EventArgs e)
        {
            IsDisposed = true;
            base.OnClosed(e);
        }
    }
}
