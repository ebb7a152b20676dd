/*
 * Draws a filled diamond marker at a price and bar position and lets the user place, select, drag,
 * Ctrl-drag copy and edit it with the mouse. While IsUnderCursor is set the marker is hidden, and
 * a left click fixes its Price, FirstPos and _firstTime. After that, a mouse down on the selected
 * marker sets Pressed, moves reposition it, and a release at the press point toggles selection.
 * Draw caches the bounding square in _rectangle, which all hit tests use, and Recalculate
 * re-anchors the position from _firstTime and rescales Price when the chart scale changes.
 */
using System;
using System.Runtime.Serialization;
using ChartWindows;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using Color = System.Drawing.Color;
using SD = System.Drawing;
using Point = System.Drawing.Point;

namespace SyveFen.DrawingObjects
{
    [DataContract]
    public class Diamond : DrawingObject
    {
        /// <summary>
        /// Time of the anchored bar; Recalculate maps it back to FirstPos so the marker follows its
        /// bar when bar positions shift.
        /// </summary>
        [DataMember] 
        public DateTime _firstTime;

        /// <summary>
        /// Bar index of the marker, -1 until a click or move sets it.
        /// </summary>
        [DataMember] 
        public int FirstPos = -1;

        /// <summary>
        /// Price of the center; Draw rounds it to an int row and Recalculate rescales it.
        /// </summary>
        [DataMember] 
        public double Price;

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [DataMember]
        public System.Windows.Media.Color Color
        {
            get { return ColorHelper.To(_color); }
            // Writing the color also writes the shared DefaultLineColor, so the next Diamond
            // placed by ProcessMouseClick takes the last color set on any instance.
            set
            {
                _color = ColorHelper.To(value);
                DefaultLineColor = value;
            }
        }

        /// <summary>
        /// Shared by all Diamond instances; ProcessMouseClick applies it to a marker when it is
        /// placed.
        /// </summary>
        [DataMember] public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Colors.Gray;

        public static int DefaultSize = 6;

        /// <summary>
        /// Set by a mouse down on the selected marker and cleared by the next mouse up;
        /// ProcessMouseMove only drags while it is true.
        /// </summary>
        [DataMember] 
        public bool Pressed;
        [DataMember] 
        protected int _size = 6;
        [LocalizedDisplayName(typeof(Resources), "Size")]
        [DataMember]
        public int Sizee
        {
            get { return _size; }
            // Like Color, writing the size also updates the static DefaultSize.
            set
            {
                DefaultSize = value;
                _size = value;
            }
        }

        protected Color _color = System.Drawing.Color.Gray;
        /// <summary>
        /// Bounding square from the last Draw that got past the bounds checks; an early return
        /// leaves the previous value in place.
        /// </summary>
        protected System.Drawing.Rectangle _rectangle;

        public Diamond(ChartCore chartbox) : base(chartbox)
        {
        }

        public override void Draw(SD::Graphics g)
        {
            // A marker still following the cursor for placement is not drawn.
            if (IsUnderCursor)
                return;
            int  centrY = 0;
            var brush = new System.Drawing.SolidBrush(_color);

            // Convert.ToInt32 rounds half to even, so a Price of 2.5 maps to row 2 and 3.5 to row
            // 4.
            centrY = Coordinates.GetRowY(Convert.ToInt32(Price), false);
            int centrX = Coordinates.FindColumnAt(FirstPos, false);

            // Nothing is drawn when the row is outside 0..ОбластьОтрисовкиКластеров.Height or the
            // column is outside 0..ПравыйНижнийУгол.X.
            if (centrY > ОбластьОтрисовкиКластеров.Height || centrY < 0)
                return;
            
            if (centrX > ПравыйНижнийУгол.X)
                return;
            if (centrX < 0)
                return;

            // With _size 6 and center (100, 50) the square starts at (94, 44) with side 12, and
            // the points run top (100, 44), right (106, 50), bottom (100, 56), left (94, 50).
            _rectangle = new System.Drawing.Rectangle(centrX-_size, centrY-_size, _size*2, _size*2);
            var points = new Point[4];
            points[0] = new Point(centrX, centrY-_size);
            points[1] = new Point(centrX + _size, centrY);
            points[2] = new Point(centrX, centrY + _size);
            points[3] = new Point(centrX- _size, centrY);
                g.FillPolygon(brush, points);
            // A selected marker is outlined by its bounding square in the fill color.
            if (Selected)
                g.DrawRectangle(new System.Drawing.Pen(brush), _rectangle);
        }




        public override bool ProcessMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            
            // Double clicks are left to other handlers.
            return false;
        }

