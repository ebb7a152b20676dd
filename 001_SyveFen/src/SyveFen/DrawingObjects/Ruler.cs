/*
 * Draws a three-point measuring tool over a chart: the first two points span the measured range,
 * and the third anchors a text label joined to the second point by a line. Left clicks are counted
 * in _clicks. Until three have landed, mouse moves pull the points not yet fixed along with the
 * cursor. After that the ruler can be selected, dragged by a handle or as a whole, or copied with
 * Ctrl. UpdateParams turns the first two points into bar count, time, ticks, percentage change,
 * volume and delta from the candles, and Draw only formats those figures. Draw also leaves the
 * clipped coordinates, slope and rectangles that GetMouseOverObject hit-tests against, and style
 * setters write class-wide static defaults that can be saved to and loaded from JSON.
 */
using OBVENO.Common;
using OBVENO.Common.Localization;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SyveFen.Chartingg;
using OBVENO.Types;
using System.Runtime.Serialization;
using OBVENO.Common.Logging;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Media = System.Windows.Media;
using Resources = SyveFen.Properties.Resources;
using SolidBrush = System.Drawing.SolidBrush;

namespace SyveFen.DrawingObjects
{
    /// <summary>
    /// Points are held as bar positions plus prices. The time of each bar is saved alongside, so
    /// Recalculate can find the same bars again after the candle list changes.
    /// </summary>
    [DataContract]
	internal class Ruler : DrawingObject
	{
		/// <summary>
		/// Per-instance display switches; each property setter below also copies its value into the
		/// matching static default.
		/// </summary>
		private bool _showBars = true;
		private bool _showTime = true;
		private bool _showTicks = true;
		private bool _showDelta = true;
		private bool _showVolume = true;
		private bool _showPriceChange = true;
		private Color _color = System.Drawing.Color.Gray;
		private Color _textColor = System.Drawing.Color.Gray;
		private int _width = 1;
		private DashStyle _style;
		[DataMember]
		public int FirstPos = -1;
		[DataMember]
		public double FirstPrice;
		[DataMember]
		public int SecondPos = -1;
		[DataMember]
		public double SecondPrice;
		[DataMember]
		public int ThirdPos = -1;
		[DataMember]
		public double ThirdPrice;
		/// <summary>
		/// Which part a mouse-down hit; NONE means no drag is under way, and ProcessMouseUp always
		/// resets it to NONE.
		/// </summary>
		[DataMember]
		public Selection _pressedElement = Selection.NONE;
		/// <summary>
		/// Slope and intercept of the first segment in pixels, as left by the last Draw and read by
		/// the line hit test.
		/// </summary>
		private double _k = 0;
		private double _b = 0;
		/// <summary>
		/// Screen coordinates of the three points from the last Draw, after clipping to the drawing
		/// area; the hit test uses these, not the stored positions.
		/// </summary>
		private int _y = 0, _y1 = 0;
		private int _x = 0, _x1 = 0;
		private int _x2 = 0, _y2 = 0;
		[DataMember]
		public DateTime _firstTime = DateTime.MinValue;
		[DataMember]
		public DateTime _secondTime = DateTime.MinValue;
		[DataMember]
		public DateTime _thirdTime = DateTime.MinValue;
		/// <summary>
		/// Handle squares of the three points; Draw sets one to an empty rectangle when its point
		/// is off screen.
		/// </summary>
		private Rectangle _rect1 = new Rectangle();
		private Rectangle _rect2 = new Rectangle();
		private Rectangle _rect3 = new Rectangle();
		/// <summary>
		/// Cursor bar and price at the previous drag step, so a whole-ruler drag moves by the
		/// increment since the last move.
		/// </summary>
		private double _pressedPrice;
		private int _pressedBar;
		/// <summary>
		/// Label box around the text; a hit inside it counts as a hit on the line, so dragging the
		/// label moves the whole ruler.
		/// </summary>
		private Rectangle _rect = new Rectangle();
		/// <summary>
		/// Static, so an edit to any ruler's style becomes the starting style of rulers placed
		/// afterwards.
		/// </summary>
		[DataMember]public static bool _showBarsDefault = true;
		[DataMember]public static bool _showPriceChangeDefault = true;
		[DataMember]public static bool _showVolumeDefault = true;
		[DataMember]public static bool _showTimeDefault = true;
		[DataMember]public static bool _showTicksDefault = true;
		[DataMember]public static bool _showDeltaDefault = true;
		[DataMember]public static int DefaultWidth = 1;
		[DataMember]public static Media.Color DefaultLineColor = Media.Colors.Gray;
		private static Media.Color _textDefaultColor = Media.Colors.Gray;
		[DataMember]public static DashStyle DefaultStyle = DashStyle.Dash;
		/// <summary>
		/// Left clicks taken so far. Below 1 nothing is drawn, 1 and 2 mean points are still being
		/// placed, and 3 or more means the ruler is finished and moves also reach the base class.
		/// </summary>
		[DataMember]
		public int _clicks = 0;
		private int _delta = 0;
		private TimeSpan _time = TimeSpan.Zero;
		private int _ticks = 0;
		private int _bars = 0;
		private double volume = 0;
		private double change = 0;
		private string _yValue = string.Empty;
		/// <summary>
		/// Handle size; placing the square at the point minus 4 centres the 8-pixel square on the
		/// point.
		/// </summary>
		private static Size _sizerect = new Size(8, 8);
		/// <summary>
		/// Last mouse-down once placing is done, compared in ProcessMouseUp to tell a click from a
		/// drag.
		/// </summary>
		private MouseEventArgs pressedPosition;
	    public Ruler(ChartCore chartbox) : base(chartbox)
	    {
           
	    }
		
