/*
 * Lets a user edit a WPF brush as none, solid, linear gradient or radial gradient, or pick one
 * from a list. It keeps one working brush per kind and exposes the chosen one through the two-way
 * Brush property. Setting Brush from outside runs OnBrushChanged, which clones frozen brushes,
 * stores the brush under its kind and sets CurrentKind. Changing CurrentKind runs OnKindChanged,
 * which puts that kind's stored brush back into Brush. GradientAngle rewrites the linear brush's
 * start and end points. The control is its own DataContext, so its XAML binds straight to these
 * properties and to the static lists.
 */
namespace OBVENO.Common.Xaml.BrushEditors
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// Interaction logic for BrushEditor.xaml
	/// </summary>
	public partial class BrushEditor
	{
		/// <summary>
		/// Builds the shared pick lists once by reflecting over the public static properties of the
		/// WPF SystemColors and Colors classes. SolidColorBrush properties are taken as they are,
		/// and Color properties are wrapped in new SolidColorBrush instances.
		/// </summary>
		static BrushEditor()
		{
			var brushes = typeof(SystemColors).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(pi => pi.PropertyType == typeof(SolidColorBrush)).Select(pi => new BrushItem { Name = pi.Name, Brush = (Brush)pi.GetValue(null, null) }).ToArray();
			SystemBrushes = brushes;

			var colors = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(pi => pi.PropertyType == typeof(Color)).Select(pi => new BrushItem { Name = pi.Name, Brush = new SolidColorBrush((Color)pi.GetValue(null, null)) }).ToArray();
			SystemColors = colors;

			// Every property binds two-way by default; only Brush, CurrentKind and GradientAngle
			// have change callbacks, and the rest just hold state.
			BrushProperty = DependencyProperty.Register(nameof(Brush), typeof(Brush), typeof(BrushEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBrushChanged));
			SolidBrushProperty = DependencyProperty.Register(nameof(SolidBrush), typeof(SolidColorBrush), typeof(BrushEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
			LinearGradientBrushProperty = DependencyProperty.Register(nameof(LinearGradientBrush), typeof(LinearGradientBrush), typeof(BrushEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
			RadialGradientBrushProperty = DependencyProperty.Register(nameof(RadialGradientBrush), typeof(RadialGradientBrush), typeof(BrushEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
			GradientBrushProperty = DependencyProperty.Register(nameof(GradientBrush), typeof(GradientBrush), typeof(BrushEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

			CurrentKindProperty = DependencyProperty.Register(nameof(CurrentKind), typeof(BrushEditorKind), typeof(BrushEditor), new FrameworkPropertyMetadata(BrushEditorKind.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnKindChanged));
			GradientAngleProperty = DependencyProperty.Register(nameof(GradientAngle), typeof(double), typeof(BrushEditor), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGradientAngleChanged));
		}

		public BrushEditor()
		{
			// Makes the control its own binding source, so its XAML binds to these properties
			// without naming a source.
			DataContext = this;
			InitializeComponent();

			// Default stops run from black at offset 0 to white at offset 1, and the same
			// collection is handed to both gradient brushes.
			var gradientStops = new GradientStopCollection
			                    {
			                    	new GradientStop(Colors.Black, 0d),
			                    	new GradientStop(Colors.White, 1d)
			                    };

			// The working brushes must exist before Brush is first set, because OnBrushChanged
			// writes into the gradient brushes' stop collections.
			SolidBrush = new SolidColorBrush(Colors.White);
			// StartPoint keeps its default (0,0), so with EndPoint (1,0) the gradient runs left to
			// right, which matches GradientAngle 0.
			LinearGradientBrush = new LinearGradientBrush(gradientStops) { EndPoint = new Point(1, 0) };
			RadialGradientBrush = new RadialGradientBrush(gradientStops);
		}

		/// <summary>
		/// Filled by the static constructor and read through AvailableBrushes and AvailableColors.
		/// </summary>
		public static BrushItem[] SystemBrushes;
		public static BrushItem[] SystemColors;

		#region Brush

		public static readonly DependencyProperty BrushProperty;

		private static void OnBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = (BrushEditor)d;
			self.OnBrushChanged();
		}

		public Brush Brush
		{
			get { return (Brush)GetValue(BrushProperty); }
			set { SetValue(BrushProperty, value); }
		}

		#endregion

		#region SolidBrush

		public static readonly DependencyProperty SolidBrushProperty;

		public SolidColorBrush SolidBrush
		{
			get { return (SolidColorBrush)GetValue(SolidBrushProperty); }
			set { SetValue(SolidBrushProperty, value); }
		}

		#endregion

		#region LinearGradientBrush

		public static readonly DependencyProperty LinearGradientBrushProperty;

		public LinearGradientBrush LinearGradientBrush
		{
			get { return (LinearGradientBrush)GetValue(LinearGradientBrushProperty); }
			set { SetValue(LinearGradientBrushProperty, value); }
		}

		#endregion

		#region RadialGradientBrush

		public static readonly DependencyProperty RadialGradientBrushProperty;

		public RadialGradientBrush RadialGradientBrush
		{
			get { return (RadialGradientBrush)GetValue(RadialGradientBrushProperty); }
			set { SetValue(RadialGradientBrushProperty, value); }
		}

		#endregion

		#region GradientBrush

		public static readonly DependencyProperty GradientBrushProperty;

		public GradientBrush GradientBrush
		{
			get { return (GradientBrush)GetValue(GradientBrushProperty); }
			set { SetValue(GradientBrushProperty, value); }
		}

		#endregion

		#region CurrentKind

		public static readonly DependencyProperty CurrentKindProperty;

		private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = (BrushEditor)d;
			self.OnKindChanged();
		}

		public BrushEditorKind CurrentKind
		{
			get { return (BrushEditorKind)GetValue(CurrentKindProperty); }
			set { SetValue(CurrentKindProperty, value); }
		}

		#endregion

		#region GradientAngle

		public static readonly DependencyProperty GradientAngleProperty;

		private static void OnGradientAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var self = (BrushEditor)d;
			self.OnGradientAngleChanged();
		}

		public double GradientAngle
		{
			get { return (double)GetValue(GradientAngleProperty); }
			set { SetValue(GradientAngleProperty, value); }
		}

		#endregion

		/// <summary>
		/// Instance wrappers over the static arrays, so the XAML can reach them through
		/// DataContext.
		/// </summary>
		public IEnumerable<BrushItem> AvailableColors
		{
			get { return SystemColors; }
		}

		public IEnumerable<BrushItem> AvailableBrushes
		{
			get { return SystemBrushes; }
		}

		private void OnBrushChanged()
		{
			// Null means no brush; setting None runs OnKindChanged, which sets Brush to null again
			// and so causes no further change.
			if (Brush == null)
			{
				CurrentKind = BrushEditorKind.None;
				return;
			}

			// Frozen brushes, such as system brushes or ones from resources, cannot be modified,
			// so the editor works on a clone.
			var brush = Brush.IsFrozen ? Brush.Clone() : Brush;

			// Brush types other than these three leave CurrentKind and the stored brushes
			// untouched.
			if (brush is SolidColorBrush)
			{
				SolidBrush = brush as SolidColorBrush;
				// If the kind actually changes, OnKindChanged sets Brush to this clone and
				// re-enters this method once; the repeated assignments then equal the current
				// values and raise no further callbacks.
				CurrentKind = BrushEditorKind.Solid;
			}
			else if (brush is LinearGradientBrush)
			{
				LinearGradientBrush = brush as LinearGradientBrush;
				GradientBrush = LinearGradientBrush;
				// The radial brush takes over the linear brush's stops so that switching kind
				// keeps the same colors; the radial branch does the reverse.
				RadialGradientBrush.GradientStops = LinearGradientBrush.GradientStops;
				CurrentKind = BrushEditorKind.Linear;
			}
			else if (brush is RadialGradientBrush)
			{
				RadialGradientBrush = brush as RadialGradientBrush;
				GradientBrush = RadialGradientBrush;
				LinearGradientBrush.GradientStops = RadialGradientBrush.GradientStops;
				CurrentKind = BrushEditorKind.Radial;
			}
		}

		/// <summary>
		/// Publishes the stored brush for the chosen kind as Brush; List and Solid both publish
		/// SolidBrush.
		/// </summary>
		private void OnKindChanged()
		{
			switch (CurrentKind)
			{
				case BrushEditorKind.None:
					Brush = null;
					break;

				case BrushEditorKind.Solid:
					Brush = SolidBrush;
					break;

				case BrushEditorKind.Linear:
					Brush = LinearGradientBrush;
					break;

				case BrushEditorKind.Radial:
					Brush = RadialGradientBrush;
					break;

				case BrushEditorKind.List:
					Brush = SolidBrush;
					break;
			}
		}

		private void OnGradientAngleChanged()
		{
			var rad = (GradientAngle) * Math.PI / 180.0;
			// Screen y grows downward, so the sine is negated to make positive angles turn
			// counter-clockwise.
			var pt1 = new Point(Math.Cos(rad), -Math.Sin(rad));
			// Scaling by the larger component pushes the direction out to the edge of the square
			// from -1 to 1, so the gradient spans the whole box: at 45° the direction (0.707,
			// -0.707) becomes (1, -1).
			var k = 1 / Math.Max(Math.Abs(pt1.X), Math.Abs(pt1.Y));
			pt1.X *= k;
			pt1.Y *= k;
			var pt0 = new Point(-pt1.X, -pt1.Y);
			// Maps the square to relative brush coordinates 0..1: at 45° StartPoint is (0,1) and
			// EndPoint is (1,0), bottom-left to top-right, and at 0° they are (0,0.5) and (1,0.5).
			LinearGradientBrush.StartPoint = new Point((pt0.X + 1) / 2, (pt0.Y + 1) / 2);
			LinearGradientBrush.EndPoint = new Point((pt1.X + 1) / 2, (pt1.Y + 1) / 2);
		}

		private void InputAngle()
		{
			var x = LinearGradientBrush.EndPoint.X - LinearGradientBrush.StartPoint.X;
			var y = LinearGradientBrush.EndPoint.Y - LinearGradientBrush.StartPoint.Y;
			GradientAngle = Vector.AngleBetween(new Vector(1, 0), new Vector(x, -y));
		}
	}
}
