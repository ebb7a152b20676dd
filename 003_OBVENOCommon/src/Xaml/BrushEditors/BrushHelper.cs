/*
 * Extension helpers that turn brushes into XAML text and back, and compare brushes by their
 * visible settings rather than by reference. Serialize and DeserializeBrush form the round trip
 * BrushInfo uses to persist a brush as a string. IsEqual lets callers skip an update when a new
 * brush looks the same as the old one.
 */
namespace OBVENO.Common.Xaml.BrushEditors
{
	using System;
	using System.IO;
	using System.Text;
	using System.Windows.Media;
	using System.Windows.Markup;
	using System.Xml;

	public static class BrushHelper
	{
		/// <summary>
		/// Returns null for a null brush; otherwise writes the brush as XAML markup into a string.
		/// </summary>
		public static string Serialize(this Brush brush)
		{
			var brushData = (string)null;

			if (brush == null)
			{
				return brushData;
			}

			var xmlSettings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment };
			var stringBuilder = new StringBuilder();
			using (var xmlWriter = XmlWriter.Create(stringBuilder, xmlSettings))
			{
				// Expression mode writes expressions such as bindings as expressions rather than
				// as their current values.
				var serializationManager = new XamlDesignerSerializationManager(xmlWriter)
				{
					XamlWriterMode = XamlWriterMode.Expression
				};

				XamlWriter.Save(brush, serializationManager);
			}

			brushData = stringBuilder.ToString();

			return brushData;
		}

		public static Brush DeserializeBrush(this string data)
		{
			var brush = (Brush)null;

			if (data == null)
			{
				return brush;
			}

			// With no resolver, external resources referenced by the markup are not fetched.
			// Malformed XML makes LoadXml throw, and markup that does not produce a Brush makes
			// the cast throw.
			var xdoc = new XmlDocument { XmlResolver = null };

			xdoc.LoadXml(data);

			brush = (Brush)XamlReader.Load(new XmlNodeReader(xdoc));

			return brush;
		}

		/// <summary>
		/// Two nulls are equal and a single null is not, and the brushes must have exactly the same
		/// runtime type. Only solid, linear and radial brushes are compared field by field; any
		/// other type yields false, even for the same instance.
		/// </summary>
		public static Boolean IsEqual(this Brush brush1, Brush brush2)
		{
			if (brush1 == null && brush2 == null)
				return true;

			if (brush1 == null || brush2 == null)
				return false;

			if (brush1.GetType() != brush2.GetType())
				return false;

			if (brush1 is SolidColorBrush)
			{
				var solid1 = (SolidColorBrush)brush1;
				var solid2 = (SolidColorBrush)brush2;

				if (solid1.Color != solid2.Color)
					return false;
				if (!(Math.Abs(solid1.Opacity - solid2.Opacity) < Double.Epsilon))
					return false;

				return true;
			}

			if (brush1 is LinearGradientBrush)
			{
				var linear1 = (LinearGradientBrush)brush1;
				var linear2 = (LinearGradientBrush)brush2;

				// Properties are folded into one flag; the linear case checks start and end
				// points, while the radial case checks origin and radii instead.
				var isEqual = linear1.ColorInterpolationMode == linear2.ColorInterpolationMode;
				isEqual = (linear1.EndPoint == linear2.EndPoint) && isEqual;
				isEqual = (linear1.MappingMode == linear2.MappingMode) && isEqual;
				isEqual = (Math.Abs(linear1.Opacity - linear2.Opacity) < double.Epsilon) && isEqual;
				isEqual = (linear1.StartPoint == linear2.StartPoint) && isEqual;
				isEqual = (linear1.SpreadMethod == linear2.SpreadMethod) && isEqual;
				isEqual = (linear1.GradientStops.Count == linear2.GradientStops.Count) && isEqual;

				// A count mismatch returns before the loop, so indexing the shorter collection
				// cannot go out of range. Stops are then compared index by index, so the same
				// stops in a different order count as different.
				if (!isEqual || (linear1.GradientStops.Count != linear2.GradientStops.Count))
					return isEqual;

				for (var i = 0; i < linear1.GradientStops.Count; i++)
				{
					isEqual = linear1.GradientStops[i].Color == linear2.GradientStops[i].Color;
					isEqual = (Math.Abs(linear1.GradientStops[i].Offset - linear2.GradientStops[i].Offset) < Double.Epsilon) && isEqual;

					if (!isEqual)
						return false;
				}

				return true;
			}

			if (brush1 is RadialGradientBrush)
			{
				var radial1 = (RadialGradientBrush)brush1;
				var radial2 = (RadialGradientBrush)brush2;

				var isEqual = radial1.ColorInterpolationMode == radial2.ColorInterpolationMode;
				isEqual = (radial1.GradientOrigin == radial2.GradientOrigin) && isEqual;
				isEqual = (radial1.MappingMode == radial2.MappingMode) && isEqual;
				isEqual = (Math.Abs(radial1.Opacity - radial2.Opacity) < double.Epsilon) && isEqual;
				isEqual = (Math.Abs(radial1.RadiusX - radial2.RadiusX) < double.Epsilon) && isEqual;
				isEqual = (Math.Abs(radial1.RadiusY - radial2.RadiusY) < double.Epsilon) && isEqual;
				isEqual = (radial1.SpreadMethod == radial2.SpreadMethod) && isEqual;
				isEqual = (radial1.GradientStops.Count == radial2.GradientStops.Count) && isEqual;

				if (!isEqual || (radial1.GradientStops.Count != radial2.GradientStops.Count))
					return isEqual;

				for (var i = 0; i < radial1.GradientStops.Count; i++)
				{
					isEqual = (radial1.GradientStops[i].Color == radial2.GradientStops[i].Color);
					isEqual = (Math.Abs(radial1.GradientStops[i].Offset - radial2.GradientStops[i].Offset) < Double.Epsilon) && isEqual;

					if (!isEqual)
						return false;
				}

				return true;
			}

			return false;
		}
	}
}
