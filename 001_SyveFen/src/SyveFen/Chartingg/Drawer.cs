/*
 * Renders a chart into six off-screen bitmap layers and composites them onto a target Graphics.
 * ChangeSize resizes every layer and records the new size in the layout from Core.Coordinates. It
 * then rebuilds the layer contents through UpdateAllLayouts and UpdateIndicatorsLayout.
 * UpdateAllLayouts either paints a frame directly onto a given Graphics or, with no Graphics,
 * redraws the layers. Draw stacks five layers onto the screen, while mainLayer reaches it only
 * through its copy in backLayer. Each layer is locked on its own object while drawn to, resized or
 * painted, so rebuilding and compositing on different threads never touch one bitmap at once.
 */
namespace SyveFen.Chartingg
{
    using OBVENO.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Text;

    public partial class Drawer
    {
        /// <summary>
        /// Holds all six layers so that construction and ChangeSize can size them in one loop. Draw
        /// and the update methods name each layer directly instead.
        /// </summary>
        private readonly List<BitmapCanvas> layers = new List<BitmapCanvas>();
        private readonly BitmapCanvas mainLayer = new BitmapCanvas();
        private readonly BitmapCanvas backLayer = new BitmapCanvas();
        private readonly BitmapCanvas mouseLayer = new BitmapCanvas();
        private readonly BitmapCanvas overlayLayer = new BitmapCanvas();
        private readonly BitmapCanvas drawingObjectsLayer = new BitmapCanvas();
        private readonly BitmapCanvas indicatorsLayer = new BitmapCanvas();
        private List<MarkerStyle> polylines = new List<MarkerStyle>();
        
        public Drawer(ChartCore core)
        {
            // Core must be set first, because GetLayout reads Core.Coordinates and would fail on a
            // null Core.
            this.Core = core;
            this.layers.Add(this.mainLayer);
            this.layers.Add(this.mouseLayer);
            this.layers.Add(this.drawingObjectsLayer);
            this.layers.Add(this.overlayLayer);
            this.layers.Add(this.indicatorsLayer);
            this.layers.Add(this.backLayer);

            foreach (BitmapCanvas info in this.layers)
            {
                // Each layer starts at the size already stored in the layout, with lastBoundary as
                // width and overflowMarker as height.
                info.Resize(this.GetLayout().lastBoundary, this.GetLayout().overflowMarker);
            }
        }
        
        public void ChangeSize(int width, int height)
        {
            lock (this.updateLock)
            {
                // A zero width or height, as when a window is minimized, leaves the layers, the
                // stored size and their contents as they were.
                if ((width == 0) || (height == 0))
                {
                    return;                
                }
                foreach (BitmapCanvas layout in this.layers)
                {
                    lock (layout)
                    {
                        layout.Resize(width, height);
                    }
                }
                // The new size is stored only after every layer has been resized, and
                // UpdateAllLayouts later reads it for its fill rectangles.
                this.GetLayout().lastBoundary = width;
                this.GetLayout().overflowMarker = height;
            }

            // These calls run after updateLock is released. The parameterless UpdateAllLayouts
            // takes that lock again for its own rebuild.
            UpdateAllLayouts();
            UpdateIndicatorsLayout();
        }
        
        /// <summary>
        /// Paints bottom to top: backLayer first and mouseLayer last, so crosshair and axis content
        /// stays above everything else. Each lock is held only for its own DrawImage.
        /// </summary>
        public void Draw(Graphics g)
        {
            lock (this.backLayer)
            {
                g.DrawImage(this.backLayer.Bitmap, new Point(0, 0));
            }
            lock (this.drawingObjectsLayer)
            {
                g.DrawImage(this.drawingObjectsLayer.Bitmap, new Point(0, 0));
            }

            lock (this.indicatorsLayer)
            {
                g.DrawImage(this.indicatorsLayer.Bitmap, new Point(0, 0));
            }

            lock (this.overlayLayer)
            {
                g.DrawImage(this.overlayLayer.Bitmap, new Point(0, 0));
            }

            lock (this.mouseLayer)
            {
                g.DrawImage(this.mouseLayer.Bitmap, new Point(0, 0));
            }
        }
        
