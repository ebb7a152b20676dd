using com.omnesys.rapi;

namespace RithmicConnector;

/// <summary>
/// Groups the engine parameters with four connection-point names for ticker, market data, order
/// history and PnL, each defaulting to a resolved string.
/// </summary>
public class RithmicConnectionParams2
{
	public REngineParams ConnectionParams;

	public string TickerConnectionPoint = StringResolver.GetString(1191226361);

	public string MarketDataConnectionPoint = StringResolver.GetString(1191226341);

	public string OrderHistoryConnectionPoint = StringResolver.GetString(1191226113);

	public string PnLConnectionPoint = StringResolver.GetString(1191226146);
}
