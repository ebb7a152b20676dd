/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.IR.Generated
{
	/// <summary>
	/// Field presence
	/// </summary>
	public enum PresenceCodec : byte
	{
		/// <summary>
		/// 255 marks an absent value; 0 to 2 follow the Presence order.
		/// </summary>
		SBE_REQUIRED = 0,
		SBE_OPTIONAL = 1,
		SBE_CONSTANT = 2,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
