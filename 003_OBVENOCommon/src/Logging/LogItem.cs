using System;
using System.Globalization;

namespace OBVENO.Common.Logging
{
	/// <summary>
	/// One log line as shown in the program's log list.
	/// </summary>
	public class LogItem
	{
		public LogItem(DateTime time, string source, string message)
		{
			Time = time;
			Source = source;
			Message = message;
		}

		public DateTime Time { get; }

		public string StrTime => Time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

		public string Source { get; }

		public string Message { get; }
	}
}
