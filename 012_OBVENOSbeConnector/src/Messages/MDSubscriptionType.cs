/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// 1, 2 and 4 occupy separate bits, so any OR of them stays below the null value 255.
	/// </summary>
	public enum MDSubscriptionType : byte
	{
		None = 0,
		/// <summary>
		/// Subscribes for prints only
		/// </summary>
		Prints = 1,
		/// <summary>
		/// Subscribes for best bid and offer changes only
		/// </summary>
		Best = 2,
		/// <summary>
		/// Subscribes for all order updates in the aggregated order book
		/// </summary>
		Quotes = 4,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
