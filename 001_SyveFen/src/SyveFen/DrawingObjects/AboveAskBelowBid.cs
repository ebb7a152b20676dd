/*
 * Draws a rectangle between two bar positions and two prices on a chart, then shows a six-column
 * table of big-trade statistics for the rectangle's time range. A left click while IsUnderCursor
 * anchors the first corner and sets _autoSetSecondPos, so mouse moves drag the second corner until
 * the next left click. Once placed and selected, the handles and interior can be dragged, and each
 * mouse up outside placement requests big trades between _firstTime and _secondTime. The
 * subscription callback rebuilds AllPrice, High and Low under _locker, and DrawData reads them
 * under the same lock after the box is painted. Bar positions are always rebuilt from the stored
 * times in Recalculate.
 */
using OBVENO.Indicators.Technical;
using OBVENO.DataFeedsCore;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using SyveFen.Chartingg.ChartControl;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using MoreLinq;
using TimeAndSales.Windows;
using Brushes = System.Drawing.Brushes;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using Screen = System.Windows.Forms.Screen;

namespace SyveFen.DrawingObjects
{
    /// <summary>
    /// A rectangle drawing object that also aggregates big trades per price level and paints them
    /// as a table beside the chart; the static fields hold style defaults shared by every instance.
    /// </summary>
    [DataContract]
    public class AboveAskBelowBid : DrawingObject
    {
        /// <summary>
        ///     Rect 1 coordinates
        /// </summary>
        internal Rectangle Rect1;

        /// <summary>
        ///     Rect 2 coordinates
        /// </summary>
        internal Rectangle Rect2;

        /// <summary>
        ///     Rect 3 coordinates
        /// </summary>
        internal Rectangle Rect3;

        /// <summary>
        ///     Rect 4 coordinates
        /// </summary>
        internal Rectangle Rect4;

        /// <summary>
        ///     Rectangle size
        /// </summary>
        [DataMember]
        public static Size Sizerect = new Size(8, 8);

        /// <summary>
        /// When true, Draw stretches the right edge so the drawn width is the bar span times 100 /
        /// PercentComplete.
        /// </summary>
        public bool UseAdditionalProportion;
        public bool ShowGrid;

        /// <summary>
        /// Percentage used only when UseAdditionalProportion is set; for example, a 120 px span
        /// with 60 here gives 120 * 100 / 60 = 200 px.
        /// </summary>
        public double PercentComplete = 100;

        /// <summary>
        /// Semi-transparent grey (alpha 50) for the price and bar grid drawn inside the box.
        /// </summary>
        public Color GridColor = System.Drawing.Color.FromArgb(50, 128, 128, 128);

        /// <summary>
        ///     Default Width
        /// </summary>
        [DataMember]
        public static int DefaultWidth = 1;

        /// <summary>
        /// Last opacity level set through AreaOpacility on any instance; ProcessMouseClick copies
        /// it into _rate when a new object is placed.
        /// </summary>
        public static int Rate = 9;

        /// <summary>
        ///     Default line color
        /// </summary>
        [DataMember]
        public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Color.FromArgb(255, 59, 59, 254);

        /// <summary>
        ///     Default area color
        /// </summary>
        [DataMember]
        public static System.Windows.Media.Color _textDefaultColor = System.Windows.Media.Color.FromArgb(80, 59, 59, 254);

        /// <summary>
        ///     Default line style
        /// </summary>
        public static DashStyle DefaultStyle = DashStyle.Solid;

        /// <summary>
        /// Line and handle color in System.Drawing form; the Color property converts to and from
        /// the WPF color type.
        /// </summary>
        internal Color _color = System.Drawing.Color.FromArgb(255, 59, 59, 254);
        /// <summary>
        /// Fill color, already passed through ColorHelper.GetOpailityColor with _rate by the
        /// AreaColor and AreaOpacility setters.
        /// </summary>
        internal Color _areaColor = System.Drawing.Color.FromArgb(80, 59, 59, 254);

        /// <summary>
        /// Opacity level in the range 0 to 10 when set through AreaOpacility.
        /// </summary>
        private int _rate = 9;

