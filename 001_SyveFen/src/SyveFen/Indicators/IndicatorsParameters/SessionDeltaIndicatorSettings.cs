/*
 * Extends the delta indicator settings with a line width, a visual mode (candles, bars or line)
 * and a session delta toggle. Each setter calls CreateEvent after storing the value. GetPanel
 * builds a SessionDeltaIndicator from the candle creator, this instance and the chart's
 * instrument, without setting OverlayOnPrice. The constructor marks spread charts as unsupported.
 */
using System;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;

namespace SyveFen.Indicators.IndicatorsParameters
{
	public sealed class SessionDeltaIndicatorSettings : DeltaIndicatorSettings
	{
		[LocalizedDisplayName(typeof(Resources), "LineWidth")]
		public int LineWidth
		{
			get { return _lineWidth; }
			set
			{
				// Widths below 1 become 1. For example, 0 is stored as 1.
				_lineWidth = Math.Max(value, 1);
				CreateEvent();
			}
		}
		private int _lineWidth = 2;

		[LocalizedDisplayName(typeof(Resources), "VisualMode")]
		public SessionDeltaVisualMode Mode
		{
			get { return _mode; }
			set
			{
				_mode = value;
				CreateEvent();
			}
		}
		/// <summary>
		/// Starts as Candles, the first enum member.
		/// </summary>
		private SessionDeltaVisualMode _mode;

		[LocalizedDisplayName(typeof(Resources), "SessionDeltaMode")]
		public bool SessionDeltaMode
		{
			get { return _sessionDeltaMode; }
			set
			{
				_sessionDeltaMode = value;
				CreateEvent();
			}
		}
		/// <summary>
		/// The session delta mode is on by default.
		/// </summary>
		private bool _sessionDeltaMode = true;

		[Serializable]
		public enum SessionDeltaVisualMode
		{
			[LocalizedDisplayName(typeof(Resources), "Candles")]
			Candles,
			[LocalizedDisplayName(typeof(Resources), "Bars")]
			Bars,
			[LocalizedDisplayName(typeof(Resources), "Line")]
			Line,
		}

		public override Panel GetPanel(ChartCore e)
		{
			var p = new Panel
			{
				Indicator = new SessionDeltaIndicator(e.Data.CandleCreator, this, e.Data.Instrument),
			};

			return p;
		}

		public SessionDeltaIndicatorSettings()
		{
			IsSupportedSpreadCharts = false;
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879464510);
		}
	}
}
