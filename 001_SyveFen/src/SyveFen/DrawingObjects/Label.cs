/*
 * Draws a text label at a pixel Location on the chart and handles placing it, selecting it,
 * dragging it and copying it with Ctrl-drag. A placement click, made while IsUnderCursor, sets
 * Location and opens the modal edit dialog. Draw centres the text on Location and caches its box
 * in _rectangle, which IsMouseOver, GetCursor and the mouse handlers all hit-test against, so hits
 * follow the last drawn frame. Setting Color or TextSize also writes the shared static defaults,
 * so the next new label starts with the values last used. Default settings round-trip through
 * SettingsStorage as JSON of the whole object.
 */
namespace SyveFen.DrawingObjects
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Xml.Schema;
    using SyveFen.Indicators.other;
    using System.Drawing.Drawing2D;
    using SyveFen.Chartingg;
    using OBVENO.Common;
    using OBVENO.Common.Localization;
    using OBVENO.Common.Logging;
    using SyveFen.Properties;
    using Point = System.Drawing.Point;
    using System.Windows;

    using Color = System.Windows.Media.Color;
    using Colors = System.Windows.Media.Colors;

    using System.Runtime.Serialization;

    [DataContract]
    public class Label : DrawingObject
    {
        [DataMember]
        private double _textSize = 9d;

        /// <summary>
        /// _color is not a DataMember; it is carried through serialization by the Color property,
        /// which converts between this System.Drawing value and the WPF Color it exposes.
        /// </summary>
        private System.Drawing.Color _color = System.Drawing.Color.FromArgb(144, 26, 127, 244);
        [DataMember]
        public Point Location;
        [DataMember]
        public bool Pressed;

        /// <summary>
        /// Text box from the last Draw, read by IsMouseOver; Draw leaves it unchanged when it skips
        /// the label.
        /// </summary>
        private Rectangle _rectangle;

        /// <summary>
        /// Event of the last mouse down; ProcessMouseUp compares it with the release point to tell
        /// a click from a drag.
        /// </summary>
        private MouseEventArgs pressedPosition;

        public Label(ChartCore chartbox) : base(chartbox)
        {
        }

        [DataMember]
        public static Color DefaultLineColor = Colors.DarkBlue;

        /// <summary>
        /// Shared by all labels and overwritten by every TextSize set, so it holds the last size
        /// assigned to any label.
        /// </summary>
        public static double DefaultTextSize = 9d;

        string _text;

        [DataMember]
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextLabel")]
        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                _text = value;
            }
        }
        [DataMember]
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextSize")]
        public double TextSize
        {
            get { return _textSize; }
            // The chained assignment makes the new size the default for labels placed later.
            set { _textSize = DefaultTextSize = value; }
        }
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Color")]
        [DataMember]
        public Color Color
        {
            get { return OBVENO.Types.ColorHelper.To(_color); }
            set
            {
                _color = OBVENO.Types.ColorHelper.To(value);
                // Same pattern as TextSize: the colour set on any label becomes the default for
                // the next one.
                DefaultLineColor = value;
            }
        }

        public override void Draw(Graphics g)
        {
            // Nothing is drawn while the label is still following the cursor for placement.
            if (IsUnderCursor) return;
            SolidBrush brush = new SolidBrush(_color);
            // Only labels without an Owner are drawn here.
            if (Owner == null)
            {
                var lY = Location.Y;
                // A label whose Y is outside 0..ОбластьОтрисовкиКластеров.Height is skipped; both
                // ends are inclusive.
                if (lY <= ОбластьОтрисовкиКластеров.Height && lY >= 0)
                {
                    var lX = Location.X;
                    // An empty Text draws nothing.
                    if (Text != string.Empty)
                    {
                        Font font = new Font(Parameters.Font.FontFamily, (float)_textSize);
                        SizeF stringSize = g.MeasureString(Text, font);
                        // The label is skipped when its start X plus the text width passes
                        // ПравыйНижнийУгол.X; for example, X 900 with width 120 and a corner at
                        // 1000 is hidden.
                        if (lX + stringSize.Width > ПравыйНижнийУгол.X)
                            return;
                        if (lX + stringSize.Width < 0)
                            return;

                        int stringY = (int)stringSize.Height + 3;
                        int stringX = (int)stringSize.Width + 3;

                        // The box is 3 px wider and taller than the text and centred on Location:
                        // text 40x14 at (100, 50) gives stringX 43 and stringY 17, so a 43x17 box
                        // at (79, 42) after integer halving.
                        _rectangle = new Rectangle(lX - stringX / 2, lY - stringY / 2, stringX, stringY);

                        g.DrawString(Text, font, brush, _rectangle);
                        if (Selected)
                            g.DrawRectangle(new Pen(brush), _rectangle);
                    }
                }
            }
        }

        public override bool ProcessMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }

        public override bool IsMouseOver(MouseEventArgs e)
        {
            // The hit area is _rectangle grown by 3 px on every side, with the edges counted as
            // inside.
            if (e.Y >= _rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height + 3 && e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
                return true;

            return false;
        }

        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // Records the chart scale at the time of every click, whichever button was pressed.
            _lastScale = Parameters.ChartScale;
            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    // A placement click that lands on a panel is declined, and the label stays
                    // under the cursor.
                    var panel = Data.FindPanelAt(e.Y, Parameters.barsType);
                    if (panel != null) return false;

                    IsUnderCursor = false;
                    // Reapplies the shared defaults through the setters, which write the same
                    // values back to the defaults.
                    Color = DefaultLineColor;
                    TextSize = DefaultTextSize;
                    Location = e.Location;

                    // ShowDialog is modal, so true is returned only after the edit window closes.
                    var window = new ChartWindows.DrawingObjectWindow(OwnerWindow, this);
                    window.ShowDialog();

                    return true;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click opens the editor only for a selected label under the mouse.
                if (Selected && IsMouseOver(e))
                {
                    var window = new ChartWindows.DrawingObjectWindow(OwnerWindow, this);
                    window.ShowDialog();

                    return true;
                }
            }

            return false;
        }

        public override Cursor GetCursor(MouseEventArgs e)
        {
            if (IsUnderCursor)
                return Cursors.Hand;
            if (Selected && IsMouseOver(e))
                return Cursors.SizeAll;

            return base.GetCursor(e);
        }

        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            // During placement the press is not recorded, so it is not available for a later
            // selection toggle.
            if (!IsUnderCursor)
                pressedPosition = e;

            if (IsMouseOver(e) && Selected)
            {
                // Ctrl held at the press marks the coming drag as a copy; ProcessMouseMove reads
                // and clears CTRLPressed.
                if (KeyWorker.PressedKey != null)
                {
                    if (KeyWorker.CtrlPressed)
                        CTRLPressed = true;
                }
                Pressed = true;
                return true;
            }
            return base.ProcessMouseDown(e);
        }

        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            // Releasing any button ends a drag.
            Pressed = false;
            if (e.Button == MouseButtons.Left)
            {
                // Selection toggles only when the release is at exactly the press pixel and over
                // the label; any movement between press and release leaves selection as it was.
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
                // Ctrl-drag: the original is deselected and released, and the clone handles this
                // move and is added to Data.DrawingObjects.
                if (CTRLPressed)
                {
                    CTRLPressed = false;
                    var lf = Clone();
                    Selected = false;
                    Pressed = false;
                    lf.ProcessMouseMove(e);
                    Data.DrawingObjects.Add(lf);
                    return true;
                }

                // A plain drag sets Location to the mouse, so the next Draw centres the text on
                // it.
                Location = e.Location;
                return true;
            }

            return base.ProcessMouseMove(e);
        }

        public override void Reset()
        {
            // A new Label holds the field initial values, size 9 and the initial colour, which
            // ApplySettings copies back, resetting the shared defaults as well.
            var settings = new Label(ChartCore);

            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            // Any failure is logged at debug level and swallowed, so the stored default can stay
            // as it was.
            try
            {
                string sectionName = ResourceStrings.LookupString(-1879452971);
                string objectName = ResourceStrings.LookupString(-1879453476);

                var value = OBVENO.Common.JSONHelper.Serialize(this);
                SettingsStorage.Save(sectionName, objectName, value);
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
                string sectionName = ResourceStrings.LookupString(-1879452971);
                string objectName = ResourceStrings.LookupString(-1879453476);

                var value = SettingsStorage.Load(sectionName, objectName);
                // Only Color, TextSize and whatever ApplyDefault copies are taken from the stored
                // object; Location and Text are kept.
                var obj = OBVENO.Common.JSONHelper.Deserialize<Label>(value);

                ApplySettings(obj);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Copies through the public setters, so the shared defaults follow the applied values.
        /// </summary>
        private void ApplySettings(Label settings)
        {
            Color = settings.Color;
            TextSize = settings.TextSize;

            ApplyDefault(settings);
        }

        public override string ToString()
        {
			return ResourceStrings.LookupString(-1879452978);
		}
    }
}
