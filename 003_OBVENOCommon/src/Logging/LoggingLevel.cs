/*
 * Four logging levels with implicit values, Debug 0 through Error 3.
 */
namespace OBVENO.Common.Logging
{
	public enum LoggingLevel
	{
		Debug,
		Info,
		Warning,
		Error
	}
}
