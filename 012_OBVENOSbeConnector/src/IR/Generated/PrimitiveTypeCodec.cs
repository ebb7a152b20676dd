/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.IR.Generated
{
	/// <summary>
	/// Scalar primitive type names
	/// </summary>
	public enum PrimitiveTypeCodec : byte
	{
		/// <summary>
		/// NONE takes 0, so each codec value is one above the matching SbePrimitiveType member.
		/// </summary>
		NONE = 0,
		CHAR = 1,
		INT8 = 2,
		INT16 = 3,
		INT32 = 4,
		INT64 = 5,
		UINT8 = 6,
		UINT16 = 7,
		UINT32 = 8,
		UINT64 = 9,
		FLOAT = 10,
		DOUBLE = 11,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
