using System;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;

namespace OBVENO.Strategies
{
    /// <summary>
    /// Strategy contract that plug-in classes implement. Each non-abstract implementation found in
    /// the plug-in folder becomes one entry in StrategyManager.StrategyTypes. Instances are created
    /// through StrategyTypeInfo.CreateStrategy or restored by LoadStrategy, so implementations need
    /// a public parameterless constructor and must serialize with the JSON helper under their
    /// concrete type.
    /// </summary>
    public interface IStrategy
    {
        /// <summary>
        /// Event on strategy activated
        /// </summary>
        event Action Activated;

        /// <summary>
        /// Event on strategy stopped
        /// </summary>
        event Action Stopped;

        /// <summary>
        /// Security to work
        /// </summary>
        Security Security { get; set; }
        /// <summary>
        /// Portfolio
        /// </summary>
        Portfolio Portfolio { get; set; }
        /// <summary>
        /// Gets current strategy position
        /// </summary>
        int CurrentPosition { get; }
        /// <summary>
        /// Set trading terminal to work
        /// </summary>
        void SetConnector(IDataFeedConnector connector);
        /// <summary>
        /// Set current active orders
        /// </summary>
        void SetActiveOrders(List<Order> orders);
        /// <summary>
        /// Deactivate strategy
        /// </summary>
        void Deactivate();
        /// <summary>
        /// Set trades
        /// </summary>
        void SetTrades(List<MyTrade> trades);
        /// <summary>
        /// Call when need modify order
        /// </summary>
        void CallModifyOrder(Order order, Order newOrder);
        /// <summary>
        /// Call when need open market order
        /// </summary>
        void CallOpenOrder(Order order);
        /// <summary>
        /// Stop strategy
        /// </summary>
        void Stop();
        /// <summary>
        /// Clone this instance
        /// </summary>
        IStrategy Clone();
    }
}
