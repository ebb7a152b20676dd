/*
 * Draws a filled up-pointing arrow marker on the chart and handles its placement, selection,
 * dragging, Ctrl-drag copying and settings. While IsUnderCursor is set, the arrow is not painted,
 * and the first left click that misses every panel places it. After that, Draw rebuilds the arrow
 * from Price and FirstPos and caches its bounding rectangle, which IsMouseOver then tests.
 * ProcessMouseDown, ProcessMouseMove and ProcessMouseUp form a press-drag-release cycle through
 * the Pressed and pressedPosition state. Recalculate turns _firstTime back into FirstPos and
 * rescales Price after a chart scale change, and the default methods round-trip the object as JSON
 * through SettingsStorage.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;
using SizeF = System.Drawing.SizeF;

namespace SyveFen.DrawingObjects
{
    [DataContract]
    public class UpArrow : DrawingObject
    {
        private System.Drawing.Color _color = System.Drawing.Color.Green;

        /// <summary>
        /// Shared by all arrows: the Color setter overwrites it and placement copies it back, so
        /// the last color set on any arrow becomes the color of the next one placed.
        /// </summary>
        [DataMember]
        public static Color DefaultLineColor = Colors.Green;

        /// <summary>
        /// Bounds from the latest Draw that passed the visibility checks; IsMouseOver and the
        /// selection frame both use it, so hit testing follows what was last painted.
        /// </summary>
        private Rectangle _rectangle = new Rectangle();


        [DataMember]
        private int _size = 15;

        public static int DefaultSize = 15;


        /// <summary>
        /// _firstTime is the anchor that survives chart changes; when the arrow has no Owner,
        /// Recalculate derives FirstPos from it.
        /// </summary>
        [DataMember] public DateTime _firstTime;

        [DataMember] public int FirstPos = -1;

        [DataMember] public double Price;

        [DataMember] public bool Pressed;

        /// <summary>
        /// Mouse-down event kept so ProcessMouseUp can tell a click, which releases at the same
        /// pixel, from a drag.
        /// </summary>
        private MouseEventArgs pressedPosition;


        #region Implementation of IDrawingObject

        public UpArrow(ChartCore chartbox) : base(chartbox)
        {
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Size))]
        [DataMember]
        public int Sizee
        {
            get { return _size; }
            set
            {
                // Every size change also becomes the shared DefaultSize.
                _size = value;
                DefaultSize = value;
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
        [DataMember]
        public Color Color
        {
            get { return _color.To(); }
            set
            {
                _color = value.To();
                DefaultLineColor = value;
            }
        }

        #endregion

        public override void Draw(Graphics g)
        {
            if (IsUnderCursor)
                return;
            var p = new SolidBrush(_color);
            #region Размер и цена фигуры
            int y = 0;
            // Convert.ToInt32 rounds Price to the nearest int, with ties to even, before it is
            // mapped to a row.
            y = Coordinates.GetRowY(Convert.ToInt32(Price), false);
            var n = Coordinates.FindColumnAt(FirstPos, false);
            
                // Drawing is skipped when the row is outside the cluster area or the column is
                // below zero or right of ПравыйНижнийУгол.X; _rectangle then keeps its previous
                // value.
                if (y > ОбластьОтрисовкиКластеров.Height || y < 0)
                    return;
                if (n > ПравыйНижнийУгол.X) return;
                if (n < 0) return;
            #endregion

            
            // Geometry uses integer arithmetic. With size 15: d = 5, arrowValue = 3 and shtValue =
            // 4. That gives an apex 5 px above y, wings 5 px to each side and a 4 px shaft
            // reaching 10 px below y, inside a rectangle from (n-5, y-5) to (n+5, y+10).
            int d = _size / 3;
            int arrowValue = d * 3 / 5;
            int shtValue = (2 * d - 2 * arrowValue);
            _rectangle = new Rectangle(n - (d), y - d, d * 2, d*3);
            // Points go from the apex to the right wing tip, the right shaft edge, the shaft
            // bottom right and left, the left shaft edge and the left wing tip.
            Point[] points = new Point[7];
            points[0] = new Point(n, y - d);
            points[1] = new Point(n + d, y);
            points[2] = new Point(points[1].X - arrowValue, y);
            points[3] = new Point(points[2].X, y + d * 2);
            points[4] = new Point(points[3].X - (shtValue), points[3].Y);
            points[5] = new Point(points[4].X, points[2].Y);
            points[6] = new Point(points[5].X - arrowValue, points[2].Y);

            g.FillPolygon(p, points);
            if (Selected)
            {
                g.DrawRectangle(new Pen(p), _rectangle);
            }
        }

        public override bool ProcessMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }


        public override bool IsMouseOver(MouseEventArgs e)
        {
            // The hit area is the cached rectangle grown by 3 px on every side; for size 15 that
            // is X from n-8 to n+8 and Y from y-8 to y+13.
            if (e.Y >= _rectangle.Y - 3 &&
                e.Y <= _rectangle.Y + _rectangle.Height + 3 && e.X >= _rectangle.X - 3 &&
                e.X <= _rectangle.X + _rectangle.Width + 3)
                    return true;
            return false;
        }

        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // Remembers the scale at click time, so Recalculate can later rescale Price from it.
            _lastScale = Parameters.ChartScale;
            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    // A placement click that lands on a panel is refused and left to other
                    // handlers.
                    if (Data.FindPanelAt(e.Y, Parameters.BarsType) != null)
                        return false;
                    IsUnderCursor = false;
                    // Assigning through the property also rewrites the shared default with the
                    // same value.
                    Color = DefaultLineColor;
                    Price = Parameters.topMargin;
                    FirstPos = Parameters.candleSpacing;
                    _firstTime = GetTimeByPos(FirstPos);

                    return true;
                }
            }
            else if (e.Button == MouseButtons.Right && Selected)
                if (IsMouseOver(e))
                {
                    // A right click on the selected arrow opens the modal settings window; the
                    // call blocks until the window closes.
                    var window = new DrawingObjectWindow(OwnerWindow, this);
                    window.ShowDialog();
                    return true;
                }

            return false;
        }

        public override Cursor GetCursor(MouseEventArgs e)
        {
            if (IsUnderCursor)
                return System.Windows.Forms.Cursors.Hand;
            if (Selected)
                if (IsMouseOver(e))
                    return System.Windows.Forms.Cursors.SizeAll;
            return base.GetCursor(e);
        }

        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            // Only a placed arrow records the press, so the placing click never counts as a
            // selection toggle.
            if (!IsUnderCursor)
                pressedPosition = e;
            if (IsMouseOver(e) && Selected)
            {
                // Holding Ctrl at press arms a copy: the next move duplicates the arrow instead of
                // moving it.
                if (KeyWorker.PressedKey != null)
                    if (KeyWorker.CtrlPressed)
                        CTRLPressed = true;
                Pressed = true;
                return true;
            }

            return base.ProcessMouseDown(e);
        }

        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            Pressed = false;
            if (e.Button == MouseButtons.Left)
            {
                // Selection toggles only on a release at exactly the pressed pixel while still
                // over the arrow; any movement in between counts as a drag.
                if (pressedPosition != null)
                    if (pressedPosition.X == e.X && pressedPosition.Y == e.Y && IsMouseOver(e))
                    {
                        Selected = !Selected;
                        return true;
                    }
            }

            return base.ProcessMouseUp(e);
        }

        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            if (Pressed)
            {
                if (CTRLPressed)
                {
                    // The original is deselected and released, and the copy gets this move event
                    // before it joins Data.DrawingObjects.
                    CTRLPressed = false;
                    var clone = Clone();
                    Selected = false;
                    Pressed = false;
                    clone.ProcessMouseMove(e);
                    Data.DrawingObjects.Add(clone);
                    return true;
                }
                // Inside a panel the price follows the mouse Y; otherwise the price row under the
                // mouse.
                Price = Owner != null
                    ? ((IPanel) Owner).GetValueByY(e.Y)
                    : Parameters.topMargin;

                // The column is turned into a time right away, so the new position survives later
                // recalculation.
                FirstPos = Parameters.candleSpacing;
                _firstTime = GetTimeByPos(FirstPos);
                return true;
            }

            return base.ProcessMouseMove(e);
        }

        public override void Recalculate(ChartCore box)
        {
            base.Recalculate(box);
            if (Owner == null)
            {
                // Only free-standing arrows are re-anchored; an arrow with an Owner keeps its
                // FirstPos and Price.
                FirstPos = GetPosByTime(_firstTime);
                if (_lastScale != Parameters.ChartScale)
                {
                    // Price is scaled by old scale / new scale. For example, going from scale 2 to
                    // 4 gives coef = 0.5, so a Price of 100 becomes 50.
                    double coef = (double) _lastScale / Parameters.ChartScale;
                    _lastScale = Parameters.ChartScale;
                    Price = Price * coef;
                    _lastScale = Parameters.ChartScale;
                }
            }
        }

        public override void Reset()
        {
            // Color and size are copied from a freshly constructed arrow; the setters also
            // overwrite the shared defaults.
            var settings = new UpArrow(ChartCore);
            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            // Errors are logged at debug level and swallowed, here and in LoadDefault, so a
            // missing or unreadable stored setting leaves the current values untouched.
            try
            {
                var module = "SyveFen";
                var key = "AttendedMarkDefaultSettings";
                var value = JSONHelper.Serialize(this);

                SettingsStorage.Save(key, module, value);
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }

        public sealed override void LoadDefault()
        {
            try
            {
                var module = "SyveFen";
                var key = "AttendedMarkDefaultSettings";
                var value = SettingsStorage.Load(key, module);

                var defaultSettings = JSONHelper.Deserialize<UpArrow>(value);
                var currentSettings = this;

                currentSettings.ApplySettings(defaultSettings);
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }

        /// <summary>
        /// Reset and LoadDefault both use this method. The property setters update the shared
        /// defaults as well, and the source object then goes to ApplyDefault.
        /// </summary>
        private void ApplySettings(UpArrow settings)
        {
            Color = settings.Color;
            Sizee = settings.Sizee;
            ApplyDefault(settings);
        }

        public override string ToString()
        {
            return "Double Aroows";
        }
    }
}
