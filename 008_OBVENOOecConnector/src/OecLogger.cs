/*
 * Bridges the OEC API's logging interface to the connector's logger. Start and Stop do nothing,
 * and WriteLine maps OEC severities to debug, info, warn or error, throwing for any severity not
 * listed.
 */
using System;
using OBVENO.Common.Logging;

namespace OBVENO.OecConnector
{
	internal sealed class OecLogger : BaseLoggerSource, global::OEC.ILogImpl
	{
		/// <summary>
		/// Entries are written under the given source, which is the connector passed in from
		/// OnConnect.
		/// </summary>
		public OecLogger(ILoggerSource baseLogger)
			: base(baseLogger)
		{
		}

		public void Start(string path)
		{
		}

		public void Stop()
		{
		}

		public void WriteLine(global::OEC.Severity severity, string format, params object[] args)
		{
			switch (severity)
			{
				case global::OEC.Severity.Debug:
				case global::OEC.Severity.Trace:
				case global::OEC.Severity.Verbose:
					this.LogDebug(format, args);
					break;

				case global::OEC.Severity.Info:
					this.LogInfo(format, args);
					break;

				case global::OEC.Severity.Warning:
					this.LogWarn(format, args);
					break;

				case global::OEC.Severity.Error:
				case global::OEC.Severity.Critical:
					this.LogError(format, args);
					break;
				default:
					throw new ArgumentOutOfRangeException("severity");
			}
		}

		public override string ToString()
		{
			return "OEC API";
		}
	}
}
