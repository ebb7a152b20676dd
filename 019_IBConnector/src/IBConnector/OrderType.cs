namespace IBConnector
{
	/// <summary>Order kinds sent to the broker by name (see ApiDataConverters.GetOrderType).</summary>
	public enum OrderType
	{
		None,
		Market,
		Limit,
		Stop,
		StopLimit
	}
}
