/*
 * Byte order choices for multi-byte values: little-endian or big-endian.
 */
namespace OBVENO.SbeConnector.Base
{
	public enum ByteOrder
	{
		LittleEndian,
		BigEndian
	}
}