        /// <summary>
        /// While true, each style setter also writes its value into the matching static default, so
        /// the next placed object starts with the same style.
        /// </summary>
        public bool SetDefaults = true;

        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "AreaColor")]
        public System.Windows.Media.Color AreaColor
        {
            get => ColorHelper.To(_areaColor);
            set
            {
                // The opacity step uses the current _rate, so _rate must already hold the wanted
                // level before AreaColor is assigned.
                _areaColor = ColorHelper.GetOpailityColor(ColorHelper.ColorConverter(value), _rate);
                if (SetDefaults)
                {
                    // Stores the color as given, before the opacity step.
                    _textDefaultColor = value;

                }
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "AreaTransparency")]
        public int AreaOpacility
        {
            get => _rate;
            set
            {
                // Clamps the level, e.g. 15 becomes 10 and -3 becomes 0; Rate is written whatever
                // SetDefaults holds.
                _rate = Math.Min(Math.Max(value, 0), 10);
                Rate = _rate;
                _areaColor = ColorHelper.GetOpailityColor(_areaColor, _rate);
                if (SetDefaults)
                {
                    // Unlike the AreaColor setter, this stores the color after the opacity step.
                    _textDefaultColor = ColorHelper.To(_areaColor);
                }
            }
        }

        /// <summary>
        ///     Line color
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "Color")]
        public System.Windows.Media.Color Color
        {
            get => ColorHelper.To(_color);
            set
            {
                _color = ColorHelper.ColorConverter(value);
                if (SetDefaults)
                {
                    DefaultLineColor = value;
                }
            }
        }

        /// <summary>
        ///     Line width
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "Width")]
        public int Width
        {
            get => _width;
            set
            {
                // Keeps the pen at least 1 px wide, so 0 or a negative value becomes 1.
                _width = Math.Max(value, 1);
                if (SetDefaults)
                {
                    DefaultWidth = _width;
                }
            }
        }


        /// <summary>
        ///     Pen style
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Properties.Resources), "DashStyle")]
        public DashStyle Style
        {
            get => _style;
            set
            {
                // Custom is replaced with Solid, so Style never holds Custom.
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;

                _style = value;
                if (SetDefaults)
                {
                    DefaultStyle = _style;
                }

            }
        }


        /// <summary>
        /// Prices in the chart's scaled units; ProcessMouseUp reorders them so FirstPrice is not
        /// greater than SecondPrice once an edit ends.
        /// </summary>
        [DataMember]
        public double FirstPrice;

        [DataMember]
        public double SecondPrice;

        /// <summary>
        /// True from the placing click until the finishing click; while set, mouse moves drag the
        /// second corner, and mouse up neither reorders prices nor requests trades.
        /// </summary>
        [DataMember]
        private bool _autoSetSecondPos;

        /// <summary>
        /// Pixel coordinates from the latest Draw; GetMouseOverObject hit-tests the interior with
        /// them, so hit-testing follows the last painted frame.
        /// </summary>
        internal int FirstY;
        internal int SecondY;
        internal int FirstX;
        internal int SecondX;

        /// <summary>
        /// Bar indexes start at -1 until placement; Recalculate rebuilds them from _firstTime and
        /// _secondTime, which are the persisted anchors.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;

        [DataMember]
        public int SecondPos = -1;

        [DataMember]
        public DateTime _firstTime;

        [DataMember]
        public DateTime _secondTime;

        /// <summary>
        /// Which handle the current drag moves; set in ProcessMouseDown when over a selected object
        /// and reset to Null in ProcessMouseUp.
        /// </summary>
        [DataMember]
        public DragElement _pressedElement = DragElement.Null;

        /// <summary>
        /// Mouse price and bar at the previous step of a whole-object drag, refreshed on every move
        /// so each step applies only the change since the last one.
        /// </summary>
        protected double _pressedPrice;
        protected int _pressedBar;

        public override void Draw(Graphics g, ChartBox chartbox)
        {
            // Runs once: it keeps this chartbox and registers the big-trade handler for its
            // instrument; ProcessMouseClick returns false until a chartbox has been stored here or
            // by Recalculate.
            if (first)
            {
                first = false;
                _chartBox = chartbox;

                _instrument = chartbox.Instrument;
                _bigTradesReceiver = new BigTradeSubscription(_instrument);
                   
                _bigTradesReceiver.AddBigTradesHandler(BigTradesReceiver_OnHistoryBigTrades);
            }

            base.Draw(g, chartbox);

            // While the object is still waiting for its placing click, only the base drawing
            // happens.
            if (IsUnderCursor)
                return;

            // Bar positions become pixel x values for the left and right edges.
            FirstX = chartbox.GetXByBarMatchExact(FirstPos, true);

            // Takes the x of the bar after SecondPos, so with FirstPos equal to SecondPos the box
            // still spans one bar step instead of zero.
            SecondX = chartbox.GetXByBarMatchExact(SecondPos + 1, true);

            if (UseAdditionalProportion)
            {
                var barWidth = SecondX - FirstX;

                // The double division with PercentComplete below 100 widens the box, e.g. 120 px
                // at 60 gives 200 px.
                var realWidth = Convert.ToInt32((barWidth * 100) / PercentComplete);

                SecondX = FirstX + realWidth;
            }

            // rightBorder, topBorder and bottomBorder bound the visible drawing area; handles, the
            // box and the hit test are all clipped against them.
            int rightBorder = ПравыйНижнийУгол.X;
            int topBorder = 0;

            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 10.5 becomes 10
            // and 11.5 becomes 12.
            int maximumPrice = Convert.ToInt32(Math.Max(FirstPrice, SecondPrice));
            int minimumPrice = Convert.ToInt32(Math.Min(FirstPrice, SecondPrice));

            // For Clusters and Line charts the box covers whole price rows from minimumPrice - 1
            // to maximumPrice, e.g. prices 100 and 103 use the y of 99 and 103; other types use
            // each price's own y.
            if (chartbox.BarsType != BarsType.Clusters && chartbox.BarsType != BarsType.Line)
            {
                FirstY = chartbox.GetYByPrice(Convert.ToInt32(FirstPrice), false, false);
                SecondY = chartbox.GetYByPrice(Convert.ToInt32(SecondPrice), false, false);
            }
            else
            {
                FirstY = chartbox.GetYByPrice(Convert.ToInt32((minimumPrice - 1)), true, false);
                SecondY = chartbox.GetYByPrice(Convert.ToInt32((maximumPrice)), true, false);
            }

            int bottomBorder = ОбластьОтрисовкиКластеров.Height;

            // Handles sit at the four corners: Rect1 (FirstX, FirstY), Rect2 (SecondX, SecondY),
            // Rect3 (FirstX, SecondY), Rect4 (SecondX, FirstY); a corner outside the visible area
            // gets an empty rectangle so it is neither drawn nor matched by its old position.
            if (Selected)
            {
                if (FirstX < rightBorder && FirstY >= topBorder && FirstY <= bottomBorder)
                {
                    // The -4 offset centres the default 8 x 8 handle on the corner.
                    Rect1 = new Rectangle(new Point(FirstX - 4, FirstY - 4), Sizerect);

                    g.FillRectangle(new SolidBrush(_color), Rect1);
                }
                else
                    Rect1 = default;

                if (SecondX < rightBorder && SecondY >= topBorder && SecondY <= bottomBorder)
                {
                    Rect2 = new Rectangle(new Point(SecondX - 4, SecondY - 4), Sizerect);

                    g.FillRectangle(new SolidBrush(_color), Rect2);
                }
                else
                    Rect2 = default;

                if (FirstX < rightBorder && SecondY >= topBorder && SecondY <= bottomBorder)
                {
                    Rect3 = new Rectangle(new Point(FirstX - 4, SecondY - 4), Sizerect);

                    g.FillRectangle(new SolidBrush(_color), Rect3);
                }
                else
                    Rect3 = default;

                if (SecondX < rightBorder && FirstY >= topBorder && FirstY <= bottomBorder)
                {
                    Rect4 = new Rectangle(new Point(SecondX - 4, FirstY - 4), Sizerect);

                    g.FillRectangle(new SolidBrush(_color), Rect4);
                }
                else
                    Rect4 = default;
            }

            // Nothing more is drawn, the data table included, when the box lies wholly right of,
            // below or above the visible area.
            if (FirstX > rightBorder && SecondX > rightBorder)
                return;
            if (FirstY > bottomBorder && SecondY > bottomBorder)
                return;

            if (FirstY < topBorder && SecondY < topBorder)
                return;

            // The left edge and width are clipped at rightBorder, e.g. FirstX 900, SecondX 1100,
            // border 1000 gives x 900 and width 100.
            var xCoord = Math.Min(Math.Min(FirstX, SecondX), rightBorder);
            var width = Math.Min(xCoord + Math.Abs(SecondX - FirstX), rightBorder) - xCoord;

            // Records whether each horizontal edge was on screen before y is clamped to
            // bottomBorder; a clamped edge is not outlined, so the box looks cut off rather than
            // closed.
            var yWas = FirstY <= bottomBorder;
            var y1Was = SecondY <= bottomBorder;

            FirstY = Math.Min(FirstY, bottomBorder);
            SecondY = Math.Min(SecondY, bottomBorder);

            // A zero-height box draws nothing, and DrawData is skipped too.
            if (FirstY == SecondY)
                return;

            var rect = new Rectangle(xCoord, Math.Min(FirstY, SecondY), Math.Abs(width), Math.Abs(SecondY - FirstY));

            // The grid is drawn only on cluster charts and sits under the fill and outline painted
            // afterwards.
            if (ShowGrid && chartbox.BarsType == BarsType.Clusters)
            {
                var grailPen = new Pen(GridColor);

                // One horizontal line per price row, e.g. prices 100 to 102 give rows 99, 100, 101
                // and 102, and rows below bottomBorder are skipped.
                for (var price = (int)(minimumPrice - 1); price <= (int)(maximumPrice); price++)
                {
                    var topY = chartbox.GetYByPrice(price, true, false);

                    if (topY <= bottomBorder)
                        g.DrawLine(grailPen, xCoord, topY, xCoord + rect.Width, topY);
                }

                // One vertical line per bar boundary from the lower position to one past the
                // higher, stopping at the first one beyond rightBorder.
                for (var bar = Math.Min(FirstPos, SecondPos); bar <= (Math.Max(FirstPos, SecondPos) + 1); bar++)
                {
                    var x = chartbox.GetXByBarMatchExact(bar, true);

                    if (x > rightBorder)
                        break;

                    g.DrawLine(grailPen, x, FirstY, x, SecondY);
                }
            }

            // The fill is painted before the outline, so the outline stays visible over it.
            g.FillRectangle(new SolidBrush(_areaColor), rect);

            var pen = new Pen(_color, _width) { DashStyle = Style };

            // The line at rect.Y is drawn only when SecondY was on screen before clamping, and the
            // line at the bottom only when FirstY was.
            if (y1Was)
                g.DrawLine(pen, rect.X, rect.Y, rect.X + rect.Width, rect.Y);

            g.DrawLine(pen, rect.X, rect.Y, rect.X, rect.Y + rect.Height);

            g.DrawLine(pen, rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);

            if (yWas)
                g.DrawLine(pen, rect.X, rect.Y + rect.Height, rect.X + rect.Width, rect.Y + rect.Height);

            // The statistics table is painted after the box, under the same visibility checks.
            DrawData(g);
        }

        public override bool ProcessMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            // Without a chartbox, from the first Draw or from Recalculate, the click is not
            // handled.
            if (ChartBox == null)
                return false;

            // Keeps the scale in use, so Recalculate can rescale the prices if ChartScale later
            // changes.
            _lastScale = ChartBox.ChartScale;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // The placing click: it takes the static style defaults, anchors both corners at
                // the current candle and mouse price, and starts dragging the second corner.
                if (IsUnderCursor)
                {
                    IsUnderCursor = false;

                    Color = DefaultLineColor;
                    Style = DefaultStyle;
                    Width = DefaultWidth;
                    // _rate is set before AreaColor so the new fill color is built with the
                    // default opacity.
                    _rate = Rate;
                    AreaColor = _textDefaultColor;
                    

                    // Both positions and both times start equal, so Size computed below is 0 until
                    // the second corner moves.
                    FirstPos = SecondPos = ChartBox.CurrentCandle;
                    _firstTime = _secondTime = GetTimeByPos(FirstPos);
                    FirstPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;

                    _autoSetSecondPos = true;

                    // SecondPrice is not set here; it keeps its previous value until the first
                    // mouse move.
                    Size = Math.Abs((FirstPrice - SecondPrice) * (FirstPos - SecondPos));

                    return true;
                }
                else
                {
                    // The finishing click: Size becomes price span times bar span, e.g. prices 100
                    // and 104 over bars 10 and 15 give 4 * 5 = 20, and the second corner stops
                    // following the mouse.
                    Size = Math.Abs((FirstPrice - SecondPrice) * (FirstPos - SecondPos));

                    _autoSetSecondPos = false;
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && Selected)
            {
                // A right click opens the editor as a modal dialog only when the object is
                // selected and the click lands on a handle or the interior.
                if (IsMouseOver(e))
                {
                    var form = new DrawingObjectEditor(ChartBox, this);
                    form.ShowDialog();

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Recalculates parameters
        /// </summary>
        /// <param name="box">ChartBox</param>
        public override void Recalculate(ChartBox box)
        {
            // Called by the chart to sync this object with the box's current state.
            ChartBox = box;
            
            // When not owned, prices are rescaled by old scale over new scale, e.g. from 2 to 4
            // gives 0.5, so 200 becomes 100; the double cast keeps the ratio fractional.
            if (Owner == null)
            {
                if (_lastScale != box.ChartScale)
                {
                    var scale = (double) _lastScale / ChartBox.ChartScale;
                    _lastScale = ChartBox.ChartScale;

                    FirstPrice = FirstPrice * scale;
                    SecondPrice = SecondPrice * scale;

                    _lastScale = ChartBox.ChartScale;
                }

            }

            // Positions are rebuilt from the stored times so the box stays on the same bars after
            // bars shift or reload.
            FirstPos = GetPosByTime(_firstTime);
            SecondPos = GetPosByTime(_secondTime);

            Size = Math.Abs((FirstPrice - SecondPrice) * (FirstPos - SecondPos));
        }

        public override bool ProcessMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // During placement the second corner, its time and SecondPrice follow the mouse.
            if (_autoSetSecondPos)
            {
                SecondPos = ChartBox.CurrentCandle;
                _secondTime = GetTimeByPos(SecondPos);
                SecondPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                return true;
            }
            if (_pressedElement != DragElement.Null)
            {
                // Ctrl held at mouse down: this object is deselected and its drag dropped, and the
                // clone receives the move and is added to the chart's drawing objects after
                // SaveDrawingObjects is called.
                if (CTRLPressed)
                {
                    CTRLPressed = false;
                    var newObject = Clone();
                    Selected = false;
                    _pressedElement = DragElement.Null;

                    newObject.ProcessMouseMove(e);

                    ChartBox.SaveDrawingObjects();

                    ChartBox.DrawingObjects.Add(newObject);

                    return true;
                }
                if (_pressedElement == DragElement.TopLeft) //Изменяем верхнюю левую точку
                {
                    FirstPos = ChartBox.CurrentCandle;
                    _firstTime = GetTimeByPos(FirstPos);
                    FirstPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                    return true;
                }
                
                if (_pressedElement == DragElement.BottomRight) // Изменяем нижнюю правую точку
                {
                    SecondPos = ChartBox.CurrentCandle;
                    _secondTime = GetTimeByPos(SecondPos);
                    SecondPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                    return true;
                }

                // Each corner drag changes the same position and price pair that Draw used to
                // place that handle; BottomLeft here matches Rect3 at (FirstX, SecondY).
                if (_pressedElement == DragElement.BottomLeft) // Изменяем нижнюю левую точку
                {
                    FirstPos = ChartBox.CurrentCandle;
                    _firstTime = GetTimeByPos(FirstPos);
                    SecondPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                    return true;
                }
                // TopRight matches Rect4 at (SecondX, FirstY).
                if (_pressedElement == DragElement.TopRight) // Изменяем верхнюю правую точку
                {
                    SecondPos = ChartBox.CurrentCandle;
                    _secondTime = GetTimeByPos(SecondPos);
                    FirstPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                    return true;
                }

                // Moves the whole box by the change since the previous move, e.g. pressed at price
                // 100 bar 50 and now at 102 bar 53 gives deltas -2 and -3, which shifts both
                // prices by +2 and both positions by +3.
                if (_pressedElement == DragElement.InCenter) //Двигаем весь объект
                {
                    var price = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                    var deltaPrice = _pressedPrice - price;

                    var deltaBar = _pressedBar - ChartBox.CurrentCandle;

                    FirstPos -= deltaBar;
                    SecondPos -= deltaBar;

                    FirstPrice -= deltaPrice;
                    SecondPrice -= deltaPrice;

                    _secondTime = GetTimeByPos(SecondPos);
                    _firstTime = GetTimeByPos(FirstPos);

                    // Resets the reference point so the next move measures from here and the shift
                    // does not build up.
                    _pressedPrice = price;
                    _pressedBar = ChartBox.CurrentCandle;

                    return true;
                }
            }

            // Moves that are neither placement nor drag go to the base handler.
            return base.ProcessMouseMove(e);
        }

        /// <summary>
        ///     Returns this drawing object is event place is over
        /// </summary>
        /// <param name="e">Mouse event</param>
        /// <returns></returns>
        public override bool IsMouseOver(System.Windows.Forms.MouseEventArgs e)
        {
            // True when the point hits any handle or the interior, judged against the last drawn
            // coordinates.
            return GetMouseOverObject(e) != DragElement.Null;
        }

        public override bool ProcessMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // The press position is kept only outside placement; ProcessMouseUp compares it with
            // the release point to tell a click from a drag.
            if (!_autoSetSecondPos)
                pressedPosition = e;
            
            // Dragging starts only on a selected object, and the element pressed decides which
            // fields ProcessMouseMove changes.
            if (IsMouseOver(e) && Selected)
            {
                // Marks the next move to clone the object instead of dragging it.
                if (ChartBox._keysWorker.CtrlPressed)
                    CTRLPressed = true;

                _pressedElement = GetMouseOverObject(e);

                _pressedPrice = ChartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
                _pressedBar = ChartBox.CurrentCandle;
            }
            
            return base.ProcessMouseDown(e);
        }

        public override bool ProcessMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Reorders prices so FirstPrice is the smaller after corners have been dragged past
            // each other; positions and times are not reordered.
            if (!_autoSetSecondPos)
            {
                var largePrice = Math.Max(FirstPrice, SecondPrice);
                var smallPrice = Math.Min(FirstPrice, SecondPrice);

                FirstPrice = smallPrice;
                SecondPrice = largePrice;
            }

            _pressedElement = DragElement.Null;
            
            // A left release at the exact press point over the object toggles selection and
            // returns before any trade request.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && pressedPosition != null && pressedPosition.X == e.X && pressedPosition.Y == e.Y && IsMouseOver(e))
            {
                Selected = !Selected;
                return true;
            }

            // Only an object that is placed and not in placement requests data, and only when the
            // time range changed since the last request.
            if (!IsUnderCursor && !_autoSetSecondPos)
            {
                if (_lastrequestedfirst != _firstTime || _lastrequestedsecond != _secondTime)
                {
                    // The reply arrives in BigTradesReceiver_OnHistoryBigTrades, matched by the
                    // subscription's ReceiverId.
                    _instrument.GetBigTrades(_firstTime, _secondTime, _bigTradesReceiver.ReceiverId, 0, 0);
                    _lastrequestedfirst = _firstTime;
                    _lastrequestedsecond = _secondTime;
                }
            }

            return true;
        }

        public override Cursor GetCursor(System.Windows.Forms.MouseEventArgs e)
        {
            // The hand cursor shows while the object waits for placement or follows the mouse.
            if (IsUnderCursor || _autoSetSecondPos)
                return Cursors.Hand;

            if (Selected)
            {
                // On a selected object, the interior gives the move cursor and any corner handle
                // gives the resize cursor.
                var mouseover = GetMouseOverObject(e);
                
                if (mouseover == DragElement.InCenter) // двигаем весь
                    return Cursors.SizeAll;
                
                if (mouseover == DragElement.TopLeft || mouseover == DragElement.BottomRight || mouseover == DragElement.BottomLeft || mouseover == DragElement.TopRight) //двигаем коренный
                    return Cursors.SizeNESW;
            }

            return base.GetCursor(e);
        }

        /// <summary>
        /// Returns which part of the box the point hits, using the handle rectangles and FirstX,
        /// SecondX, FirstY, SecondY from the last Draw.
        /// </summary>
        private DragElement GetMouseOverObject(System.Windows.Forms.MouseEventArgs e)
        {
            var rightBorder = ПравыйНижнийУгол.X;
            var topBorder = 0;
            var bottomBorder = ОбластьОтрисовкиКластеров.Height;
            // Points outside the visible area never hit the object.
            if (e.X > rightBorder || e.Y < topBorder || e.Y > bottomBorder)
                return DragElement.Null;

            // Handles are tested in the order Rect1 to Rect4 before the interior, so where they
            // overlap a handle wins; bounds are inclusive, so an 8 px handle covers 9 px.
            if (e.Y >= Rect1.Y && e.Y <= Rect1.Y + Rect1.Height && e.X >= Rect1.X && e.X <= Rect1.X + Rect1.Width)
                return DragElement.TopLeft;

            if (e.Y >= Rect2.Y && e.Y <= Rect2.Y + Rect2.Height && e.X >= Rect2.X && e.X <= Rect2.X + Rect2.Width)
                return DragElement.BottomRight;
            
            if (e.Y >= Rect3.Y && e.Y <= Rect3.Y + Rect3.Height && e.X >= Rect3.X && e.X <= Rect3.X + Rect3.Width)
                return DragElement.BottomLeft;
            
            if (e.Y >= Rect4.Y && e.Y <= Rect4.Y + Rect4.Height && e.X >= Rect4.X && e.X <= Rect4.X + Rect4.Width)
                return DragElement.TopRight;

            // Any other point within the box's pixel bounds counts as the interior.
            if (e.Y >= Math.Min(FirstY, SecondY) && e.Y <= Math.Max(FirstY, SecondY) && e.X >= Math.Min(FirstX, SecondX) && e.X <= Math.Max(FirstX, SecondX))
                return DragElement.InCenter;

            return DragElement.Null;
        }

        public override void Reset()
        {
            // Copies area color, line color, width, style and opacity from a new RectangleObj
            // through ApplySettings.
            var settings = new RectangleObj(ChartCore);
            ApplySettings(settings);
        }

        /// <summary>
        ///     Save this drawing object settings as default
        /// </summary>
        public override void SaveAsDefault()
        {
            try
            {
                // The same folder and name are read back by LoadDefault.
                var defaultPath = "DefaultSettings";
                var defaultFileName = "AboveAskBelowBidObj";

                // The whole object is serialized, not only its style values.
                var created = JSONHelper.Serialize(this);

                SettingsStorage.Save(defaultPath, defaultFileName, created);
            }
            catch (Exception exception)
            {
                // Failures are logged at debug level and otherwise ignored.
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }

        /// <summary>
        ///     Load this drawing object settings from default (user data)
        /// </summary>
        public override void LoadDefault()
        {
            try
            {
                // The stored data is read as a RectangleObj, not as this type, and only the five
                // style values are then applied.
                var data = SettingsStorage.Load("DefaultSettings", "AboveAskBelowBidObj");

                var settings = JSONHelper.Deserialize<RectangleObj>(data);

                ApplySettings(settings);
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }

        /// <summary>
        ///     Apply settings from dynamic settings object
        /// </summary>
        /// <param name="settings">Dynamic settings object</param>
        private void ApplySettings(RectangleObj settings)
        {
            // AreaColor is applied with the current _rate, then AreaOpacility reapplies the
            // opacity with the loaded level; with SetDefaults true every setter also updates the
            // static defaults.
            AreaColor = settings.AreaColor;
            Color = settings.Color;
            Width = settings.Width;
            Style = settings.Style;
            AreaOpacility = settings.AreaOpacility;
        }

        private BigTradeSubscription _bigTradesReceiver;
        private Instrument _instrument;
        private DashStyle _style;
        private int _width = 1;
        bool first = true;
        private ChartBox _chartBox;
        private ChartBox ChartBox { get => _chartBox; set => _chartBox = value; }
        private object _locker = new object();
        /// <summary>
        /// Per-price statistics keyed by integer price, written by the trade callback and read by
        /// DrawData, both under _locker.
        /// </summary>
        public Dictionary<int, PriceLevelStats> AllPrice = new Dictionary<int, PriceLevelStats>();

        private void BigTradesReceiver_OnHistoryBigTrades(List<BigTrade> list, int receiverID)
        {
            // Replies for other receivers are ignored.
            if (receiverID != _bigTradesReceiver.ReceiverId)
                return;

            // Rebuilds from scratch: each reply replaces the previous statistics instead of adding
            // to them.
            lock (_locker)
            try
            {
                AllPrice.Clear();
                High = 0;
                Low = 0;
                foreach (BigTrade trade in list)
                {
                    // CalculateBigTrade takes _locker again; Monitor locks are re-entrant on the
                    // same thread, so this does not block.
                    CalculateBigTrade(trade, true);
                }
            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }

        }

        /// <summary>
        /// Adds one trade's prints into AllPrice and widens High and Low; it does nothing when no
        /// instrument was set by the first Draw.
        /// </summary>
        private void CalculateBigTrade(BigTrade Inputtrade, bool needToAdd)
        {
            // итоговый трейд
            if (_instrument == null)
            {
                return;
            }
            BigTrade trade;
            // A trade is scaled to the chart's ChartScale so its prices fall on the chart's price
            // rows.
            if (_chartBox.ChartScale != 1)
            {
                trade = Inputtrade.ScaleIt(_chartBox.ChartScale, _chartBox.ScaleByLowerValue);
            }
            else
            {
                trade = Inputtrade;
            }
 

            PriceLevelStats k;
            PriceLevelStats z;
            // заблокировали и работаем
            bool _locked = false;
            try
            {
                // Monitor.Enter with the ref flag lets the finally block release only a lock that
                // was actually taken.
                Monitor.Enter(_locker, ref _locked);
                int lastPrice = trade.LastPrice;
                // Low of 0 counts as unset, so the first trade sets it, e.g. trades at 105, 102
                // and 108 end with High 108 and Low 102.
                if (lastPrice > High)
                    High = (int)lastPrice;
                if (lastPrice < Low || Low == 0)
                    Low = (int)lastPrice;
                // Creates an entry for every price in ZenPrints before volumes are added.
                foreach (ZenFireTick tick in trade.ZenPrints)
                {
                    if (AllPrice.ContainsKey(tick.Price))
                        continue;
                    AllPrice.Add(tick.Price, new PriceLevelStats());
                }

                foreach (ZenFireTick item in trade.ZenPrints)
                {
                    // добавляем принт
                    if (!AllPrice.ContainsKey(item.Price))
                        AllPrice.Add(item.Price, new PriceLevelStats());
                    // PriceLevelStats is a class, so k refers to the stored entry and the
                    // additions below change the dictionary contents.
                    k = AllPrice[item.Price];
                    // For a buy, volume at the previous ask counts as AtAsk and volume above it as
                    // AboveAsk; e.g. ask 100 with prints 100 x 5 and 101 x 20 and a filter of 10
                    // gives AtAsk 5 at 100, and AboveAsk 20 plus one big print at 101.
                    if (trade.Direction == TradeDirection.Buy)
                    {
                        //  на аске
                        if (item.Price == trade.PrevAsk.Price)
                        {
                            k.AtAsk += item.Volume;
                        }
                        // над аском
                        if (item.Price > trade.PrevAsk.Price)
                        {
                            k.AboveAsk += item.Volume;
                        }

                        // A print is big only when its volume is strictly greater than
                        // MinPrintFilter.
                        if (item.Volume > MinPrintFilter)
                        {
                            k.BigAskPrints++;
                        }
                    }
                    // Sells mirror buys against the previous bid: at the bid goes to AtBid, below
                    // it to BelowBid.
                    if (trade.Direction == TradeDirection.Sell)
                    {
                        // на биде
                        if (item.Price == trade.PrevBid.Price)
                        {
                            k.AtBid += item.Volume;
                        }
                        // под бидом
                        if (item.Price < trade.PrevBid.Price)
                        {
                            k.BelowBid += item.Volume;
                        }

                        if (item.Volume > MinPrintFilter)
                        {
                            k.BigBidPrints++;
                        }
                    }
                    // Volume counts every print, including prints that match none of the four
                    // categories, such as a buy print below the ask.
                    k.Volume += item.Volume;
                }
                // добавляем принты
                foreach (Tick item in trade.Prints)
                {
                    // добавляем принт
                    if (!AllPrice.ContainsKey(item.Print.Price))
                        AllPrice.Add(item.Print.Price, new PriceLevelStats());
                    // Prints are counted the same way as ZenPrints, using item.Print for price and
                    // volume, and add into the same per-price entries.
                    z = AllPrice[item.Print.Price];
                    if (trade.Direction == TradeDirection.Buy)
                    {
                        //  на аске
                        if (item.Print.Price == trade.PrevAsk.Price)
                        {
                            z.AtAsk += item.Print.Volume;
                        }
                        // над аском
                        if (item.Print.Price > trade.PrevAsk.Price)
                        {
                            z.AboveAsk += item.Print.Volume;
                        }

                        if (item.Print.Volume > MinPrintFilter)
                        {
                            z.BigAskPrints++;
                        }
                    }
                    if (trade.Direction == TradeDirection.Sell)
                    {
                        // на биде
                        if (item.Print.Price == trade.PrevBid.Price)
                        {
                            z.AtBid += item.Print.Volume;
                        }
                        // под бидом
                        if (item.Print.Price < trade.PrevBid.Price)
                        {
                            z.BelowBid += item.Print.Volume;
                        }
                        if (item.Print.Volume > MinPrintFilter)
                        {
                            z.BigBidPrints++;
                        }
                    }
                    z.Volume += item.Print.Volume;

                }

            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }
            finally
            {
                // The lock is released even when counting throws, so DrawData and later replies
                // are not blocked.
                if (_locked) { Monitor.Exit(_locker); }
            }
        }

        private int minprintfilter;
        /// <summary>
        /// Volume threshold for counting big prints, clamped to at least 0; with 0, every print
        /// with positive volume counts as big.
        /// </summary>
        [LocalizedDisplayName(typeof(Properties.Resources), "MinVolume")]
        public int MinPrintFilter
        {
            get => minprintfilter;
            set
            {
                minprintfilter = Math.Max(value, 0);
            }
        }

        /// <summary>
        /// Price bounds of the received trades, used by DrawData as the table's top and bottom; 0
        /// means no trades yet.
        /// </summary>
        public int High = 0;
        public int Low = 0;

        /// <summary>
        /// Range of the last request; both start at DateTime.MinValue, so the first release after
        /// placement normally triggers a request.
        /// </summary>
        System.DateTime _lastrequestedfirst = new DateTime();
        System.DateTime _lastrequestedsecond = new DateTime();

        /// <summary>
        /// Mouse-down arguments from outside placement, compared with the release point in
        /// ProcessMouseUp.
        /// </summary>
        private System.Windows.Forms.MouseEventArgs pressedPosition = null;
        /// <summary>
        /// Paints a table of six 70 px columns at the chartbox's _histLeftX, spanning the rows from
        /// High down to Low, and writes each price's statistics in its row.
        /// </summary>
        public void DrawData(Graphics g)
        {
            lock (_locker)
            try
            {
                // With 70 px columns the table is 420 px wide.
                var width = 70;
                int rsize;
                int rsize4 = High;
                int rsize5 = Low;
                bool draw_vol = true;
                System.Drawing.SolidBrush blueBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(70, 130, 180));
                System.Drawing.SolidBrush redBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 20, 147));
                System.Drawing.SolidBrush goldBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 215, 0));
                System.Drawing.SolidBrush greenBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(34, 139, 34));
                System.Drawing.SolidBrush greyBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, 128, 128));

                // The top is the y of High and the bottom the y of Low - 1, clamped to the bottom
                // of ОбластьОтрисовкиКластеров.
                int top = _chartBox.GetYByPrice(rsize4, true) + 1;

                int count = _chartBox.GetYByPrice(rsize5 - 1, true) + 1;
                // Keeps the table from extending past the bottom of the drawing area.
                if (count > (_chartBox.ОбластьОтрисовкиКластеров.Y + _chartBox.ОбластьОтрисовкиКластеров.Height))
                    count = (_chartBox.ОбластьОтрисовкиКластеров.Y + _chartBox.ОбластьОтрисовкиКластеров.Height);

                int height = count - top;

                int ratio, coords1, coords2, coords3, coords4, coords5;
                var columnwidth = width * 6;
                rsize = 0;
                coords1 = 0;
                coords2 = 0;
                coords3 = 0;
                coords4 = 0;
                coords5 = 0;
                // The chart background fills the whole table before the colored column strips are
                // painted over it.
                Rectangle rectangle = new Rectangle(_chartBox._histLeftX, top, columnwidth, height);
                g.FillRectangle(new SolidBrush(ColorHelper.ColorConverter(_chartBox.Settings.BackGround)), rectangle);
                // rsize tracks the next column's offset; after the six strips it is 420.
                rsize += width;

                rectangle = new Rectangle(_chartBox._histLeftX, top, width, height);
                g.FillRectangle(blueBrush, rectangle);
                // coords1 to coords5 are the left edges of columns two to six, e.g. with
                // _histLeftX 500 they are 570, 640, 710, 780 and 850.
                coords1 = _chartBox._histLeftX + rsize;

                rectangle = new Rectangle(_chartBox._histLeftX + rsize, top, width, height);
                g.FillRectangle(redBrush, rectangle);
                rsize += width;

                coords2 = _chartBox._histLeftX + rsize;
                rectangle = new Rectangle(_chartBox._histLeftX + rsize, top, width, height);
                g.FillRectangle(goldBrush, rectangle);
                rsize += width;

                coords3 = _chartBox._histLeftX + rsize;
                rectangle = new Rectangle(_chartBox._histLeftX + rsize, top, width, height);
                g.FillRectangle(greenBrush, rectangle);
                rsize += width;

                coords4 = _chartBox._histLeftX + rsize;
                rectangle = new Rectangle(_chartBox._histLeftX + rsize, top, width, height);
                g.FillRectangle(greyBrush, rectangle);
                rsize += width;

                coords5 = _chartBox._histLeftX + rsize;
                rectangle = new Rectangle(_chartBox._histLeftX + rsize, top, width, height);
                g.FillRectangle(greyBrush, rectangle);
                rsize += width;

                // ratio is one price row's pixel height minus 1, at least 1; below 5 px the
                // numbers are hidden but the strips are still painted.
                ratio = (Math.Abs(_chartBox.GetYByPrice(_chartBox.НижняяЦена + 1, true) - _chartBox.GetYByPrice(_chartBox.НижняяЦена, true)) - 1);
                if (ratio < 1)
                    ratio = 1;
                if (ratio < 5)
                    draw_vol = false;

                // выясняем свойства шрифта для прорисовки
                var font = SettingsStorage.FitFont(_chartBox.TxtFont, ratio, g);
                // кисти для прорисовки
                System.Drawing.SolidBrush whiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);

                // рисуем цифры
                for (int i = 0; i <= _chartBox._количествоЦен; i++)
                {
                    var j = i;
                    // Walks the visible price rows upward from TruthНижняяЦена.
                    int price = _chartBox.TruthНижняяЦена + j;

                    // Only prices between Low and High that have statistics get text.
                    if (price <= rsize4 && price >= rsize5)
                    {
                        if (AllPrice.ContainsKey(price))
                        {
                            // Text is drawn at the row's y, since wright is middle - 1.
                            var middle = _chartBox.GetYByPrice(price, true) + 1;
                            var wright = middle - 1;

                            PriceLevelStats cell = AllPrice[price];

                            if (draw_vol == true)
                            {
                                // Columns in order: at bid with big bid count, below bid, above
                                // ask, at ask with big ask count, total volume and delta, e.g.
                                // AtBid 12 with one big print shows "12 x1".
                                g.DrawString((cell.AtBid.ToString(CultureInfo.InvariantCulture)) +
                                             " x" +
                                             cell.BigBidPrints, font, whiteBrush, _chartBox._histLeftX, wright);
                            }

                            if (draw_vol == true)
                            {
                                g.DrawString(cell.BelowBid.ToString(CultureInfo.InvariantCulture), font, Brushes.Black,
                                             coords1, wright);
                            }

                            if (draw_vol == true)
                            {
                                g.DrawString(cell.AboveAsk.ToString(CultureInfo.InvariantCulture), font, Brushes.Black,
                                             coords2, wright);
                            }

                            if (draw_vol == true)
                            {
                                g.DrawString((cell.AtAsk.ToString(CultureInfo.InvariantCulture)) +
                                             " x" +
                                             cell.BigAskPrints, font, whiteBrush, coords3, wright);
                            }

                            if (draw_vol == true)
                            {
                                g.DrawString(cell.Volume.ToString(CultureInfo.InvariantCulture), font, whiteBrush,
                                             coords4, wright);
                            }

                            if (draw_vol == true)
                            {
                                g.DrawString(cell.delta.ToString(CultureInfo.InvariantCulture), font, whiteBrush,
                                             coords5, wright);
                            }
                        }
                    }

                }

                // Moves _histLeftX 420 px right, so anything drawn later from it starts past this
                // table.
                _chartBox._histLeftX = _chartBox._histLeftX + rsize;

            }
            catch (Exception exception)
            {
                LoggerHelper.LogDebug(this, exception.Message);
            }
        }

        /// <summary>
        /// Part of the box under the mouse; Null is 2, so the enum's default value is TopLeft and
        /// fields that mean no element are set to Null explicitly.
        /// </summary>
        public enum DragElement
        {
            TopLeft = 0,
            BottomRight = 1,
            Null = 2,
            InCenter = 3,
            BottomLeft = 4,
            TopRight = 5
        }
    }
}

namespace SyveFen.DrawingObjects
{
    /// <summary>Volumes traded at one price, split by where each print hit the quotes.</summary>
    public class PriceLevelStats
    {
        /// <summary>
        /// Volume at the ask from buy trades; AboveAsk holds buy volume above the previous ask.
        /// </summary>
        public int AtAsk;
        public int AboveAsk;
        /// <summary>
        /// Counts of prints above MinPrintFilter, not volume.
        /// </summary>
        public int BigAskPrints;
        public int AtBid;
        public int BelowBid;
        public int BigBidPrints;
        /// <summary>
        /// Total of all prints at this price, whatever their direction or position against the
        /// quotes.
        /// </summary>
        public int Volume;

        /// <summary>Volume bought at or above the ask less volume sold at or below the bid.</summary>
        public int delta => AtAsk + AboveAsk - AtBid - BelowBid;
    }
}
