using System;
using System.Drawing;
using MediaColor = System.Windows.Media.Color;

namespace OBVENO.Types
{
	/// <summary>
	/// Colour conversions between WPF and GDI+ and the brushes and text formats the chart painters
	/// use.
	/// </summary>
	public static class ColorHelper
	{
		public static readonly StringFormat StringCenterFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		public static readonly StringFormat StringLeftFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
		public static readonly StringFormat StringRightFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

		public static Color To(MediaColor c) => Color.FromArgb(c.A, c.R, c.G, c.B);

		public static MediaColor To(Color c) => MediaColor.FromArgb(c.A, c.R, c.G, c.B);

		public static Color ColorConverter(MediaColor c) => To(c);

		public static Brush Brush(MediaColor c) => new SolidBrush(To(c));

		public static Brush Brush(Color c) => new SolidBrush(c);

		/// <summary>
		/// The colour at percent/total of the way from back to color (as opacity when useOpacity),
		/// e.g. 50 of 100 gives the midpoint.
		/// </summary>
		public static Brush GetGradientBrushOpacility(Color color, Color back, double percent, double total, bool useOpacity = false)
		{
			double k = total == 0 ? 1 : Math.Max(0, Math.Min(1, percent / total));
			return new SolidBrush(useOpacity ? Color.FromArgb((int)(color.A * k), color) : Mix(back, color, k));
		}

		/// <summary>
		/// Colour percent (0..100) of the way from first to second.
		/// </summary>
		public static Brush GetGradientBrush(Color first, Color second, double percent)
		{
			return new SolidBrush(Mix(first, second, Math.Max(0, Math.Min(100, percent)) / 100));
		}

		/// <summary>
		/// The colour with its alpha set to rate percent, e.g. 50 gives alpha 127.
		/// </summary>
		public static Color GetOpailityColor(Color c, double rate) => Color.FromArgb((int)(255 * Math.Max(0, Math.Min(100, rate)) / 100), c);

		public static Color GetOpailityColor(MediaColor c, double rate) => GetOpailityColor(To(c), rate);

		/// <summary>
		/// Brush of the colour with its alpha divided by divider.
		/// </summary>
		public static Brush GetOpacilityBrush(Color c, int divider) => new SolidBrush(Color.FromArgb(c.A / Math.Max(1, divider), c));

		public static Color InvertAColour(Color c) => Color.FromArgb(c.A, 255 - c.R, 255 - c.G, 255 - c.B);

		public static Color InvertAColour(MediaColor c) => InvertAColour(To(c));

		public static Color ColorWithoutTransparency(Color c) => Color.FromArgb(255, c);

		private static Color Mix(Color from, Color to, double k)
		{
			return Color.FromArgb((int)(from.A + (to.A - from.A) * k), (int)(from.R + (to.R - from.R) * k), (int)(from.G + (to.G - from.G) * k), (int)(from.B + (to.B - from.B) * k));
		}
	}
}
