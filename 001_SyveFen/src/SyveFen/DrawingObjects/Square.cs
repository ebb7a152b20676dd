/*
 * Draws a filled square marker at a chart column and price, and lets the user place, select, drag,
 * copy and edit it with the mouse. While IsUnderCursor is set, nothing is drawn and a left click
 * fixes the position. After that, a press and release at the same pixel toggles Selected. A press
 * on a selected marker followed by moves drags it, and with Ctrl held the first move copies it
 * instead. Recalculate re-anchors the column from the stored time and rescales Price when the
 * chart scale changes. The Sizee and Color setters also overwrite static defaults, so later
 * markers start from the most recently set values.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Window = System.Windows.Window;
using System.Windows.Forms;
namespace SyveFen.DrawingObjects
{
    /// <summary>
    /// Marker for any price
    /// </summary>
    [DataContract]
    public class Square : DrawingObject
    {
        /// <summary>
        /// Column index of the marker, -1 until it is placed; Recalculate rebuilds it from
        /// _firstTime.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;
        /// <summary>
        /// Time of the marker's column, kept so the marker stays on the same bar when column
        /// positions change.
        /// </summary>
        [DataMember]
        public DateTime _firstTime;
        /// <summary>
        /// Vertical value of the marker; Draw rounds it to an int before asking Coordinates for the
        /// row.
        /// </summary>
        [DataMember]
        public double Price; 

        /// <summary>
        /// Shared by all markers; overwritten by every Color set and read back when a marker is
        /// placed.
        /// </summary>
        [DataMember]
        public static System.Windows.Media.Color DefaultLineColor = Colors.Gray;

        /// <summary>
        /// Shared by all markers and overwritten whenever any marker's Sizee is set.
        /// </summary>
        public static int DefaultSize = 6;

        /// <summary>
        /// Half the side of the square in pixels, so the default 6 gives a 12-pixel square.
        /// </summary>
        [DataMember]
        private int _size = 6; 

        private System.Drawing.Color _color = System.Drawing.Color.Gray;

        /// <summary>
        /// True from a mouse-down on a selected marker until mouse-up; while it is set,
        /// ProcessMouseMove drags the marker.
        /// </summary>
        [DataMember]
        public bool Pressed; 

        /// <summary>
        /// Bounds from the last successful Draw, and the only area that IsMouseOver tests against.
        /// </summary>
        private System.Drawing.Rectangle _rectangle;

        /// <summary>
        /// Mouse-down event recorded after placement; ProcessMouseUp compares it with the release
        /// point.
        /// </summary>
        private System.Windows.Forms.MouseEventArgs pressedPosition;
        public Square(SyveFen.Chartingg.ChartCore chartbox)
            : base(chartbox)
        {
        }

        /// <summary>
        /// Metka size
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Size))]
        public int Sizee
        {
            get => _size;
            set
            {
                _size = value;
                // Setting any instance's size also changes the shared default.
                DefaultSize = value;
            }
        }

        /// <summary>
        /// Marker color
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
        [DataMember]
        public Color Color
        {
            get => _color.To();
            set
            {
                _color = value.To();
                // The converted colour is stored for drawing, and the shared default is updated as
                // well.
                DefaultLineColor=value;
            }
        }

        /// <summary>
        /// Draws the marker
        /// </summary>
        /// <param name="g">Graphics</param>
        public override void Draw(Graphics g)
        {
            // While placement is still pending, the marker is not drawn.
            if (IsUnderCursor)
            {
                return;
            }

                var price = 0;
                 var hdsaf = new SolidBrush(_color);
                    // Convert.ToInt32 rounds half to even, so a Price of 101.5 maps to row 102 and
                    // 102.5 also maps to row 102.
                    price = Coordinates.GetRowY(Convert.ToInt32(Price));
                    var xPos = Coordinates.FindColumnAt(FirstPos);

                    // Rows below ОбластьОтрисовкиКластеров or above 0 are skipped; on every early
                    // return _rectangle keeps its previous bounds.
                    if (price > ОбластьОтрисовкиКластеров.Height || price < 0)
                    {
                        return;
                    }
                    // Columns to the right of ПравыйНижнийУгол.X or left of 0 are also not drawn.
                    if (xPos > ПравыйНижнийУгол.X)
                    {
                        return;
                    }
                    if (xPos < 0)
                    {
                        return;
                    }
                   
                        // The outline is centred on the point: with size 6 at (100, 50) it is (94,
                        // 44, 12, 12).
                        _rectangle = new Rectangle(xPos - _size, price - _size, _size*2, _size*2);

                   
                        // The fill is inset by one pixel on each side, giving (95, 45, 10, 10) for
                        // the same example, so the outline sits just outside it.
                        Rectangle xPosw = new Rectangle(xPos - _size + 1, price - _size + 1, (_size*2)-2, (_size*2)-2);

                        g.FillRectangle(hdsaf, xPosw);
                    
                    // The border is drawn only when selected, using the same colour as the fill.
                    if (Selected)
                    {
                        g.DrawRectangle(new Pen(hdsaf), _rectangle);
                    }
                    
                
        }

        /// <summary>
        /// Mouse button handler
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override bool ProcessMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Mouse over check
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override bool IsMouseOver(MouseEventArgs e)
        {
            // Hit test with a 3-pixel margin, inclusive: for bounds (94, 44, 12, 12), X from 91 to
            // 109 and Y from 41 to 59 count as over.
            if (e.Y >= _rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height + 3 && e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mouse click handler
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // Records the current scale so that Recalculate's rescaling ratio starts from the
            // scale at the time of this click.
            _lastScale = Parameters.ChartScale;

            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    // If the click lands on a panel, placement does not happen and the marker
                    // stays pending.
                    var panel = Data.FindPanelAt(e.Y, Parameters.barsType);
                    if (panel!=null)
                    {
                        return false;
                    }

                    IsUnderCursor = false;
                    Color = DefaultLineColor;

                    // Placement takes its price and column from Parameters.topMargin and
                    // Parameters.bottomMargin, then stores the time of that column.
                    Price = Parameters.topMargin;
                    FirstPos = Parameters.bottomMargin;
                    _firstTime = GetTimeByPos(FirstPos);

                    return true;
                }
            }
            else if (e.Button == MouseButtons.Right && Selected &&
                     IsMouseOver(e))
            {
                // A right click on the selected marker opens the properties dialog modally and
                // consumes the click.
                var li = new ChartWindows.DrawingObjectWindow(OwnerWindow, this);
                li.ShowDialog();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mouse cursor
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override Cursor GetCursor(MouseEventArgs e)
        {
            if (IsUnderCursor)
            {
                return Cursors.Hand;
            }
            if (Selected && IsMouseOver(e))
            {
                return Cursors.SizeAll;
            }
            return base.GetCursor(e);
        }

        /// <summary>
        /// Pressed down
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            // The press is recorded only after placement, so the placing click cannot count as a
            // selection click.
            if (!IsUnderCursor)
            {
                pressedPosition = e;
            }
            // Only a selected marker under the cursor claims the press; Ctrl held at that moment
            // turns the next drag into a copy.
            if (IsMouseOver(e) && Selected)
            {
                if (KeyWorker.PressedKey != null)
                {
                    if (KeyWorker.CtrlPressed)
                    {
                        CTRLPressed = true;
                    }
                }
                Pressed = true;
                return true;
            }
            return base.ProcessMouseDown(e);
        }

        /// <summary>
        /// Pressed up
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            Pressed = false;
            if (e.Button == MouseButtons.Left)
            {
                if (pressedPosition != null)
                {
                    // The release must be at exactly the press pixel; any movement at all prevents
                    // the toggle.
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

        /// <summary>
        /// Mouse move
        /// </summary>
        /// <param name="e">Coordinates and state</param>
        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            if (Pressed)
            {
                if (CTRLPressed)
                {
                    // CTRLPressed is cleared first so that only the first move copies. This marker
                    // is then deselected and released, and the copy gets the move and joins
                    // Data.DrawingObjects.
                    CTRLPressed = false;
                    var dd = Clone();
                    Selected = false;
                    Pressed = false;
                    dd.ProcessMouseMove(e);
                    var d = Data.DrawingObjects;
                  d.Add(dd);
                    return true;
                }

                // With an owner panel, the price follows the cursor's Y through the panel;
                // otherwise it falls back to Parameters.topMargin.
                Price = Owner != null ? ((SyveFen.Indicators.other.IPanel)Owner).GetValueByY(e.Y) : Parameters.topMargin;
                FirstPos = Parameters.bottomMargin;
                _firstTime = GetTimeByPos(FirstPos);

                return true;
            }
            return base.ProcessMouseMove(e);
        }
        
        /// <summary>
        /// Recalculate objcts correctly
        /// </summary>
        /// <param name="box">component</param>
        public override void Recalculate(SyveFen.Chartingg.ChartCore box)
        {
            base.Recalculate(box);

            // Only markers without an owner panel are re-anchored and rescaled.
            if(Owner == null)
            {
                FirstPos = GetPosByTime(_firstTime);
                if (_lastScale != Parameters.ChartScale)
                {
                    // Price is scaled by old scale divided by new scale: going from 2 to 4 gives k
                    // = 0.5, so Price 200 becomes 100. The cast to double keeps the ratio
                    // fractional.
                    var k = (double)_lastScale / Parameters.ChartScale;
                    _lastScale = Parameters.ChartScale;
                    Price *= k;
                    _lastScale = Parameters.ChartScale;
                }
            }
            
             
            
        }
        /// <summary>
        /// Default parameters
        /// </summary>
        public override void Reset()
        {
            // A fresh instance carries the field defaults (size 6, gray). Applying them through
            // the setters resets the shared defaults too.
            Square settings = new Square(ChartCore);
            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            try
            {
                // The settings are stored as this whole object serialized to JSON, under two keys
                // taken from the resource table.
                var content = ResourceStrings.LookupString(-1879451867);
                var name = ResourceStrings.LookupString(-1879453476);
                var line = JSONHelper.Serialize(this);
                SettingsStorage.Save(content, name, line);
            }
            catch (Exception ex)
            {
                // A failure is only logged at debug level and is not reported to the caller.
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        public sealed override void LoadDefault()
        {
            try
            {
                var content = SettingsStorage.Load(ResourceStrings.LookupString(-1879451867),
                    ResourceStrings.LookupString(-1879453476));

                // If loading or deserializing throws, ApplySettings is never reached and the
                // current settings stay as they are.
                var settings = JSONHelper.Deserialize<Square>(content);


                ApplySettings(settings);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private void ApplySettings(Square settings)
        {
            // Both values pass through the setters, so the shared defaults follow the loaded
            // values; ApplyDefault then handles the base-class settings.
            Color = settings.Color;
            Sizee = settings.Sizee;
            ApplyDefault(settings);
        }

        public override string ToString()
        {
            // The display name comes from the resource table.
            return ResourceStrings.LookupString(-1879451875);
        }
    }
}
