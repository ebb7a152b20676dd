/*
 * Strategy contract: takes a data feed connector, holds a security and portfolio, forwards order
 * opening and modification, stops, clones itself, and raises message, activation and stop events.
 */
using OBVENO.DataFeedsCore;

using System;

namespace CustomStrategies
{
	/// <summary>
	/// Реализует базовый контракт для стратегии.
	/// </summary>
	public interface IStrategy
	{
		void SetConnector(IDataFeedConnector connector);

		event Action<string> OnMessages;
		event Action Activated;
		event Action Stopped;

		Security Security { get; set; }
		Portfolio Portfolio { get; set; }

		void CallModifyOrder(Order order, Order newOrder);
		void CallOpenOrder(Order order);
		void Stop();

		IStrategy Clone();
	}
}
