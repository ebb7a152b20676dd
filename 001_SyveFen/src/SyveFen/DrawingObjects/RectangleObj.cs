/*
 * Draws and edits a price/time box on a chart, anchored by two bar indices (FirstPos, SecondPos)
 * and two prices; the bar times are also stored so Recalculate can map them back to indices. Draw
 * turns the anchors into pixel coordinates, clips them to the drawing area, and fills and outlines
 * the box or draws it as a candle. While selected, Draw also records four corner handle
 * rectangles, which GetMouseOverObject hit-tests for the mouse handlers. A left click while
 * IsUnderCursor places both anchors at the cursor and sets _autoSetSecondPos. From then on, mouse
 * moves drag the second corner until the next left click. Mouse down records the pressed part,
 * move drags it, and up puts the prices in order and toggles selection on a click made without
 * moving. When SetDefaults is true, the property setters also write static defaults shared by all
 * instances, which placement reads and SaveAsDefault/LoadDefault keep in settings storage as JSON.
 */
namespace SyveFen.DrawingObjects
{
    using SyveFen.Chartingg;
    using OBVENO.Common;
    using OBVENO.Common.Localization;
    using OBVENO.Common.Logging;
    using OBVENO.Types;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
    
    [DataContract]
    public class RectangleObj : DrawingObject
    {
        /// <summary>
        /// Used only when UseAdditionalProportion is set: Draw stretches the box width by 100 /
        /// PercentComplete, so 50 doubles the width and 100 leaves it unchanged.
        /// </summary>
        public double PercentComplete = 100;
        public bool UseAdditionalProportion;
        public bool ShowGrid;
        /// <summary>
        /// The static defaults below are shared by every instance: setters write them when
        /// SetDefaults is true, and ProcessMouseClick copies them into a newly placed box.
        /// </summary>
        [DataMember]
        public static int DefaultWidth = 1;
        [DataMember]
        public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Color.FromArgb(0xff, 0x3b, 0x3b, 0xfe);
        public System.Drawing.Color GridColor = System.Drawing.Color.FromArgb(50, 128, 128, 128);
        [DataMember]
        public static System.Windows.Media.Color _textDefaultColor = System.Windows.Media.Color.FromArgb(0x50, 0x3b, 0x3b, 0xfe);
        public static DashStyle DefaultStyle = DashStyle.Solid;

        [DataMember]
        public static Size Sizerect = new Size(8, 8);
        DashStyle _style;
        public bool SetDefaults = true;
        [DataMember]
        public double FirstPrice;
        [DataMember]
        public double SecondPrice;
        /// <summary>
        /// Area opacity on a 0..10 scale; the setter clamps to this range, and the static Rate
        /// keeps the last value set by any instance.
        /// </summary>
        private int _rate = 9;
        public static int Rate = 9;
        /// <summary>
        /// Bar indices of the two anchors; -1 means unset, and Draw returns early when both are
        /// negative.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;
        [DataMember]
        public int SecondPos = -1;
        /// <summary>
        /// True from the placement click until the next left click; during that time
        /// ProcessMouseMove makes the second corner follow the cursor.
        /// </summary>
        [DataMember]
        private bool _autoSetSecondPos;
        /// <summary>
        /// Pixel coordinates of the box from the last Draw; GetMouseOverObject reuses them to
        /// hit-test the interior.
        /// </summary>
        internal int StartY;
        internal int EndY;
        internal int StartX;
        internal int EndX;
        [DataMember]
        public DateTime _firstTime;
        [DataMember]
        public DateTime _secondTime;

        internal System.Drawing.Color _color = System.Drawing.Color.FromArgb(0xff, 0x3b, 0x3b, 0xfe);
        internal System.Drawing.Color _areaColor = System.Drawing.Color.FromArgb(0x50, 0x3b, 0x3b, 0xfe);
        /// <summary>
        /// Handles at (StartX,StartY), (EndX,EndY), (StartX,EndY) and (EndX,StartY); Draw sets a
        /// handle to an empty Rectangle when its corner is off the visible area.
        /// </summary>
        internal Rectangle Rect1;
        internal Rectangle Rect2;
        internal Rectangle Rect3;
        internal Rectangle Rect4;
        private int _width = 1;
        /// <summary>
        /// Cursor price and bar from the last mouse down or Line-drag step; ProcessMouseMove moves
        /// the box by the difference from these values.
        /// </summary>
        protected double _pressedPrice;
        protected int _pressedBar;

