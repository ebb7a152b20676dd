namespace ChartWindows
{
    // Instrument members the trading DOM window uses.
    public partial class Instrument2
    {
        /// <summary>Volume-at-price candles per period under the older instrument's names; the DOM reads the period candles (GetContractCandle ...).</summary>
        public SyveFen.Candle Contract = new SyveFen.Candle(), CurrDay = new SyveFen.Candle(), CurrWeek = new SyveFen.Candle(),
            CurrMonth = new SyveFen.Candle(), LastDay = new SyveFen.Candle(), LastWeek = new SyveFen.Candle(), LastMonth = new SyveFen.Candle();
    }
}