		[LocalizedDisplayName(typeof(Resources), "ShowTotalVolume")]
		[DataMember]
		public bool ShowTotalVolume 
		{
			get => _showVolume;
			set 
			{
				_showVolume = value; 
				_showVolumeDefault = value;
			}
		}
		
		[LocalizedDisplayName(typeof(Resources), "ShowPercPriceChange")]
		[DataMember]
		public bool ShowPriceChange 
		{
			get => _showPriceChange;
			set 
			{
				_showPriceChange = value; 
				_showPriceChangeDefault = value;
			}
		}
		
		[LocalizedDisplayName(typeof(Resources), "ShowBars")]
		[DataMember]
		public bool ShowBars 
		{
			get => _showBars;
			set 
			{
				_showBars = value; 
				_showBarsDefault = value;
			}
		}
		
		[DataMember]
		[LocalizedDisplayName(typeof(Resources), "ShowTime")]
		public bool ShowTime 
		{
			get => _showTime; 
			set
				{
					_showTime = value; 
					_showTimeDefault = value;
				}
		}

		[LocalizedDisplayName(typeof(Resources), "ShowPriceChange")]
		[DataMember]
		public bool ShowTicks
		{
			get => _showTicks; 
			set 
			{
				_showTicks = value; 
				_showTicksDefault = value;
			}
		}
		
		[DataMember]
		[LocalizedDisplayName(typeof(Resources), "ShowDelta")]
		public bool ShowDelta 
		{
			get => _showDelta;
			set
				{
					_showDelta = value; 
					_showDeltaDefault = value;
				}
		}

		[DataMember]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		public Media.Color Color 
		{
			// Kept as a GDI colour for drawing and converted through To in both directions, as the
			// property exposes a WPF colour.
			get => _color.To();
			set
				{
					_color = value.To();
					DefaultLineColor = value;
				}
		}
		
		[LocalizedDisplayName(typeof(Resources), "TextColor")]
		[DataMember]
		public Media.Color TextColor 
		{
			get => _textColor.To();
			set
				{
					_textColor = value.To();
					_textDefaultColor = value;
				}
		}
		
		[DataMember]
		[LocalizedDisplayName(typeof(Resources), "Width")]
		public int Width 
		{
			get => _width; 
			set
				{
					// Widths below 1 are raised to 1, e.g. 0 or -3 becomes 1, and the clamped
					// value is the one stored as default.
					_width = Math.Max(value, 1);
					DefaultWidth = _width;
				}
		}
		
		[DataMember]
		[LocalizedDisplayName(typeof(Resources), "DashStyle")]
		public DashStyle Style 
		{
			get => _style; 
			set
				{
					// Draw sets only DashStyle on its pens and gives no dash pattern, so Custom is
					// mapped to Solid.
					if (value == DashStyle.Custom)
						value = DashStyle.Solid;
					_style = value;
					DefaultStyle = _style;
				}
		}