        public bool UseColorDirection;
        [DataMember]
        public Selection _pressedElement = Selection.NONE;
        public bool DrawAsCandle;
        /// <summary>
        /// Outline color used instead of _color when UseColorDirection is set and the last bar's
        /// close is below the first bar's open.
        /// </summary>
        public System.Drawing.Color Colordown = System.Drawing.Color.FromArgb(0xff, 0x3b, 0x3b, 0xfe);


        public RectangleObj(ChartCore chartbox) : base(chartbox)
        {
        }

        [LocalizedDisplayName(typeof(Properties.Resources), "AreaColor")]
        [DataMember]
        public System.Windows.Media.Color AreaColor
        {
            get

            {
                return _areaColor.To();
            }
            set
            {
                // Applies the current _rate opacity to the chosen color, so the alpha of the value
                // passed in is replaced.
                _areaColor = value.GetOpailityColor(_rate);
                if (SetDefaults) _textDefaultColor = value;
            }
        }
        [LocalizedDisplayName(typeof(Properties.Resources), "AreaTransparency")]
        [DataMember]
        public int AreaOpacility
        {
            get
            {
                return _rate;
            }
            set
            {
                // Clamps to 0..10 (15 gives 10, -3 gives 0), then rebuilds _areaColor's alpha from
                // the new rate.
                _rate = Math.Min(Math.Max(value, 0), 10);
                Rate = _rate;
                _areaColor = _areaColor.GetOpailityColor(_rate);
                if (SetDefaults) _textDefaultColor = _areaColor.To();
            }
        }
        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "Color")]
        public System.Windows.Media.Color Color
        {
            get
            {
                return _color.To();
            }
            set
            {
                _color = value.To();
                // Colordown follows the new line color only while all four of its channels are
                // zero; any other down color is kept.
                if (Colordown.A == Colordown.B)
                {
                    if (Colordown.G == Colordown.R && Colordown.B == Colordown.G && Colordown.A == 0) {
                        Colordown = _color;
                    }
                }
                if (SetDefaults) DefaultLineColor = value;
            }
        }
        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "Width")]
        public int Width
        {
            get
            {
                return _width;
            }

            set
            {
                // Width is at least 1, so 0 or a negative value becomes 1.
                _width = Math.Max(value, 1);
                if (SetDefaults) DefaultWidth = _width;
            }
        }
        [LocalizedDisplayName(typeof(Properties.Resources), "DashStyle")]
        [DataMember]
        public DashStyle Style
        {
            get
            {
                return _style;
            }
            set
            {
                // Custom is replaced by Solid, so the pen in Draw only gets predefined dash
                // styles.
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;
                _style = value;
                if (SetDefaults) DefaultStyle = _style;
            }
        }

        /// <summary>
        /// Mouse-down arguments; ProcessMouseUp compares them with the mouse-up position to detect
        /// a click made without dragging.
        /// </summary>
        private MouseEventArgs pressedPosition;

        public override void Draw(Graphics g)
        {
            try
            {
                // An object still following the cursor before placement is drawn only by the base
                // class.
                if (IsUnderCursor) { base.Draw(g); return; }
                if (FirstPos < 0 && SecondPos < 0) return;

                // Both indices are clamped into the candle list, so FirstPos -1 reads candle 0,
                // and SecondPos 500 with 300 candles reads candle 299.
                int firstOpen = Data.Candles[Math.Min(Math.Max(FirstPos, 0), Data.Candles.Count - 1)].Open;
                int lastClose = Data.Candles[Math.Max(Math.Min(SecondPos, Data.Candles.Count - 1), 0)].Close;

                StartX = Coordinates.GetColumnCenter(FirstPos, false);
                // The right edge is taken from the column after SecondPos, so the last bar lies
                // inside the box.
                EndX = Coordinates.GetColumnCenter(SecondPos + 1, false);

                if (UseAdditionalProportion)
                {
                    // Example: StartX 100, EndX 160 and PercentComplete 75 give work 60, ustep
                    // 60*100/75 = 80, and EndX 180.
                    int work = (EndX - StartX);
                    int ustep = Convert.ToInt32(work * 100 / PercentComplete);
                    EndX = StartX + ustep;
                }
                Point G = ПравыйНижнийУгол;
                int barend = G.X;

                // Prices are rounded to integers because the row lookups take integer levels.
                int level_max = Convert.ToInt32(Math.Max(FirstPrice, SecondPrice));
                int level_min = Convert.ToInt32(Math.Min(FirstPrice, SecondPrice));
                // bodyLow and bodyHigh are the body's low and high from the first bar's open and the last
                // bar's close.
                int bodyLow = Math.Min(firstOpen, lastClose);
                int bodyHigh = Math.Max(firstOpen, lastClose);

                int Y3 = 0;
                int Y2 = 0;

                // Y3 and Y2 are the pixel rows of the body's top and bottom; only the candle
                // drawing uses them.
                if (Parameters.BarsType == BarsType.Clusters)
                {
                    StartY = Coordinates.GetRowY(level_min - 1, true);
                    EndY = Coordinates.GetRowY(level_max, true);

                    Y3 = Coordinates.GetRowY(bodyHigh, true);
                    Y2 = Coordinates.GetRowY(bodyLow - 1, true);
                }
                else
                if (Parameters.BarsType != BarsType.Line)
                {
                    // In every mode one level is subtracted at the bottom so the lowest price
                    // level is included in the box.
                    StartY = Coordinates.GetRowYClamped(level_min - 1, true, false);
                    EndY = Coordinates.GetRowYClamped(level_max, true, false);

                    Y3 = Coordinates.GetRowYClamped(bodyHigh, true, false);
                    Y2 = Coordinates.GetRowYClamped(bodyLow - 1, true, false);
                }
                else
                {//line
                    StartY = Coordinates.GetRowY(level_min - 1, true);
                    EndY = Coordinates.GetRowY(level_max, true);

                    Y3 = Coordinates.GetRowY(bodyHigh, true);
                    Y2 = Coordinates.GetRowY(bodyLow - 1, true);
                }

                // The visible vertical range is 0..ClusterH; values below that bottom are clipped.
                int ClusterH = ОбластьОтрисовкиКластеров.Height;

                int zero = 0;

                int from = Math.Min(StartX, EndX);
                int to = Math.Max(StartX, EndX);

                // When the left edge is off-screen but the right edge is visible, the box is
                // pinned from -1 to its right edge; when both are off-screen, nothing is drawn.
                if (from < 0)
                {
                    if (to < 0) return;
                    else
                    {
                        StartX = -1;
                        EndX = to;
                    }
                }
                // Returns early when the box lies entirely right of barend, below the area, or
                // above it.
                if (StartX > barend && EndX > barend) return;
                if (StartY > ClusterH && EndY > ClusterH) return;
                if (StartY < zero && EndY < zero) return;

                // Each horizontal edge is drawn only if it was inside the area before the clamping
                // below, so a clipped box shows no false edge at the bottom of the area.
                bool drawbottomline = (StartY <= ClusterH);
                bool drawtopline = (EndY <= ClusterH);

                StartY = Math.Min(StartY, ClusterH);
                EndY = Math.Min(EndY, ClusterH);

                Y2 = Math.Min(Y2, ClusterH);
                Y3 = Math.Min(Y3, ClusterH);

                // After clamping, a box of zero height has nothing to fill or outline.
                if (StartY == EndY) return;


                // A handle is drawn only when its corner is left of barend and vertically inside
                // the area; otherwise it is emptied, so an old position does not stay
                // hit-testable.
                if (Selected)
                {

                    if (StartX < barend && StartY >= zero && StartY <= ClusterH)
                    {
                        Rect1 = new Rectangle(new Point(StartX - 4, StartY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect1);
                    }
                    else
                    {
                        Rect1 = new Rectangle();
                    }
                    if (EndX < barend && EndY >= zero && EndY <= ClusterH)
                    {
                        Rect2 = new Rectangle(new Point(EndX - 4, EndY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect2);
                    }
                    else
                    {
                        Rect2 = new Rectangle();
                    }
                    if (StartX < barend && EndY >= zero && EndY <= ClusterH)
                    {
                        Rect3 = new Rectangle(new Point(StartX - 4, EndY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect3);
                    }
                    else
                    {
                        Rect3 = new Rectangle();
                    }
                    if (EndX < barend && StartY >= zero && StartY <= ClusterH)
                    {
                        Rect4 = new Rectangle(new Point(EndX - 4, StartY - 4), Sizerect);
                        g.FillRectangle(new SolidBrush(_color), Rect4);
                    }
                    else
                    {
                        Rect4 = new Rectangle();
                    }
                }
                // myrectY holds the left x and myrectX1 the right x clamped to barend. Example:
                // StartX 50, EndX 300 and barend 250 give left 50, right 250 and width 200.
                int myrectY = Math.Min(Math.Min(StartX, EndX), barend);
                int myrectX1 = Math.Min(myrectY + Math.Abs(EndX - StartX), barend);
                int myrectW = myrectY - myrectX1;

                Rectangle rect = new Rectangle(myrectY, Math.Min(StartY, EndY), Math.Abs(myrectW), Math.Abs(EndY - StartY));

                // Grid lines: one horizontal line per price level from level_min-1 to level_max,
                // skipping levels below the area. Vertical lines go at the column centers from the
                // lower to the higher position + 1, stopping at the first one past barend.
                if (ShowGrid && Parameters.BarsType == BarsType.Clusters)
                {
                    Pen GridPen = new Pen(GridColor);

                    for (int i = level_min - 1; i <= level_max; i++)
                    {
                        int Y4 = Coordinates.GetRowY(i);

                        if (Y4 <= ClusterH)
                            g.DrawLine(GridPen, myrectY, Y4, myrectY + rect.Width, Y4);
                    }

                    for (int x = Math.Min(FirstPos, SecondPos); x <= Math.Max(FirstPos, SecondPos) + 1; x++)
                    {
                        int X4 = Coordinates.GetColumnCenter(x, false);

                        if (X4 > barend)
                            break;

                        g.DrawLine(GridPen, X4, StartY, X4, EndY);

                    }
                }
                // The fill is painted before the outline, so the outline is drawn on top of it.
                g.FillRectangle(new SolidBrush(_areaColor), rect);

                Pen p = new Pen((lastClose < firstOpen && UseColorDirection ? Colordown : _color), _width);
                p.DashStyle = Style;

                if (DrawAsCandle)
                {
                    // The body sides are inset by half the pen width, at least 1: width 5 gives 2
                    // by integer division.
                    int step = Math.Max(Convert.ToInt32(_width / 2), 1);

                    int x1 = rect.X + step;
                    int x2 = rect.X + rect.Width - step;
                    int x3 = rect.X + rect.Width / 2;

                    // The candle is drawn from top to bottom: the wick from EndY (the high price)
                    // to the body top Y3, the body edges and sides, then the lower wick from Y2
                    // down to StartY. Edges below the area are skipped.
                    if (Y3 <= ClusterH)
                    {
                        if (Y3 != EndY)
                            g.DrawLine(p, x3, EndY, x3, Y3);

                        g.DrawLine(p, x1, Y3, x2, Y3);
                    }

                    if (Y3 != Y2)
                    {
                        g.DrawLine(p, x2, Y3, x2, Y2);
                        g.DrawLine(p, x1, Y3, x1, Y2);
                    }

                    if (Y2 <= ClusterH)
                    {
                        g.DrawLine(p, x1, Y2, x2, Y2);


                        if (Y2 != StartY)
                            g.DrawLine(p, x3, Y2, x3, StartY);
                    }
                }
                else
                {
                    // Plain box: the vertical sides are always drawn, and the horizontal edges
                    // only as decided by the clipping flags.
                    if (drawtopline)
                    {
                        g.DrawLine(p, rect.X, rect.Y, rect.X + rect.Width, rect.Y);
                    }

                    g.DrawLine(p, rect.X, rect.Y, rect.X, rect.Y + rect.Height);
                    g.DrawLine(p, rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);

                    if (drawbottomline)
                    {
                        g.DrawLine(p, rect.X, rect.Y + rect.Height, rect.X + rect.Width, rect.Y + rect.Height);
                    }
                }
            }
            catch { }
        }

        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // Stores the scale so that Recalculate can rescale the prices if the scale changes
            // later.
            _lastScale = Parameters.ChartScale;

            if (e.Button == MouseButtons.Left)
            {
                // Placement: applies the static defaults, then puts both anchors at the cursor,
                // taking the bar from Parameters.bottomMargin and the price from
                // Parameters.topMargin as the other handlers do. SecondPrice is set by the next
                // mouse move.
                if (IsUnderCursor)
                {
                    IsUnderCursor = false;

                    Color = DefaultLineColor;
                    Style = DefaultStyle;
                    Width = DefaultWidth;
                    // _rate is set before AreaColor so that the AreaColor setter applies the
                    // default opacity.
                    _rate = Rate;
                    AreaColor = _textDefaultColor;
                    FirstPos = SecondPos = Parameters.bottomMargin;
                    _firstTime = _secondTime = GetTimeByPos(FirstPos);
                    FirstPrice = Parameters.topMargin;
                    _autoSetSecondPos = true;
                    Size = Math.Abs((FirstPrice - SecondPrice) * (FirstPos - SecondPos));
                    return true;
                }
                // A later left click ends cursor following. Size is |price difference × bar
                // difference|; for example, prices 100 and 110 over bars 5 and 9 give 40.
                this.Size = Math.Abs((FirstPrice - SecondPrice) * (FirstPos - SecondPos));
                _autoSetSecondPos = false;
            }
            else

            if (e.Button == MouseButtons.Right && Selected && IsMouseOver(e))
            {
                // Right click on a selected box under the cursor opens the modal property window
                // for this object.
                ChartWindows.DrawingObjectWindow rp = new ChartWindows.DrawingObjectWindow(OwnerWindow, this);
                rp.ShowDialog();
                return true;
            }

            return false;
        }

        public override void Recalculate(ChartCore box)
        {
            ChartCore = box;

            // Only objects without an owner are rescaled, by the ratio of old to new scale: a
            // scale change from 2 to 4 gives t = 0.5, so price 200 becomes 100.
            if (Owner == null)
            {
                if (_lastScale != Parameters.ChartScale)
                {
                    double t = (double)_lastScale / (double)Parameters.ChartScale;
                    _lastScale = Parameters.ChartScale;
                    FirstPrice *= t;
                    SecondPrice *= t;
                    _lastScale = Parameters.ChartScale;
                }
            }

            // Positions are always taken again from the stored times, so the box stays attached to
            // the same bars when the bar data changes.
            FirstPos = GetPosByTime(_firstTime);
            SecondPos = GetPosByTime(_secondTime);

            Size = Math.Abs((FirstPrice - SecondPrice) * (FirstPos - SecondPos));
        }

        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            // While following the cursor after placement, the second corner tracks the bar and
            // price under the mouse.
            if (_autoSetSecondPos)
            {
                SecondPos = Parameters.bottomMargin;
                _secondTime = GetTimeByPos(SecondPos);
                SecondPrice = Parameters.topMargin;
                return true;
            }
            if (_pressedElement != Selection.NONE)
            {
                // Ctrl-drag copies the box: the original is deselected and released, the clone
                // handles this move, and the drawing list is backed up before the clone is added.
                if (CTRLPressed)
                {
                    CTRLPressed = false;
                    DrawingObject cloned = Clone();
                    Selected = false;
                    _pressedElement = Selection.NONE;
                    cloned.ProcessMouseMove(e);
                    Data.BackupDrawingObjects();
                    Data.DrawingObjects.Add(cloned);
                    return true;
                }

                // Each handle moves the pos/price pair that Draw used to place it: FirstRect both
                // first values, SecondRect both second, ThirdRect FirstPos with SecondPrice, and
                // FourthRect SecondPos with FirstPrice.
                if (_pressedElement == Selection.FirstRect)
                {
                    FirstPos = Parameters.bottomMargin;
                    _firstTime = GetTimeByPos(FirstPos);
                    FirstPrice = Parameters.topMargin;
                    return true; 
                }
                else
                if (_pressedElement == Selection.SecondRect)
                {
                    SecondPos = Parameters.bottomMargin;
                    _secondTime = GetTimeByPos(SecondPos);
                    SecondPrice = Parameters.topMargin;
                    return true;
                }
                else
                if (_pressedElement == Selection.ThirdRect)
                {
                    FirstPos = Parameters.bottomMargin;
                    _firstTime = GetTimeByPos(FirstPos);
                    SecondPrice = Parameters.topMargin;
                    return true;
                }
                else
                if (_pressedElement == Selection.FourthRect)
                {
                    SecondPos = Parameters.bottomMargin;
                    _secondTime = GetTimeByPos(SecondPos);
                    FirstPrice = Parameters.topMargin;
                    return true;
                }
                else
                if (_pressedElement == Selection.Line)
                {
                    // Dragging the interior moves both anchors by the change since the last event:
                    // a press at bar 10 and a cursor now at bar 12 give delta_X -2, so both
                    // positions grow by 2. The reference is then updated, so deltas are not added
                    // twice.
                    double rr = Parameters.topMargin;

                    double delta_Y = _pressedPrice - rr;

                    int delta_X = _pressedBar - Parameters.bottomMargin;

                    FirstPos -= delta_X;
                    SecondPos -= delta_X;
                    FirstPrice -= delta_Y;
                    SecondPrice -= delta_Y;
                    _secondTime = GetTimeByPos(SecondPos);
                    _firstTime = GetTimeByPos(FirstPos);
                    _pressedPrice = rr;
                    _pressedBar = Parameters.bottomMargin;
                    return true;

                }
            }
            return base.ProcessMouseMove(e);
        }

        public override bool IsMouseOver(MouseEventArgs e)
        {
            // Any part counts, the interior as well as the four handles.
            return GetMouseOverObject(e) != Selection.NONE;
        }

        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            // During placement the down position is not recorded, so the click that ends placement
            // cannot toggle selection.
            if (!_autoSetSecondPos)
                pressedPosition = e;

            if (IsMouseOver(e) && Selected)
            {
                if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
                    CTRLPressed = true;
                // The pressed part, price and bar are recorded only on a selected box, so an
                // unselected box cannot be dragged.
                _pressedElement = GetMouseOverObject(e);
                _pressedPrice = Parameters.topMargin;
                _pressedBar = Parameters.bottomMargin;

            }
            return base.ProcessMouseDown(e);
        }

        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            // Puts the prices in order, FirstPrice lowest and SecondPrice highest, so Rect1 again
            // marks the first price; this is skipped during placement so SecondPrice keeps
            // following the cursor.
            if (!_autoSetSecondPos)
            {
                double Max = Math.Max(FirstPrice, SecondPrice);
                double Min = Math.Min(FirstPrice, SecondPrice);
                FirstPrice = Min;
                SecondPrice = Max;
            }
            // Reports the event as handled if a part was pressed, even when no drag took place.
            bool r = _pressedElement != Selection.NONE;
            _pressedElement = Selection.NONE;
            // A left release at exactly the down pixel over the box counts as a click and toggles
            // selection.
            if (e.Button == MouseButtons.Left &&
                pressedPosition != null &&
                pressedPosition.X == e.X &&
                pressedPosition.Y == e.Y &&
                IsMouseOver(e))
            {
                Selected = !Selected;
                return true;
            }
            return r;
        }

        public override Cursor GetCursor(MouseEventArgs e)
        {
            // The hand cursor shows while placing the box or while its second corner follows the
            // mouse.
            if (IsUnderCursor || _autoSetSecondPos)
                return Cursors.Hand;

            if (Selected)
            {
                Selection selection = GetMouseOverObject(e);

                if (selection == Selection.Line)
                {
                    return Cursors.SizeAll;
                }
                else
                    if (selection == Selection.FirstRect ||
                        selection == Selection.SecondRect ||
                        selection == Selection.ThirdRect ||
                        selection == Selection.FourthRect)
                    return Cursors.SizeNESW;
            }
            return base.GetCursor(e);
        }

        /// <summary>
        /// NONE is 2, not 0, so default(Selection) is FirstRect; this is why _pressedElement is
        /// initialized to NONE explicitly.
        /// </summary>
        public enum Selection
        {
            FirstRect = 0,
            SecondRect = 1,
            NONE = 2,
            Line = 3,
            ThirdRect = 4,
            FourthRect = 5
        }

        Selection GetMouseOverObject(MouseEventArgs e)
        {
            Point G = ПравыйНижнийУгол;
            int barend = G.X;
            int top = 0;
            int bottom = ОбластьОтрисовкиКластеров.Height;

            // Points right of barend or outside the vertical range of the area never hit.
            if (e.X > barend || (e.Y < top || e.Y > bottom)) return Selection.NONE;

            // Handles are tested before the interior, so a point on a corner inside the box
            // selects the handle. Bounds are inclusive, so an 8-pixel handle accepts 9 pixels in
            // each direction.
            if ((e.Y >= Rect1.Y && e.Y <= Rect1.Y + Rect1.Height) &&
                (e.X >= Rect1.X && e.X <= Rect1.X + Rect1.Width)
                )
                return Selection.FirstRect;
            else
            if ((e.Y >= Rect2.Y && e.Y <= Rect2.Y + Rect2.Height) &&
                (e.X >= Rect2.X && e.X <= Rect2.X + Rect2.Width)
                )
                return Selection.SecondRect;

            else
            if ((e.Y >= Rect3.Y && e.Y <= Rect3.Y + Rect3.Height) &&
                (e.X >= Rect3.X && e.X <= Rect3.X + Rect3.Width)
                )
                return Selection.ThirdRect;
            else
            if ((e.Y >= Rect4.Y && e.Y <= Rect4.Y + Rect4.Height) &&
                (e.X >= Rect4.X && e.X <= Rect4.X + Rect4.Width)
                )
                return Selection.FourthRect;
            else

            if (
                e.Y >= Math.Min(StartY, EndY) && e.Y <= Math.Max(StartY, EndY) &&
                e.X >= Math.Min(StartX, EndX) && e.X <= Math.Max(StartX, EndX)
                )
                return Selection.Line;

            return Selection.NONE;
        }

        public override void Reset()
        {
            // A fresh instance supplies the initial property values; since SetDefaults is true,
            // applying them also resets the static defaults.
            RectangleObj settings = new RectangleObj(ChartCore);

            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            try
            {
                // The settings folder and entry name come from the resource string table; the same
                // pair is used by LoadDefault.
                string folder = ResourceStrings.LookupString(-1879452615);
                string name = ResourceStrings.LookupString(-1879453476);
#pragma warning disable 618
                // The whole object is serialized; any failure is only logged at debug level and
                // the previous saved settings stay.
                string file = JSONHelper.Serialize(this);
#pragma warning restore 618
                SettingsStorage.Save(folder, name, file);
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }

        public override void LoadDefault()
        {
            try
            {
                string folder = ResourceStrings.LookupString(-1879452615);
                string name = ResourceStrings.LookupString(-1879453476);

                string data = SettingsStorage.Load(folder, name);

#pragma warning disable 618
                // A load or parse failure is logged and leaves the current settings unchanged.
                RectangleObj settings = JSONHelper.Deserialize<RectangleObj>(data);
#pragma warning restore 618

                ApplySettings(settings);
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }

        void ApplySettings(RectangleObj settings)
        {
            AreaColor = settings.AreaColor;
            Color = settings.Color;
            Width = settings.Width;
            Style = settings.Style;
            // AreaOpacility is applied after AreaColor, so the area alpha finally comes from the
            // loaded rate, not from the current one.
            AreaOpacility = settings.AreaOpacility;

            ApplyDefault(settings);
        }

        public override string ToString()
        {
            // The display name comes from the resource string table.
            return ResourceStrings.LookupString(-1879452653);
        }
    }
}
