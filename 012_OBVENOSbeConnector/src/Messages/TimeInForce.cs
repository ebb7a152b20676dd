/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Order execution type.                 
	/// </summary>
	public enum TimeInForce : byte
	{
		/// <summary>
		/// FILL_OR_KILL starts at 48 and null is 0, so zero never means a real lifetime.
		/// </summary>
		FILL_OR_KILL = 48,
		DAY = 49,
		GOOD_TILL_DATE = 50,
		GOOD_TILL_CANCEL = 51,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 0
	}
}
