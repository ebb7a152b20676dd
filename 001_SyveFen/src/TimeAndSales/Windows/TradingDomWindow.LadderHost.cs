namespace TimeAndSales.Windows
{
    public sealed partial class TradingDomWindow
    {
        /// <summary>The ladder's range: the current day's candle, in ticks.</summary>
        public SyveFen.Candle GetCurrentCandle() => GetHistogramCandle(SyveFen.TradingModule.HistogramInterval.CurrentDay);

        /// <summary>Shows the seconds left before the ladder re-centres in the title; zero or less shows the plain title.</summary>
        public void ShowAutoCenterCountdown(int seconds)
        {
            Dispatcher.BeginInvoke(new System.Action(() => { UpdateTitle(); if (seconds > 0) Title += " (" + seconds + ")"; }));
        }
    }
}
