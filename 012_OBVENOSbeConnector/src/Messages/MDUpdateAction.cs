/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Market Data updates type.                 
	/// </summary>
	public enum MDUpdateAction : byte
	{
		/// <summary>
		/// New is 0, so a zeroed byte decodes as New rather than null.
		/// </summary>
		New = 0,
		Change = 1,
		Delete = 2,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