        public override bool IsMouseOver(System.Windows.Forms.MouseEventArgs e)
        {
            // Hit area is _rectangle grown by 3 pixels on each side; for the square at (94, 44)
            // with side 12 that is x 91..109 and y 41..59.
            if (e.Y >= _rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height +3)
                if (e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
                    return true;
            return false;
        }


        public override bool ProcessMouseClick(System.Windows.Forms.MouseEventArgs e)
        {

            // Records the scale the Price belongs to, so Recalculate can rescale Price when the
            // chart scale changes later.
            _lastScale = Parameters.ChartScale;



            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    
                    // A click over a panel found by FindPanelAt is left unhandled, and the marker
                    // stays under the cursor.
                    var point = Data.FindPanelAt(e.Y,Parameters.barsType);
                    if (point != null)
                    {
                        
                        return false;
                    }

                    IsUnderCursor = false;
                    // Reapplies the shared default color; through the setter it is also written
                    // back to DefaultLineColor.
                    Color = DefaultLineColor;
                    Price = Parameters.topMargin;
                    FirstPos = Parameters.bottomMargin;
                    // Stores the time of the bar so Recalculate can find the position again.
                    _firstTime = GetTimeByPos(FirstPos);
                    return true;
                }
                
            }
            else if (Selected && e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Right click on a selected marker opens the modal settings dialog; ShowDialog
                // blocks until it closes.
                if (IsMouseOver(e))
                {
                    var dlg = new DrawingObjectWindow(OwnerWindow, this);
                    dlg.ShowDialog();

                    return true;
                }
            }
            return false;
        }


        public override System.Windows.Forms.Cursor GetCursor(System.Windows.Forms.MouseEventArgs e)
        {
            if (IsUnderCursor)
                return System.Windows.Forms.Cursors.Hand;


            // SizeAll shows that a selected marker can be dragged.
            if (Selected)
                if (IsMouseOver(e))
                    return System.Windows.Forms.Cursors.SizeAll;
            return base.GetCursor(e);
        }

        /// <summary>
        /// Press event kept so ProcessMouseUp can tell a click from a drag.
        /// </summary>
        private System.Windows.Forms.MouseEventArgs pressedPosition;


        public override bool ProcessMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // During placement the earlier press is kept.
            if (!IsUnderCursor)
            {
                pressedPosition = e;
            }


            if (IsMouseOver(e) && Selected)
            {
                // Ctrl held at mouse down arms copy mode for the next move.
                if (KeyWorker.PressedKey != null)
                    if (KeyWorker.CtrlPressed)
                        CTRLPressed = true;
                Pressed = true;

                return true;
            }




            return base.ProcessMouseDown(e);
        }


        public override bool ProcessMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            // Any release ends a drag.
            Pressed = false;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (pressedPosition != null)
                {
                    // Only a release at exactly the press point counts as a click; one pixel of
                    // movement leaves the selection unchanged.
                    if (pressedPosition.X == e.X && pressedPosition.Y == e.Y)
                    {
                        if (IsMouseOver(e))
                        {
                            Selected = !Selected;
                            return true;
                            }
                    }
                }
            }

            return base.ProcessMouseUp(e);
        }

        public override bool ProcessMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (Pressed)
            {
                if (CTRLPressed)
                {
                    // CTRLPressed is cleared first, so one press makes one copy; the original
                    // stays in place unselected, and the copy is moved to the pointer and added to
                    // Data.DrawingObjects.
                    CTRLPressed = false;
                    var copy = Clone();
                    Selected = false;
                    Pressed = false;
                    copy.ProcessMouseMove(e);
                    Data.DrawingObjects.Add(copy);
                    return true;
                }




                // Without an Owner the price falls back to Parameters.topMargin.
                Price = Owner != null ? ((IPanel)Owner).GetValueByY(e.Y) : Parameters.topMargin;
                FirstPos = Parameters.bottomMargin;
                _firstTime = GetTimeByPos(FirstPos);
                return true;
            }

            return base.ProcessMouseMove(e);
        }

        public override void Recalculate(ChartCore box)
        {

            base.Recalculate(box);

            // Only a marker without an Owner is re-anchored here.
            if (Owner == null)
            {
                FirstPos = GetPosByTime(_firstTime);

                if (_lastScale != Parameters.ChartScale)
                {

                    // If _lastScale is 4 and ChartScale is 2, fer13 is 2 and Price doubles; the
                    // cast keeps the division from being integer division.
                    double fer13 = _lastScale / (double)Parameters.ChartScale;
                    _lastScale = Parameters.ChartScale;
                    Price *= fer13;
                    _lastScale = Parameters.ChartScale;
                }
            }
        }

        /// <summary>
        /// Applies the color and size of a newly constructed Diamond, and through the setters these
        /// become the static defaults too.
        /// </summary>
        public override void Reset()
        {
            var settings = new Diamond(ChartCore);
            ApplySettings(settings);
        }

        /// <summary>
        /// The whole object is serialized, but LoadDefault reads back only color and size; failures
        /// are logged at debug level and swallowed.
        /// </summary>
        public override void SaveAsDefault()
        {
            try
            {
                string name = ResourceStrings.LookupString(-1879453512);
                string file = ResourceStrings.LookupString(-1879453476);
                string data = JSONHelper.Serialize(this);
                SettingsStorage.Save(name, file, data);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        public sealed override void LoadDefault()
        {
            try
            {
                // A failure to load or parse is logged, and the current settings are kept.
                string data = SettingsStorage.Load(ResourceStrings.LookupString(-1879453512), ResourceStrings.LookupString(-1879453476));
                var settings = JSONHelper.Deserialize<Diamond>(data);
                ApplySettings(settings);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Goes through the property setters, so applying settings also updates DefaultLineColor
        /// and DefaultSize before ApplyDefault gets the settings object.
        /// </summary>
        private void ApplySettings(Diamond settings)
        {
            Color = settings.Color;
            Sizee = settings.Sizee;

            ApplyDefault(settings);
        }

        public override string ToString()
        {
            // Display name comes from a localized resource string.
            return ResourceStrings.LookupString(-1879453537);
        }
    }
}
