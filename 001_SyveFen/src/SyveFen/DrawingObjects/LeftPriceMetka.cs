/*
 * Draws a price tag to the left of a bar: a short horizontal tick ending just before the bar's X,
 * with the price text placed before the tick. Its position is kept as a Price passed to
 * Coordinates.ValueToY plus a bar index FirstPos, and _firstTime stores that bar's time.
 * Recalculate uses _firstTime to find the bar again and rescales Price when the chart scale
 * changes. Placement and dragging take the price and bar under the mouse from Parameters.topMargin
 * and Parameters.bottomMargin. Hit-testing, selection, Ctrl-drag copying and saved defaults follow
 * the same pattern as Label, using the box that Draw caches.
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
    using OBVENO.Indicators;
    using SyveFen.Properties;
    using Point = System.Drawing.Point;
    using System.Windows;

    using Color = System.Windows.Media.Color;   
 
    using System.Runtime.Serialization;
    using OBVENO.Types;

    [DataContract]
    public class LeftPriceMetka : DrawingObject
    {
        [DataMember]
        private double _textSize = 9d;

        private System.Drawing.Color _color = System.Drawing.Color.FromArgb(144, 26, 127, 244);
        /// <summary>
        /// Time of bar FirstPos; Recalculate turns it back into an index.
        /// </summary>
        [DataMember]
        public DateTime _firstTime;
        /// <summary>
        /// -1 until the tag is placed.
        /// </summary>
        [DataMember]
        public int FirstPos = -1;
        /// <summary>
        /// Stored as a double so that scale changes in Recalculate can multiply it without losing
        /// the fraction.
        /// </summary>
        [DataMember]
        public double Price;
        [DataMember]
        public bool Pressed;
        /// <summary>
        /// Text box from the last Draw; IsMouseOver tests against it.
        /// </summary>
        private Rectangle _rectangle;


        private MouseEventArgs pressedPosition;

        public LeftPriceMetka(ChartCore chartbox) : base(chartbox)
        {
        }

        [DataMember]
        public static Color DefaultLineColor = System.Windows.Media.Color.FromArgb(144, 26, 127, 224);

        public static double DefaultTextSize = 9d;

        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "TextSize")]
        [DataMember]
        public double TextSize
        {
            get { return _textSize; }
            // The chained assignment makes this size the default for tags placed later.
            set { _textSize = DefaultTextSize = value; }
        }
        [DataMember]
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Color")]
        public Color Color
        {
            get { return _color.To(); }
            set
            {
                _color = value.To();
                // Any tag's colour change becomes the default for new tags.
                DefaultLineColor = value;
            }
        }

        public override void Draw(Graphics g)
        {
            if (IsUnderCursor) return;
            SolidBrush brush = new SolidBrush(_color);
            if (Owner == null)
            {
                string textPrice = GetPriceString(Price);
                
                // Convert.ToInt32 rounds Price to the nearest integer, with ties going to even,
                // before it is mapped to a pixel row.
                int yPos = Coordinates.ValueToY(Convert.ToInt32(Price));
                // Anchored one pixel left of the X of the bar after FirstPos. In cluster mode it
                // moves left by half of BarWidth.
                int actualCellX = Coordinates.FindColumnAt(FirstPos + 1) - 1;

                if (Parameters.barsType == BarsType.Clusters)
                    actualCellX -= (int) Parameters.BarWidth / 2;

                // A price outside the drawing area's height draws neither the tick nor the text.
                if (yPos > ОбластьОтрисовкиКластеров.Height || yPos < 0) return;

                // The tick is at least 5 px long, even when BarWidth is smaller.
                int width = (int) Parameters.BarWidth;
                if (width < 5) width = 5;

                Pen pen = new Pen(brush);
                // The tick runs from width pixels left of the anchor to the anchor itself, along
                // the price row.
                g.DrawLine(pen, actualCellX - width, yPos, actualCellX, yPos);

                Font font = new Font(Parameters.Font.FontFamily, (float)_textSize);

                SizeF stringSize = g.MeasureString(textPrice, font);

                // The text is skipped when the anchor X is right of ПравыйНижнийУгол.X or
                // negative; the tick is drawn before this check.
                if (actualCellX > ПравыйНижнийУгол.X)
                    return;
                if (actualCellX < 0)
                    return;

                int stringY = (int)stringSize.Height + 3;
                int stringX = (int)stringSize.Width + 3;

                // The box ends at the tick's left end and is centred vertically on the price: text
                // 50x14 with anchor X 300, width 8 and Y 120 gives a 53x17 box at (239, 112).
                _rectangle = new Rectangle(
                    actualCellX - width - stringX,
                    yPos - stringY / 2,
                    stringX, stringY);

                g.DrawString(textPrice, font, brush, _rectangle);
                if (Selected)
                    g.DrawRectangle(new Pen(brush), _rectangle);
            }
        }

        public override bool ProcessMouseDoubleClick(MouseEventArgs e)
        {
            return false;
        }

        public override bool IsMouseOver(MouseEventArgs e)
        {
            // The hit area is the cached box with a 3 px margin on every side.
            if (e.Y >= _rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height + 3 && e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
                return true;

            return false;
        }

        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // This is the reference scale that Recalculate compares with in order to rescale
            // Price.
            _lastScale = Parameters.ChartScale;
            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    var panel = Data.FindPanelAt(e.Y, Parameters.barsType);
                    // A placement click over a panel is declined and the tag stays under the
                    // cursor.
                    if (panel != null) return false;

                    IsUnderCursor = false;
                    Color = DefaultLineColor;
                    // Placement takes price and bar from chart parameters. FirstPos is bottomMargin (the bar under the mouse) - 1,
                    // as in dragging, because Draw reads the bar after FirstPos.
                    Price = Parameters.topMargin;
                    TextSize = DefaultTextSize;
                    FirstPos = Parameters.bottomMargin - 1;
                    // GetTimeByPos turns the bar index into the time that Recalculate relies on.
                    _firstTime = GetTimeByPos(FirstPos);

					// No dialog opens on placement; the tag takes the current defaults.
					return true;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right click opens the editor only for a selected tag under the mouse.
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
            // The press is kept only after placement; ProcessMouseUp compares it with the release
            // point.
            if (!IsUnderCursor)
                pressedPosition = e;

            if (IsMouseOver(e) && Selected)
            {
                // Ctrl at the press marks the drag as a copy for ProcessMouseMove.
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
                    // Ctrl-drag: the original is released and deselected, and the clone takes this
                    // move and joins Data.DrawingObjects.
                    CTRLPressed = false;
                    var lf = Clone();
                    Selected = false;
                    Pressed = false;
                    lf.ProcessMouseMove(e);
                    Data.DrawingObjects.Add(lf);
                    return true;
                }
					
                // The price comes from the owning panel when there is one, otherwise from topMargin (the price under the mouse).
                Price = Owner != null ? ((IPanel)Owner).GetValueByY(e.Y) : Parameters.topMargin;
                FirstPos = Parameters.bottomMargin - 1;
                // The time is refreshed on each move so that Recalculate keeps the tag on the bar
                // it was dropped on.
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
                // FirstPos is rebuilt from _firstTime on each recalculation, so the stored index
                // follows the bar's time.
                FirstPos = GetPosByTime(_firstTime);

                // Price is multiplied by old scale / new scale: going from scale 2 to 4 makes key
                // 0.5, so a Price of 800 becomes 400. _lastScale then takes the new scale so the
                // change is applied once.
                if (_lastScale != Parameters.ChartScale)
                {
                    var key = (double)_lastScale / (double)Parameters.ChartScale;
                    _lastScale = Parameters.ChartScale;
                    Price *= key;
                    _lastScale = Parameters.ChartScale;
                }
            }
        }

        public override void Reset()
        {
            // A new tag supplies the initial size and colour, which ApplySettings copies back
            // along with the shared defaults.
            LeftPriceMetka settings = new LeftPriceMetka(ChartCore);

            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            // Any failure is logged at debug level and swallowed.
            try
            {
				string sectionName = ResourceStrings.LookupString(-1879453006);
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
				string sectionName = ResourceStrings.LookupString(-1879453006);
                string objectName = ResourceStrings.LookupString(-1879453476);

                var value = SettingsStorage.Load(sectionName, objectName);
                // Only Color, TextSize and what ApplyDefault copies are taken; Price and bar are
                // kept.
                var obj = OBVENO.Common.JSONHelper.Deserialize<LeftPriceMetka>(value);

                ApplySettings(obj);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        /// <summary>
        /// Uses the setters, so the shared defaults follow the applied values.
        /// </summary>
        private void ApplySettings(LeftPriceMetka settings)
        {
            Color = settings.Color;
            TextSize = settings.TextSize;

            ApplyDefault(settings);
        }

        public override string ToString()
        {
			return ResourceStrings.LookupString(-1879453033);
		}
    }
}
