/*
 * Nested helper classes of Drawer paint single chart elements with GDI+: cell texts, ellipse
 * markers, filled boxes, horizontal and vertical lines, candles or bars, arrow markers and grid
 * ticks. Each drawer is a plain field bag that the caller fills first; its one draw method then
 * reads those fields and issues the GDI+ calls. Nothing is checked, so an unset field surfaces as
 * a NullReferenceException at draw time. The holder fields are class references, not copies, so a
 * holder changed after assignment is seen when the draw method runs.
 */
namespace SyveFen.Chartingg
{
  using System;
  using System.Drawing;
  using System.Globalization;
  using SyveFen.Indicators.other;
  using OBVENO.Indicators;
  using OBVENO.Types;

  public partial class Drawer
  {
    private sealed partial class TextRowDrawer
    {
      /// <summary>
      /// Volume goes into the bid rectangle and the tick count into the ask rectangle, both
      /// centred. Invariant culture keeps the integer digits the same on every machine locale.
      /// </summary>
      public void DrawVolumeTexts()
      {
        int volume = this.Cell.Info.Vol;
        this.Context.Graphics.DrawString(volume.ToString((IFormatProvider)CultureInfo.InvariantCulture), this.Style.Font, (Brush)this.Style.Brush, (RectangleF)this.BidBounds, this.Context.Owner.CenteredFormat);
        this.Context.Graphics.DrawString(this.Cell.Info.Ticks.ToString((IFormatProvider)CultureInfo.InvariantCulture), this.Style.Font, (Brush)this.Style.Brush, (RectangleF)this.AskBounds, this.Context.Owner.CenteredFormat);
      }

      /// <summary>
      /// Differs from DrawBidText only in using LeftFormat, so the bid value is left-aligned inside
      /// BidBounds.
      /// </summary>
      public void DrawBidTextAlt()
      {
        this.Context.Graphics.DrawString(this.Cell.Info.Bid.ToString((IFormatProvider)CultureInfo.InvariantCulture), this.Style.Font, (Brush)this.Style.Brush, (RectangleF)this.BidBounds, this.Context.Owner.LeftFormat);
      }

      public void DrawAskTextAlt()
      {
        this.Context.Graphics.DrawString(this.Cell.Info.Ask.ToString((IFormatProvider)CultureInfo.InvariantCulture), this.Style.Font, (Brush)this.Style.Brush, (RectangleF)this.AskBounds, this.Context.Owner.CenteredFormat);
      }

      public void DrawBidText()
      {
        this.Context.Graphics.DrawString(this.Cell.Info.Bid.ToString((IFormatProvider)CultureInfo.InvariantCulture), this.Style.Font, (Brush)this.Style.Brush, (RectangleF)this.BidBounds, this.Context.Owner.CenteredFormat);
      }

      public void DrawAskText()
      {
        this.Context.Graphics.DrawString(this.Cell.Info.Ask.ToString((IFormatProvider)CultureInfo.InvariantCulture), this.Style.Font, (Brush)this.Style.Brush, (RectangleF)this.AskBounds, this.Context.Owner.CenteredFormat);
      }
    }

    private sealed class MarkerDrawer
    {
      public PenSet SeriesRef;

      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public Rectangle MarkerBounds;

      public ValueDataSeries MarkerSeries;

      public void FillMarker()
      {
        // The ellipse is inscribed in MarkerBounds, so a square bounds gives a circle. A new brush
        // is created on every call.
        this.TargetRef.Graphics.FillEllipse((Brush)new SolidBrush(this.MarkerSeries.Color.To()), this.MarkerBounds);
      }
    }

    private sealed class BoxDrawer
    {
      public PenSet SeriesRef;

      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public Rectangle BoxBounds;

      public ValueDataSeries BoxSeries;

      public void FillBox()
      {
        // Fills through the owner's FillRectangleIfChanged helper rather than calling
        // Graphics.FillRectangle directly, passing the graphics, a brush from BoxSeries' colour
        // and BoxBounds.
        this.TargetRef.Owner.FillRectangleIfChanged(this.TargetRef.Graphics, new SolidBrush(this.BoxSeries.Color.To()), this.BoxBounds);
      }
    }

    private sealed class PaintCommand
    {
      public LevelLineDrawer LevelLineRef;

      public PenSet SeriesRef;

      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public Rectangle FillBounds;

      public void PaintFill()
      {
        // The fill colour comes from SeriesRef.Series, so FillBounds and that series must both be
        // set before calling.
        FilledBarShape shape = new FilledBarShape();
        shape.bounds = this.FillBounds;
        shape.fillBrush = new SolidBrush(this.SeriesRef.Series.Color.To());
        shape.Draw(this.TargetRef.Graphics);
      }
    }

