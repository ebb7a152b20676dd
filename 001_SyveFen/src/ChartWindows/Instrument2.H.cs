using System;
using System.Collections.Generic;

namespace ChartWindows
{
    // Requests the chart studies send to the data servers; replies come back tagged with appId.
    public partial class Instrument2
    {
        /// <summary>Trades between from and to from the market data server, grouped into big trades of
        /// minVol..maxVol (0: no limit) and handed to the window appId.</summary>
        public void RequestBigTrades(DateTime from, DateTime to, int appId, int minVol, int maxVol, bool historyOnly = false, MarketEventHub hub = null)
        {
            AppSession.GetChartSettings()?.EnqueueTickRequest(new TimeRangeSnapshot(this, appId, from, to, minVol, maxVol));
        }

        /// <summary>Closes sent to the black box signal calculation; the items come back to appId.</summary>
        public void RequestBlackBoxSignals(List<TimeStamped> candles, int appId, int timeFrame)
        {
            AppSession.GetSoundPlayer()?.SendCandles(candles, timeFrame, InstrumentId, appId);
        }
    }
}
