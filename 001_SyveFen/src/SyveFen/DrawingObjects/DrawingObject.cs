/*
 * Base class for objects drawn on a chart, holding the chart binding and the default behaviour of
 * each hook. The KnownType list lets a data contract serializer handle the listed subclasses
 * through a DrawingObject reference. Data, Coordinates, Parameters and KeyWorker all read through
 * ChartCore, so it must be set by the chart constructor, Init or Recalculate before any of them is
 * used. Shared helpers convert between candle index and time, extrapolating past either end with
 * the mean candle length, format prices and draw a price tag at the axis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;
using OBVENO.Types;

namespace SyveFen.DrawingObjects;

[KnownType(typeof(RectangleObj))]
[KnownType(typeof(EllipseObj))]
[KnownType(typeof(RightPriceMetka))]
[KnownType(typeof(CustomHistogramm))]
[KnownType(typeof(Dot))]
[KnownType(typeof(Square))]
[KnownType(typeof(UpArrow))]
[KnownType(typeof(FiboRetracement))]
[KnownType(typeof(TrendLine))]
[KnownType(typeof(Ruler))]
[KnownType(typeof(TextMetka))]
[KnownType(typeof(LeftPriceMetka))]
[KnownType(typeof(VerticalLine))]
[KnownType(typeof(Diamond))]
[DataContract]
[KnownType(typeof(Triangle))]
[KnownType(typeof(DownArrow))]
[KnownType(typeof(Label))]
[KnownType(typeof(HLine))]
public partial class DrawingObject
{
	public StringFormat StringAxisFormat;

	public StringFormat StringLeftFormat;

	public StringFormat StringRightFormat;

	[DataMember]
	public bool IsObjectInPanel;

	[DataMember]
	public int PanelID;

	protected System.Windows.Window OwnerWindow;

	[DataMember]
	public int _lastScale;

	/// <summary>
	/// Set on a press with Ctrl held; DownArrow copies the object on the next move when it is set.
	/// </summary>
	protected bool CTRLPressed;

	public double Size;

	private SyveFen.Chartingg.ChartCore _chartcore;

	/// <summary>
	/// Panel the object belongs to, if any; DownArrow casts it to IPanel and treats null as the
	/// main chart.
	/// </summary>
	public object Owner;

	[DataMember]
	public bool IsUnderCursor;

	private bool selected;

	private bool showBelowChart;

	protected SyveFen.Chartingg.ChartBoxKeysAndMouseWorker KeyWorker => ChartCore.KeysWorker;

	[Browsable(false)]
	public SyveFen.Chartingg.ChartCore ChartCore
	{
		get
		{
			return _chartcore;
		}
		set
		{
			_chartcore = value;
			// Assigning null keeps the previous OwnerWindow.
			if (_chartcore != null)
			{
				OwnerWindow = _chartcore.Owner;
			}
		}
	}

	[Browsable(false)]
	public ChartDataManager Data => ChartCore.Data;

	[Browsable(false)]
	[DataMember]
	public bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			selected = value;
		}
	}

	[Browsable(false)]
	public Point ПравыйНижнийУгол => Coordinates.offsetPoint;

	[Browsable(false)]
	public Rectangle ОбластьОтрисовкиКластеров => Coordinates.plotArea;

	[DataMember]
	[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BelowChart")]
	public bool ShowBelowChart
	{
		get
		{
			return showBelowChart;
		}
		set
		{
			showBelowChart = value;
		}
	}

	protected ChartLayout Coordinates => ChartCore.Coordinates;

	protected TimeAndSalesSettings Parameters => ChartCore.Parameters;

	/// <summary>
	/// Leaves ChartCore null; Init or Recalculate must set it before any chart-backed property is
	/// read.
	/// </summary>
	public DrawingObject()
	{
	}

	/// <summary>An object placed on the given chart.</summary>
	public DrawingObject(SyveFen.Chartingg.ChartCore chartcore)
	{
		Init(chartcore);
	}

	public void Init(SyveFen.Chartingg.ChartCore chartcore)
	{
		ChartCore = chartcore;
	}

	/// <summary>
	/// Shallow copy: value fields are copied, while ChartCore, Owner, OwnerWindow and the
	/// StringFormat fields are shared with the original.
	/// </summary>
	public virtual DrawingObject Clone()
	{
		return (DrawingObject)MemberwiseClone();
	}

	public virtual void Draw(Graphics g)
	{
	}

	/// <summary>Drawing on the older WinForms chart (ChartBox); by default as on any chart.</summary>
	public virtual void Draw(Graphics g, SyveFen.Chartingg.ChartControl.ChartBox chartbox) => Draw(g);

	/// <summary>Layout on the older WinForms chart; objects placed there override it.</summary>
	public virtual void Recalculate(SyveFen.Chartingg.ChartControl.ChartBox box)
	{
	}

	public virtual void UpdateColors()
	{
	}

	/// <summary>
	/// The mouse hooks return true when the object handled the event; the base versions handle
	/// none.
	/// </summary>
	public virtual bool ProcessMouseClick(MouseEventArgs e)
	{
		return false;
	}

	public virtual bool ProcessMouseDown(MouseEventArgs e)
	{
		return false;
	}

	public virtual bool ProcessMouseUp(MouseEventArgs e)
	{
		return false;
	}

	public virtual bool ProcessMouseMove(MouseEventArgs e)
	{
		return false;
	}

	public virtual bool ProcessMouseDoubleClick(MouseEventArgs e)
	{
		return false;
	}

	public virtual bool IsMouseOver(MouseEventArgs e)
	{
		return false;
	}

	public virtual Cursor GetCursor(MouseEventArgs e)
	{
		return null;
	}

	public virtual void Reset()
	{
	}

	public virtual void SaveAsDefault()
	{
	}

	public virtual void LoadDefault()
	{
	}

	/// <summary>
	/// Rebinds the object to the given chart; DownArrow calls it first so its chart-backed
	/// properties use that chart.
	/// </summary>
	public virtual void Recalculate(SyveFen.Chartingg.ChartCore box)
	{
		ChartCore = box;
	}

	public DateTime GetTimeByPos(int pos)
	{
		// Inside the candle list the candle's BeginTime is returned. Outside it, with 3 candles of
		// 60 s each, pos 5 gives the last BeginTime + 180 s and pos -2 gives the first BeginTime -
		// 120 s.
		if (pos < Data.Candles.Count && pos >= 0)
		{
			return Data.Candles[pos].BeginTime;
		}
		TimeSpan timeSpan = Data.Candles.Aggregate(new TimeSpan(0L), (TimeSpan current, Candle t) => current + (t.LastTime - t.BeginTime));
		double totalSeconds = timeSpan.TotalSeconds;
		// Mean of LastTime − BeginTime over all candles, truncated to whole seconds.
		double num = (double)((int)totalSeconds / Data.Candles.Count);
		if (pos >= Data.Candles.Count)
		{
			DateTime beginTime = Data.Candles[Data.Candles.Count - 1].BeginTime;
			return beginTime.AddSeconds((pos - Data.Candles.Count + 1) * (int)num);
		}
		if (pos < 0)
		{
			DateTime beginTime2 = Data.Candles[0].BeginTime;
			return beginTime2.AddSeconds(pos * (int)num);
		}
		return default(DateTime);
	}

	protected void ApplyDefault(DrawingObject defaultvalue)
	{
		ShowBelowChart = defaultvalue.ShowBelowChart;
	}

	public virtual void Delete()
	{
	}

	public virtual void OnNewTicks(List<Tick> list)
	{
	}

	public int GetPosByTime(DateTime time)
	{
		if (time <= Data.Candles[Data.Candles.Count - 1].BeginTime && time >= Data.Candles[0].BeginTime)
		{
			if (Data.Candles[Data.Candles.Count - 1].BeginTime == time)
			{
				return Data.Candles.Count - 1;
			}
			// Finds the candle that begins at or before time and whose successor begins after it;
			// an exact match on the last candle was returned above.
			for (int i = 0; i <= Data.Candles.Count - 1; i++)
			{
				if (Data.Candles[i].BeginTime <= time && Data.Candles[i + 1].BeginTime > time)
				{
					return i;
				}
			}
			return 0;
		}
		// Outside the range the mean candle length is used; if every candle has zero length, the
		// span from the first BeginTime to the last LastTime is used instead.
		TimeSpan timeSpan = Data.Candles.Aggregate(new TimeSpan(0L), (TimeSpan current, Candle t) => current + (t.LastTime - t.BeginTime));
		try
		{
			if (timeSpan.TotalSeconds == 0.0)
			{
				timeSpan = Data.Candles[Data.Candles.Count - 1].LastTime - Data.Candles[0].BeginTime;
			}
		}
		catch
		{
		}
		double totalSeconds = timeSpan.TotalSeconds;
		// A mean under one second is raised to 1, so the divisions below stay finite.
		double num = (double)Math.Max(1, (int)totalSeconds / Data.Candles.Count);
		if (time > Data.Candles[Data.Candles.Count - 1].BeginTime)
		{
			double totalSeconds2 = (time - Data.Candles[Data.Candles.Count - 1].BeginTime).TotalSeconds;
			// With a 60 s mean, a time 150 s after the last BeginTime gives 2.5 steps, which
			// Convert.ToInt32 rounds to even, 2, so the result is Count + 1.
			return Data.Candles.Count - 1 + Convert.ToInt32(totalSeconds2 / num);
		}
		double totalSeconds3 = (Data.Candles[0].BeginTime - time).TotalSeconds;
		return -Convert.ToInt32(totalSeconds3 / num);
	}

	protected string GetPriceString(double price)
	{
		return GetPriceString(price, Parameters.minPriceStep);
	}

	protected string GetPriceString(double price, double step)
	{
		// The incoming price is multiplied by the step to get the value shown.
		double num = price * step;
		if (!Data.HasLiveSource() && Data.Instrument.IsFractional)
		{
			// For a fractional instrument without a live source, 101.5 prints as 101, a separator
			// and 160, the fraction counted in 1/320ths.
			double num2 = Math.Truncate(num);
			double num3 = Math.Truncate((num - num2) * 320.0);
			return Math.Truncate(num).ToString(CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879445699) + num3.ToString(ResourceStrings.LookupString(-1879445723), CultureInfo.InvariantCulture);
		}
		// Otherwise Parameters.fontName serves as the composite format string.
		return string.Format(Parameters.fontName, num);
	}

	public void НарисоватьЦенуНаОси(string curPriceTxt, int y, Pen outLinePen, Brush txtBrush, Brush filBrush, Graphics g, int axisX, StringFormat stringAxisFormat, bool рисоватьЛинию = false, int width = 1, bool fullLine = false, DashStyle dash = DashStyle.Solid)
	{
		int num = 0;
		// The line starts at half of axisX, or at 0 when fullLine is set.
		if (!fullLine)
		{
			num = axisX / 2;
		}
		if (рисоватьЛинию)
		{
			Pen pen = new Pen(filBrush, width)
			{
				DashStyle = dash
			};
			g.DrawLine(pen, new Point(num, y), new Point(axisX, y));
		}
		// The tag is a pentagon whose tip is at (axisX, y), 7 px long and 14 px tall. For text 40
		// px wide at axisX 500, y 100, the outline runs (500,100), (507,93), (547,93), (547,107),
		// (507,107).
		SizeF sizeF = g.MeasureString(curPriceTxt, Parameters.titleFont);
		int num2 = Convert.ToInt32(7);
		Point[] points = new Point[5]
		{
			new Point(axisX, y),
			new Point(axisX + 7, y - num2),
			new Point(axisX + Convert.ToInt32(sizeF.Width) + 7, y - num2),
			default(Point),
			new Point(axisX + 7, y + num2)
		};
		points[3] = new Point(points[2].X, y + num2);
		Point[] points2 = new Point[5]
		{
			new Point(axisX + 1, y),
			new Point(axisX + 7, y - num2 + 1),
			new Point(points[2].X, y - num2 + 1),
			new Point(points[2].X, y + num2),
			new Point(axisX + 7, y + num2)
		};
		// The fill uses points2, inset one pixel at the tip and top edge; the outline is drawn
		// over it only when a pen is given.
		g.FillPolygon(filBrush, points2);
		if (outLinePen != null)
		{
			g.DrawPolygon(outLinePen, points);
		}
		Rectangle layoutRectangle = new Rectangle(points2[1], new Size(Convert.ToInt32(sizeF.Width) + 7, 2 * num2));
		g.DrawString(curPriceTxt, Parameters.titleFont, txtBrush, layoutRectangle, stringAxisFormat);
	}

	/// <summary>
	/// Defaults to ToString, so a subclass names itself by overriding it.
	/// </summary>
	[Browsable(false)]
	public virtual string Name => ToString();
}
