/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// NoAggressor 0 is a real value, distinct from the null 255.
	/// </summary>
	public enum AggressorSide : byte
	{
		NoAggressor = 0,
		Buy = 1,
		Sell = 2,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
