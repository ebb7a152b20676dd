/*
 * Keeps one static list of names in memory. LoadNames replaces the list, and AddName appends a
 * name, allowing duplicates, then rewrites the whole stored list.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class TradeNameStore
{
	private static List<string> names = new List<string>();

	public static void LoadNames()
	{
		names = SettingsStorage.LoadLines(ResourceStrings.LookupString(-1879447105), string.Empty).ToList();
	}

	public static void AddName(string name)
	{
		names.Add(name);
		SettingsStorage.SaveLines(ResourceStrings.LookupString(-1879447105), string.Empty, names.ToArray());
	}

	public static bool ContainsName(string name)
	{
		return names.Contains(name);
	}
}
