/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Reject reason for Market Data requests                 
	/// </summary>
	public enum MDReqRejReason : byte
	{
		/// <summary>
		/// UNKNOWN_SYMBOL takes 0, so a zeroed byte reads as a reject reason, not as null.
		/// </summary>
		UNKNOWN_SYMBOL = 0,
		INSUFFICIENT_PERMISSIONS = 1,
		UNSUPPORTED_SUBSCRIPTIONREQUESTTYPE = 2,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
