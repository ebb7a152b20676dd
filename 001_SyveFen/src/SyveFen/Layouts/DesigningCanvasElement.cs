/*
 * Holds the editable, serializable settings of one element on a design canvas: position, size,
 * stretch and fixed-axis flags, visibility, brushes, font size, text, sign-dependent colours and a
 * volume number. Each editable property setter stores its value and raises PropertyChanged with
 * the property's name, so a bound view or property grid sees the change. The four geometry setters
 * also copy the new value into a matching Design* property unless IsFrozen is set, which keeps a
 * separate, unserialized copy of the geometry. Attributes decide which members DataContract
 * serialization persists and how the property grid orders, labels and edits them.
 */
namespace SyveFen.Layouts
{
	using OBVENO.Common.Localization;
	using OBVENO.Common.Xaml.BrushEditors;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Ink;
	using System.Windows.Media;
	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
	using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

	/// <summary>
	/// Only members marked DataMember are written, so IsFrozen and the Design* values are left out
	/// and start at their defaults after loading.
	/// </summary>
	[DataContract]
	public class DesigningCanvasElement : INotifyPropertyChanged
	{
		// Fields
		private double _x;
		private double _y;
		private double _width;
		private double _height;
		private bool _stretchVertically;
		private bool _stretchHorizontally;
		private bool _fixedY;
		private bool _fixedX;
		private ElementVisibility _visibility;
		/// <summary>
		/// These initializers give new elements empty brushes and a font size of 11.
		/// DataContractSerializer creates objects without running initializers, so loaded values
		/// come only from the stored data.
		/// </summary>
		private BrushInfo _background = new BrushInfo();
		private BrushInfo _foreground = new BrushInfo();
		private double _fontSize = 11;
		private string _text;
		private Color? _positiveColor;
		private Color? _positiveBackground;
		private Color? _negativeColor;
		private Color? _negativeBackground;
		private Color? _zeroColor;
		private Color? _zeroBackground;
		private int _volume;

		// Properties
		[Browsable(false)]
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// While this is true, the X, Y, Width and Height setters stop updating the Design* copies,
		/// so those copies keep the last geometry set while unfrozen.
		/// </summary>
		[Browsable(false)]
		[IgnoreDataMember]
		public bool IsFrozen { get; set; }

		/// <summary>
		/// Only the X setter writes this. For example, setting X to 10, then setting IsFrozen, then
		/// setting X to 40 leaves X at 40 and DesignX at 10.
		/// </summary>
		[Browsable(false)]
		[IgnoreDataMember]
		public double DesignX { get; set; }

		[Browsable(false)]
		[IgnoreDataMember]
		public double DesignY { get; set; }

		[Browsable(false)]
		[IgnoreDataMember]
		public double DesignWidth { get; set; }

		[Browsable(false)]
		[IgnoreDataMember]
		public double DesignHeight { get; set; }

