using System;

namespace ChartWindows
{
    // Whether the order states the connectors replay are all in; the sounds wait for it. Nothing marks a replay under way, so it stays true.
    public sealed partial class TradingCore
    {
        private bool allOrdersStatesReceived = true;

        private Action<bool> allOrdersStatesChanged;

        public void SubscribeReceivingAllOrdersStatesChanged(Action<bool> handler) => allOrdersStatesChanged += handler;

        public bool IsAllOrdersStatesReceived() => allOrdersStatesReceived;
    }
}
