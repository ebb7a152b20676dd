/*
 * Draws a filled down-pointing arrow at a candle column (FirstPos) and a price (Price), and lets
 * the user place, select, drag, Ctrl-drag copy and edit it with the mouse. While IsUnderCursor is
 * true the arrow is not drawn, and a left click outside any panel places it and clears that flag.
 * The down, move and up handlers share the Pressed, CTRLPressed and pressedPosition state, so a
 * drag needs a press first. The column is also kept as _firstTime so Recalculate can find it again
 * after the candles change.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using OBVENO.Common.Localization;
using OBVENO.Types;
using SyveFen.Indicators.other;
using ChartWindows;

namespace SyveFen.DrawingObjects;

[DataContract]
public class DownArrow : DrawingObject
{
	[DataMember]
	public int FirstPos = -1;

	[DataMember]
	private int _size = 15;

	[DataMember]
	public DateTime _firstTime;

	[DataMember]
	public double Price;

	[DataMember]
	public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Colors.Red;

	public static int DefaultSize = 15;

	[DataMember]
	public bool Pressed;

	/// <summary>
	/// Last press while placed, compared with the release to tell a click from a drag.
	/// </summary>
	private MouseEventArgs pressedPosition;

	private System.Drawing.Color _color = System.Drawing.Color.Red;

	/// <summary>
	/// Bounds of the arrow as last drawn; IsMouseOver tests against it.
	/// </summary>
	private Rectangle _rectangle;

	[DataMember]
	[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Size")]
	public int Sizee
	{
		get
		{
			return _size;
		}
		set
		{
			_size = value;
			// Setting the size also changes the static default shared by all arrows.
			DefaultSize = value;
		}
	}

	[DataMember]
	[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Color")]
	public System.Windows.Media.Color Color
	{
		get
		{
			return ColorHelper.To(_color);
		}
		set
		{
			_color = ColorHelper.To(value);
			// ProcessMouseClick gives each newly placed arrow this colour, so it is the last
			// colour set on any arrow.
			DefaultLineColor = value;
		}
	}

	public DownArrow(SyveFen.Chartingg.ChartCore chartbox)
		: base(chartbox)
	{
	}

	public override void Draw(Graphics g)
	{
		if (IsUnderCursor)
		{
			return;
		}
		SolidBrush brush = new SolidBrush(_color);
		// Price is rounded to an int and mapped to a pixel row; a row outside the cluster area or
		// a column right of ПравыйНижнийУгол is not drawn.
		int num = Convert.ToInt32(Price);
		int axisY = Coordinates.GetRowY(num, false);
		int axisX = Coordinates.GetColumnCenter(FirstPos, false);
		if (axisY > ОбластьОтрисовкиКластеров.Height || axisY < 0)
		{
			return;
		}
		if (axisX > ПравыйНижнийУгол.X)
		{
			return;
		}
		int num2 = axisX;
		if (num2 >= 0)
		{
			// With size 15: num3 = 5, num4 = 3, num5 = 4, so the tip is at axisY + 5, the head
			// spans ±5 px at axisY, and the 4 px shaft rises to axisY - 10, which fills the 10×15
			// box stored in _rectangle.
			int num3 = _size / 3;
			int num4 = num3 * 3 / 5;
			int num5 = 2 * num3 - 2 * num4;
			_rectangle = new Rectangle(num2 - num3, axisY - 2 * num3, num3 * 2, num3 * 3);
			Point[] points = new Point[7];
			points[0] = new Point(num2, axisY + num3);
			points[1] = new Point(num2 + num3, axisY);
			points[2] = new Point(points[1].X - num4, axisY);
			points[3] = new Point(points[2].X, axisY - 2 * num3);
			points[4] = new Point(points[3].X - num5, points[3].Y);
			points[5] = new Point(points[4].X, points[2].Y);
			points[6] = new Point(points[5].X - num4, points[2].Y);
			g.FillPolygon(brush, points);
			if (Selected)
			{
				g.DrawRectangle(new Pen(brush), _rectangle);
			}
		}
	}

	public override bool ProcessMouseDoubleClick(MouseEventArgs e)
	{
		return false;
	}

	public override bool IsMouseOver(MouseEventArgs e)
	{
		// The last drawn box is grown by 3 px on each side, so a 10×15 box hits over 16×21.
		if (e.Y >= _rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height + 3 && e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
		{
			return true;
		}
		return false;
	}

	public override bool ProcessMouseClick(MouseEventArgs e)
	{
		// Scale at placement, used by Recalculate to rescale Price.
		_lastScale = Parameters.ChartScale;
		if (e.Button == MouseButtons.Left)
		{
			if (IsUnderCursor)
			{
				IPanel panel = Data.FindPanelAt(e.Y, Parameters.barsType);
				if (panel != null)
				{
					// A click on a panel is left to it, and the arrow keeps following the cursor.
					return false;
				}
				IsUnderCursor = false;
				Color = DefaultLineColor;
				Price = Parameters.topMargin;
				FirstPos = Parameters.candleSpacing;
				_firstTime = GetTimeByPos(FirstPos);
				return true;
			}
		}
		else if (e.Button == MouseButtons.Right && Selected && IsMouseOver(e))
		{
			DrawingObjectWindow window = new DrawingObjectWindow(OwnerWindow, this);
			((System.Windows.Window)window).ShowDialog();
			return true;
		}
		return false;
	}

	public override Cursor GetCursor(MouseEventArgs e)
	{
		if (IsUnderCursor)
		{
			return Cursors.Hand;
		}
		if (Selected && IsMouseOver(e))
		{
			return Cursors.SizeAll;
		}
		return base.GetCursor(e);
	}

	public override bool ProcessMouseDown(MouseEventArgs e)
	{
		if (!IsUnderCursor)
		{
			pressedPosition = e;
		}
		if (IsMouseOver(e) && Selected)
		{
			if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
			{
				CTRLPressed = true;
			}
			Pressed = true;
			return true;
		}
		return base.ProcessMouseDown(e);
	}

	public override bool ProcessMouseUp(MouseEventArgs e)
	{
		Pressed = false;
		// Selection toggles only for a left release at exactly the pressed pixel over the arrow,
		// so a drag leaves it unchanged.
		if (e.Button == MouseButtons.Left && pressedPosition != null && pressedPosition.X == e.X && pressedPosition.Y == e.Y && IsMouseOver(e))
		{
			Selected = !Selected;
			return true;
		}
		return base.ProcessMouseUp(e);
	}

	public override bool ProcessMouseMove(MouseEventArgs e)
	{
		if (Pressed)
		{
			if (CTRLPressed)
			{
				CTRLPressed = false;
				// The clone is taken after CTRLPressed is cleared but while Pressed and Selected
				// are still true, so its own ProcessMouseMove moves it; the original is released
				// and deselected.
				DrawingObject drawingObject = Clone();
				Selected = false;
				Pressed = false;
				drawingObject.ProcessMouseMove(e);
				Data.DrawingObjects.Add(drawingObject);
				return true;
			}
			// Without an owning panel the price falls back to Parameters.topMargin.
			Price = ((Owner != null) ? ((IPanel)Owner).GetValueByY(e.Y) : Parameters.topMargin);
			FirstPos = Parameters.candleSpacing;
			_firstTime = GetTimeByPos(FirstPos);
			return true;
		}
		return base.ProcessMouseMove(e);
	}

	public override void Recalculate(SyveFen.Chartingg.ChartCore box)
	{
		base.Recalculate(box);
		if (Owner == null)
		{
			FirstPos = GetPosByTime(_firstTime);
			if (_lastScale != Parameters.ChartScale)
			{
				// With a last scale of 2 and a current scale of 4, num = 0.5 and Price halves.
				double num = (double)_lastScale / (double)Parameters.ChartScale;
				_lastScale = Parameters.ChartScale;
				Price *= num;
				_lastScale = Parameters.ChartScale;
			}
		}
	}

	public override void Reset()
	{
		// A new arrow carries the field defaults (red, size 15), and applying them through the
		// setters resets the static defaults too.
		DownArrow settings = new DownArrow(ChartCore);
		ApplySettings(settings);
	}

	public override void SaveAsDefault()
	{
		try
		{
			string name = ResourceStrings.LookupString(-1879453598);
			string key = ResourceStrings.LookupString(-1879453476);
			// The whole object is serialized, but LoadDefault applies back only colour, size and
			// ShowBelowChart. Errors are logged at debug level and not rethrown.
			string value = OBVENO.Common.JSONHelper.Serialize(this);
			SettingsStorage.Save(name, key, value);
		}
		catch (Exception ex)
		{
			OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	public sealed override void LoadDefault()
	{
		try
		{
			string text = SettingsStorage.Load(ResourceStrings.LookupString(-1879453598), ResourceStrings.LookupString(-1879453476));
			DownArrow settings = OBVENO.Common.JSONHelper.Deserialize<DownArrow>(text);
			ApplySettings(settings);
		}
		catch (Exception ex)
		{
			OBVENO.Common.Logging.LoggerHelper.LogDebug(this, ex.Message);
		}
	}

	private void ApplySettings(DownArrow settings)
	{
		Color = settings.Color;
		Sizee = settings.Sizee;
		ApplyDefault(settings);
	}

	public override string ToString()
	{
		// Display name from resources; the base Name property returns it.
		return ResourceStrings.LookupString(-1879453625);
	}
}
