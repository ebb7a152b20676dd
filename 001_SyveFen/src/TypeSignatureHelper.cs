/*
 * Takes apart and rebuilds reflection type signatures built from array, by-ref and pointer layers.
 * GetTypeModifiers walks from the outer type inward and pushes one entry per layer, outermost
 * first. ParseTypeModifiers does the same for trailing suffixes of a type name, but only
 * recognises by-ref and pointer. ApplyTypeModifiers pops the entries and wraps the base type in
 * each one.
 */
using System;

internal static class TypeSignatureHelper
{
	public static Type GetRootElementType(Type e)
	{
		if (e.IsByRef || e.IsArray || e.IsPointer)
		{
			// Strips every layer recursively; for example, int[][]& gives int.
			return TypeSignatureHelper.GetRootElementType(e.GetElementType());
		}
		return e;
	}

	public static Type GetReferencedType(Type e)
	{
		// Strips at most one by-ref or pointer layer and leaves arrays alone; for example, int*&
		// gives int*, while int[] stays int[].
		if (e.HasElementType && !e.IsArray)
		{
			e = e.GetElementType();
		}
		return e;
	}

	public static ValueStack<TypedPair> GetTypeModifiers(Type e)
	{
		ValueStack<TypedPair> eaPi = new ValueStack<TypedPair>();
		Type type = e;
		while (true)
		{
			if (type.IsArray)
			{
				eaPi.Push(new TypedPair
				{
					Cell = CellValue.Array,
					Index = type.GetArrayRank()
				});
			}
			else if (type.IsByRef)
			{
				eaPi.Push(new TypedPair
				{
					Cell = CellValue.ByRef
				});
			}
			else
			{
				if (!type.IsPointer)
				{
					break;
				}
				eaPi.Push(new TypedPair
				{
					Cell = CellValue.Pointer
				});
			}
			type = type.GetElementType();
		}
		return eaPi;
	}

	public static ValueStack<TypedPair> ParseTypeModifiers(string e)
	{
		ValueStack<TypedPair> eaPi = new ValueStack<TypedPair>();
		while (true)
		{
			if (e.EndsWith(ResourceStrings.LookupString(-1879449481), StringComparison.Ordinal))
			{
				eaPi.Push(new TypedPair
				{
					Cell = CellValue.ByRef
				});
				// Each match drops exactly one trailing character and loops again, so stacked
				// suffixes are read right to left.
				e = e.Substring(0, e.Length - 1);
				continue;
			}
			if (!e.EndsWith(ResourceStrings.LookupString(-1879449473), StringComparison.Ordinal))
			{
				// Parsing stops at the first trailing text that matches neither suffix. An empty
				// string ends the loop without pushing anything.
				break;
			}
			eaPi.Push(new TypedPair
			{
				Cell = CellValue.Pointer
			});
			e = e.Substring(0, e.Length - 1);
		}
		return eaPi;
	}

	public static Type ApplyTypeModifiers(Type e, ValueStack<TypedPair> g)
	{
		while (g.Count > 0)
		{
			TypedPair pi = g.Pop();
			switch (pi.Cell)
			{
			case CellValue.Array:
				// Rank 1 uses the parameterless overload because MakeArrayType(1) yields a rank-1
				// multidimensional array type rather than an ordinary vector like int[].
				if (pi.Index == 1)
				{
					e = e.MakeArrayType();
				}
				else
				{
					e = e.MakeArrayType(pi.Index);
				}
				break;
			case CellValue.ByRef:
				e = e.MakeByRefType();
				break;
			case CellValue.Pointer:
				e = e.MakePointerType();
				break;
			}
		}
		return e;
	}
}
