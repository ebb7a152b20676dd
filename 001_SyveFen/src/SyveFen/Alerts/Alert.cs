/*
 * Holds one alert: its time, layout name, sound path, instrument, message and colors. Only the
 * layout is set by the constructor. The rest keep their defaults: black background, gray
 * foreground and empty strings.
 */
using OBVENO.Common.Logging;
using OBVENO.View.WPFMessageBox;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace SyveFen.Alerts
{
	public class Alert
	{
		public Alert(string layout)
		{
			this.Layout = layout;
		}

		/// <summary>
		/// Time stays at default(DateTime) until a caller assigns it.
		/// </summary>
		public DateTime Time;

		public string Layout = string.Empty;

		public string SoundPath = ResourceStrings.LookupString(-1879447199);

		public string Instrument = string.Empty;

		public string Message = string.Empty;

		public Color BackGround = Colors.Black;

		public Color ForeGround = Colors.Gray;
	}
}
