/*
 * Describes a chart line pen, color, dash style and width, with change notification for a property
 * grid and a dedicated editor, and turns those values into a System.Drawing pen on demand. Clone
 * copies the three values through the setters into a new object that has no subscribers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Media;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using SyveFen.Properties;
using OBVENO.Types;
using ChartWindows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Color = System.Windows.Media.Color;
using Pen = System.Drawing.Pen;

namespace SyveFen
{
	[ExpandableObject]
	[Editor(typeof(ChartWindows.PenSettingsEditor), typeof(ChartWindows.PenSettingsEditor))]
	public class PenSettings : INotifyPropertyChanged
	{
		private int _width = 1;

		private LineDashStyle _lineDashStyle;

		private Color _color = Colors.Black;

		[PropertyOrder(20)]
		[DataMember]
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		public Color Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
				RaisePropertyChanged("Color");
			}
		}

		[PropertyOrder(30)]
		[DataMember]
		[LocalizedDisplayName(typeof(Resources), "LineDashStyle")]
		[LocalizedCategory(typeof(Resources), "Common")]
		public LineDashStyle LineDashStyle
		{
			get
			{
				return _lineDashStyle;
			}
			set
			{
				_lineDashStyle = value;
				RaisePropertyChanged("LineDashStyle");
			}
		}

		[PropertyOrder(40)]
		[DataMember]
		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "Width")]
		public int Width
		{
			get
			{
				return _width;
			}
			set
			{
				// Assigning the current width does nothing and raises no event; a negative value
				// throws and leaves the width unchanged, while 0 is accepted.
				if (_width != value)
				{
					if (value < 0)
					{
						throw new ArgumentOutOfRangeException("value", "Should be positive");
					}
					_width = value;
					RaisePropertyChanged("Width");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public Pen CreatePen()
		{
			// Each call creates a new GDI+ Pen, which is IDisposable, so the caller owns it and
			// must dispose it.
			var pen = new Pen(ColorHelper.To(Color), Width);
			switch (LineDashStyle)
			{
				case LineDashStyle.Dot:
					// GDI+ dash pattern entries are dash and gap lengths multiplied by the pen
					// width, so at width 3 the Dot pattern {2,2} draws 6-unit dashes with 6-unit
					// gaps.
					pen.DashPattern = new float[2] {2f, 2f};
					break;
				case LineDashStyle.Dash:
					pen.DashPattern = new float[2] {1f, 2f};
					break;
				case LineDashStyle.DashDot:
					pen.DashPattern = new float[4] {2f, 2f, 1f, 2f};
					break;
				case LineDashStyle.DashDotDot:
					pen.DashPattern = new float[6] {2f, 2f, 1f, 2f, 1f, 2f};
					break;
				// Any LineDashStyle value without its own case throws here; Solid only breaks,
				// keeping the pen's default solid line.
				default:
					throw new ArgumentOutOfRangeException();
				case LineDashStyle.Solid:
					break;
			}
			return pen;
		}

		public PenSettings Clone()
		{
			return new PenSettings
			{
				Color = Color,
				LineDashStyle = LineDashStyle,
				Width = Width
			};
		}

		protected virtual void RaisePropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
