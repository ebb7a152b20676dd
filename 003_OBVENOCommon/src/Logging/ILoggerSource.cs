/*
 * Exposes a read-write logging level and a settings-changed event carrying no arguments.
 */
using System;

namespace OBVENO.Common.Logging
{
	public interface ILoggerSource
	{
		LoggingLevel LoggingLevel { get; set; }

		event Action LoggingSettingsChanged;
	}
}