        /// <summary>
        /// A non-null g selects the direct path, which paints a full frame onto g. A null g selects
        /// the layer path, which rebuilds the layer bitmaps under updateLock.
        /// </summary>
        public void UpdateAllLayouts(Graphics g = null)
        {
            try
            {
                if (g != null)
                {
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                    if (Parameters.Settings.BackGroundBrush == null)
                    {
                        Parameters.Settings.BackGround = Parameters.Settings.BackGround;
                    }
                    Rectangle x = new Rectangle(0, 0, this.GetLayout().lastBoundary, this.GetLayout().overflowMarker);
                    // Fills the whole area given by lastBoundary by overflowMarker, so nothing
                    // from an earlier frame shows through.
                    g.FillRectangle(Parameters.Settings.BackGroundBrush, x);

                    // Marks out the axis strip, which starts at anchorPoint, is
                    // Parameters.defaultOffset wide and spans the full height.
                    Rectangle rectangle2 = new Rectangle(this.GetLayout().anchorPoint, new Size(Parameters.defaultOffset, this.GetLayout().overflowMarker));
                    this.FillRectangleIfChanged(g, this.axisBackgroundBrush, rectangle2);

                    // This first pass, with true as its second argument, draws onto g before the
                    // chart image. The later pass with false draws after it.
                    this.DrawDrawingObjects(g, true, false);
                    this.GetLayout().rowSlack = 0;

                    // The chart is re-rendered only when NeedUpdateMain is set, which it is on
                    // first use. Otherwise the cached backLayer bitmap is reused.
                    if (this.NeedUpdateMain)
                    {
                        lock (this.mainLayer)
                        {
                            this.mainLayer.Graphics.Clear(Color.Transparent);

                            this.DrawChart(this.mainLayer.Graphics);

                            // backLayer is locked inside mainLayer, and every nested lock in this
                            // code takes main before back, so the two never wait on each other in
                            // opposite order.
                            lock (this.backLayer)
                            {
                                this.backLayer.Graphics.Clear(Color.Transparent);
                                this.backLayer.Graphics.DrawImage(this.mainLayer.Bitmap, new Point(0, 0));
                            }
                        }
                        this.NeedUpdateMain = false;
                    }

                    lock (this.backLayer)
                    {
                        // origin is (0,0) and nothing here changes it, so the cached image lines
                        // up with the background fill.
                        g.DrawImage(this.backLayer.Bitmap, this.origin);
                    }
                    this.DrawDrawingObjects(g, false, false);
                    this.DrawPanels(g, false);
                    this.DrawChartOverlays(g, false);
                    this.DrawPriceAxis(g, false);
                }
                else
                {
                    lock (this.updateLock)
                    {
                        // Unlike the direct path, neither main nor back is cleared here, and
                        // NeedUpdateMain is neither read nor reset. overlayLayer is not redrawn on
                        // this path.
                        lock (this.mainLayer)
                        {
                            this.DrawChart(this.mainLayer.Graphics);
                        }
                        lock (this.drawingObjectsLayer)
                        {
                            this.DrawDrawingObjects(this.drawingObjectsLayer.Graphics, true, true);
                        }
                        lock (this.indicatorsLayer)
                        {
                            this.DrawPanels(this.indicatorsLayer.Graphics, true);
                        }
                        lock (this.mouseLayer)
                        {
                            this.DrawPriceAxis(this.mouseLayer.Graphics, true);
                        }
                        lock (this.backLayer)
                        {
                            this.backLayer.Graphics.DrawImage(this.mainLayer.Bitmap, new Point(0, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at debug level and swallowed, so a layer may keep a partly
                // drawn frame. The lock statements still release their locks.
                LoggerHelper.LogDebug(this, string.Empty, ex);
            }
        }
        
        /// <summary>
        /// The three single-layer updates below take only their layer's lock and not updateLock.
        /// They can run during a full rebuild, and the layer lock alone keeps them off a bitmap
        /// being drawn or resized.
        /// </summary>
        public void UpdateDrawingObjectsLayout()
        {
            lock (this.drawingObjectsLayer)
            {
                this.DrawDrawingObjects(this.drawingObjectsLayer.Graphics, true, true);
            }
        }
        
        public void UpdateIndicatorsLayout()
        {
            lock (this.indicatorsLayer)
            {
                DrawPanels(this.indicatorsLayer.Graphics,true);
            }
        }
        
        public void UpdateMouseLayout()
        {
            lock (this.mouseLayer)
            {
                DrawPriceAxis(this.mouseLayer.Graphics, true);
            }
        }
    

        public ChartCore Core;

        /// <summary>
        /// Starts true so the first direct paint renders the chart. The direct path clears it after
        /// rendering, and any code that needs a new chart image must set it again.
        /// </summary>
        public bool NeedUpdateMain = true;
        private Dictionary<int, DateTime> sessionStarts = new Dictionary<int, DateTime>();
        private Pen axisBorderPen = new System.Drawing.Pen(Color.Gray, 1f);
        private Pen axisPen = Pens.Black;
        private Color FadeColor = Color.Gray;
        private Color cellBorderColor = Color.Gray;
        private Color AskColor = Color.Green;
        private Color BidColor = Color.Red;
        private Color CurrentBarColor = Color.FromArgb(150, 0x47, 6);
        private Color axisTextColor = Color.Black;
        private Color crosshairColor = Color.Black;
        private Color axisColor = Color.Gray;
        private SolidBrush axisBackgroundBrush = new System.Drawing.SolidBrush(Color.Black);
        private Point labelLocation = new Point();
        private Size labelSize = new Size(1, 1);
        /// <summary>
        /// Serializes a resize against a layer-path rebuild, so a rebuild never draws into layers
        /// halfway through resizing.
        /// </summary>
        private object updateLock = new object();
        private Pen linePen = Pens.Black;
        private Pen priceLinePen = Pens.Black;
        private Pen minorGridPen = Pens.Gray;
        private Func<SyveFen.DrawingObjects.DrawingObject, bool> belowChartFilter;
        private SolidBrush labelBrush = new SolidBrush(Color.Black);
        private SolidBrush fillBrush = new SolidBrush(Color.Black);
        private SolidBrush textBrush = new SolidBrush(Color.Black);
        private readonly ActionQueue horizontalGrid = new ActionQueue();
        private readonly ActionQueue verticalGrid = new ActionQueue();
        public readonly StringFormat LeftFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
        /// <summary>
        /// Unlike the other formats, this one has no NoWrap flag, so axis labels can wrap onto more
        /// lines.
        /// </summary>
        public readonly StringFormat axisLabelFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
        public StringFormat CenteredFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
        public StringFormat RightFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
        private Point origin = new System.Drawing.Point(0, 0);
        private int lastBarIndex;
        private SolidBrush backgroundBrush = new System.Drawing.SolidBrush(Color.Black);
        private Rectangle lastBounds;
        private SolidBrush lastBrush;
        public ChartDataManager Data
        {
            get
            {
                return this.Core.Data;
            }
        }
        public TimeAndSalesSettings Parameters
        {
            get
            {
                return this.Core.Parameters;
            }
        }
        /// <summary>
        /// Every layout value is read through Core at call time, so replacing Core.Coordinates
        /// changes the sizes all later calls use.
        /// </summary>
        private ChartLayout GetLayout()
        {
            return this.Core.Coordinates;
        }
    }
}
