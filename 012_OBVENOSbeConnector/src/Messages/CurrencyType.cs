/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Single-byte codes; 5 to 254 are unassigned and 255 means absent.
	/// </summary>
	public enum CurrencyType : byte
	{
		USD = 0,
		EUR = 1,
		GBP = 2,
		JPY = 3,
		RUB = 4,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
