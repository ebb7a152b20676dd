/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Codes 0 to 6 are account fields; 255 marks no value.
	/// </summary>
	public enum AccountValueType : byte
	{
		Balance = 0,
		BalancePower = 1,
		BlockedMargin = 2,
		Leverage = 3,
		OpenedPnl = 4,
		ClosedPnl = 5,
		Commission = 6,
		NULL_VALUE = 255
	}
}
