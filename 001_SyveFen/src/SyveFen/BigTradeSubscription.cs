using System;
using System.Collections.Generic;
using OBVENO.Types;

namespace SyveFen
{
    /// <summary>
    /// One requester of an instrument's history: gets its own receiver id to put in requests and
    /// hands on only the candles, big trades and progress that come back for that id.
    /// </summary>
    public partial class BigTradeSubscription
    {
        public static readonly object SyncRoot = new object();
        private static int _lastId;

        private CandlesHandler _candles;
        private BigTradesCallback _bigTrades;
        private IntermediateResultHandler _intermediate;

        public int ReceiverId;

        public BigTradeSubscription(Instrument instrument)
        {
            lock (SyncRoot) ReceiverId = ++_lastId;
            instrument.OnHistoryCandles += (list, id) => { if (id == ReceiverId) _candles?.Invoke(list, id); };
            instrument.OnHistoryBigTrades += (list, id) => { if (id == ReceiverId) _bigTrades?.Invoke(list, id); };
            instrument.OnIntermediateResult += (time, id) => { if (id == ReceiverId) _intermediate?.Invoke(time, id); };
        }

        public void AddCandlesHandler(CandlesHandler handler) => _candles += handler;
        public void RemoveCandlesHandler(CandlesHandler handler) => _candles -= handler;
        public void AddBigTradesHandler(BigTradesCallback handler) => _bigTrades += handler;
        public void RemoveBigTradesHandler(BigTradesCallback handler) => _bigTrades -= handler;
        public void AddIntermediateHandler(IntermediateResultHandler handler) => _intermediate += handler;
        public void RemoveIntermediateHandler(IntermediateResultHandler handler) => _intermediate -= handler;
    }
}
