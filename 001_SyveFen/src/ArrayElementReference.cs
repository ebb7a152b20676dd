/*
 * Points at one element of an array by holding the array and an index vector, and reads or writes
 * it with Array.GetValue and Array.SetValue using all the indices at once. Clone and Merge copy
 * references to the array and to the same indices array rather than copying elements, so copies
 * share both with their source. Two references are equal only when they hold the same array
 * instance and element-wise equal indices.
 */
using System;

internal sealed class ArrayElementReference : ComparableValue
{
	private Array array;

	private int[] indices;

	public Array GetArray()
	{
		return array;
	}

	public void SetArray(Array value)
	{
		array = value;
	}

	public int[] GetIndices()
	{
		return indices;
	}

	public void SetIndices(int[] value)
	{
		indices = value;
	}

	public override object ReadValue()
	{
		return GetArray().GetValue(GetIndices());
	}

	public override void WriteValue(object value)
	{
		GetArray().SetValue(value, GetIndices());
	}

	public override ValueNode Clone()
	{
		ArrayElementReference copy = new ArrayElementReference();
		copy.SetArray(GetArray());
		copy.SetIndices(GetIndices());
		copy.SetOwner(GetOwner());
		copy.SetRuntimeType(GetRuntimeType());
		return copy;
	}

	public override ValueKind GetKind()
	{
		return ValueKind.ArrayElement;
	}

	public override ValueNode Merge(ValueNode source)
	{
		SetRuntimeType(source.GetRuntimeType());
		ValueKind kind = source.GetKind();
		if (kind == ValueKind.ArrayElement)
		{
			ArrayElementReference reference = (ArrayElementReference)source;
			SetArray(reference.GetArray());
			SetIndices(reference.GetIndices());
			SetOwner(reference.GetOwner());
		}
		else
		{
			// Any other source kind throws here, but only after the runtime type has already been
			// copied from it.
			throw new ArgumentOutOfRangeException();
		}
		return this;
	}

	public override bool IsEqualTo(ComparableValue other)
	{
		// The cast throws InvalidCastException for any other kind of value, and a null other fails
		// at GetArray.
		ArrayElementReference reference = (ArrayElementReference)other;
		return (object)GetArray() == (object)reference.GetArray() && ArrayComparer.ArraysEqual(GetIndices(), reference.GetIndices());
	}
}
