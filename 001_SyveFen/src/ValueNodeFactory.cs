/*
 * Chooses and builds the ValueNode subclass for an object and a requested type. It tests the type
 * against a fixed series of checks, and the first match wins. Enum and other value types get a
 * node that already holds the value. The other branches create an empty node and then call
 * SetValue when the object is non-null.
 */
using System;
using System.Runtime.Serialization;

internal static class ValueNodeFactory
{
	/// <summary>
	/// True for an exact match or a subclass; interfaces do not count, because IsSubclassOf ignores
	/// them.
	/// </summary>
	private static bool IsTypeOf<T>(Type type)
	{
		Type typeFromHandle = typeof(T);
		return type == typeFromHandle || type.IsSubclassOf(typeFromHandle);
	}

	public static ValueNode CreateNodeFor(object obj, Type reqType)
	{
		// An object that is already a node is returned unchanged and reqType is ignored.
		ValueNode node = obj as ValueNode;
		if (node != null)
		{
			return node;
		}
		// With no requested type, the object's own type is used; if both are null, an empty
		// container comes back.
		if (reqType == null)
		{
			if (obj != null)
			{
				reqType = obj.GetType();
			}
			else
			{
				return new ObjectValueContainer();
			}
		}
		reqType = TypeSignatureHelper.GetReferencedType(reqType);
		// A plain container is used here; when the object's actual type differs from the list
		// type, that type is recorded on the node.
		if (reqType == GenericTypeChecks.genericListType)
		{
			node = new ObjectValueContainer();
			if (obj != null && obj.GetType() != GenericTypeChecks.genericListType)
			{
				node.SetRuntimeType(obj.GetType());
			}
		}
		else if (ValueNodeFactory.IsTypeOf<Array>(reqType))
		{
			node = new ArrayWrapper();
		}
		else if (ValueNodeFactory.IsTypeOf<string>(reqType))
		{
			node = new TextValue();
		}
		else if (ValueNodeFactory.IsTypeOf<IntPtr>(reqType))
		{
			node = new NativeHandleValue();
		}
		else if (ValueNodeFactory.IsTypeOf<UIntPtr>(reqType))
		{
			node = new UIntPtrValue();
		}
		else if (ValueNodeFactory.IsTypeOf<ulong>(reqType))
		{
			node = new UnsignedValue();
		}
		else if (ValueNodeFactory.IsTypeOf<uint>(reqType))
		{
			node = new DoubleHolder();
		}
		else if (ValueNodeFactory.IsTypeOf<ushort>(reqType))
		{
			node = new UShortValue();
		}
		else if (ValueNodeFactory.IsTypeOf<long>(reqType))
		{
			node = new LongValue();
		}
		else if (ValueNodeFactory.IsTypeOf<int>(reqType))
		{
			node = new IntegerValue();
		}
		else if (ValueNodeFactory.IsTypeOf<short>(reqType))
		{
			node = new ShortValue();
		}
		else if (ValueNodeFactory.IsTypeOf<byte>(reqType))
		{
			node = new ByteWrapper();
		}
		else if (ValueNodeFactory.IsTypeOf<sbyte>(reqType))
		{
			node = new SByteHolder();
		}
		else if (ValueNodeFactory.IsTypeOf<double>(reqType))
		{
			node = new DoubleValue();
		}
		else if (ValueNodeFactory.IsTypeOf<float>(reqType))
		{
			node = new FloatSetting();
		}
		else if (ValueNodeFactory.IsTypeOf<bool>(reqType))
		{
			node = new ByteValue();
		}
		else if (ValueNodeFactory.IsTypeOf<char>(reqType))
		{
			node = new CharValue();
		}
		else if (GenericTypeChecks.IsGenericTypeOf(reqType))
		{
			ObjectValueContainer container = new ObjectValueContainer();
			container.SetRuntimeType(reqType);
			node = container;
		}
		else
		{
			if (ValueNodeFactory.IsTypeOf<Enum>(reqType))
			{
				Enum e;
				if (obj == null)
				{
					// A null object yields the enum's default, zero-valued member; otherwise
					// Enum.ToObject turns a numeric value into the enum type.
					e = (Enum)Activator.CreateInstance(reqType);
				}
				else if (reqType == GenericTypeChecks.genericSetType && obj is Enum)
				{
					e = (Enum)obj;
				}
				else
				{
					e = (Enum)Enum.ToObject(reqType, obj);
				}
				node = new EnumValueHolder(e);
				// Returns early, so the SetValue step below is not run for enums.
				return node;
			}
			if (ValueNodeFactory.IsTypeOf<ValueType>(reqType))
			{
				if (obj == null)
				{
					object value;
					if (reqType == GenericTypeChecks.genericDictionaryType)
					{
						// This one type is created without running a constructor; other value
						// types use their default constructor.
						value = FormatterServices.GetSafeUninitializedObject(GenericTypeChecks.genericDictionaryType);
					}
					else
					{
						value = Activator.CreateInstance(reqType);
					}
					node = new ObjectValue(value);
				}
				else
				{
					if (obj.GetType() != reqType)
					{
						try
						{
							// If conversion throws, the exception is swallowed and the node wraps
							// the original object, so an int 5 requested as an unconvertible
							// struct is stored as the int 5.
							obj = Convert.ChangeType(obj, reqType);
						}
						catch
						{
						}
					}
					node = new ObjectValue(obj);
				}
				return node;
			}
			node = new ObjectValueContainer();
		}
		if (obj != null)
		{
			node.SetValue(obj);
		}
		return node;
	}
}
