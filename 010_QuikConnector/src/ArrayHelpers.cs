/*
 * Returns an array's first element, or the element type's default when the array is empty, and
 * throws on null.
 */
#region Usings

using System;

#endregion

internal static class ArrayHelpers
{
	#region Internal Methods

	internal static T FirstOrDefault<T>(T[] items)
	{
		if (items == null)
			throw new ArgumentNullException();

		return items.Length == 0 ? default(T) : items[0];
	}

	#endregion Internal Methods
}
