// Stand-in for BLToolkit (the mapping attributes DataFeedsCore's model is marked with).
using System;

namespace BLToolkit.DataAccess
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public class TableNameAttribute : Attribute
	{
		public TableNameAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class PrimaryKeyAttribute : Attribute
	{
		public PrimaryKeyAttribute() : this(-1) { }
		public PrimaryKeyAttribute(int order) { Order = order; }
		public int Order { get; set; }
	}
}

namespace BLToolkit.Mapping
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
	public class MapIgnoreAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
	public class MapFieldAttribute : Attribute
	{
		public MapFieldAttribute(string mapName) { MapName = mapName; }
		public string MapName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AssociationAttribute : Attribute
	{
		public string ThisKey { get; set; }
		public string OtherKey { get; set; }
	}
}

// Namespaces the model imports without using any of their types: one placeholder each so they exist.
namespace BLToolkit.Aspects { internal static class Ns { } }
namespace BLToolkit.ComponentModel { internal static class Ns { } }
namespace BLToolkit.Validation { internal static class Ns { } }
