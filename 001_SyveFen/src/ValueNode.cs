/*
 * Abstract base for wrapped values: subclasses supply access, kind, merge and clone, while the
 * base keeps an optional runtime Type and reports non-empty by default.
 */
using System;

internal abstract class ValueNode
{
	public abstract object GetValue();

	public abstract void SetValue(object value);

	public abstract ValueKind GetKind();

	public abstract ValueNode Merge(ValueNode other);

	public abstract ValueNode Clone();

	public virtual bool IsEmpty()
	{
		return false;
	}

	public Type GetRuntimeType()
	{
		return this.runtimeType;
	}

	public void SetRuntimeType(Type type)
	{
		this.runtimeType = type;
	}

	private Type runtimeType;
}