    private sealed class ClusterDrawer
    {
      public ClusterCellPainter SnapshotRef;

      public TextStyle StyleRef;

      public ClusterStyle ClusterStyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public Brush BidBrush;

      public Brush AskBrush;

      public Brush VolumeBrush;

      public void DrawCluster()
      {
        // Bid and ask from the snapshot cell go to the shared helper with separate bid, ask and
        // volume brushes, the cell bounds and centred text formatting.
        DrawingHelpers.DrawSideValueLabelsWithBrushes(this.TargetRef.Graphics, this.SnapshotRef.Info.Bid, this.SnapshotRef.Info.Ask, this.StyleRef.Font, this.BidBrush, this.SnapshotRef.Bounds, true, this.AskBrush, this.VolumeBrush, this.TargetRef.Owner.CenteredFormat);
      }
    }

    private sealed class LineDrawer
    {
      public PenSet SeriesRef;

      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public int LineY;

      public ValueDataSeries LineSeries;

      public void DrawLine()
      {
        // A horizontal line spans the column at LineY. For example, LeftX 100 and ColumnWidth 40
        // draw from x 100 to x 140. The pen width is the series Width cast to float.
        this.TargetRef.Graphics.DrawLine(new Pen(this.LineSeries.Color.To(), (float)this.LineSeries.Width), new Point(this.ColumnRef.LeftX, this.LineY), new Point(this.ColumnRef.LeftX + this.ColumnRef.ColumnWidth, this.LineY));
      }
    }

    private sealed class LevelLineDrawer
    {
      public PenSet SeriesRef;

      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public int LevelY;

      public void DrawLevelLine()
      {
        // A vertical line at the column centre runs from LevelY to the Y stored in OffsetRef.
        // Either end may be the upper one.
        this.TargetRef.Graphics.DrawLine(new Pen(this.SeriesRef.Series.Color.To(), (float)this.SeriesRef.Series.Width), this.ColumnRef.CenterX, this.LevelY, this.ColumnRef.CenterX, this.OffsetRef.Offset);
      }
    }

    private sealed class CandleDrawer
    {
      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public CandleDataSeries CandleSeries;

      public OBVENO.Indicators.IndicatorCandle CandleBar;

      public IPanel Panel;

