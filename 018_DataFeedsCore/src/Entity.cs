namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Тип сущности, передаваемой через очередь сообщений коннектора.
	/// </summary>
	public enum EntityType
	{
		Security,
		Portfolio,
		Position,
		Order,
		MyTrade,
		Trade,
		MarketDepth,
		MarketDepthCollection,
		SecurityFilterCollection
	}

	/// <summary>
	/// Сущность, которую можно поставить в очередь коннектора и разобрать по типу.
	/// </summary>
	public interface IEntity
	{
		EntityType EntityType { get; }
	}

	/// <summary>
	/// Фабрика сущностей, которую программа может передать коннектору.
	/// </summary>
	public interface IEntityFactory
	{
	}
}
