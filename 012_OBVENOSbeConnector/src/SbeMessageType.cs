namespace OBVENO.SbeConnector
{
	/// <summary>
	/// Terminal's message types
	/// </summary>
	public enum SbeMessageType
	{
		/// <summary>
		/// Establishes a connection.
		/// </summary>
		Logon = 1,

		/// <summary>
		/// Terminates a connection.
		/// </summary>
		Logout = 2,

		/// <summary>
		/// Ping.
		/// </summary>
		Heartbeat = 10,

		/// <summary>
		/// Server connection error message.
		/// </summary>
		Message = 11,

		/// <summary>
		/// Request for security definitions.
		/// </summary>
		SecurityListRequest = 20,

		/// <summary>
		/// Security definition list.
		/// </summary>
		SecurityList = 22,

		/// <summary>
		/// Market Data subscription request.
		/// </summary>
		MarketDataRequest = 23,

		/// <summary>
		/// Market Data subscription request rejection.
		/// </summary>
		MarketDataRequestReject = 24,

		/// <summary>
		/// Security list refuse.
		/// </summary>
		SecurityListReject = 25,

		/// <summary>
		/// Request for account list.
		/// </summary>
		AccountsRequest = 26,

		/// <summary>
		/// Accounts list.
		/// </summary>
		AccountsReport = 27,

		/// <summary>
		/// Account update.
		/// </summary>
		AccountReport = 28,

		/// <summary>
		/// Open position update.
		/// </summary>
		PositionReport = 29,

		/// <summary>
		/// Full Market Data update for a symbol.
		/// </summary>
		MarketDataSnapshotFullRefresh = 30,

		/// <summary>
		/// Partial Market Data update for a symbol.
		/// </summary>
		MarketDataIncrementalRefresh = 31,

		/// <summary>
		/// Partial Market Data update for single row.
		/// </summary>
		MarketDataIncrementalRefreshSingle = 32,

		/// <summary>
		/// Request for order list.
		/// </summary>
		OrdersRequest = 40,

		/// <summary>
		/// Order status change message.
		/// </summary>
		OrderReport = 41,

		/// <summary>
		/// Order matching status change message.
		/// </summary>
		OrderRefresh = 42,

		/// <summary>
		/// Order rejection report.
		/// </summary>
		OrderReject = 43,

		/// <summary>
		/// Order execution report.
		/// </summary>
		TradeReport = 44,

		/// <summary>
		/// New order request.
		/// </summary>
		NewOrder = 45,

		/// <summary>
		/// Order cancellation request.
		/// </summary>
		OrderCancelRequest = 46,

		/// <summary>
		/// Order cancellation and replace request.
		/// </summary>
		OrderCancelReplaceRequest = 47
	}
}
