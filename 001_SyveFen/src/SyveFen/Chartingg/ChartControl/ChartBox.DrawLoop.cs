/*
 * Part of the ChartBox control that handles painting: it shades the selected history range, draws
 * arrow-shaped price labels on the axis, and runs a background loop that throttles repaints.
 * Callers ask for a repaint through DrawNow or DrawOnMouseMove, which set tickWaitHandle. DrawLoop
 * wakes on that signal, waits until lastUpdateTime has passed, calls Invalidate, and then pushes
 * lastUpdateTime forward by Settings.RedrawInterval. StartDrawThread must start that loop before
 * any signal has an effect. The remaining members are small predicates and holder classes for
 * filtering drawing objects, orders, panels, series and indicator infos.
 */
using OBVENO.Common.Logging;
using OBVENO.Indicators;
using OBVENO.Indicators.Technical;
using OBVENO.Types;
using MoreLinq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using DataSeries = SyveFen.Indicators.other.DataSeries;
using VisualMode = SyveFen.Indicators.other.VisualMode;

namespace SyveFen.Chartingg.ChartControl
{
  public partial class ChartBox : PictureBox, INotifyPropertyChanged
  {
    /// <summary>
    /// Draws only in LinkedWindowsMode.Simple. Once the first bar is chosen it marks that bar; once
    /// both are chosen it shades the range between them; while only the first is chosen it shades
    /// from that bar to the mouse.
    /// </summary>
    private void DrawHistoryDiapason(Graphics e)
    {
      try
      {
                Color color = Color.Blue;
                SolidBrush lineBrush = new SolidBrush(color);
                // Uses the same blue at alpha 100 of 255, so the shaded band stays see-through
                // over the clusters.
                Color fillColor = Color.FromArgb(100, (int)color.R, (int)color.G, (int)color.B);
                SolidBrush fillBrush = new SolidBrush(fillColor);
                if (LinkedWindowsMode == LinkedWindowsMode.Simple)
        {
          if (_historyDiapason.FirstBarSelected && _historyDiapason.Firspos != -1)
          {
            if (_historyDiapason.SecondBarSelected && _historyDiapason.Secondpos != -1)
            {
              // Writes the sorted positions back into _historyDiapason, so Firspos stays the lower
              // bar for every later draw, not just this one.
              int maxPos = Math.Max(_historyDiapason.Firspos, _historyDiapason.Secondpos);
              int minPos = Math.Min(_historyDiapason.Firspos, _historyDiapason.Secondpos);
              _historyDiapason.Firspos = minPos;
              _historyDiapason.Secondpos = maxPos;
            }
            int firstX = GetXByBar(_historyDiapason.Firspos, false);
            if (_historyDiapason.SecondBarSelected && _historyDiapason.Secondpos != -1)
            {
              // With both bars set, the left edge is recomputed with the second GetXByBar argument
              // true, the same form used for the right edge at Secondpos + 1.
              firstX = GetXByBar(_historyDiapason.Firspos, true);
            }
            // A negative X ends the method, so no edge line, band or cursor line is drawn in that
            // frame.
            if (firstX < 0)
            {
              return;
            }
            // The edge line is skipped when X is exactly 0 or at the area width, as well as when
            // it lies outside the area.
            if (firstX > 0 && firstX < ОбластьОтрисовкиКластеров.Width)
            {
              e.DrawLine(new Pen(lineBrush), new Point(firstX, 0), new Point(firstX, ОбластьОтрисовкиКластеров.Height - 1));
            }
            int mouseX = LastMousePosition.X;
            if (_historyDiapason.SecondBarSelected && _historyDiapason.Secondpos != -1)
            {
              // Secondpos + 1 takes the X of the bar after the second one, so the band covers the
              // whole second bar. For example, Firspos 10 and Secondpos 12 shade from bar 10 to
              // the start of bar 13, which is three bars.
              int secondX = GetXByBar(_historyDiapason.Secondpos + 1, true);
              if (secondX > 0 && secondX < ОбластьОтрисовкиКластеров.Width)
              {
                e.DrawLine(new Pen(lineBrush), new Point(secondX, 0), new Point(secondX, ОбластьОтрисовкиКластеров.Height - 1));
              }
              // An off-screen right edge is clamped to the area width in both directions, so the
              // band then runs to the right border.
              if (secondX < 0)
              {
                secondX = ОбластьОтрисовкиКластеров.Width;
              }
              if (secondX > ОбластьОтрисовкиКластеров.Width)
              {
                secondX = ОбластьОтрисовкиКластеров.Width;
              }
              if (firstX < 0)
              {
                firstX = 0;
              }
              if (firstX > ОбластьОтрисовкиКластеров.Width)
              {
                firstX = ОбластьОтрисовкиКластеров.Width;
              }
              // The left edge and the absolute width give the same rectangle whichever X is
              // larger.
              int left = ((secondX > firstX) ? firstX : secondX);
              Rectangle rect = new Rectangle(new Point(left, 0), new Size(Math.Abs(firstX - secondX), ОбластьОтрисовкиКластеров.Height));
              e.FillRectangle(fillBrush, rect);
              // The label colour is the inverse of the settings background, so the text contrasts
              // with it.
              SolidBrush textBrush = new SolidBrush(ColorHelper.InvertAColour(ColorHelper.ColorConverter(Settings.BackGround)));
              string label = Resources.jrr();
              SizeF sizeF = e.MeasureString(label, Font);
              // Keeps the label inside the area. With a width of 800, text 60 px wide and secondX
              // 780, textX becomes 740; the text sits 15 px above the bottom.
              int textX = Math.Min(secondX, ОбластьОтрисовкиКластеров.Width - (int)sizeF.Width);
              e.DrawString(label, Font, textBrush, textX, ОбластьОтрисовкиКластеров.Height - 15);
            }
            else
            {
              // With only one bar chosen, the band follows the mouse and can extend to either side
              // of firstX.
              int selectionLeft = ((mouseX > firstX) ? firstX : mouseX);
              Rectangle selectionRect = new Rectangle(new Point(selectionLeft, 0), new Size(Math.Abs(firstX - mouseX), ОбластьОтрисовкиКластеров.Height));
              e.FillRectangle(fillBrush, selectionRect);
            }
          }
          // Shows a cursor line at the mouse X while the selection is still incomplete.
          if (!_historyDiapason.FirstBarSelected || !_historyDiapason.SecondBarSelected)
          {
            e.DrawLine(new Pen(lineBrush), new Point(LastMousePosition.X, 0), new Point(LastMousePosition.X, ОбластьОтрисовкиКластеров.Height - 1));
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged at debug level only, so the rest of the frame still paints without the
        // overlay.
        LoggerHelper.LogDebug(this, ex.Message);
      }
    }
    /// <summary>
    /// Optionally draws a horizontal price line ending at axisX, then a label shaped like an arrow
    /// pointing left at (axisX, y). The label is 14 px tall and spans the 7 px tip plus the
    /// measured text width.
    /// </summary>
    public void НарисоватьЦенуНаОси(string curPriceTxt, int y, Pen outLinePen, Brush txtBrush, Brush filBrush, Graphics g, int axisX, StringFormat stringAxisFormat, bool рисоватьЛинию, int width, bool fullLine, DashStyle dash)
    {
      int lineStart = 0;
            if (!fullLine)
            {
        // Without fullLine the line starts halfway to the axis, so it covers only the right half
        // of the space in front of the axis.
        lineStart = axisX / 2;
      }
      if (рисоватьЛинию)
      {
        g.DrawLine(new Pen(filBrush, (float)width)
        {
          DashStyle = dash
        }, new Point(lineStart, y), new Point(axisX, y));
      }
      SizeF sizeF = g.MeasureString(curPriceTxt, Axisfont);
      int halfHeight = Convert.ToInt32(7);
      // Outline points run tip, top-left, top-right, bottom-right, bottom-left. Point 3 is set
      // afterwards because it reuses the X of point 2.
      Point[] outline = new Point[5]
      {
        new Point(axisX, y),
        new Point(axisX + 7, y - halfHeight),
        new Point(axisX + Convert.ToInt32(sizeF.Width) + 7, y - halfHeight),
        default(Point),
        new Point(axisX + 7, y + halfHeight)
      };
      outline[3] = new Point(outline[2].X, y + halfHeight);
      // The fill polygon is inset one pixel at the tip and top edge, so the outline drawn over it
      // stays visible there.
      Point[] fill = new Point[5]
      {
        new Point(axisX + 1, y),
        new Point(axisX + 7, y - halfHeight + 1),
        new Point(outline[2].X, y - halfHeight + 1),
        outline[3],
        new Point(axisX + 7, y + halfHeight)
      };
      g.FillPolygon(filBrush, fill);
      if (outLinePen != null)
      {
        // The outline is drawn after the fill and only when a pen is given; with a null pen the
        // label is fill only.
        g.DrawPolygon(outLinePen, outline);
      }
      // The text box starts at the fill's top-left corner and is text width + 7 by 14 px;
      // stringAxisFormat sets the alignment inside it.
      Rectangle layoutRectangle = new Rectangle(fill[1], new Size(Convert.ToInt32(sizeF.Width) + 7, 2 * halfHeight));
      g.DrawString(curPriceTxt, Axisfont, txtBrush, layoutRectangle, stringAxisFormat);
    }

    /// <summary>
    /// Aborts any earlier draw thread before starting a new one, so only the newest thread is kept
    /// in workerThread. Errors from the abort are ignored.
    /// </summary>
    private void StartDrawThread()
    {
      try
      {
        if (workerThread != null)
        {
          workerThread.Abort();
        }
      }
      catch
      {
            }
            Thread thread = new Thread(DrawLoop);
            // A background thread does not keep the process alive after the UI closes.
            thread.IsBackground = true;
            workerThread = thread;
      workerThread.Start();
    }
    /// <summary>
    /// First polls every 150 ms until the control's handle exists, then loops forever. Each time
    /// tickWaitHandle lets it through, it sleeps in 5 ms steps until lastUpdateTime passes. With
    /// RedrawInterval 100 and an Invalidate at time t, the next one cannot come before t + 100 ms.
    /// </summary>
    private void DrawLoop()
    {
      try
      {
        while (!IsHandleCreated)
        {
          Thread.Sleep(150);
        }
        while (true)
        {
          tickWaitHandle.WaitOne();
          while (lastUpdateTime > DateTime.Now)
          {
            Thread.Sleep(5);
          }
          try
          {
            Invalidate();
            // The next allowed repaint time is set only after Invalidate returns without an
            // exception.
            lastUpdateTime = DateTime.Now.AddMilliseconds((double)Settings.RedrawInterval);
          }
          catch (Exception ex)
          {
            LoggerHelper.LogDebug(this, ex.Message);
          }
        }
      }
      catch
      {
      }
    }
    /// <summary>
    /// Does nothing while the chart is hidden. Otherwise it signals DrawLoop, which decides when
    /// the repaint actually happens.
    /// </summary>
    public void DrawNow(bool immediatelyDraw = false)
    {
      try
      {
        if (!IsVisible)
        {
          return;
        }
        if (immediatelyDraw)
        {
          // The default DateTime is the minimum value, so DrawLoop's throttle wait ends at once.
          lastUpdateTime = default(DateTime);
        }
        tickWaitHandle.Set();
      }
      catch
      {
      }
    }
    public void DrawOnMouseMove()
    {
      try
      {
        if (IsVisible)
        {
          // In OnlyLiveTrades mode, Refresh is queued on the UI thread and bypasses DrawLoop's
          // throttle. Other modes request an immediate repaint through the loop.
          if (PaintingMode == PaintingMode.OnlyLiveTrades)
          {
            BeginInvoke(new Action(Refresh));
          }
          else
          {
            DrawNow(immediatelyDraw: true);
          }
        }
      }
      catch
      {
      }
    }
    /// <summary>
    /// These checks compare exact runtime types, so subclasses of MyTradeObject, OrderObject,
    /// PositionObject or OrderPlacer do not match.
    /// </summary>
    private static bool IsMyTradeObject(DrawingObject obj)
    {
      return obj.GetType() == typeof(MyTradeObject);
    }
    private static bool IsActiveOrder(OBVENO.DataFeedsCore.Order order)
    {
      return order.State == OBVENO.DataFeedsCore.OrderStates.Active;
    }
    private static bool IsOrderObject(DrawingObject obj)
    {
      return obj.GetType() == typeof(OrderObject);
    }
    private bool IsPortfolioLimitOrder(OBVENO.DataFeedsCore.Order order)
    {
      // Orders from any portfolio other than this chart's portfolio field are rejected, whatever
      // their type.
      if (order.Portfolio == portfolio)
      {
        return order.Type == OBVENO.DataFeedsCore.OrderTypes.Limit;
      }
      return false;
    }
    private static bool IsPositionObject(DrawingObject obj)
    {
      return obj.GetType() == typeof(PositionObject);
    }
    private static bool IsEmptyPanel(IPanel panel)
    {
      return panel.IsEmpty;
    }
    private static bool IsNamedPanel(IPanel panel)
    {
      // A panel counts only when its Id is non-empty and differs from one fixed table string.
      if (panel.Id != string.Empty)
      {
        return panel.Id != StringTable.aba(-1745239931);
      }
      return false;
    }
    private void ApplyInstrumentSettings()
    {
      // Copies the instrument's price format and tick size before reloading.
      Format = Instrument.PriceFormat;
      Step = Instrument.TickSize;
      // For non-historical charts whose EndTime is set (year 1 means the default DateTime),
      // Enddate becomes the last millisecond of that day. An EndTime in the afternoon of some day
      // gives 23:59:59.999 of the same day.
      if (!Historical && Instrument.EndTime.Year != 1)
      {
        Enddate = Instrument.EndTime.Date.AddDays(1.0).AddMilliseconds(-1.0);
      }
      // BeginDate lies DaysToLoad days before Enddate, and Reload(true, null) then loads that
      // window.
      BeginDate = Enddate.AddDays(-DaysToLoad);
      Reload(true, null);
    }
    private void ShowHistoryProgress(DateTime loadedUntil)
    {
      // Builds the status text by placing loadedUntil, formatted with the invariant culture,
      // between two table strings, then requests a repaint to show it.
      State = StringTable.aba(-1745238909) + loadedUntil.ToString(StringTable.aba(-1745238868), CultureInfo.InvariantCulture) + StringTable.aba(-1745238855);
      DrawNow();
    }
    private void RequestSpreadHistory(object state)
    {
      // Loads spread ticks starting at BeginDate; the state argument is not read.
      _spread.ДобавитьТиков(BeginDate);
    }
    private bool StartsAfterEndDate(Candle candle)
    {
      // A candle starting exactly at Enddate counts as after it.
      return candle.BeginTime >= Enddate;
    }
    /// <summary>
    /// These predicates match indicator infos by exact Type equality with each indicator class.
    /// </summary>
    private static bool IsSmaInfo(IndicatorTypeInfo info)
    {
      return info.Type == typeof(SMA);
    }
    private static bool IsEmaInfo(IndicatorTypeInfo info)
    {
      return info.Type == typeof(EMA);
    }
    private static bool IsLinearRegInfo(IndicatorTypeInfo info)
    {
      return info.Type == typeof(LinearReg);
    }
    private static bool IsBollingerBandsInfo(IndicatorTypeInfo info)
    {
      return info.Type == typeof(BollingerBands);
    }
    private static bool IsAtrInfo(IndicatorTypeInfo info)
    {
      return info.Type == typeof(ATR);
    }
    private static bool IsRsiInfo(IndicatorTypeInfo info)
    {
      return info.Type == typeof(RSI);
    }
    private static bool IsSelectedRoot(DrawingObject obj)
    {
      // True only for selected objects that have no owner.
      if (obj.Selected)
      {
        return obj.Owner == null;
      }
      return false;
    }
    private static bool HasNoOwner(DrawingObject obj)
    {
      return obj.Owner == null;
    }
    private static bool IsSelected(DrawingObject obj)
    {
      return obj.Selected;
    }
    private static void DeselectObject(DrawingObject obj)
    {
      obj.Selected = false;
    }
    private static void SelectObject(DrawingObject obj)
    {
      obj.Selected = true;
    }
    private static bool IsSelectedObject(DrawingObject obj)
    {
      return obj.Selected;
    }
    private static TimeSpan AddCandleDuration(TimeSpan total, Candle candle)
    {
      // Works as the accumulator of a fold. A candle from 10:00 to 10:04:59 adds 4 min 59 s; the
      // span uses LastTime, not the candle's period.
      return total + (candle.LastTime - candle.BeginTime);
    }
    private static bool IsUnderCursor(DrawingObject obj)
    {
      return obj.IsUnderCursor;
    }
    private static bool IsSelectedDrawing(DrawingObject obj)
    {
      return obj.Selected;
    }
    private static bool IsOverlay(DataSeries series)
    {
      return series.OverlayOnPrice;
    }
    private static bool IsOverlayPaintBars(DataSeries series)
    {
      // Matches only series drawn over price with the PaintBars visual type.
      if (series.OverlayOnPrice)
      {
        return series.VisualType == VisualMode.PaintBars;
      }
      return false;
    }
    private static bool IsOverlaySeries(DataSeries series)
    {
      return series.OverlayOnPrice;
    }
    private static bool IsSeparateSeries(DataSeries series)
    {
      return !series.OverlayOnPrice;
    }
    private static double GetSize(DrawingObject obj)
    {
      return obj.Size;
    }
    private static bool IsNotOrderPlacer(DrawingObject obj)
    {
      return obj.GetType() != typeof(OrderPlacer);
    }

    /// <summary>
    /// Holds a callback for a chart. InvokeWhenReady blocks the calling thread, polling every 50 ms
    /// until the chart's handle exists, then queues the callback on the UI thread without waiting
    /// for it to run.
    /// </summary>
    private sealed class SubscriptionState
    {
      public Action Callback;
      public ChartBox Chart;

      public void InvokeWhenReady()
      {
        while (!Chart.IsHandleCreated)
        {
          Thread.Sleep(50);
        }
        Chart.BeginInvoke(Callback);
      }
    }

    /// <summary>
    /// Only Canvas, Bounds and Series are read by Paint, which fills an ellipse in Bounds with the
    /// series colour.
    /// </summary>
    private sealed class SeriesDotPainter
    {
      public ChartLayout Layout;
      public ChartMetrics Metrics;
      public ChartScale2 Scale;
      public ColumnGeometry Geometry;
      public ChartTheme Theme;
      public CanvasHolder Canvas;
      public Rectangle Bounds;
      public ValueDataSeries Series;

      public void Paint()
      {
        Canvas.Graphics.FillEllipse(new SolidBrush(ColorHelper.ColorConverter(Series.Color)), Bounds);
      }
    }

    /// <summary>
    /// Draws a diamond sized by Selection at the column's right edge and the level's Y, with a
    /// transparent outline so only the fill shows.
    /// </summary>
    private sealed class DiamondMarkerPainter
    {
      public ClusterLevelPainter Level;
      public DrawingSettings DrawSettings;
      public ChartMetrics Metrics;
      public ChartScale2 Scale;
      public ColumnGeometry Geometry;
      public ChartTheme Theme;
      public CanvasHolder Canvas;
      public PriceSelectionValue Selection;

      public void Paint()
      {
        SolidBrush brush = new SolidBrush(ColorHelper.ColorConverter(Selection.ObjectColor));
        Level.Owner.DrawDiamondMarker(Selection.Size, new Point(Geometry.Right, Level.Y), Pens.Transparent, brush, Canvas.Graphics);
      }
    }

    /// <summary>
    /// Like DiamondMarkerPainter, but draws a square marker at the same anchor point.
    /// </summary>
    private sealed class SquareMarkerPainter
    {
      public ClusterLevelPainter Level;
      public DrawingSettings DrawSettings;
      public ChartMetrics Metrics;
      public ChartScale2 Scale;
      public ColumnGeometry Geometry;
      public ChartTheme Theme;
      public CanvasHolder Canvas;
      public PriceSelectionValue Selection;

      public void Paint()
      {
        SolidBrush brush = new SolidBrush(ColorHelper.ColorConverter(Selection.ObjectColor));
        Level.Owner.DrawSquareMarker(Selection.Size, new Point(Geometry.Right, Level.Y), Pens.Transparent, brush, Canvas.Graphics);
      }
    }

    private sealed class PanelRemover
    {
      public IPanel Panel;

      public bool IsOwnedByPanel(DrawingObject obj)
      {
        // The cast to object makes this a reference comparison between the owner and the stored
        // panel.
        return obj.Owner == (object)Panel;
      }
    }

    private sealed class CursorQuery
    {
      public MouseEventArgs MouseArgs;

      /// <summary>
      /// Both methods run the same test: whether the object returns a cursor for the stored mouse
      /// event.
      /// </summary>
      public bool HasCursor(DrawingObject obj)
      {
        return obj.GetCursor(MouseArgs) != null;
      }

      public bool HasAnyCursor(DrawingObject obj)
      {
        return obj.GetCursor(MouseArgs) != null;
      }
    }

    private sealed partial class BarDrawState
    {
      public BackgroundFiller Background;
      public DrawContext Context;
      public int LineX;
      public int X;

      /// <summary>
      /// Draws a 6 px vertical tick down from the chart's ПравыйНижнийУгол.Y at LineX; X and
      /// Background are not used here.
      /// </summary>
      public void DrawTick()
      {
        Context.Canvas.DrawLine(Context.LinePen, new Point(LineX, Context.Chart.ПравыйНижнийУгол.Y), new Point(LineX, Context.Chart.ПравыйНижнийУгол.Y + 6));
      }
    }
  }
}
