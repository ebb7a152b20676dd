/*
 * Draws a filled round dot at a price and bar position and handles placing it, selecting it,
 * dragging it, making a copy with Ctrl-drag and opening its settings dialog. The dot follows the
 * cursor hidden while IsUnderCursor is set, until a left click fixes Price, FirstPos and
 * _firstTime. Mouse down on the selected dot arms Pressed for moves, and a release at the same
 * point toggles selection. Every hit test uses the square cached in _rectangle by Draw, and
 * Recalculate keeps the dot on its bar and scales Price to chart scale changes.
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

namespace SyveFen.DrawingObjects
{
    [DataContract]
    public class Dot : DrawingObject
    {
        /// <summary>
        /// Bar time the dot is anchored to; Recalculate derives FirstPos from it.
        /// </summary>
        [DataMember] public DateTime _firstTime;

        /// <summary>
        /// Bar index of the dot, -1 until it is placed or moved.
        /// </summary>
        [DataMember] public int FirstPos = -1;

        /// <summary>
        /// Price of the dot's center, scaled by Recalculate and rounded to a row by Draw.
        /// </summary>
        [DataMember] public double Price;

        [LocalizedDisplayName(typeof(Resources), "Color")]
        [DataMember]
        public System.Windows.Media.Color Color
        {
            get { return ColorHelper.To(_color); }
            // Setting the color also sets the static DefaultLineColor, which the next Dot takes
            // when it is placed.
            set
            {
                _color = ColorHelper.To(value);
                DefaultLineColor = value;
            }
        }

        /// <summary>
        /// One value for all Dot instances, applied in ProcessMouseClick at placement.
        /// </summary>
        [DataMember] public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Colors.Gray;

        public static int DefaultSize = 6;

        /// <summary>
        /// True from a mouse down on the selected dot until the next mouse up; moves only drag
        /// while it holds.
        /// </summary>
        [DataMember] public bool Pressed;
        [DataMember] private int _size = 6;
        [LocalizedDisplayName(typeof(Resources), "Size")]
        [DataMember]
        public int Sizee
        {
            get { return _size; }
            // Writing the size also writes the static DefaultSize.
            set
            {
                DefaultSize = value;
                _size = value;
            }
        }

        private Color _color = System.Drawing.Color.Gray;
        /// <summary>
        /// Square from the last full Draw; when Draw returns early the old square stays and hit
        /// tests still use it.
        /// </summary>
        private System.Drawing.Rectangle _rectangle = new System.Drawing.Rectangle();

        public Dot(ChartCore chartbox) : base(chartbox)
        {
        }


        public override void Draw(System.Drawing.Graphics g)
        {
            // A dot being placed is hidden.
            if (IsUnderCursor)
                return;

            int centrY = 0;
            System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(_color);

            // Price goes through Convert.ToInt32, which rounds half to even: 6.5 becomes row 6 and
            // 7.5 row 8.
            centrY = Coordinates.GetRowY(Convert.ToInt32(Price), false);

            int centrX = Coordinates.FindColumnAt(FirstPos, false);

            // The dot is skipped when its row is outside 0..ОбластьОтрисовкиКластеров.Height or
            // its column outside 0..ПравыйНижнийУгол.X.
            if (centrY > ОбластьОтрисовкиКластеров.Height || centrY < 0)
                return;
            
            if (centrX > ПравыйНижнийУгол.X)
                return;
            if (centrX < 0)
                return;
             // The ellipse fills a square of side 2 × _size around the center; _size 6 at (40, 20)
             // gives the square (34, 14, 12, 12).
             _rectangle = new System.Drawing.Rectangle(centrX - _size, centrY - _size, _size * 2, _size * 2);
            g.FillEllipse(brush, _rectangle);
            // A selected dot gets an outline of its square in the fill color.
            if (Selected)
                g.DrawRectangle(new System.Drawing.Pen(brush), _rectangle);
        }



        public override bool ProcessMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            
            
            // Double clicks pass through unhandled.
            return false;
        }

        public override bool IsMouseOver(System.Windows.Forms.MouseEventArgs e)
        {
            // Hit area is the square plus 3 pixels on each side, so the corners outside the circle
            // count too; for (34, 14, 12, 12) that is x 31..49 and y 11..29.
            if (e.Y >= _rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height +3)
                if (e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
                    return true;
            return false;
        }


        public override bool ProcessMouseClick(System.Windows.Forms.MouseEventArgs e)
        {

            // Remembers the scale the Price belongs to for later rescaling in Recalculate.
            _lastScale = Parameters.ChartScale;



            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    
                    // A placement click that lands on a panel is not handled, and the dot keeps
                    // following the cursor.
                    var point = Data.FindPanelAt(e.Y,Parameters.barsType);
                    if (point != null)
                    {
                        
                        return false;
                    }

                    IsUnderCursor = false;
                    // Uses the shared default color and writes it back through the setter.
                    Color = DefaultLineColor;
                    Price = Parameters.topMargin;
                    FirstPos = Parameters.bottomMargin;
                    _firstTime = GetTimeByPos(FirstPos);
                    return true;
                }
                
            }
            else if (Selected && e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Right click on a selected dot opens the settings dialog modally.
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

            if (Selected)
                if (IsMouseOver(e))
                    return System.Windows.Forms.Cursors.SizeAll;
            return base.GetCursor(e);
        }

        /// <summary>
        /// Mouse down event used by ProcessMouseUp to check that the pointer did not move.
        /// </summary>
        private System.Windows.Forms.MouseEventArgs pressedPosition;


        public override bool ProcessMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (!IsUnderCursor)
            {
                pressedPosition = e;
            }


            if (IsMouseOver(e) && Selected)
            {
                // Ctrl at mouse down makes the next move produce a copy.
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
            Pressed = false;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (pressedPosition != null)
                {
                    // A click needs the release at the same X and Y as the press.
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
                    // Cleared before cloning, so one press gives one copy; the original stays put
                    // unselected while the copy goes to the pointer and joins Data.DrawingObjects.
                    CTRLPressed = false;

                    var copy = Clone();
                    Selected = false;
                    Pressed = false;
                    copy.ProcessMouseMove(e);
                    Data.DrawingObjects.Add(copy);
                    return true;
                }

                // Without an Owner the price comes from Parameters.topMargin.
                Price = Owner != null ? ((IPanel) Owner).GetValueByY(e.Y) : Parameters.topMargin;
                FirstPos = Parameters.bottomMargin;
                _firstTime = GetTimeByPos(FirstPos);
                return true;
            }

            return base.ProcessMouseMove(e);
        }

        public override void Recalculate(ChartCore box)
        {

            base.Recalculate(box);

            // Re-anchored only when the dot has no Owner.
            if (Owner == null)
            {
                FirstPos = GetPosByTime(_firstTime);

                if (_lastScale != Parameters.ChartScale)
                {

                    // If _lastScale is 3 and ChartScale is 6, fer13 is 0.5 and Price halves.
                    double fer13 = _lastScale / (double)Parameters.ChartScale;
                    _lastScale = Parameters.ChartScale;
                    Price *= fer13;
                    _lastScale = Parameters.ChartScale;
                }
            }
        }

        /// <summary>
        /// Applies the color and size of a newly constructed Dot, which also become the static
        /// defaults.
        /// </summary>
        public override void Reset()
        {
            var settings = new Dot(ChartCore);
            ApplySettings(settings);
        }

        /// <summary>
        /// Serializes the whole dot to JSON under resource-named keys; only color and size are read
        /// back, and errors are logged and ignored.
        /// </summary>
        public override void SaveAsDefault()
        {
            try
            {
                string name = ResourceStrings.LookupString(-1879453567);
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
                // If loading or parsing fails, the current settings are kept.
                string data = SettingsStorage.Load(ResourceStrings.LookupString(-1879453567), ResourceStrings.LookupString(-1879453476));
                var settings = JSONHelper.Deserialize<Dot>(data);
                ApplySettings(settings);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// The setters run, so DefaultLineColor and DefaultSize change as well before ApplyDefault
        /// receives the settings.
        /// </summary>
        private void ApplySettings(Dot settings)
        {
            Color = settings.Color;
            Sizee = settings.Sizee;

            ApplyDefault(settings);
        }

        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879453572);
        }
    }
}
