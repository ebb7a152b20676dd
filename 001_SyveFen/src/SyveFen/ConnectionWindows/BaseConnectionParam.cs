using OBVENO.Common.Logging;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// Holds the logging level a connection setting passes to its connector; it defaults to
    /// Info until changed.
    /// </summary>
    public class BaseConnectionParam
    {
        private LoggingLevel logLevel = LoggingLevel.Info;

        public LoggingLevel LogLevel
        {
            get { return logLevel; }
            set { logLevel = value; }
        }
    }
}
