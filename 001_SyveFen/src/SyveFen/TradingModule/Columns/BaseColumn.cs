/*
 * Holds the shared appearance settings and overridable hooks for one column that a DomControl
 * draws. Colors are kept as System.Drawing values, exposed as WPF colors through To(), and each
 * color setter rebuilds a matching GDI brush and raises PropertyChanged. Init stores the host
 * control and then calls SettingsChanged, which reassigns every color so that all four brushes
 * exist before drawing. DrawHeader uses those brushes and the host's row height. The drawing,
 * mouse, market-data and timer hooks are empty here for subclasses to override.
 */
using OBVENO.Common.Localization;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Resources = SyveFen.Properties.Resources;

namespace SyveFen.TradingModule.Columns
{
	public class BaseColumn : INotifyPropertyChanged, IColumn
	{
		public BaseColumn()
		{
		}

		/// <summary>
		/// The backing colors are System.Drawing types, while the public properties take and return
		/// System.Windows.Media colors, converting each way with To().
		/// </summary>
		private Color _fontColor = Color.Black;
		protected Font _font = new Font(ResourceStrings.LookupString(-1879494864), 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
		protected Color _columnColor = Color.FromArgb(227, 227, 227);
		/// <summary>
		/// These brushes stay null until a color setter runs, normally through SettingsChanged from
		/// Init, and DrawHeader depends on them.
		/// </summary>
		protected Brush ColumnBrush;
		protected Brush TextBrush;
		protected Brush HeaderTextBrush;
		protected Brush TopBrush;
		private Color _headerColor = Color.FromArgb(227, 227, 227);
		private Color _headerfontColor = Color.Black;
		protected  Font FontTop = new Font(ResourceStrings.LookupString(-1879494864), 8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
		/// <summary>
		/// Set only by Init, and DrawHeader reads Dombox.Settings.RowHeight, so Init must be called
		/// before any header is drawn.
		/// </summary>
		protected DomControl Dombox;
		protected string Headertext = string.Empty;

		private int _width = 50;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// The host must be stored first, because SettingsChanged is virtual and a subclass
		/// override may read Dombox.
		/// </summary>
		public virtual void Init(DomControl domBox)
		{
			Dombox = domBox;
			SettingsChanged();
		}

		[LocalizedCategory(typeof(Resources), "Header")]
		[LocalizedDisplayName(typeof(Resources), "Header")]
		[PropertyOrder(10)]
		public string Header
		{
			get { return Headertext; }
			// Raises the notification on every assignment, even when the value is unchanged.
			set
			{
				Headertext = value;
				OnPropertyChanged(ResourceStrings.LookupString(-1879481458));
			}
		}

		[LocalizedCategory(typeof(Resources), "Header")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		[PropertyOrder(20)]
		public System.Windows.Media.Color HeaderColor
		{
			get
			{
				return _headerColor.To();
			}

			// The brush is replaced on every set, so TopBrush always matches the color that was
			// last assigned.
			set
			{
				_headerColor = value.To();
				TopBrush = new SolidBrush(_headerColor);
				OnPropertyChanged(ResourceStrings.LookupString(-1879481487));
			}
		}

		[LocalizedCategory(typeof(Resources), "Header")]
		[LocalizedDisplayName(typeof(Resources), "Font")]
		[PropertyOrder(30)]
		[Editor(typeof(ChartWindows.FontEditor), typeof(UITypeEditor))]
		public Font HeaderFont
		{
			get
			{
				return FontTop;
			}
			set
			{
				FontTop = value;
				OnPropertyChanged(ResourceStrings.LookupString(-1879494891));
			}
		}

		[LocalizedCategory(typeof(Resources), "Header")]
		[LocalizedDisplayName(typeof(Resources), "FontColor")]
		[PropertyOrder(40)]
		public System.Windows.Media.Color HeaderFontColor
		{
			get
			{
				return _headerfontColor.To();

			}

			set
			{
				_headerfontColor = value.To();
				HeaderTextBrush = new SolidBrush(_headerfontColor);
				OnPropertyChanged(ResourceStrings.LookupString(-1879482254));
			}
		}

		[LocalizedCategory(typeof(Resources), "CommonSettings")]
		[LocalizedDisplayName(typeof(Resources), "Font")]
		[PropertyOrder(100)]
		[Editor(typeof(ChartWindows.FontEditor), typeof(UITypeEditor))]
		public Font Font
		{
			get { return _font; }
			set
			{
				_font = value;
				OnPropertyChanged(ResourceStrings.LookupString(-1879451404));
			}
		}

		[LocalizedCategory(typeof(Resources), "CommonSettings")]
		[LocalizedDisplayName(typeof(Resources), "FontColor")]
		[PropertyOrder(110)]
		public System.Windows.Media.Color FontColor
		{
			get { return _fontColor.To(); }
			set
			{
				_fontColor = value.To();
				TextBrush = new SolidBrush(_fontColor);
				OnPropertyChanged(ResourceStrings.LookupString(-1879482254));
			}
		}

		[LocalizedCategory(typeof(Resources), "CommonSettings")]
		[LocalizedDisplayName(typeof(Resources), "BackGround")]
		[PropertyOrder(120)]
		public System.Windows.Media.Color ColumnColor
		{
			get { return _columnColor.To(); }
			set
			{
				_columnColor = value.To();
				ColumnBrush = new SolidBrush(_columnColor);
				OnPropertyChanged(ResourceStrings.LookupString(-1879494908));
			}
		}

		[LocalizedCategory(typeof(Resources), "CommonSettings")]
		[LocalizedDisplayName(typeof(Resources), "Width")]
		[PropertyOrder(20)]
		public int Width
		{
			get
			{
				return _width;
			}

			// The value is stored as given, with no range check; DrawHeader subtracts 1 from it
			// for the cell width.
			set
			{
				_width = value;
				OnPropertyChanged(ResourceStrings.LookupString(-1879461293));
			}
		}

		public virtual void DrawHeader(Graphics g, int x, int y)
		{
			// The cell is one pixel smaller than the column in each direction, which leaves a gap
			// line; for example, Width 50 and RowHeight 20 give a 49 by 19 rectangle at (x, y).
			Rectangle rec = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);

			// This fallback matters only when the header color setter has not run, for example
			// when an override of SettingsChanged skips the base call; the header then takes the
			// column background.
			if (TopBrush == null) TopBrush = ColumnBrush;

			g.FillRectangle(TopBrush, rec);

			if (HeaderTextBrush == null) HeaderTextBrush = TextBrush;

			// The text is centered in the same rectangle through the shared format in ColorHelper.
			g.DrawString(Headertext, HeaderFont, HeaderTextBrush, rec, ColorHelper.StringCenterFormat);
		}

		/// <summary>
		/// Empty by default; subclasses draw the cell for the given price at the given position.
		/// </summary>
		public virtual void Draw(Graphics g, decimal price, int x, int y)
		{

		}

		public virtual void DrawButton(Graphics g, int x, int y, int height)
		{

		}

		public virtual void SettingsChanged()
		{

			// Each self-assignment runs the setter, which rebuilds the brush from the current
			// color and raises PropertyChanged.
			HeaderColor = HeaderColor;
			HeaderFontColor = HeaderFontColor;

			FontColor = FontColor;
			ColumnColor = ColumnColor;
		}

		public virtual void MouseMove(MouseEventArgs e)
		{

		}

		public virtual void MouseClick(MouseEventArgs e)
		{

		}

		public virtual void MouseDoubleClick(MouseEventArgs e)
		{

		}

		public virtual void MouseDown(MouseEventArgs e)
		{

		}

		public virtual void MouseUp(MouseEventArgs e)
		{

		}

		private string _visualName = string.Empty;
		[Browsable(false)]
		public string VisualName
		{
			get
			{
				// Both an unset name and an empty name fall back to the current ToString() text.
				if (_visualName == string.Empty) return ToString();
				return _visualName;
			}
			set
			{
				_visualName = value;
				OnPropertyChanged(ResourceStrings.LookupString(-1879494926));
			}   
		}

		/// <summary>
		/// The market data hooks are empty, so a column ignores ticks and depth updates unless it
		/// overrides them.
		/// </summary>
		public virtual void NewTrades(List<Tick> ticks)
        {

        }

		public virtual void MarketDepthChanged(IEnumerable<OBVENOMarketDepthEventArgs> obj)
		{
		}

		public virtual void DOMLevelChanged(List<Tuple<OBVENOMarketDepthEventArgs, int>> changes)
		{
		}

		public virtual void BestBidAskUpdates(OBVENOMarketDepthEventArgs obj)
		{
		}

		public virtual void OnChangeInstrument()
		{
		}

		public virtual void OnMouseLeave()
		{
		}

		public virtual void OnTimer()
		{
		}

		/// <summary>
		/// Stores the current ToString() text as a fixed name, so later changes to ToString()
		/// output no longer change VisualName.
		/// </summary>
		protected void SetVisualName()
		{
			VisualName = ToString();
		}
	}
}
