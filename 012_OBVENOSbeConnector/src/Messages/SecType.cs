/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Null is 0, so an unset byte reads as an absent security type.
	/// </summary>
	public enum SecType : byte
	{
		Future = 49,
		Forex = 50,
		Stock = 51,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 0
	}
}
