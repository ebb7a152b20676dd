/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.IR.Generated
{
	/// <summary>
	/// Number system byte order
	/// </summary>
	public enum ByteOrderCodec : byte
	{
		/// <summary>
		/// Single-byte codes; 255 is reserved for an absent byte order.
		/// </summary>
		SBE_LITTLE_ENDIAN = 0,
		SBE_BIG_ENDIAN = 1,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
