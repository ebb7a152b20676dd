/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Null is 0; only 49 and 50 are valid sides.
	/// </summary>
	public enum Side : byte
	{
		BUY = 49,
		SELL = 50,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 0
	}
}
