namespace IBConnector
{
	/// <summary>Order kinds sent to the broker; each one's text is the TWS code ApiDataConverters.GetOrderType(string) reads back.</summary>
	public sealed class OrderType
	{
		public static readonly OrderType None = new OrderType("None"), Market = new OrderType("MKT"), Limit = new OrderType("LMT"), Stop = new OrderType("STP"), StopLimit = new OrderType("STP LMT");

		private readonly string _code;

		private OrderType(string code) => _code = code;

		public override string ToString() => _code;
	}
}
