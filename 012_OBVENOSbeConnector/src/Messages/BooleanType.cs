/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Only 0 and 1 are valid booleans; 255 means not present.
	/// </summary>
	public enum BooleanType : byte
	{
		FALSE = 0,
		TRUE = 1,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
