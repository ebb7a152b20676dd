/*
 * Draws a text label centred on a chart column and price, and handles it with the same mouse flow
 * as the square marker. A pending label is placed by a left click, which also opens the properties
 * dialog. A press and release at the same pixel toggles Selected. Dragging a selected label moves
 * it, and with Ctrl held the first move drops a copy into Data.DrawingObjects. Recalculate keeps
 * the label on its bar by time and rescales Price on scale changes. The Color and TextSize setters
 * also update static defaults that later labels start from, and defaults are saved and loaded as
 * JSON through SettingsStorage.
 */
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators;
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
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace SyveFen.DrawingObjects
{
    /// <summary>
    /// Marker for any price
    /// </summary>
    [DataContract]
    public class TextMetka : DrawingObject
    {
        /// <summary>
        /// Column index of the label, -1 until it is placed; Recalculate rebuilds it from
        /// _firstTime.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;
        /// <summary>
        /// Time of the label's column, used to find the column again after the chart shifts.
        /// </summary>
        [DataMember]
        public DateTime _firstTime;
        /// <summary>
        /// Vertical value of the label; Draw rounds it to an int before mapping it to a row.
        /// </summary>
        [DataMember]
        public double Price;  

        /// <summary>
        /// Shared starting colour for new labels, partly transparent (alpha 144 of 255); every
        /// Color set overwrites it.
        /// </summary>
        [DataMember]
        public static System.Windows.Media.Color DefaultLineColor = Color.FromArgb(144, 26, 127, 224);

        /// <summary>
        /// Shared by all labels; overwritten by every TextSize set and read when a label is placed.
        /// </summary>
        public static double DefaultTextSize = 9f;

        /// <summary>
        /// Font size in points, because Draw builds the font with the Font(FontFamily, float)
        /// constructor.
        /// </summary>
        [DataMember]
        private double _textSize = 9f;

        /// <summary>
        /// True from a mouse-down on a selected label until mouse-up; while it is set,
        /// ProcessMouseMove drags the label.
        /// </summary>
        [DataMember]
        public bool Pressed;

        public TextMetka(SyveFen.Chartingg.ChartCore chartbox)
            : base(chartbox)
        {
        }

        /// <summary>
        /// Text mark
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.TextLabel))]
        public string Text { get => _text; set => _text = value; }

        /// <summary>
        /// Text size
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.TextSize))]
        [DataMember]
        public double TextSize
        {
            get => _textSize;
            set
            {
                _textSize = value;
                // Setting any label's size also changes the size that the next placed label starts
                // with.
                DefaultTextSize = value;
            }
        }

        private System.Drawing.Color _color = System.Drawing.Color.FromArgb(144, 26, 127, 244);

        /// <summary>
        /// Text color
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
        [DataMember]
        public Color Color
        {
            get => _color.To();
            // The converted colour is kept for drawing, and the shared default is updated as well.
            set { _color = value.To(); DefaultLineColor = value; }
        }

        /// <summary>
        /// Bounds of the last drawn text box, which IsMouseOver uses for hit testing.
        /// </summary>
        private System.Drawing.Rectangle _rectangle = new Rectangle();

        /// <summary>
        /// Draws the text label
        /// </summary>
        /// <param name="g">Graphics</param>
        public override void Draw(Graphics g)
        {
            // A label that is still waiting to be placed is not drawn.
            if (IsUnderCursor)
            {
                return;
            }
            var price = 0;
            var  hdsaf = new SolidBrush(_color);

                // Only labels without an owner panel are drawn here.
                if (Owner == null)
                {
                    // Convert.ToInt32 rounds half to even before the row lookup; rows outside 0 to
                    // the height of ОбластьОтрисовкиКластеров are skipped.
                    price = Coordinates.GetRowY(Convert.ToInt32(Price));
                    if (price > ОбластьОтрисовкиКластеров.Height || price < 0)
                    {
                        return;
                    }
                    var xPos = Coordinates.FindColumnAt(FirstPos);
                    // An empty label draws nothing and leaves _rectangle with its previous bounds.
                    if (Text != string.Empty)
                    {
                        // A new font is built on each draw from the chart font's family and the
                        // label's own size.
                        var font = new Font(Parameters.Font.FontFamily, (float)_textSize);
                        var textSize = g.MeasureString(Text, font);
                        // The check uses xPos plus the full text width against ПравыйНижнийУгол.X
                        // and against 0.
                        if (xPos + textSize.Width > ПравыйНижнийУгол.X)
                        {
                            return;
                        }
                        if ((xPos + textSize.Width) < 0)
                        {
                            return;
                        }
                        // Three pixels of padding are added to the measured size. Text measured at
                        // 40 by 14 gives a 43 by 17 box.
                        var height = (int) textSize.Height + 3;
                        var width = (int) textSize.Width + 3;

                        // The box is centred with integer halves: at column 200 and row 80 it
                        // becomes (179, 72, 43, 17).
                        _rectangle = new Rectangle(xPos - width/2, price - height/2, width, height);

                        g.DrawString(Text, font, hdsaf,_rectangle);
                        // The outline is drawn only when selected, in the text colour.
                        if (Selected)
                        {
                            g.DrawRectangle(new Pen(hdsaf), _rectangle);
                        }
                    }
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
            // Hit test with a 3-pixel inclusive margin around the last drawn box: for (179, 72,
            // 43, 17), X from 176 to 225 and Y from 69 to 92.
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
                    // If the click lands on a panel, placement is refused and the label stays
                    // pending.
                    var panel = Data.FindPanelAt(e.Y, Parameters.barsType);
                    if (panel!=null)
                    {
                        return false;
                    }

                    IsUnderCursor = false;
                    Color = DefaultLineColor;

                    // Price, size, column and time are all set before the dialog opens, so the
                    // dialog shows the placed values.
                    Price = Parameters.topMargin;
                    TextSize = DefaultTextSize;
                    FirstPos = Parameters.bottomMargin;
                    _firstTime = GetTimeByPos(FirstPos);

                    // The properties dialog opens modally right after placement, before the click
                    // is reported as handled.
                    var li = new ChartWindows.DrawingObjectWindow(OwnerWindow, this);
                    li.ShowDialog();
                    return true;
                }
            }
            else if (e.Button == MouseButtons.Right && Selected &&
                     IsMouseOver(e))
            {
                // A right click on the selected label opens the same dialog and consumes the
                // click.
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
            // Only a selected label under the cursor claims the press; Ctrl held at that moment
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
        /// Mouse-down event kept so that ProcessMouseUp can tell a click apart from a drag.
        /// </summary>
        private MouseEventArgs pressedPosition;

        /// <summary>
        /// Backing field for Text; it starts as null rather than empty.
        /// </summary>
        private string _text;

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
                    // Selection toggles only when the release is at exactly the press pixel over
                    // the label; any movement prevents it.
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
                    // CTRLPressed is cleared before copying so that only the first move of the
                    // drag creates a copy. This label is then deselected and released, and the
                    // copy receives the move and joins Data.DrawingObjects.
                    CTRLPressed = false;
                    var dd = Clone();
                    Selected = false;
                    Pressed = false;
                    dd.ProcessMouseMove(e);
                    var d = Data.DrawingObjects;
                    d.Add(dd);
                    return true;
                }

                    // With an owner panel, the price follows the cursor's Y through that panel;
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

            // Re-anchoring and rescaling apply only to labels with no owner panel, the same ones
            // Draw renders.
            if (Owner == null)
            {
                FirstPos = GetPosByTime(_firstTime);
                if (_lastScale != Parameters.ChartScale)
                {
                    // Price is multiplied by old scale divided by new scale: going from 3 to 6
                    // halves it, so 150 becomes 75. The double cast keeps the ratio fractional.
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
            // A fresh instance carries the field defaults (size 9 and the initial colour), and the
            // setters push them into the shared defaults too.
            TextMetka settings = new TextMetka(ChartCore);
            ApplySettings(settings);
        }
        
        public override void SaveAsDefault()
        {
            try
            {
                // The label's settings are stored as JSON under a key pair from the resource
                // table; the second key matches the one the square marker uses.
                var content = ResourceStrings.LookupString(-1879451904);
                var name = ResourceStrings.LookupString(-1879453476);
                var line = JSONHelper.Serialize(this);
                SettingsStorage.Save(content, name, line);
            }
            catch (Exception ex)
            {
                // Errors are only logged at debug level; callers do not learn that saving failed.
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        public sealed override void LoadDefault()
        {
            try
            {
                var content = SettingsStorage.Load(ResourceStrings.LookupString(-1879451904),
                    ResourceStrings.LookupString(-1879453476));

                // Any load or parse failure jumps to the catch block before ApplySettings runs,
                // leaving the current settings in place.
                var settings = JSONHelper.Deserialize<TextMetka>(content);


                ApplySettings(settings);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private void ApplySettings(TextMetka settings)
        {
            // Only colour and text size are copied here, through the setters so that the shared
            // defaults follow them; ApplyDefault handles the base-class settings.
            Color = settings.Color;
            TextSize = settings.TextSize;
            ApplyDefault(settings);
        }

        public override string ToString()
        {
            // The display name is looked up in the resource table.
            return ResourceStrings.LookupString(-1879451909);
        }
    }
}
