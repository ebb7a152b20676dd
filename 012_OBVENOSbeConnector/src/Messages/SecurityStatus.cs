/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Security type code in SecurityList: Active stands for futures, TemporarilySuspended for
	/// options (see SbeConnector.OnSecurityListReport).
	/// </summary>
	public enum SecurityStatus : byte
	{
		Active = 0,
		TemporarilySuspended = 1
	}
}
