/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	/// Position values                 
	/// </summary>
	public enum PositionValueType : byte
	{
		/// <summary>
		/// OpenedPnl and ClosedPnl are 3 and 4 here but 4 and 5 in AccountValueType.
		/// </summary>
		Volume = 0,
		OpenVolume = 1,
		AvgPrice = 2,
		OpenedPnl = 3,
		ClosedPnl = 4,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 255
	}
}
