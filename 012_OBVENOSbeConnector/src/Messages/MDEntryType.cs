/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// The type of Market Data entry.                 
	/// </summary>
	public enum MDEntryType : byte
	{
		BID = 48,
		OFFER = 49,
		TRADE = 50,
		OPENING_PRICE = 51,
		TRADING_SESSION_HIGH_PRICE = 52,
		TRADING_SESSION_LOW_PRICE = 53,
		OPEN_INTEREST = 54,
		EMPTY_THE_BOOK = 55,
		SESSION_HIGH_BID = 56,
		SESSION_LOW_OFFER = 57,
		/// <summary>
		/// Null is 0 here, not 255, so 0 can never be a valid entry type.
		/// </summary>
		NULL_VALUE = 0
	}
}
