/*
 * Draws a full-height vertical marker at a chart column and handles its placement, selection,
 * dragging, Ctrl-drag copying and settings. The line is anchored by _time. Recalculate derives Pos
 * from that time, while placing and dragging set Pos from Parameters.bottomMargin. Draw turns Pos
 * into an x coordinate and caches it in _x for IsMouseOver. Press, move and release share the
 * Pressed and pressedPosition state: a release at the press pixel toggles selection, and a move
 * while pressed relocates the line. Color, Width and Style write through to static defaults that
 * the next placed line picks up, and those defaults can be saved and loaded as JSON through
 * SettingsStorage.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Size = System.Drawing.Size;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Common.Logging;
using OBVENO.Types;
using ChartWindows;

namespace SyveFen.DrawingObjects
{
    [DataContract]
    public class VerticalLine : DrawingObject
    {
        private System.Drawing.Color _color = System.Drawing.Color.DodgerBlue;

        /// <summary>
        /// Static defaults are shared by every VerticalLine: the setters rewrite them and placement
        /// reads them back, so the last values set carry over to the next line.
        /// </summary>
        [DataMember]
        public static int DefaultWidth = 1;

        [DataMember]
        public static Color DefaultLineColor = Colors.DodgerBlue;

        [DataMember]
        public static DashStyle DefaultStyle = DashStyle.Solid;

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

        private DashStyle _style;

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Width))]
        [DataMember]
        public int Width
        {
            get { return _width; }
            set
            {
                // Width never drops below 1; a value of 0 or -3 becomes 1.
                _width = Math.Max(value, 1);
                DefaultWidth = _width;
            }
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.DashStyle))]
        public DashStyle Style
        {
            get { return _style; }
            set
            {
                // Custom is replaced with Solid, since no dash pattern is kept for the pen.
                if (value == DashStyle.Custom)
                    value = DashStyle.Solid;
                _style = value;
                DefaultStyle = _style;
            }
        }

        private int _width = 1;
        /// <summary>
        /// _x is the column x from the latest Draw, or -1 when the column was not found;
        /// IsMouseOver tests against it.
        /// </summary>
        private int _x = 0;

        [DataMember] public DateTime _time;

        [DataMember] public int Pos = -1;

        [DataMember]
        public bool Pressed;
        private MouseEventArgs pressedPosition;

        #region Implementation of IDrawingObject

        public VerticalLine(ChartCore chartbox) : base(chartbox)
        {
        }

        #endregion

        public override void Draw(Graphics g)
        {
            if (IsUnderCursor)
                return;
            int x = 0;
            var p = Coordinates.plotArea.Size;
            x = Coordinates.FindColumnAt(Pos, false);
            _x = x;
            // A value of -1 means Pos has no column on screen; columns past the plot width are
            // skipped as well.
            if (x == -1)
                return;
            if (x > p.Width)
                return;
            // In cluster mode with AutoTransformVerticalLines, the line becomes a filled band one
            // cluster wide, starting at the column found with true. _x still holds the earlier
            // lookup, so hit testing uses that x.
            if (Parameters.BarsType == BarsType.Clusters && Parameters.Settings.AutoTransformVerticalLines)
            {
                x = Coordinates.FindColumnAt(Pos, true);
                var r = new Rectangle(x, 0, Parameters.ClusterWidth, p.Height);
                g.FillRectangle(new SolidBrush(_color), r);
            }
            else
            {
                // The pen width follows Width and its dashes follow Style.
                var pen = new Pen(_color, Width);
                pen.DashStyle = Style;
                g.DrawLine(pen, new Point(x, 0),
                    new Point(x, p.Height));
            }

            if (Selected)
            {
                // Selection shows three 8x8 handles centred horizontally on x: near the top, near
                // the bottom and at mid-height.
                var size = new Size(8, 8);
                var p1 = new Rectangle(new Point(x - 4, 10), size);
                var p2 = new Rectangle(new Point(x - 4, p.Height - 10), size);
                var p3 = new Rectangle(new Point(x - 4, p.Height / 2 - 4), size);
                g.FillRectangle(new SolidBrush(_color), p1);
                g.FillRectangle(new SolidBrush(_color), p2);
                g.FillRectangle(new SolidBrush(_color), p3);
            }
        }

        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // Any exception while placing or opening the settings window is swallowed, and the
            // click is reported as unhandled.
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (IsUnderCursor)
                    {
                        // Placement takes the column from Parameters.bottomMargin, stores its time
                        // and then applies the shared defaults.
                        Pos = Parameters.bottomMargin;
                        _time = GetTimeByPos(Pos);

                        Color = DefaultLineColor;
                        Width = DefaultWidth;
                        Style = DefaultStyle;
                        IsUnderCursor = false;
                        return true;
                    }
                }
                else if (e.Button == MouseButtons.Right && Selected && IsMouseOver(e))
                {
                    var window = new DrawingObjectWindow(OwnerWindow, this);
                    window.ShowDialog();
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public override bool ProcessMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }


        public override bool IsMouseOver(MouseEventArgs e)
        {
            // Reports a hit whenever Parameters.bottomMargin equals Pos, whatever the pointer X,
            // or when X is within one pixel of _x, which gives a strip 3 px wide.
            if (Parameters.bottomMargin == Pos)
                return true;
            if (e.X == _x || e.X == _x+1 || e.X == _x-1)
                return true;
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
            // Only a placed line records the press, so the placing click cannot toggle selection.
            if (!IsUnderCursor)
                pressedPosition = e;
            if (IsMouseOver(e) && Selected)
            {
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
                // Selection toggles only on a release at the exact press pixel while over the
                // line; a release at another pixel counts as a drag.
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
                    // A Ctrl-drag copies the line: the original is deselected and released, the
                    // copy is given this move, and BackupDrawingObjects runs before the copy is
                    // added.
                    CTRLPressed = false;
                    var clone = Clone();
                    Selected = false;
                    Pressed = false;
                    clone.ProcessMouseMove(e);
                    Data.BackupDrawingObjects();
                    Data.DrawingObjects.Add(clone);
                    return true;
                }
                // Dragging moves the line to the column from Parameters.bottomMargin and
                // re-anchors _time to it.
                Pos = Parameters.bottomMargin;
                _time = GetTimeByPos(Pos);
                return true;
            }

            return base.ProcessMouseMove(e);
        }

        public override void Recalculate(ChartCore box)
        {
            // Pos is rebuilt from the stored _time against the given chart, so the line stays on
            // the same time when column positions shift.
            ChartCore = box;
            Pos = GetPosByTime(_time);
        }

        public override void Reset()
        {
            // Color, width and style are copied from a freshly constructed line, which also
            // rewrites the static defaults.
            var settings = new VerticalLine(ChartCore);
            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            // Errors while saving or loading defaults are logged at debug level and swallowed,
            // leaving the current values as they are.
            try
            {
                var module = "SyveFen";
                var key = "VerticalLineDefaultSettings";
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
                var key = "VerticalLineDefaultSettings";
                var value = SettingsStorage.Load(key, module);

                var defaultSettings = JSONHelper.Deserialize<VerticalLine>(value);
                var currentSettings = this;

                currentSettings.ApplySettings(defaultSettings);
            }
            catch (Exception ex)
            {
                this.LogDebug(ex.Message);
            }
        }


        /// <summary>
        /// Reset and LoadDefault both use this method. The setters clamp the width, replace a
        /// Custom style and update the static defaults before the source object goes to
        /// ApplyDefault.
        /// </summary>
        private void ApplySettings(VerticalLine settings)
        {
            Color = settings.Color;
            Width = settings.Width;
            Style = settings.Style;
            ApplyDefault(settings);
        }

        public override string ToString()
        {
            return "Vertical line";
        }
    }
}