		/// <summary>
		/// Nothing is painted while IsUnderCursor is set or before the first click, as the points
		/// are only fixed by that click.
		/// </summary>
		public override void Draw(Graphics g)
		{
			if (IsUnderCursor) return;
			if (_clicks < 1) return;
			_x = Coordinates.GetColumnCenter(FirstPos, false);
			_x1 = Coordinates.GetColumnCenter(SecondPos, false);
			_x2 = Coordinates.GetColumnCenter(ThirdPos, false);
			int rightBorder = ПравыйНижнийУгол.X;
			int upBorder = 0;
			// Prices pass through Convert.ToInt32, so a fractional price is rounded to the nearest
			// whole value, halves to even, before it is mapped to a y.
			_y = Coordinates.GetRowYClamped(Convert.ToInt32(FirstPrice), false, false);
			_y1 = Coordinates.GetRowYClamped(Convert.ToInt32(SecondPrice), false, false);
			_y2 = Coordinates.GetRowYClamped(Convert.ToInt32(ThirdPrice), false, false);
			int downBorder = ОбластьОтрисовкиКластеров.Height;
			// If either of the first two points lies right of the chart area, nothing is drawn at
			// all, handles and label included.
			if (_x > rightBorder || _x1 > rightBorder)
				return;
			// Label lines come in the order Bars, Time, ticks with percentage, Volume, Delta, and
			// Delta has no trailing newline. A change of 0.12345 is shown as 0.123%.
			string text = string.Empty;
			string text1 = string.Empty;
			if (_showTicks)
			{
				text1 = string.Format("Ticks: {0}", _yValue);
				if (_showPriceChange)
				{
					text1 += string.Format(", {0}%", Math.Round(change, 3));
				}
				text1 += Environment.NewLine;
			}
			else if(_showPriceChange)
			{
				text1 = string.Format("{0}%{1}", Math.Round(change, 3), Environment.NewLine);
			}
			if (_showBars)
			{
				text += string.Format("Bars: {0}{1}", _bars, Environment.NewLine);
			}
			if (_showTime)
			{
				text += string.Format("Time: {0}{1}", _time, Environment.NewLine);
			}
			if (text1 != string.Empty)
			{
				text += text1;
			}
			if (_showVolume)
			{
				text += string.Format("Volume: {0}{1}", volume, Environment.NewLine);
			}
			if (_showDelta)
			{
				text += string.Format("Delta: {0}", _delta);
			}
			// Handles are drawn only when selected; an off-screen point gets an empty rectangle so
			// its old square stops catching clicks.
			if (Selected)
			{
				if (_x < rightBorder && _y >= upBorder && _y <= downBorder)
				{
					_rect1 = new Rectangle(new Point(_x - 4, _y - 4), _sizerect);
					g.FillRectangle(new SolidBrush(_color), _rect1);
				}
				else
				{
					_rect1 = new Rectangle();
				}
				if (_x1 < rightBorder && _y1 >= upBorder && _y1 <= downBorder)
				{
					_rect2 = new Rectangle(new Point(_x1 - 4, _y1 - 4), _sizerect);
					g.FillRectangle(new SolidBrush(_color), _rect2);
				}
				else
				{
					_rect2 = new Rectangle();
				}
				if (_x2 < rightBorder && _y2 >= upBorder && _y2 <= downBorder)
				{
					_rect3 = new Rectangle(new Point(_x2 - 4, _y2 - 4), _sizerect);
					g.FillRectangle(new SolidBrush(_color), _rect3);
				}
				else
				{
					_rect3 = new Rectangle();
				}
				// A fourth square marks the midpoint of the first segment; it is not stored, so a
				// click there is found by the line test instead.
				if ((_x + _x1) / 2 < rightBorder && (_y + _y1) / 2 >= upBorder && (_y + _y1) / 2 <= downBorder)
				{
					Rectangle rectangle = new Rectangle(new Point((_x + _x1) / 2 - 4, (_y + _y1) / 2 - 4), _sizerect);
					g.FillRectangle(new SolidBrush(_color), rectangle);
				}
			}
			// Slope and intercept of the first-to-second segment in screen pixels; a vertical
			// segment (equal x) gets slope 0, so the clipping below keeps its x.
			_k = _x1 - _x != 0 ? (double)(_y1 - _y) / (_x1 - _x) : 0;
			_b = _y - _k * _x;
			// Both ends beyond the same border means the segment is wholly outside, so nothing
			// more is drawn.
			if (_x > rightBorder && _x1 > rightBorder)
			{
				return;
			}
			if (_y > downBorder && _y1 > downBorder)
			{
				return;
			}
			if (_y < upBorder && _y1 < upBorder)
			{
				return;
			}
			if (_x > rightBorder)
			{
				_x = rightBorder;
				_y = Convert.ToInt32(_k * _x + _b);
			}
			if (_x1 > rightBorder)
			{
				_x1 = rightBorder;
				_y1 = Convert.ToInt32(_k * _x1 + _b);
			}
			// Ends past the top or bottom slide along the line to that border. For (100,-20) to
			// (200,180), k is 2 and b is -220, so the first end becomes (110,0).
			if (_y < upBorder)
			{
				_y = upBorder;
				// A near-zero slope here is a vertical segment, which meets the border at its own
				// x, so x is solved from the line only for other slopes.
				if (Math.Abs(_k) >= 0.00000001d)
				{
					_x = Convert.ToInt32((_y - _b) / _k);
				}
			}
			if (_y1 < upBorder)
			{
				_y1 = upBorder;
				if (Math.Abs(_k) >= 0.00000001d)
				{
					_x1 = Convert.ToInt32((_y1 - _b) / _k);
				}
			}
			if (_y > downBorder)
			{
				_y = downBorder;
				if (Math.Abs(_k) >= 0.00000001d)
				{
					_x = Convert.ToInt32((_y - _b) / _k);
				}
			}
			if (_y1 > downBorder)
			{
				_y1 = downBorder;
				if (Math.Abs(_k) >= 0.00000001d)
				{
					_x1 = Convert.ToInt32((_y1 - _b) / _k);
				}
			}
			Pen pen = new Pen(_color, _width) { DashStyle = this.Style };
			g.DrawLine(pen, _x, _y, _x1, _y1);
			// The second segment and the label need a second click and a third point left of the
			// border and above the bottom. The segment starts at the clipped end of the first one.
			if (_x2 < rightBorder && _y2 < downBorder && _clicks > 1)
			{
				pen = new Pen(_color, _width) { DashStyle = this.Style };
				g.DrawLine(pen, _x1, _y1, _x2, _y2);
				SizeF sizeF = g.MeasureString(text, Parameters.Font);
				// The label sits above and left of the third point, with its lower-right corner on
				// that point, and is 5 pixels wider and 2 taller than the text.
				_rect = new Rectangle((int)(_x2 - sizeF.Width - 5), (int)(_y2 - sizeF.Height - 2), (int)(sizeF.Width + 5), (int)(sizeF.Height + 2));
				g.FillRectangle(Parameters.Settings.BackGround.Brush(), _rect);
				g.DrawRectangle(pen, _rect);
				g.DrawString(text, Parameters.Font, new SolidBrush(_textColor), _rect);
			}
		}

