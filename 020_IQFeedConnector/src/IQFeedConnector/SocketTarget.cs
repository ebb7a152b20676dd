namespace IQFeedConnector
{
	/// <summary>Where Send writes: L0 quote and depth sockets, L1 quote, L2 depth, LOOK lookup.</summary>
	internal enum SocketTarget
	{
		L0,
		L1,
		L2,
		LOOK
	}
}
