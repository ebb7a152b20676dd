// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit (not served): the chart, axis and area series 001 names; it holds them, draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace System.Windows.Controls.DataVisualization.Charting
{
	public enum AxisOrientation { None, X, Y }

	public interface IAxis { AxisOrientation Orientation { get; set; } }

	public interface ISeries { }

	public class Chart : Control
	{
		public Collection<ISeries> Series { get; } = new Collection<ISeries>();
		public Collection<IAxis> Axes { get; } = new Collection<IAxis>();
		public object Title { get; set; }
	}

	public class LinearAxis : Control, IAxis
	{
		public AxisOrientation Orientation { get; set; }
		public double? Minimum { get; set; }
		public double? Maximum { get; set; }
	}

	public class DataPoint : Control { }

	public class AreaDataPoint : DataPoint { }

	public class AreaSeries : Control, ISeries
	{
		public string DependentValuePath { get; set; }
		public string IndependentValuePath { get; set; }
		public IEnumerable ItemsSource { get; set; }
		public Style DataPointStyle { get; set; }
	}
}
