namespace IBConnector
{
	/// <summary>
	/// Broker names for one option root: the symbol, its exchange, and an optional third name that
	/// replaces the whole local symbol when non-empty.
	/// </summary>
	public class SymbolMapping
	{
		public string localName;
		public string exchangeName;
		public string localName2;

		public SymbolMapping(string localName, string exchangeName, string localName2)
		{
			this.localName = localName;
			this.exchangeName = exchangeName;
			this.localName2 = localName2;
		}
	}
}
