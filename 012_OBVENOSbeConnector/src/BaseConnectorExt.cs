using OBVENO.DataFeedsCore;
using OBVENO.SbeConnector.Messages;

namespace OBVENO.SbeConnector
{
    /// <summary>Maps the wire order state of order reports to the model's.</summary>
    public static class BaseConnectorExt
    {
        /// <summary>Unknown codes give None.</summary>
        public static OrderStates ToExtOrderState(OrdState state)
        {
            switch (state)
            {
                case OrdState.Active: return OrderStates.Active;
                case OrdState.Done: return OrderStates.Done;
                case OrdState.Failed: return OrderStates.Failed;
                default: return OrderStates.None;
            }
        }
    }
}
