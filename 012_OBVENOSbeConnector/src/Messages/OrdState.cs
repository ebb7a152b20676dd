/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.Messages
{
	/// <summary>
	///     Order state                     
	/// </summary>
	public enum OrdState : byte
	{
		/// <summary>
		/// Waiting for response from exchange.
		/// </summary>
		None = 49,
		/// <summary>
		/// Waiting for trades.
		/// </summary>
		Active = 50,
		/// <summary>
		/// Completed.
		/// </summary>
		Done = 51,
		/// <summary>
		/// Processing failed.
		/// </summary>
		Failed = 52,

		/// <summary>
		/// To be used to represent not present or null.
		/// </summary>
		NULL_VALUE = 0
	}
}
