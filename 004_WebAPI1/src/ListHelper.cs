using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ListHelper
{
	internal static T FirstOrDefault<T>(List<T> source)
	{
		if (source == null)
			throw new ArgumentNullException();
		if (source.Count > 0)
			return source[0];
		return default(T);
	}
}
