using System;
using System.Windows.Threading;
using log4net.Appender;
using log4net.Core;

namespace OBVENO.Common.Logging
{
	/// <summary>
	/// Appender that hands each event as a <see cref="LogItem"/> to a handler on the thread that
	/// created the appender (the GUI thread).
	/// </summary>
	public class GuiLogAppender : AppenderSkeleton
	{
		private readonly Action<LogItem> _handler;
		private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

		public GuiLogAppender(Action<LogItem> handler)
		{
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
		}

		protected override void Append(LoggingEvent loggingEvent)
		{
			var message = loggingEvent.RenderedMessage;
			if (loggingEvent.ExceptionObject != null)
				message += Environment.NewLine + loggingEvent.ExceptionObject;
			var item = new LogItem(loggingEvent.TimeStamp, loggingEvent.LoggerName, message);
			_dispatcher.GuiAsync(() => _handler(item));
		}
	}
}
