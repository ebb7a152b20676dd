/*
 * Holds a strategy's display name, type name and runtime Type, and creates strategy instances from
 * that Type.
 */
using System;

namespace CustomStrategies
{
	public class StrategyTypeInfo
	{
		private string _name;
		private string _typeName;
		private Type _type;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string TypeName
		{
			get { return _typeName; }
			set { _typeName = value; }
		}

		public Type Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public IStrategy CreateStrategy()
		{
			// Type needs a public parameterless constructor and must implement IStrategy, or
			// creation or the cast throws.
			return (IStrategy)Activator.CreateInstance(Type);
		}

		public override string ToString()
		{
			return $"{Name} [{Type}]";
		}
	}
}
