using System;

namespace OBVENO.Common.Logging
{
	/// <summary>
	/// Base of classes that log under their own name and level. With a parent, the source takes
	/// the parent's level (and follows its changes) and, unless ToString is overridden, its name,
	/// so the lines go to the parent's logger.
	/// </summary>
	public abstract class BaseLoggerSource : ILoggerSource
	{
		private readonly ILoggerSource _parent;
		private LoggingLevel _loggingLevel = LoggingLevel.Info;

		protected BaseLoggerSource()
		{
		}

		protected BaseLoggerSource(ILoggerSource parent)
		{
			_parent = parent;
			if (parent == null)
				return;
			_loggingLevel = parent.LoggingLevel;
			parent.LoggingSettingsChanged += () => LoggingLevel = parent.LoggingLevel;
		}

		public virtual LoggingLevel LoggingLevel
		{
			get { return _loggingLevel; }
			set
			{
				_loggingLevel = value;
				LoggingSettingsChanged?.Invoke();
			}
		}

		public event Action LoggingSettingsChanged;

		public override string ToString() => _parent?.ToString() ?? GetType().Name;
	}
}
