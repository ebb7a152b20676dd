using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace OBVENO.Common.Logging
{
	/// <summary>
	/// Extension для использования логгирования
	/// </summary>
	public static class LoggerHelper
	{
		#region Static and constant fields

		/// <summary>
		/// Keyed by the source object itself, so each source gets its own logger entry; entries
		/// stay until DisposeLogger removes them. Any other sender is keyed by its type.
		/// </summary>
		private static readonly ConcurrentDictionary<object, ILog> _loggersCollection = new ConcurrentDictionary<object, ILog>();

		/// <summary>
		/// Level that SetLoggerLevel last gave each logger, by logger name.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Level> _appliedLevels = new ConcurrentDictionary<string, Level>();

		#endregion

		#region Public methods

		/// <summary>
		/// Записать отладочную информацию
		/// </summary>
		/// <param name="sender">Источник собщения</param>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Аргументы</param>
		public static void LogDebug(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException("format");

			sender.InnerGetLogger().DebugFormat(format, args);
		}

		/// <summary>
		/// Записать информацию
		/// </summary>
		/// <param name="sender">Источник сообщения</param>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Аргументы</param>
		public static void LogInfo(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException("format");

			sender.InnerGetLogger().InfoFormat(format, args);
		}

		/// <summary>
		/// Записать сообщение о предупреждении
		/// </summary>
		/// <param name="sender">Источник сообщения</param>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Аргументы</param>
		public static void LogWarn(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException("format");

			sender.InnerGetLogger().WarnFormat(format, args);
		}

		/// <summary>
		/// Записать сообщение об ошибке
		/// </summary>
		/// <param name="sender">Источник сообщения</param>
		/// <param name="format">Формат сообщения</param>
		/// <param name="args">Аргументы</param>
		public static void LogError(this object sender, string format, params object[] args)
		{
			if (format == null)
				throw new ArgumentNullException("format");

			sender.InnerGetLogger().ErrorFormat(format, args);
		}

		/// <summary>
		/// Записать сообщение об ошибке
		/// </summary>
		/// <param name="sender">Источник сообщения</param>
		/// <param name="message">Сообщение</param>
		/// <param name="excp">Исключение</param>
		public static void LogError(this object sender, string message, Exception excp)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			sender.InnerGetLogger().Error(message, excp);
		}

		/// <summary>
		/// Удалить экземпляр Logger
		/// </summary>
		/// <param name="sender">Источник сообщения</param>
		public static void DisposeLogger(this object sender)
		{
			if (sender == null)
				throw new ArgumentNullException("sender");

			// Removing an unknown sender is not an error.
			_loggersCollection.TryRemove(sender, out _);
		}

		/// <summary>
		/// Возвращает коллекцию всех сущностей, которые используют логгирование
		/// </summary>
		public static IEnumerable<object> GetSources()
		{
			// Snapshot copy, so callers can enumerate while loggers are added or removed.
			return _loggersCollection.Keys.ToArray();
		}

		#endregion

		#region Methods

		private static ILog InnerGetLogger(this object sender)
		{
			if (sender == null)
				throw new ArgumentNullException("sender");

			// GetOrAdd may run GetLogger more than once under contention, which would subscribe
			// the settings handler more than once. A sender that is no source shares its type's
			// logger, so the type is kept and not the sender.
			return _loggersCollection.GetOrAdd(sender is ILoggerSource ? sender : sender.GetType(), GetLogger);
		}

		private static void SetLoggerLevel(LogImpl loggerImpl, LoggingLevel loggingLevel)
		{
			var logger = (log4net.Repository.Hierarchy.Logger)loggerImpl.Logger;

			// A level already set explicitly in configuration wins; the requested level is applied
			// only when none is set or the effective level is All.
			if (logger.Level != null && logger.EffectiveLevel != Level.All)
				return;

			switch (loggingLevel)
			{
				case LoggingLevel.Debug:
					logger.Level = Level.Debug;
					break;
				case LoggingLevel.Info:
					logger.Level = Level.Info;
					break;
				case LoggingLevel.Warning:
					logger.Level = Level.Warn;
					break;
				case LoggingLevel.Error:
					logger.Level = Level.Error;
					break;
				// Any unlisted LoggingLevel value falls back to Info.
				default:
					logger.Level = Level.Info;
					break;
			}
			_appliedLevels[logger.Name] = logger.Level;
		}

		#endregion

		#region Nested Types

		private static ILog GetLogger(object sender)
		{
			LogImpl log;

			// Sources that publish LoggingSettingsChanged get a logger named by ToString() and
			// their own level; all other senders share a logger named by their type, at Info.
			if (sender is ILoggerSource loggerSource)
			{
				// The handler is attached once, when the logger is first created, and is never
				// detached, so the registry keeps the source reachable through the closure.
				loggerSource.LoggingSettingsChanged += () =>
				{
					// The cached entry is dropped and replaced so the next call picks up the new
					// name and level. log4net returns the same logger for the same name, so a level
					// that SetLoggerLevel gave it is cleared first; a level from configuration is kept.
					DisposeLogger(loggerSource);
					var logImpl = (LogImpl)LogManager.GetLogger(loggerSource.ToString());
					var logger = (log4net.Repository.Hierarchy.Logger)logImpl.Logger;
					if (_appliedLevels.TryGetValue(logger.Name, out var applied) && applied == logger.Level)
						logger.Level = null;
					SetLoggerLevel(logImpl, loggerSource.LoggingLevel);
					_loggersCollection[loggerSource] = logImpl;
				};

				log = (LogImpl)LogManager.GetLogger(loggerSource.ToString());
				SetLoggerLevel(log, loggerSource.LoggingLevel);
			}
			else
			{
				log = (LogImpl)LogManager.GetLogger((Type)sender);
				SetLoggerLevel(log, LoggingLevel.Info);
			}
			return log;
		}

		#endregion
	}
}
