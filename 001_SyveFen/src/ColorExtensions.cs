using System.Drawing;
using MediaColor = System.Windows.Media.Color;

namespace OBVENO.Types
{
    /// <summary>ColorHelper's conversions in the call-on-the-colour form the chart code uses.</summary>
    public static class ColorExtensions
    {
        public static Color To(this MediaColor c) => ColorHelper.To(c);
        public static MediaColor To(this Color c) => ColorHelper.To(c);
        public static Color ColorConverter(this MediaColor c) => ColorHelper.To(c);
        public static Brush Brush(this MediaColor c) => ColorHelper.Brush(c);
        public static Color GetOpailityColor(this Color c, double rate) => ColorHelper.GetOpailityColor(c, rate);
        public static Color GetOpailityColor(this MediaColor c, double rate) => ColorHelper.GetOpailityColor(c, rate);
        public static Color InvertAColour(this Color c) => ColorHelper.InvertAColour(c);
        public static Color InvertAColour(this MediaColor c) => ColorHelper.InvertAColour(c);
        public static Brush GetGradientBrush(this Color c, Color second, double percent) => ColorHelper.GetGradientBrush(c, second, percent);
    }
}
