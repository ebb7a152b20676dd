/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Type of order.                 
	/// </summary>
	public enum OrdType : byte
	{
		/// <summary>
		/// Null is 0 here, not 255, so 0 never names a real order type.
		/// </summary>
		MARKET_ORDER = 49,
		LIMIT_ORDER = 50,
		STOP_ORDER = 51,
		STOP_LIMIT_ORDER = 52,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 0
	}
}
