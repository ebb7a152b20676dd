/*
 * Gives a logging hook whose calls compile only when DEBUG is defined.
 */
using System.Diagnostics;

internal sealed class DebugLog
{
	[Conditional("DEBUG")]
	public static void WriteDebug(string message)
	{
	}
}