		/// <summary>
		/// The PropertyOrder values place this after the geometry and visibility entries in the
		/// property grid: X is 1, Y 5, Width 10, Height 15 and Visibility 17.
		/// </summary>
		[PropertyOrder(20)]
		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FixedX")]
		public bool FixedX
		{
			get { return _fixedX; }
			set
			{
				_fixedX = value;
				OnPropertyChanged("FixedX");
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FixedY")]
		[DataMember]
		[PropertyOrder(25)]
		public bool FixedY
		{
			get { return _fixedY; }
			set
			{
				_fixedY = value;
				OnPropertyChanged("FixedY");
			}
		}

		[DataMember]
		[PropertyOrder(30)]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "StretchHorizontally")]
		public bool StretchHorizontally
		{
			get { return _stretchHorizontally; }
			set
			{
				_stretchHorizontally = value;
				OnPropertyChanged("StretchHorizontally");
			}
		}

		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "StretchVertically")]
		[PropertyOrder(35)]
		public bool StretchVertically
		{
			get { return _stretchVertically; }
			set
			{
				_stretchVertically = value;
				OnPropertyChanged("StretchVertically");
			}
		}

		[DataMember]
		[PropertyOrder(1)]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "X")]
		public double X
		{
			get { return _x; }
			set
			{
				_x = value;
				// The event is raised before DesignX is copied, so a handler for this event still
				// reads the previous DesignX.
				OnPropertyChanged("X");

				if (!IsFrozen)
					DesignX = value;
			}
		}

		[PropertyOrder(5)]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Y")]
		[DataMember]
		public double Y
		{
			get { return _y; }
			set
			{
				_y = value;
				OnPropertyChanged("Y");

				// Same copy rule as X: DesignY follows Y only while IsFrozen is false.
				if (!IsFrozen)
					DesignY = value;
			}
		}

		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Width")]
		[PropertyOrder(10)]
		public double Width
		{
			get { return _width; }
			set
			{
				_width = value;
				OnPropertyChanged("Width");

				// Same copy rule as X, applied to DesignWidth.
				if (!IsFrozen)
					DesignWidth = value;
			}
		}

		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Height")]
		[PropertyOrder(15)]
		public double Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
				OnPropertyChanged("Height");

				// Same copy rule as X, applied to DesignHeight.
				if (!IsFrozen)
					DesignHeight = value;
			}
		}

		[PropertyOrder(17)]
		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Visibility")]
		public ElementVisibility Visibility
		{
			get { return _visibility; }
			set
			{
				_visibility = value;
				OnPropertyChanged("Visibility");
			}
		}

		[PropertyOrder(40)]
		[DataMember]
		[Editor(typeof(BrushTypeEditor), typeof(BrushTypeEditor))]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
		public BrushInfo Background
		{
			get { return _background; }
			set
			{
				_background = value;
				OnPropertyChanged("Background");
			}
		}

		[DataMember]
		[PropertyOrder(45)]
		[Editor(typeof(BrushTypeEditor), typeof(BrushTypeEditor))]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Foreground")]
		public BrushInfo Foreground
		{
			get { return _foreground; }
			set
			{
				_foreground = value;
				OnPropertyChanged("Foreground");
			}
		}

		[PropertyOrder(50)]
		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FontSize")]
		public double FontSize
		{
			get { return _fontSize; }
			set
			{
				// There is no range check, so zero or negative sizes are stored and reported like
				// any other value.
				_fontSize = value;
				OnPropertyChanged("FontSize");
			}
		}

		[PropertyOrder(55)]
		[DataMember]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Content")]
		public string Content
		{
			// Content is backed by _text, and its grid label comes from the Content resource key.
			get { return _text; }
			set
			{
				_text = value;
				OnPropertyChanged("Content");
			}
		}

		/// <summary>
		/// Null is the starting value for all six of these colour settings until one is picked.
		/// </summary>
		[DataMember]
		[Editor(typeof(ColorEditor), typeof(ColorEditor))]
		[PropertyOrder(60)]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "PositiveColor")]
		public Color? PositiveColor
		{
			get { return _positiveColor; }
			set
			{
				_positiveColor = value;
				OnPropertyChanged("PositiveColor");
			}
		}

		[PropertyOrder(65)]
		[Editor(typeof(ColorEditor), typeof(ColorEditor))]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "PositiveBackground")]
		[DataMember]
		public Color? PositiveBackground
		{
			get { return _positiveBackground; }
			set
			{
				_positiveBackground = value;
				OnPropertyChanged("PositiveBackground");
			}
		}

		[DataMember]
		[PropertyOrder(70)]
		[Editor(typeof(ColorEditor), typeof(ColorEditor))]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "NegativeColor")]
		public Color? NegativeColor
		{
			get { return _negativeColor; }
			set
			{
				_negativeColor = value;
				OnPropertyChanged("NegativeColor");
			}
		}

		[DataMember]
		[Editor(typeof(ColorEditor), typeof(ColorEditor))]
		[PropertyOrder(75)]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "NegativeBackground")]
		public Color? NegativeBackground
		{
			get { return _negativeBackground; }
			set
			{
				_negativeBackground = value;
				OnPropertyChanged("NegativeBackground");
			}
		}

		[Editor(typeof(ColorEditor), typeof(ColorEditor))]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ZeroColor")]
		[PropertyOrder(80)]
		[DataMember]
		public Color? ZeroColor
		{
			get { return _zeroColor; }
			set
			{
				_zeroColor = value;
				OnPropertyChanged("ZeroColor");
			}
		}

		[PropertyOrder(85)]
		[Editor(typeof(ColorEditor), typeof(ColorEditor))]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ZeroBackground")]
		[DataMember]
		public Color? ZeroBackground
		{
			get { return _zeroBackground; }
			set
			{
				_zeroBackground = value;
				OnPropertyChanged("ZeroBackground");
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
		[DataMember]
		[PropertyOrder(90)]
		public int Volume
		{
			get { return _volume; }
			set
			{
				_volume = value;
				OnPropertyChanged("Volume");
			}
		}

		// Methods
		public override string ToString()
		{
			// Returns Name unchanged, so an element without a name yields null.
			return Name;
		}

		// Events
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first means that a handler removed on another thread after the
			// null check cannot cause a NullReferenceException.
			var handler = this.PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
