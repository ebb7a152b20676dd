using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace OBVENO.Common.Logging
{
	/// <summary>
	/// Program-wide log: set up once by Init, written through the Log* methods.
	/// </summary>
	public static class Logger
	{
		private const string Pattern = "%date [%thread] %-5level %logger - %message%newline%exception";

		private static ILog _log = LogManager.GetLogger(typeof(Logger));

		/// <summary>
		/// Config and Xml take log4net's own configuration (the app config, or the xml file
		/// configFile / path\name.config); the other types log to path\name.log, Trace also to
		/// System.Diagnostics.Trace.
		/// </summary>
		public static void Init(LoggerType type, string name, string path, string configFile = null)
		{
			switch (type)
			{
				case LoggerType.Config:
					XmlConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly));
					break;
				case LoggerType.Xml:
					XmlConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly), new FileInfo(configFile ?? Path.Combine(path, name + ".config")));
					break;
				default:
					Directory.CreateDirectory(path);
					var file = new RollingFileAppender
					{
						File = Path.Combine(path, name + ".log"),
						AppendToFile = true,
						RollingStyle = RollingFileAppender.RollingMode.Date,
						LockingModel = new FileAppender.MinimalLock(),
						Layout = CreateLayout()
					};
					file.ActivateOptions();
					AddAppender(file);
					if (type == LoggerType.Trace)
						AddAppender(new TraceAppender { Layout = CreateLayout() });
					break;
			}
			_log = LogManager.GetLogger(typeof(Logger).Assembly, name);
		}

		/// <summary>
		/// Adds an appender to the root logger, so it gets the lines of every logger.
		/// </summary>
		public static void AddAppender(IAppender appender)
		{
			var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly);
			hierarchy.Root.AddAppender(appender);
			hierarchy.Configured = true;
		}

		public static void LogDebug(string format, params object[] args) => _log.DebugFormat(format, args);

		public static void LogInfo(string format, params object[] args) => _log.InfoFormat(format, args);

		public static void LogWarn(string format, params object[] args) => _log.WarnFormat(format, args);

		public static void LogError(string format, params object[] args) => _log.ErrorFormat(format, args);

		public static void LogError(string message, Exception exception) => _log.Error(message, exception);

		private static ILayout CreateLayout()
		{
			var layout = new PatternLayout(Pattern);
			layout.ActivateOptions();
			return layout;
		}
	}
}