      public void DrawCandle()
      {
        // Candle mode draws a wick and a filled body. Every other mode falls to the bar branch
        // below.
        if (checked(this.CandleSeries.Mode == OBVENO.Indicators.VisualMode.Candle))
        {
          Pen pen = new Pen(this.CandleSeries.BorderColor.To());
          // Open <= Close selects the up colour, so a bar whose open equals its close is coloured
          // as up.
          SolidBrush brush = new SolidBrush((this.CandleBar.Open <= this.CandleBar.Close) ? this.CandleSeries.UpCandleColor.To() : this.CandleSeries.DownCandleColor.To());
          // The wick runs at CenterX between the panel Y of High and the panel Y of Low, each
          // converted through the owner's layout.
          this.TargetRef.Graphics.DrawLine(pen, new Point(this.ColumnRef.CenterX, this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.High, this.Panel)), new Point(this.ColumnRef.CenterX, this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.Low, this.Panel)));
          int num = this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.Open, this.Panel);
          int num2 = this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.Close, this.Panel);
          // Taking max and min keeps the body height non-negative whichever of open or close maps
          // higher. For example, open at y 120 and close at y 80 give top 80 and height 40.
          int num3 = Math.Max(num, num2);
          int num4 = Math.Min(num, num2);
          // Height is floored at 1, so equal open and close still draw a one-pixel body. The body
          // starts at RectX and is BarWidth wide.
          Rectangle rectangle = new Rectangle(this.ColumnRef.RectX, num4, this.TargetRef.Owner.Parameters.BarWidth, Math.Max(num3 - num4, 1));
          this.TargetRef.Owner.FillRectangleIfChanged(this.TargetRef.Graphics, brush, rectangle);
          // The outline is drawn after the fill, so the border stays visible on top of the body.
          this.TargetRef.Graphics.DrawRectangle(pen, rectangle);
        }
        else
        {
          // In bar mode the pen itself carries the up or down colour, and no body rectangle is
          // drawn.
          Pen pen2 = new Pen(((this.CandleBar.Open <= this.CandleBar.Close) ? this.CandleSeries.UpCandleColor : this.CandleSeries.DownCandleColor).To());
          this.TargetRef.Graphics.DrawLine(pen2, new Point(this.ColumnRef.CenterX, this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.High, this.Panel)), new Point(this.ColumnRef.CenterX, this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.Low, this.Panel)));
          int num5 = this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.Open, this.Panel);
          int num6 = this.TargetRef.Owner.GetLayout().ValueToPanelY((double)this.CandleBar.Close, this.Panel);
          // Open and close ticks appear only when BarWidth exceeds 2. Integer division sets their
          // length: BarWidth 7 gives 3-pixel ticks.
          if (checked(this.TargetRef.Owner.Parameters.BarWidth > 2))
          {
            // The open tick extends left of the centre and the close tick extends right.
            this.TargetRef.Graphics.DrawLine(pen2, new Point(this.ColumnRef.CenterX - checked(this.TargetRef.Owner.Parameters.BarWidth / 2), num5), new Point(this.ColumnRef.CenterX, num5));
            this.TargetRef.Graphics.DrawLine(pen2, new Point(this.ColumnRef.CenterX + checked(this.TargetRef.Owner.Parameters.BarWidth / 2), num6), new Point(this.ColumnRef.CenterX, num6));
          }
        }
      }
    }

    private sealed class ValueBarDrawer
    {
      public PenSet SeriesRef;

      public OffsetHolder OffsetRef;

      public PanelHolder PanelRef;

      public ColumnBounds ColumnRef;

      public ClusterStyle StyleRef;

      public LayoutHolder LayoutRef;

      public RenderContext TargetRef;

      public int LineWidth;

      public ValueDataSeries ValueSeries;

      public void DrawValueBar()
      {
        // The arrow is placed at the column centre, with LineWidth and the series colour passed
        // through to the helper.
        DrawingHelpers.DrawArrowMarker(this.TargetRef.Graphics, this.ColumnRef.CenterX, true, this.LineWidth, this.ValueSeries.Color.To());
      }
    }

    private sealed class GridLine
    {
      public GridState ScaleRef;

      public DrawContext ContextRef;

      public int StartX;

      public int EndX;

      public void DrawTopTick()
      {
        // The short tick runs 6 pixels downward from the layout's offsetPoint.Y at StartX. The
        // checked cast throws OverflowException if the rounded Y falls outside the int range.
        this.ContextRef.Graphics.DrawLine(this.ContextRef.PrimaryPen, new Point(this.StartX, checked((int)Math.Round((double)this.ContextRef.OwnerDrawer.GetLayout().offsetPoint.Y))), new Point(this.StartX, checked((int)Math.Round((double)this.ContextRef.OwnerDrawer.GetLayout().offsetPoint.Y) + 6)));
      }

      public void DrawBottomTick()
      {
        // This line uses EndX, not StartX, and the secondary pen. It runs the full vertical
        // distance between anchorPoint.Y and offsetPoint.Y.
        this.ContextRef.Graphics.DrawLine(this.ContextRef.SecondaryPen, new Point(this.EndX, checked((int)Math.Round((double)this.ContextRef.OwnerDrawer.GetLayout().anchorPoint.Y))), new Point(this.EndX, checked((int)Math.Round((double)this.ContextRef.OwnerDrawer.GetLayout().offsetPoint.Y))));
      }
    }

    private sealed class PanelHolder
    {
      public IPanel PanelData;
    }

    private sealed class DrawContext
    {
      public Drawer OwnerDrawer;

      public Graphics Graphics;

      public Pen PrimaryPen;

      public Pen SecondaryPen;

      public SolidBrush PrimaryBrush;

      public SolidBrush SecondaryBrush;
    }

    private sealed class PenSet
    {
      public ValueDataSeries Series;
    }

    private sealed class SelectionHolder
    {
      public PriceSelectionValue SelectionValue;
    }

    private sealed class ColumnBounds
    {
      /// <summary>
      /// Left edge used by LineDrawer; ColumnWidth is measured from here.
      /// </summary>
      public int LeftX;

      /// <summary>
      /// Left edge of the candle body rectangle.
      /// </summary>
      public int RectX;

      /// <summary>
      /// X of wicks, level lines, bar ticks and arrow markers.
      /// </summary>
      public int CenterX;

      public int ColumnWidth;
    }

    private sealed class LayoutHolder
    {
      public LevelCache Layout;
    }

    private sealed class TextStyle
    {
      public SolidBrush Brush;

      public Font Font;
    }

    private sealed class RenderContext
    {
      public Drawer Owner;

      public Graphics Graphics;
    }

    private sealed class ClusterStyle
    {
      public ClusterVisualizationType Visualization;

      public StringFormat Format;
    }

    private sealed class OffsetHolder
    {
      /// <summary>
      /// Y coordinate where LevelLineDrawer ends its vertical line.
      /// </summary>
      public int Offset;
    }
  }
}
