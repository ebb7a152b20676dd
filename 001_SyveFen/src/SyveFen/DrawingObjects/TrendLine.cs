/*
 * Draws a trend line on the chart between two anchor points and lets the user place, select, drag,
 * clone and restyle it with the mouse; each anchor is held as a bar position, a time and a price.
 * Placing starts with a left click while IsUnderCursor is set, which puts both anchors at the
 * clicked bar and price; mouse moves then drag the second anchor until the next left click clears
 * _autoSetSecondPos. Draw turns the anchors into pixels, can extend the line as a ray and clips it
 * to the plot band. Draw stores the clipped ends, slope and intercept in fields that
 * GetMouseOverObject reads, so hit tests follow the last drawn frame. Recalculate rebuilds bar
 * positions from the stored times when the chart changes. Style setters also write the shared
 * static defaults, which a newly placed line takes, and SaveAsDefault and LoadDefault keep style
 * in JSON settings storage.
 */
#region Usings
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SyveFen.Chartingg;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using OBVENO.Common.Localization;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using ChartWindows;
using Color = System.Drawing.Color;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using Pen = System.Drawing.Pen;
#endregion

namespace SyveFen.DrawingObjects
{
    [KnownType(typeof(DrawingObject))]
    [DataContract]
    public class TrendLine : DrawingObject
    {
        /// <summary>
        /// Style defaults shared by every trend line; each style setter below overwrites its
        /// matching default, so the style set most recently is the one ProcessMouseClick gives a
        /// newly placed line.
        /// </summary>
        [DataMember]
        public static int DefaultWidth = 1;

        [DataMember]
        public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Colors.DodgerBlue;

        [DataMember]
        public static DashStyle DefaultStyle = DashStyle.Solid;

        [DataMember]
        public static bool DefaultIsRay = false;

        [DataMember]
        public static bool DefaultEndAsArrow = false;

        [DataMember]
        public static bool DefaultStartAsArrow = false;

        private bool _endLineAsArrow;
        private bool _startLineAsArrow;
        private bool _ray;
        /// <summary>
        /// Kept as a System.Drawing color for GDI+ drawing; the Color property converts to and from
        /// the WPF color type with To().
        /// </summary>
        private Color _color = System.Drawing.Color.DodgerBlue;
        private int _width = 1;
        private DashStyle _style;

        public TrendLine(ChartCore chartbox)
			: base(chartbox)
        {
        }

        #region Properties
        /// <summary>
        /// Anchor prices. With no Owner panel they are rounded by Convert.ToInt32 into rows for
        /// Coordinates.GetRowYClamped and rescaled by Recalculate when the chart scale changes;
        /// with an Owner they are values of that panel.
        /// </summary>
        [DataMember]
        public double FirstPrice;
        [DataMember]
        public double SecondPrice;
        /// <summary>
        /// Anchor times, refreshed from the bar position whenever an anchor moves; Recalculate maps
        /// them back to FirstPos and SecondPos.
        /// </summary>
        [DataMember]
        public DateTime _firstTime;
        [DataMember]
        public DateTime _secondTime;
        /// <summary>
        /// True from the placing click until the next left click, while every mouse move drags the
        /// second anchor.
        /// </summary>
        [DataMember]
        public bool _autoSetSecondPos = false;
        /// <summary>
        /// Size of the square handles; Draw offsets each by 4 px so it is centred on its point.
        /// </summary>
        static Size _sizerect = new Size(8, 8);
        #endregion

