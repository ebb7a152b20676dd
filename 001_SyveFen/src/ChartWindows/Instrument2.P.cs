namespace ChartWindows
{
    // Instrument members the spread tape and big-trade tape windows use.
    public partial class Instrument2
    {
        /// <summary>Prices shown as whole points and 320ths (US bonds).</summary>
        public bool IsUSBond;
    }
}
