using System;
using OBVENO.DataFeedsCore;

namespace ChartWindows
{
    // Instrument members the chart window uses.
    public partial class Instrument2
    {
        private Action<Instrument2, Security, IDataFeedConnector> _security;

        /// <summary>Composite format of a price with the instrument's decimals, e.g. "{0:F2}".</summary>
        public string PriceFormat => "{0:F" + _decimals + "}";

        /// <summary>Handlers told when a connector's security for this instrument arrives.</summary>
        public void AddSecurityHandler(Action<Instrument2, Security, IDataFeedConnector> h) { lock (_handlersLock) _security += h; }
        public void RemoveSecurityHandler(Action<Instrument2, Security, IDataFeedConnector> h) { lock (_handlersLock) _security -= h; }
    }
}