        #region DataMembers
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "AsRay")]
        public bool Ray
        {
            get
            {
                return this._ray;
            }

            set
            {
                this._ray = value;
                // Writing the shared default here means the next line placed starts as a ray too.
                DefaultIsRay = this._ray;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color
        {
            get
            {
                return this._color.To();
            }

            set
            {
                this._color = value.To();
                DefaultLineColor = value;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width
        {
            get
            {
                return this._width;
            }

            set
            {
                // Widths below 1 become 1, e.g. 0 or -3 gives 1, and that clamped value is what
                // the default receives.
                this._width = Math.Max(value, 1);
                DefaultWidth = this._width;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style
        {
            get
            {
                return this._style;
            }

            set
            {
                // Custom is replaced by Solid because the pen in Draw is never given a dash
                // pattern.
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;
                this._style = value;
                DefaultStyle = this._style;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "EndLineAsArrow")]
        public bool EndLineAsArrow
        {
            get
            {
                return this._endLineAsArrow;
            }

            set
            {
                this._endLineAsArrow = value;
                DefaultEndAsArrow = this._endLineAsArrow;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "StartLineAsArrow")]
        public bool StartLineAsArrow
        {
            get
            {
                return this._startLineAsArrow;
            }

            set
            {
                this._startLineAsArrow = value;
                DefaultStartAsArrow = this._startLineAsArrow;
            }
        }

        private int _barsDiff = 0;

        /// <summary>
        /// Bar distance between the anchors, never negative since UpdateDiff is its only writer in
        /// this class; Recalculate uses it when the earlier anchor lies before the first loaded
        /// candle.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public int BarsDiff
        {
            get
            {
                return this._barsDiff;
            }
            set
            {
                this._barsDiff = value;
            }
        }

        #endregion

        /// <summary>
        /// Skips drawing while the line waits to be placed. Otherwise converts the anchors to
        /// pixels, draws handles when selected, derives y = k*x + b, extends a ray, drops a line
        /// wholly beyond one edge, clips the rest and draws it with the chosen caps.
        /// </summary>
        public override void Draw(Graphics g)
        {
            if (IsUnderCursor)
                return;

            // Right edge of the plot; nothing to the right of it is drawn or hit.
            var _right = ПравыйНижнийУгол.X;

            _x = Coordinates.GetColumnCenter(FirstPos, false);
            _x1 = Coordinates.GetColumnCenter(SecondPos, false);
            int min = 0;
            int max = 0;

            // Without a panel the vertical band runs from 0 to the height of
            // ОбластьОтрисовкиКластеров; with one it is the panel rectangle, from its top to top
            // plus height.
            if (Owner == null)
            {
                _y = Coordinates.GetRowYClamped(Convert.ToInt32(FirstPrice), false, false);
                _y1 = Coordinates.GetRowYClamped(Convert.ToInt32(SecondPrice), false, false);
                max = this.ОбластьОтрисовкиКластеров.Height;
            }
            else
            {
                var panel = (IPanel)Owner;

                _y = panel.GetYByValue(FirstPrice);
                _y1 = panel.GetYByValue(SecondPrice);
                min = panel.Rectangle.Y;
                max = panel.Rectangle.Y + panel.Rectangle.Height;
            }
            if (this.Selected)
            {
                // A handle is drawn only when its point is left of the right edge and inside the
                // band; otherwise its rectangle is emptied so an earlier frame's handle is not
                // kept for hit testing.
                if (_x < _right && _y >= min && _y <= max)
                {
                    _rect1 = new Rectangle(new Point(_x - 4, _y - 4), _sizerect);
                    g.FillRectangle(new SolidBrush(this._color), _rect1);
                }
                else
                {
                    _rect1 = new Rectangle();
                }
                if (_x1 < _right && _y1 >= min && _y1 <= max)
                {
                    _rect2 = new Rectangle(new Point(_x1 - 4, _y1 - 4), _sizerect);
                    g.FillRectangle(new SolidBrush(this._color), _rect2);
                }
                else
                {
                    _rect2 = new Rectangle();
                }
                // The midpoint handle is only painted, its rectangle is not stored, so a click
                // there is tested as a hit on the line itself.
                if ((_x + _x1) / 2 < _right && (_y + _y1) / 2 >= min && (_y + _y1) / 2 <= max)
                {
                    var _rectmiddle = new Rectangle(new Point((_x + _x1) / 2 - 4, (_y + _y1) / 2 - 4), _sizerect);
                    g.FillRectangle(new SolidBrush(this._color), _rectmiddle);
                }
            }
            // Slope and intercept in pixels. For ends (100, 200) and (150, 150), k = -50 / 50 = -1
            // and b = 200 - (-1 * 100) = 300. Ends sharing an x store a slope of 0.
            _k = (_x1 - _x) != 0 ? (_y1 - _y) / ((double)(_x1 - _x)) : 0;
            _b = _y - _k * _x;
            // A ray runs from the first point through the second: to the right edge when the
            // second bar is later, to x = 0 when earlier, and when both share a bar, straight to
            // max if the first price is higher or to 0 if lower. With k = -1, b = 300 and a right
            // edge of 400, the end becomes (400, -100), which the clipping below pulls back into
            // the band.
            if (Ray)
            {
                if (SecondPos > FirstPos)
                {
                    _x1 = _right;
                    _y1 = Convert.ToInt32(_k * _x1 + _b);
                }
                else if (SecondPos < FirstPos)
                {
                    _x1 = 0;
                    _y1 = Convert.ToInt32(_k * _x1 + _b);
                }
                else if (FirstPrice > SecondPrice)
                {
                    _y1 = max;
                    _x1 = _x;
                }
                else if (FirstPrice < SecondPrice)
                {
                    _y1 = 0;
                    _x1 = _x;
                }
            }
            // A line lying wholly beyond the right edge, wholly below the band or wholly above it
            // is not drawn.
            if (_x > _right && _x1 > _right)
                return;
            if (_y > max && _y1 > max)
                return;
            if (_y < min && _y1 < min)
                return;
            // An end past the right edge slides back along the line onto it, e.g. x 450 with k =
            // -1, b = 300 becomes (400, -100).
            if (_x > _right)
            {
                _x = _right;
                _y = Convert.ToInt32(_k * _x + _b);
            }
            if (_x1 > _right)
            {
                _x1 = _right;
                _y1 = Convert.ToInt32(_k * _x1 + _b);
            }
            // Clamping to the top or bottom solves x from the line equation. A slope of 0 would
            // divide by zero here; it can only be a vertical line whose ends leave the band, and
            // that keeps its x.
            if (_y < min)
            {
                _y = min;
                if (_k != 0)
                    _x = Convert.ToInt32((_y - _b) / _k);
            }
            if (_y1 < min)
            {
                _y1 = min;
                if (_k != 0)
                    _x1 = Convert.ToInt32((_y1 - _b) / _k);
            }
            if (_y > max)
            {
                _y = max;
                if (_k != 0)
                    _x = Convert.ToInt32((_y - _b) / _k);
            }
            if (_y1 > max)
            {
                _y1 = max;
                if (_k != 0)
                    _x1 = Convert.ToInt32((_y1 - _b) / _k);
            }
            // AdjustableArrowCap sizes are multiples of the pen width, so thin pens get 5x5 heads
            // and pens of width 3 or more get 3x3 to keep heads from growing too large.
            var pen = new Pen(_color, _width) { DashStyle = Style };
            if (StartLineAsArrow)
            {
                if (Width < 3)
                    pen.CustomStartCap = new AdjustableArrowCap(5, 5);
                else
                    pen.CustomStartCap = new AdjustableArrowCap(3, 3);
            }
            if (EndLineAsArrow)
            {
                if (Width < 3)
                    pen.CustomEndCap = new AdjustableArrowCap(5, 5);
                else
                    pen.CustomEndCap = new AdjustableArrowCap(3, 3);
            }
            g.DrawLine(pen, _x, _y, _x1, _y1);
        }

        /// <summary>
        /// A left click while IsUnderCursor places the line: style from the shared defaults, both
        /// anchors at the bar in Parameters.bottomMargin and at the price under the mouse in the
        /// panel at e.Y, then second-anchor dragging starts. Any other left click ends that
        /// dragging. A right click over a selected line opens its settings dialog modally.
        /// </summary>
        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // Recording the scale on every click means Recalculate rescales prices only for scale
            // changes made after the last click.
            this._lastScale = Parameters.ChartScale;
            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    var panel = Data.FindPanelAt(e.Y, Parameters.barsType);
                    IsUnderCursor = false;
                    Color = DefaultLineColor;
                    Style = DefaultStyle;
					Width = DefaultWidth;
					Ray = DefaultIsRay;
					StartLineAsArrow = DefaultStartAsArrow; EndLineAsArrow = DefaultEndAsArrow;
					FirstPos = SecondPos = Parameters.bottomMargin;
					_firstTime = _secondTime = this.GetTimeByPos(FirstPos);
					Owner = panel;
                    // Without a panel the price is taken from Parameters.topMargin instead of the
                    // mouse y.
                    FirstPrice = SecondPrice = panel == null ? Parameters.topMargin : panel.GetValueByY(e.Y);
                    this.UpdateDiff();
                    _autoSetSecondPos = true;
                    return true;
                }
                this._autoSetSecondPos = false;
            }
            else if (e.Button == MouseButtons.Right && this.Selected && IsMouseOver(e))
            {
                var window = new DrawingObjectWindow(this.OwnerWindow, this);
                window.ShowDialog();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Absolute distance, e.g. positions 40 and 25 give 15 in either order.
        /// </summary>
        private void UpdateDiff()
        {
            this.BarsDiff = Math.Max(this.FirstPos, this.SecondPos) - Math.Min(this.FirstPos, this.SecondPos);
        }

        /// <summary>
        /// While placing, the second anchor follows the mouse. With an element pressed and Ctrl
        /// held, the line is cloned: the clone gets this move and is added to Data.DrawingObjects
        /// after BackupDrawingObjects, while this line is deselected and released. Otherwise the
        /// pressed handle or the whole line is dragged.
        /// </summary>
        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            if (_autoSetSecondPos)
            {
                SecondPos = Parameters.bottomMargin;
                _secondTime = this.GetTimeByPos(SecondPos);
                SecondPrice = Owner == null ? Parameters.topMargin : ((IPanel)Owner).GetValueByY(e.Y);
                this.UpdateDiff();
            }
            if (_pressedElement != Selection.NONE)
            {
                if (this.CTRLPressed)
                {
                    this.CTRLPressed = false;
                    var clone = this.Clone();
                    this.Selected = false;
                    this._pressedElement = Selection.NONE;
                    clone.ProcessMouseMove(e);
                    Data.BackupDrawingObjects();
                    Data.DrawingObjects.Add(clone);
                    return true;
                }
                if (_pressedElement == Selection.FirstRect)
                {
                    FirstPos = Parameters.bottomMargin;
                    _firstTime = this.GetTimeByPos(FirstPos);
                    FirstPrice = Owner == null ? Parameters.topMargin : ((IPanel)Owner).GetValueByY(e.Y);
                    this.UpdateDiff();
                    return true;
                }
                if (_pressedElement == Selection.SecondRect)
                {
                    SecondPos = Parameters.bottomMargin;
                    _secondTime = this.GetTimeByPos(SecondPos);
                    SecondPrice = Owner == null ? Parameters.topMargin : ((IPanel)Owner).GetValueByY(e.Y);
                    this.UpdateDiff();
                    return true;
                }
                // Both anchors shift by the bar and price change since the previous move, then the
                // current bar and price become the new reference so each move applies only its own
                // step. E.g. pressed bar 50 and now 53 gives bar = -3, so both positions grow by
                // 3.
                if (_pressedElement == Selection.Line)
                {
                    var pri = Owner == null ? Parameters.topMargin : ((IPanel)Owner).GetValueByY(e.Y);
                    var dp = this._pressedPrice - pri;
                    var bar = this._pressedBar - Parameters.bottomMargin;
                    this.FirstPos -= bar;
                    this.SecondPos -= bar;
                    this.FirstPrice -= dp;
                    this.SecondPrice -= dp;
                    this._firstTime = this.GetTimeByPos(FirstPos);
                    this._secondTime = this.GetTimeByPos(SecondPos);
                    this._pressedPrice = pri;
                    this._pressedBar = Parameters.bottomMargin;
                    this.UpdateDiff();
                    return true;
                }
            }
            // During placing the move counts as handled even when nothing is pressed.
            if (_autoSetSecondPos)
                return true;
            return base.ProcessMouseMove(e);
        }

        public override bool IsMouseOver(MouseEventArgs e)
        {
            return this.GetMouseOverObject(e) != Selection.NONE;
        }

        /// <summary>
        /// Keeps the press location so ProcessMouseUp can tell a click from a drag; during placing
        /// it is left unchanged. On a selected line under the mouse it records the pressed element
        /// and the price and bar at the press, the reference for line drags, and notes a held Ctrl
        /// for cloning.
        /// </summary>
        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            if (!_autoSetSecondPos)
                this.pressedPosition = e;
            if (this.IsMouseOver(e) && this.Selected)
            {
                if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
                {
                    CTRLPressed = true;
                }
                _pressedElement = this.GetMouseOverObject(e);
                _pressedPrice = Owner == null ? Parameters.topMargin : ((IPanel)Owner).GetValueByY(e.Y);
                _pressedBar = Parameters.bottomMargin;
            }
            return base.ProcessMouseDown(e);
        }

        /// <summary>
        /// Releases any pressed element. A left release at exactly the press point over the line
        /// toggles selection; otherwise the result says whether an element had been pressed, so a
        /// finished drag is reported as handled.
        /// </summary>
        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            var b = this._pressedElement != Selection.NONE;
            this._pressedElement = Selection.NONE;
            if (e.Button == MouseButtons.Left)
            {
                if (this.pressedPosition != null && pressedPosition.X == e.X && pressedPosition.Y == e.Y && this.IsMouseOver(e))
                {
                    this.Selected = !this.Selected;
                    return true;
                }
            }
            return b;
        }

        /// <summary>
        /// Hand while placing; on a selected line, a move cursor over the line and a diagonal
        /// resize cursor over either handle.
        /// </summary>
        public override Cursor GetCursor(MouseEventArgs e)
        {
            if (this.IsUnderCursor || this._autoSetSecondPos)
                return Cursors.Hand;
            if (Selected)
            {
                var m = this.GetMouseOverObject(e);
                if (m == Selection.Line)
                    return Cursors.SizeAll;
                if (m == Selection.FirstRect || m == Selection.SecondRect)
                    return Cursors.SizeNESW;
            }
            return base.GetCursor(e);
        }

        /// <summary>
        /// Rebinds to the chart box and rebuilds bar positions from the anchor times; t1 ends as
        /// the later time and t2 as the earlier. Candles[0] is read, so at least one loaded candle
        /// is expected.
        /// </summary>
        public override void Recalculate(ChartCore box)
        {
            this.ChartCore = box;
            var candle = box.Data.Candles[0].BeginTime;
            var t1 = DateTime.Now;
            var t2 = DateTime.Now;
            if (_firstTime > _secondTime)
            {
                t1 = _firstTime;
                t2 = _secondTime;
            }
            else
            {
                t1 = _secondTime;
                t2 = _firstTime;
            }
            // If the line starts before the first loaded candle and ends after it, the earlier
            // time cannot be mapped to a bar. The later point is placed from its time, and the
            // other is set BarsDiff bars before it. Each point keeps its own price.
            if (t2 < candle && t1 > candle && this.BarsDiff != 0)
            {
                // E.g. the later time maps to bar 120 and BarsDiff is 30: the later anchor gets
                // 120 and the earlier gets 90.
                var laterPos = this.GetPosByTime(t1);
                this.FirstPos = _firstTime > _secondTime ? laterPos : laterPos - this.BarsDiff;
                this.SecondPos = _firstTime > _secondTime ? laterPos - this.BarsDiff : laterPos;
            }
            else
            {
                this.FirstPos = this.GetPosByTime(_firstTime);
                this.SecondPos = this.GetPosByTime(_secondTime);
            }
            // Without a panel, prices are multiplied by the old scale over the new one, e.g. going
            // from scale 2 to 4 turns a price of 100 into 50.
            if (this.Owner == null && this._lastScale != Parameters.ChartScale)
            {
                var k = this._lastScale / (double)Parameters.ChartScale;
                this._lastScale = Parameters.ChartScale;
                this.FirstPrice *= k;
                this.SecondPrice *= k;
                this._lastScale = Parameters.ChartScale;
            }
        }

        /// <summary>
        /// Hit test against the geometry from the last Draw. Points right of the plot or outside
        /// the band miss; handles are tested before the line, the first before the second, with
        /// inclusive edges, so where the handles overlap the first wins.
        /// </summary>
        Selection GetMouseOverObject(MouseEventArgs e)
        {
            var _right = ПравыйНижнийУгол.X;

            int min = 0;
            int max = 0;
            if (this.Owner == null)
            {
                max = this.ОбластьОтрисовкиКластеров.Height;
            }
            else
            {
                var panel = (IPanel)this.Owner;
                min = panel.Rectangle.Y;
                max = panel.Rectangle.Y + panel.Rectangle.Height;
            }
            if (e.X > _right || e.Y < min || e.Y > max)
                return Selection.NONE;
            if (e.Y >= this._rect1.Y && e.Y <= this._rect1.Y + this._rect1.Height && e.X >= this._rect1.X && e.X <= this._rect1.X + this._rect1.Width)
            {
                return Selection.FirstRect;
            }
            if (e.Y >= this._rect2.Y && e.Y <= this._rect2.Y + this._rect2.Height && e.X >= this._rect2.X && e.X <= this._rect2.X + this._rect2.Width)
            {
                return Selection.SecondRect;
            }
            // The line is hit within 4 px vertically of y = k*x + b, checked only inside the box of
            // the two ends grown by 4 px. A vertical line uses a 4 px horizontal band, since its
            // slope is stored as 0. The test uses the ends as last drawn, after clipping and ray
            // extension.
            if (e.Y >= Math.Min(this._y, this._y1) - 4 && e.Y <= Math.Max(this._y, this._y1) + 4 &&
                e.X >= Math.Min(this._x, this._x1) - 4 && e.X <= Math.Max(this._x, this._x1) + 4)
            {
                // E.g. k = -1, b = 300 and the mouse at (120, 183): the line is at y 180, 3 px
                // off, so it is a hit.
                var dy = this._k * e.X + this._b;
                if (this._x1 == _x && Math.Abs(this._x - e.X) <= 4)
                    return Selection.Line;
                if (Math.Abs(dy - e.Y) <= 4)
                    return Selection.Line;
            }
            return Selection.NONE;
        }

        private int _pressedBar;
        private double _pressedPrice = 0;
        /// <summary>
        /// Bar positions of the anchors, -1 until the line is placed; Recalculate rebuilds them
        /// from the anchor times.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;
        [DataMember]
        public int SecondPos = -1;
        [DataMember]
        public Selection _pressedElement = Selection.NONE;

        /// <summary>
        /// NONE is not the first member, so a Selection field that was never set holds FirstRect
        /// rather than NONE.
        /// </summary>
        public enum Selection
        {
            FirstRect, SecondRect, NONE, Line
        }

        /// <summary>
        /// Line geometry written by Draw and read by GetMouseOverObject: slope, intercept and the
        /// clipped, ray-extended pixel ends.
        /// </summary>
        private double _k;
        private double _b;
        private int _y;
        private int _y1;
        private int _x;
        private int _x1;
        /// <summary>
        /// Mouse state at the last press outside placing, compared by position in ProcessMouseUp.
        /// </summary>
        private MouseEventArgs pressedPosition;

        /// <summary>
        /// Hit rectangles of the two end handles from the last Draw; empty when a handle was not
        /// drawn.
        /// </summary>
        private Rectangle _rect1;
        private Rectangle _rect2;

        /// <summary>
        /// Takes style from a newly constructed line, so this line and the shared defaults go back
        /// to DodgerBlue, width 1, Solid, no ray and no arrows.
        /// </summary>
        public override void Reset()
        {
            var instance = new TrendLine(ChartCore);
            this.ApplySettings(instance);
        }

        /// <summary>
        /// Serialises the whole line to JSON under a fixed category and key; any failure is only
        /// logged at debug level, so nothing is saved and the caller sees no error.
        /// </summary>
        public override void SaveAsDefault()
        {
            try
            {
                const string categoryName = "DrawingObjects";
                const string propertyName = "com.advancetradingandsales.TrendLine.default";
                var json = JSONHelper.Serialize(this);
                SettingsStorage.Save(categoryName, propertyName, json);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Reads the JSON stored by SaveAsDefault and applies its style; if loading, parsing or
        /// applying throws, the message is logged and whatever was applied before the throw stays.
        /// </summary>
        public sealed override void LoadDefault()
        {
            string settingsJson = null;
            TrendLine settings = null;
            try
            {
                settingsJson = SettingsStorage.Load("DrawingObjects", "com.advancetradingandsales.TrendLine.default");
                settings = JSONHelper.Deserialize<TrendLine>(settingsJson);
                this.ApplySettings(settings);
            }
            catch (Exception ex) { LoggerHelper.LogDebug(this, ex.Message); }
        }

        /// <summary>
        /// Copies style only, not anchors, through the setters, so Custom dash and widths below 1
        /// are corrected and the shared defaults follow, then passes the same settings to
        /// ApplyDefault. A null settings throws here, which LoadDefault catches and logs.
        /// </summary>
        private void ApplySettings(TrendLine settings)
        {
            this.Color = settings.Color;
            this.Width = settings.Width;
            this.Style = settings.Style;
            this.Ray = settings.Ray;
            this.StartLineAsArrow = settings.StartLineAsArrow;
            this.EndLineAsArrow = settings.EndLineAsArrow;
            this.ApplyDefault(settings);
        }

        /// <summary>
        /// Display name, the same for every trend line whatever its anchors or style.
        /// </summary>
        public override string ToString()
        {
            return "Trend Line";
        }
    }
}
