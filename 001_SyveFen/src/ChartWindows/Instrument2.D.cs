using System;

namespace ChartWindows
{
    // Instrument members the feed clients and the candle cache use.
    public partial class Instrument2
    {
        /// <summary>The data server's id of the instrument (ticks, depth, candles and requests name it).</summary>
        public int InstrumentId;
        /// <summary>Time of the last tick received; the resubscription asks the server from here.</summary>
        public DateTime LastTickTime;
        /// <summary>The instrument's current (UTC) time: its last tick time, else now.</summary>
        public DateTime CurrentTime => LastTickTime == default(DateTime) ? DateTime.UtcNow : LastTickTime;
    }
}
