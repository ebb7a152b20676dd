/*
 * Reports whether a type is a constructed generic of the stored generic definition; non-generic
 * types always give false.
 */
using System;

internal static class GenericTypeChecks
{
	public static readonly Type genericListType;

	public static readonly Type genericTypeDefinition;

	public static readonly Type genericDictionaryType;

	public static readonly Type genericSetType;

	public static bool IsGenericTypeOf(Type type)
	{
		if (!type.IsGenericType)
		{
			return false;
		}
		return type.GetGenericTypeDefinition() == genericTypeDefinition;
	}
}