		/// <summary>
		/// Saves the chart scale for Recalculate's rescaling. Clicks on a panel returned by
		/// FindPanelAt are not taken and return false.
		/// </summary>
		public override bool ProcessMouseClick(MouseEventArgs e)
		{
			_lastScale = Parameters.ChartScale;
			if (Data.FindPanelAt(e.Y, Parameters.barsType) != null)
			{
				return false;
			}
			if (e.Button == MouseButtons.Left)
			{
				// Each left click counts, even after placement; the code only distinguishes below
				// 1, exactly 1 or 2, and 3 or more, so higher counts change nothing.
				_clicks++;

				// The first click of a new ruler applies the static defaults and fixes all three
				// points at the cursor; later moves then pull the remaining points away.
				if (IsUnderCursor)
				{
					IsUnderCursor = false;
					Color = DefaultLineColor;
					Style = DefaultStyle;
					Width = DefaultWidth;
					TextColor = _textDefaultColor;
					ShowBars = _showBarsDefault;
					ShowDelta = _showDeltaDefault;
					ShowTicks = _showTicksDefault;
					ShowTime = _showTimeDefault;
					ShowPriceChange = _showPriceChangeDefault;
					ShowTotalVolume = _showVolumeDefault;
					FirstPos = SecondPos = ThirdPos = Parameters.bottomMargin;
					_firstTime = _secondTime = _thirdTime = GetTimeByPos(FirstPos);
					FirstPrice = SecondPrice = ThirdPrice = Parameters.topMargin;
					return true;
				}
			}
			else if (e.Button == MouseButtons.Right && Selected && IsMouseOver(e))
			{
				var win = new ChartWindows.DrawingObjectWindow(OwnerWindow, this);
				win.ShowDialog();
				return true;
			}
			return false;
		}
		/// <summary>
		/// During placement the unfixed points track the cursor: after one click the second and
		/// third, after two only the third.
		/// </summary>
		public override bool ProcessMouseMove(MouseEventArgs e)
		{
			if (_clicks < 3)
			{
				if (_clicks == 1)
				{
					ThirdPos = SecondPos = Parameters.bottomMargin;
					ThirdPrice = SecondPrice = Parameters.topMargin;
					_secondTime = GetTimeByPos(SecondPos);
					UpdateParams();
				}
				else if (_clicks == 2)
				{
					ThirdPos = Parameters.bottomMargin;
					_thirdTime = GetTimeByPos(ThirdPos);
					ThirdPrice = Parameters.topMargin;
					UpdateParams();
				}
			}
			if (_pressedElement != Selection.NONE)
			{
				// Ctrl held at mouse-down turns the drag into a copy. This ruler is deselected and
				// released, the clone takes the move, and the list is backed up before the clone
				// is added.
				if (CTRLPressed)
				{
					CTRLPressed = false;
					var item = Clone();
					Selected = false;
					_pressedElement = Selection.NONE;
					item.ProcessMouseMove(e);
					Data.BackupDrawingObjects();
					Data.DrawingObjects.Add(item);
					return true;
				}
				if (_pressedElement == Selection.FirstRect)
				{
					FirstPos = Parameters.bottomMargin;
					_firstTime = GetTimeByPos(FirstPos);
					FirstPrice = Parameters.topMargin;
					UpdateParams();
					return true;
				}
				else if (_pressedElement == Selection.SecondRect)
				{
					SecondPos = Parameters.bottomMargin;
					_secondTime = GetTimeByPos(SecondPos);
					SecondPrice = Parameters.topMargin;
					UpdateParams();
					return true;
				}
				else if (_pressedElement == Selection.ThirdRect)
				{
					// The third point only places the label, and the figures come from the first
					// two points, so UpdateParams is not needed here.
					ThirdPos = Parameters.bottomMargin;
					_thirdTime = GetTimeByPos(ThirdPos);
					ThirdPrice = Parameters.topMargin;
					return true;
				}
				else if (_pressedElement == Selection.Line)
				{
					// Every point moves by the cursor offset since the last step. Pressed at bar
					// 50 and price 100 with the cursor now at bar 53 and price 104, dX is -3 and
					// diff is -4, so each point gains 3 bars and 4 in price.
					var yLast = Parameters.topMargin;
					double diff = _pressedPrice - yLast;

					var xLast = Parameters.bottomMargin;
					var dX = _pressedBar - xLast;
					
					FirstPos -= dX;
					SecondPos -= dX;
					FirstPrice -= diff;
					SecondPrice -= diff;
					ThirdPos -= dX;
					ThirdPrice -= diff;

					// Times are refreshed so Recalculate puts the moved points back on the same
					// bars.
					_thirdTime = GetTimeByPos(ThirdPos);
					_secondTime = GetTimeByPos(SecondPos);
					_firstTime = GetTimeByPos(FirstPos);

					_pressedPrice = yLast;
					_pressedBar = xLast;
					UpdateParams();
					return true;
				}
			}
			// While placing, the move is consumed here and not passed to the base class.
			if (_clicks >= 3)
			{
				return base.ProcessMouseMove(e);
			}
			return true;
		}
		public override bool IsMouseOver(MouseEventArgs e)
		{
			return GetMouseOverObject(e) != Selection.NONE;
		}
		public override bool ProcessMouseDown(MouseEventArgs e)
		{
			// pressedPosition is kept only for a finished ruler, so clicks made while placing
			// never toggle selection.
			if (_clicks > 2)
			{
				pressedPosition = e;
			}
			if (IsMouseOver(e) && Selected)
			{
				if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
				{
					CTRLPressed = true;
				}
				// Only a selected ruler starts a drag. The element hit and the cursor bar and
				// price at this moment become the drag's starting point.
				_pressedElement = GetMouseOverObject(e);
				_pressedPrice = Parameters.topMargin;
				_pressedBar = Parameters.bottomMargin;
			}
			return base.ProcessMouseDown(e);
		}
		public override bool ProcessMouseUp(MouseEventArgs e)
		{
			// Cleared first so any drag ends on release, whatever the button.
			_pressedElement = Selection.NONE;
			if (e.Button == MouseButtons.Left)
			{
				// Selection toggles only when the release is at the exact pixel of the last
				// recorded press and over the ruler; a one-pixel move counts as a drag.
				if (pressedPosition != null && pressedPosition.X == e.X && pressedPosition.Y == e.Y && IsMouseOver(e))
				{
					Selected = !Selected;
					return true;
				}
			}
			return base.ProcessMouseUp(e);
		}
		/// <summary>
		/// Recomputes the figures shown in the label. With no candles the time calculation throws,
		/// and the exception is logged, leaving the earlier values in place.
		/// </summary>
		private void UpdateParams()
		{
			try
			{
				// _delta, volume, _ticks, _yValue and _bars are written before the time lookup, so
				// if that lookup throws they already hold new values while _time and change keep
				// old ones.
				_delta = 0;
				volume = 0;
				// A FirstPrice of 100 and a SecondPrice of 112 give 12 ticks, and positions 10 and
				// 14 give 5 bars, since both ends are counted.
				_ticks = Convert.ToInt32(Math.Abs(FirstPrice - SecondPrice));
				_yValue = GetPriceString(_ticks);
				_bars = Math.Abs(SecondPos - FirstPos) + 1;
				// The time runs over the candles that exist: a point past either end of the candle
				// list is held to the first or last candle.
				int firstBar = Math.Min(Math.Max(Math.Min(FirstPos, SecondPos), 0), Data.Candles.Count - 1);
				int lastBar = Math.Min(Math.Max(Math.Max(FirstPos, SecondPos), 0), Data.Candles.Count - 1);
				// With positions 8 and 12 and ten candles, bars 8 and 9 are used, so the time is
				// candle 9's LastTime minus candle 8's BeginTime. An empty list makes the index
				// -1, which throws.
				_time = Data.Candles[lastBar].LastTime - Data.Candles[firstBar].BeginTime;
				// Delta and volume sum only candles that exist in the inclusive range; positions
				// outside the list add nothing but still count in _bars.
				for (int i = Math.Min(FirstPos, SecondPos); i <= Math.Max(SecondPos, FirstPos); i++)
				{
					if (i < Data.Candles.Count && i >= 0)
					{
						_delta += Data.Candles[i].Ask - Data.Candles[i].Bid;
						volume += Data.Candles[i].Volume;
					}
				}
				// A zero first price leaves change at its previous value rather than dividing by
				// zero. From 100 to 112 the change is 12, shown as 12%.
				if (FirstPrice != 0)
				{
					change = 100 * (SecondPrice - FirstPrice) / FirstPrice;
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}
		/// <summary>
		/// Positions are looked up again from the saved times, so points stay on their candles when
		/// the bar list is rebuilt. For an unowned ruler a scale change multiplies prices by old
		/// scale over new: going from 2 to 4 halves them, turning 200 into 100.
		/// </summary>
		public override void Recalculate(ChartCore box)
		{
			ChartCore = box;
			FirstPos = GetPosByTime(_firstTime);
			SecondPos = GetPosByTime(_secondTime);
			ThirdPos = GetPosByTime(_thirdTime);
			if (Owner == null)
			{
				if (_lastScale != Parameters.ChartScale)
				{
					var k = _lastScale / (double)Parameters.ChartScale;
					_lastScale = Parameters.ChartScale;
					FirstPrice *= k;
					SecondPrice *= k;
					ThirdPrice *= k;
					_lastScale = Parameters.ChartScale;
				}
			}
			UpdateParams();
		}

		/// <summary>
		/// Shows a hand while placing. Once selected, the cursor is SizeAll over the line or label
		/// and SizeNESW over any handle.
		/// </summary>
		public override Cursor GetCursor(MouseEventArgs e)
		{
			if (IsUnderCursor || _clicks < 3)
				return Cursors.Hand;
			if (Selected)
			{
				var rec = GetMouseOverObject(e);
				if (rec == Selection.Line) return Cursors.SizeAll;
				else if (rec == Selection.FirstRect || rec == Selection.SecondRect
					|| rec == Selection.ThirdRect) return Cursors.SizeNESW;
			}
			return base.GetCursor(e);
		}

		/// <summary>
		/// Checks handles, then the label, then the line, returning the first match. Bounds are
		/// inclusive, so an 8-pixel handle answers over 9 pixels each way. It reads only what the
		/// last Draw left, and only the first segment is tested as a line.
		/// </summary>
		private Selection GetMouseOverObject(MouseEventArgs e)
		{
			int rightBorder = ПравыйНижнийУгол.X;
			int upBorder = 0;
			int downBorder = ОбластьОтрисовкиКластеров.Height;

			// Anything outside the drawing area misses, even where a stored rectangle reaches
			// there.
			if (e.X > rightBorder || e.Y < upBorder || e.Y > downBorder)
				return Selection.NONE;

			if (e.Y >= _rect1.Y && e.Y <= _rect1.Y + _rect1.Height && e.X >= _rect1.X && e.X <= _rect1.X + _rect1.Width) 
				return Selection.FirstRect;
			if (e.Y >= _rect2.Y && e.Y <= _rect2.Y + _rect2.Height && e.X >= _rect2.X && e.X <= _rect2.X + _rect2.Width) 
				return Selection.SecondRect;
			if (e.Y >= _rect3.Y && e.Y <= _rect3.Y + _rect3.Height && e.X >= _rect3.X && e.X <= _rect3.X + _rect3.Width) 
				return Selection.ThirdRect;
			if (e.Y >= _rect.Y && e.Y <= _rect.Y + _rect.Height && e.X >= _rect.X && e.X <= _rect.X + _rect.Width) 
				return Selection.Line;
			// Line hits need the cursor inside the segment's box grown by 4 pixels and within 4
			// pixels vertically of the line through both points, or horizontally of a vertical one.
			if (e.Y >= Math.Min(_y, _y1) - 4 && e.Y <= Math.Max(_y, _y1) + 4 &&
				e.X >= Math.Min(_x, _x1) - 4 && e.X <= Math.Max(_x, _x1) + 4)
			{
				if (_x1 == _x && Math.Abs(_x - e.X) <= 4)
					return Selection.Line;
				// For a sloped line, the line's y at the cursor x must be within 4 pixels: with k
				// 2 and b -220 at x 150, y is 80, so a cursor y from 76 to 84 hits.
				var y = _k * e.X + _b;
				if (Math.Abs(y - e.Y) <= 4) 
					return Selection.Line;
			}
			return Selection.NONE;
		}
		/// <summary>
		/// Copies the style of a newly built Ruler; ApplySettings goes through the setters, so the
		/// static defaults follow as well.
		/// </summary>
		public override void Reset()
		{
			Ruler settings = new Ruler(ChartCore);
			ApplySettings(settings);
		}
		/// <summary>
		/// Serializes this whole ruler to ruler.json in the settings folder; failures are only
		/// logged.
		/// </summary>
		public override void SaveAsDefault()
		{
			try
			{
				string settingsFolder = "OBVENO/SyveFen";
				string rulerFileName = "ruler.json";
				var serializedSettings = JSONHelper.Serialize(this);
				SettingsStorage.Save(settingsFolder, rulerFileName, serializedSettings);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}
		/// <summary>
		/// Reads ruler.json back and applies its style; if loading or parsing fails, the message is
		/// logged and the current style stays.
		/// </summary>
		public sealed override void LoadDefault()
		{
			string settingsFolder = "OBVENO/SyveFen";
			string rulerFileName = "ruler.json";
			try
			{
				var serializedSettings = SettingsStorage.Load(settingsFolder, rulerFileName);
				var settings = JSONHelper.Deserialize<Ruler>(serializedSettings);
				this.ApplySettings(settings);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}
		/// <summary>
		/// Each assignment goes through a setter, so it also sets the matching static default and
		/// the Width and Style checks apply again.
		/// </summary>
		private void ApplySettings(Ruler settings)
		{
			Color = settings.Color;
			Width = settings.Width;
			Style = settings.Style;
			TextColor = settings.TextColor;
			ShowBars = settings.ShowBars;
			ShowDelta = settings.ShowDelta;
			ShowPriceChange = settings.ShowPriceChange;
			ShowTicks = settings.ShowTicks;
			ShowTime = settings.ShowTime;
			ShowTotalVolume = settings.ShowTotalVolume;
			ApplyDefault(settings);
		}
		public override string ToString() => "Measure";
		/// <summary>
		/// default(Selection) is FirstRect, since NONE is fourth, so a field of this type must be
		/// set to NONE explicitly to mean no hit.
		/// </summary>
		public enum Selection
		{
			FirstRect, SecondRect, ThirdRect, NONE, Line
		}
	}
}
