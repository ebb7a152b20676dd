/*
 * Bindable form of an alert: instrument, message, time as a preformatted string, and background
 * and foreground brushes. Each property simply reads or writes its backing field, with no change
 * notification.
 */
using System.Windows.Media;

namespace SyveFen.Alerts
{
	public class AlertData
	{
		public string Instrument
		{
			get
			{
				return this.instrument;
			}
			set
			{
				this.instrument = value;
			}
		}

		public string Message
		{
			get
			{
				return this.message;
			}
			set
			{
				this.message = value;
			}
		}

		public string Time
		{
			get
			{
				return this.time;
			}
			set
			{
				this.time = value;
			}
		}

		public Brush BG
		{
			get
			{
				return this.background;
			}
			set
			{
				this.background = value;
			}
		}

		/// <summary>
		/// Despite its name, this property exposes the foreground brush. BG is its background
		/// counterpart.
		/// </summary>
		public Brush color
		{
			get
			{
				return this.foreground;
			}
			set
			{
				this.foreground = value;
			}
		}

		private string instrument;

		private string message;

		private string time;

		private Brush background;

		private Brush foreground;
	}
}
