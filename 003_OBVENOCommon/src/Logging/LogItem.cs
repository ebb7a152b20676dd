using System;
using System.Globalization;
using log4net.Core;

namespace OBVENO.Common.Logging
{
	/// <summary>
	/// One log line as shown in the program's log list.
	/// </summary>
	public class LogItem
	{
		public LogItem(DateTime time, Level level, string source, string message)
		{
			Time = time;
			Level = level;
			Source = source;
			Message = message;
		}

		public DateTime Time { get; }

		public string StrTime => Time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

		public Level Level { get; }

		public string Source { get; }

		public string Message { get; }
	}
}
