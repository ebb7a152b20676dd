namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	// The order-book tables PlazaConnector.FillInspectors subscribes: aggregated books by depth, the order log and its snapshot.
	public class FutAggr5Table : FutAggrTable { public FutAggr5Table() : base(SchemeType.FutAggr5, Stream.FutAggr5) { } }

	public class FutAggr20Table : FutAggrTable { public FutAggr20Table() : base(SchemeType.FutAggr20, Stream.FutAggr20) { } }

	public class FutAggr50Table : FutAggrTable { public FutAggr50Table() : base(SchemeType.FutAggr50, Stream.FutAggr50) { } }

	public class FutOrdLogTable : FutBaseOrdTable { public FutOrdLogTable() : base(SchemeType.FutOrdLog, Stream.OrdLog, "orders_log") { } }

	public class FutOrdBookTable : FutBaseOrdTable { public FutOrdBookTable() : base(SchemeType.FutOrdBook, Stream.FutOrderBook, "orders") { } }
}
