/*
 * Draws a draggable horizontal price line, either on the main chart or on an indicator panel held
 * in Owner, and can raise an alert when ticks come near it. Price is the one stored value. Draw
 * turns it into a Y coordinate and records a thin hit band in _drawingRectangle, which IsMouseOver
 * later tests, so hit-testing relies on an earlier Draw. Mouse handling works as a small state
 * machine: a left click while IsUnderCursor places the line, mouse down on the selected line sets
 * Pressed, moves then rewrite Price or clone the line when Ctrl was held, and a release without
 * movement toggles Selected. Setting Color, Width or Style also updates the static defaults used
 * for the next placement, and SaveAsDefault and LoadDefault persist the settings as JSON.
 */
namespace SyveFen.DrawingObjects
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    using OBVENO.Common;
    using OBVENO.Common.Localization;
    using OBVENO.Common.Logging;
    using OBVENO.Types;

    using SyveFen.Alerts;
    using SyveFen.Chartingg;
    using SyveFen.Indicators.other;
    using SyveFen.Properties;

    using ChartWindows;

    [DataContract]
    public class HLine : DrawingObject
    {
        #region Static and constants

        /// <summary>
        /// Shared by every HLine: the Width setter writes it and ProcessMouseClick applies it at
        /// placement, so the last width set on any line becomes the width of the next one placed.
        /// </summary>
        [DataMember]
        public static int DefaultWidth = 1;

        /// <summary>
        /// Written by the Color setter and applied at placement, in the same way as DefaultWidth.
        /// </summary>
        [DataMember]
        public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Color.FromArgb((byte)144, (byte)26, (byte)127, (byte)224);

        /// <summary>
        /// Written by the Style setter, which maps Custom to Solid, so this never holds Custom once
        /// a Style has been set.
        /// </summary>
        [DataMember]
        public static DashStyle DefaultStyle = DashStyle.Solid;
        #endregion
        #region Private fields

        private DashStyle _style;

        [DataMember]
        public double Price;

        /// <summary>
        /// Hit band written by Draw: the full width of ОбластьОтрисовкиКластеров, 4 pixels tall and
        /// centred on the line's Y. Until Draw runs it is the default empty rectangle.
        /// </summary>
        private Rectangle _drawingRectangle;

        /// <summary>
        /// Set in ProcessMouseDown when the selected line is pressed and cleared in ProcessMouseUp;
        /// while it is true, ProcessMouseMove drags or clones the line.
        /// </summary>
        [DataMember]
        public bool Pressed;
        /// <summary>
        /// Largest distance, in the same units as Price, between a scaled tick price and the line
        /// that still triggers an alert.
        /// </summary>
        private int _approximationFilter = 3;

        private string _alert = @"DefaultNotification";

        private System.Drawing.Color _alertforecolor = System.Drawing.Color.FromArgb(255, 247, 249, 249);
        private System.Drawing.Color _alertbackgroundcolor = System.Drawing.Color.FromArgb(255, 75, 72, 72);

        private System.Drawing.Color _color = System.Drawing.Color.FromArgb(144, 26, 127, 244);

        private int _width = 1;
        /// <summary>
        /// Price at which the last alert fired; OnNewTicks skips every tick while Price still
        /// equals it within 0.0001, so each line position alerts once.
        /// </summary>
        private double _lastAlertPrice;

        /// <summary>
        /// Mouse-down arguments kept so ProcessMouseUp can tell a click in place from a drag; not
        /// updated while the line is still being placed.
        /// </summary>
        private MouseEventArgs pressedPosition;

        private bool _useApproximationAlert;

        private string _text;
        #endregion

        public HLine(ChartCore chartbox)
            : base(chartbox)
        {
        }

        #region Properties

        /// <summary>
        /// Enables the approximation alert.
        /// </summary>
        [DataMember]
        [LocalizedCategory(typeof(Resources), "AproximationAlert")]
        [LocalizedDisplayName(typeof(Resources), "UseAlert")]
        public bool UseApproximationAlert
        {
            get => _useApproximationAlert;
            set => _useApproximationAlert = value;
        }

        /// <summary>
        /// Approximation filter.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "AproximationAlert")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "ApproximationFilter")]
        public int ApproximationFilter
        {
            get => _approximationFilter;
            set => _approximationFilter = value;
        }

        /// <summary>
        /// Alert file.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "AproximationAlert")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "AlertFile")]
        public string AlertFile
        {
            get => _alert;
            set => _alert = value;
        }

        /// <summary>
        /// ForeColor for allert.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "AproximationAlert")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "FontColor")]
        public System.Windows.Media.Color AlertForeColor
        {
            get => ColorHelper.To(_alertforecolor);
            set => _alertforecolor = ColorHelper.To(value);
        }

        /// <summary>
        /// Background for allert.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "AproximationAlert")]
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "BackGround")]
        public System.Windows.Media.Color AlertBGColor
        {
            get => ColorHelper.To(_alertbackgroundcolor);
            set => _alertbackgroundcolor = ColorHelper.To(value);
        }

        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "TextLabel")]
        public string Text
        {
            get => _text;
            set => _text = value;
        }

        /// <summary>
        /// Line color.
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color
        {
            get
            {
                return ColorHelper.To(_color);

            }
            set
            {
                _color = ColorHelper.To(value);
                // Also becomes the colour of the next line placed; the property converts between
                // the WPF colour it exposes and the System.Drawing colour that Draw uses.
                DefaultLineColor = value;

            }
        }

        /// <summary>
        /// Display the width of the line.
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                // Values below 1 are clamped, so setting 0 or -5 stores 1, and that clamped value
                // is what goes into DefaultWidth.
                _width = Math.Max(value, 1);
                DefaultWidth = _width;

            }
        }

        /// <summary>
        /// Line type properties.
        /// </summary>
        [DataMember]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style
        {
            get
            {
                return _style;
            }
            set
            {
                // DashStyle.Custom needs a dash pattern that this class never supplies, so it is
                // stored as Solid instead.
                if (value == DashStyle.Custom)
                {
                    value = DashStyle.Solid;
                }

                _style = value;
                DefaultStyle = _style;

            }
        }

        [LocalizedDisplayName(typeof(Resources), "Price")]
        [LocalizedCategory(typeof(Resources), "Pricesettings")]
        public double VisualPrice
        {
            // When Owner is null, Price is stored in scaled units and Parameters.TickSize converts it
            // to the displayed price; with an owner panel, Price is already in display units. The
            // setter applies the inverse, so reading back a written value returns it unchanged
            // apart from rounding.
            get => Owner == null ? Price * Parameters.TickSize : Price;
            set
            {
                if (Owner == null)
                {
                    Price = value / Parameters.TickSize;
                }
                else
                {
                    Price = value;
                }
            }
        }

        #endregion
        #region Public methods

        public override void OnNewTicks(System.Collections.Generic.List<Tick> list)
        {
            // Only main-chart lines with the alert enabled check ticks; panel lines ignore them.
            if (Owner != null || !UseApproximationAlert)
            {
                return;
            }

            foreach (var item in list)
            {
                // After an alert, ticks are skipped until dragging or rescaling moves Price to a
                // new value.
                if (Math.Abs(_lastAlertPrice - Price) <= 0.0001)
                {
                    continue;
                }

                // Ticks arrive unscaled: scale them to the chart's units of Price (as CustomHistogramm
                // does). With the default of 3, a tick within 3 units of the line on either side alerts.
                var tick = Parameters.ChartScale == 1 ? item : item.ScaleIt(Parameters.ChartScale, Parameters.ScaleByLowerValue);
                if (Math.Abs(tick.Print.Price - Price) > ApproximationFilter)
                {
                    continue;
                }

                // Recorded before showing the alert so the remaining ticks in the same batch do
                // not alert again.
                _lastAlertPrice = Price;
                AlertWindow alertWindow = AppSession.Alerts;
                Alert alert = new Alert(Parameters.Layout);
                alert.Instrument = Data.Instrument.Name;
                alert.Time = DateTime.Now;
                // The message template comes from ResourceStrings and is filled with the line's
                // price formatted by GetPriceString.
                alert.Message = string.Format(ResourceStrings.LookupString(-1879452885), GetPriceString(Price));
                alert.ForeGround = AlertForeColor;
                alert.BackGround = AlertBGColor;
                alert.SoundPath = AlertFile;
                alertWindow.ShowAlert(alert);
            }
        }

        public override void Draw(System.Drawing.Graphics g)
        {
            // A line still waiting for placement is not drawn, and _drawingRectangle keeps its
            // earlier value.
            if (IsUnderCursor)
            {
                return;
            }

            int value = 0;
            SolidBrush brush = new SolidBrush(_color);
            if (Owner == null)
            {
                string priceString = GetPriceString(Price);
                // Convert.ToInt32 rounds Price to the nearest row, with ties going to even, so
                // 1500.6 maps to row 1501.
                value = Coordinates.GetRowY(Convert.ToInt32(Price), false);
                // Lines whose Y falls below the bottom of ОбластьОтрисовкиКластеров are not drawn
                // and their hit band is not updated.
                if (value > ОбластьОтрисовкиКластеров.Height)
                {
                    return;
                }

                // In cluster mode with auto-transform on, the line is drawn as a band one price
                // row tall instead of a thin line.
                if (Parameters.barsType == BarsType.Clusters && Parameters.Settings.AutoTransformHorizontalLines)
                {
                    int item = Coordinates.GetRowY(Convert.ToInt32(Price),true);
                    int num = Coordinates.GetRowY(Convert.ToInt32(Price) + 1, true);
                    // The band height is the pixel distance between this row and the next, with a
                    // minimum of 1; rows at y=200 and y=188 give a height of 12.
                    int height2 = Math.Max(1, Math.Abs(num - item));
                    SizeF sizeF = g.MeasureString(priceString, Parameters.Font);
                    // The price label box is 14 pixels tall, centred on the line, running from
                    // value-7 to value+7.
                    int num2 = Convert.ToInt32(7);
                    Rectangle rect = new Rectangle(new Point(ПравыйНижнийУгол.X + 7, value - num2), new Size(Convert.ToInt32(sizeF.Width) + 7, 2 * num2));
                    Rectangle rect2 = new Rectangle(new Point(ПравыйНижнийУгол.X, value - num2), new Size(Parameters.DefaultoffsetX, 2 * num2));
                    Rectangle rect3 = new Rectangle(0, item, ОбластьОтрисовкиКластеров.Width + Parameters.DefaultoffsetX, height2);
                    // When the 14-pixel label is taller than the band, the band stops at the plot
                    // edge and rect2 fills the axis strip at label height behind the price text. A
                    // 12-pixel band, for example, takes this path.
                    if (rect.Height > rect3.Height)
                    {
                        rect3.Width = ОбластьОтрисовкиКластеров.Width;
                    }

                    System.Drawing.Color color = _color;
                    // A fully opaque colour is lowered to alpha 150, so the clusters under the
                    // band stay visible.
                    if (color.A == byte.MaxValue)
                    {
                        color = System.Drawing.Color.FromArgb(150, color);
                    }

                    SolidBrush brush2 = new SolidBrush(color);
                    g.FillRectangle(brush2, rect3);
                    if (rect.Height > rect3.Height)
                    {
                        g.FillRectangle(brush2, rect2);
                    }

                    g.DrawString(priceString, Parameters.Font, new SolidBrush(ColorHelper.To(Parameters.Settings.AxisCurrentForeColor)), rect, StringAxisFormat);
                }
                else
                {
                    // Otherwise the line and its axis price are drawn by НарисоватьЦенуНаОси with
                    // the current width and dash style.
                    НарисоватьЦенуНаОси(priceString, value, new System.Drawing.Pen(ColorHelper.To(Parameters.Settings.AxisCurrentForeColor)), new SolidBrush(ColorHelper.To(Parameters.Settings.AxisCurrentForeColor)), brush, g, ПравыйНижнийУгол.X, StringAxisFormat, true, _width, true, _style);
                }

                _drawingRectangle = new Rectangle(0, value - 2, ОбластьОтрисовкиКластеров.Width, 4);
                if (Selected)
                {
                    // Selection handles are three 8x8 squares centred on the line: one near the
                    // left edge, one near the right edge and one in the middle.
                    Size size = new Size(8, 8);
                    Rectangle rect = new Rectangle(new Point(10, value - 4), size);
                    Rectangle rectangle = new Rectangle(new Point(ОбластьОтрисовкиКластеров.Width - 10, value - 4), size);
                    Rectangle rect2 = new Rectangle(new Point(ОбластьОтрисовкиКластеров.Width / 2 - 4, value - 4), size);
                    g.FillRectangle(brush, rect);
                    g.FillRectangle(brush, rectangle);
                    g.FillRectangle(brush, rect2);
                }
            }
            else
            {
                IPanel panel = (IPanel)Owner;
                // Panel lines outside the panel's cached min/max range are skipped, and their hit
                // band keeps its previous position.
                if (Price > (double)panel.CashMaxValue || Price < (double)panel.CashMinValue)
                {
                    return;
                }

                // Panel labels show the raw Price with a leading space rather than the
                // GetPriceString formatting.
                string priceString = $" {Price}";
                value = panel.GetYByValue(Price);
                string priceString2 = priceString;
                int y = value;
                System.Drawing.Pen pen = new System.Drawing.Pen(ColorHelper.To(Parameters.Settings.AxisCurrentForeColor));
                pen.DashStyle = _style;
                НарисоватьЦенуНаОси(priceString2, y, pen, new SolidBrush(ColorHelper.To(Parameters.Settings.AxisCurrentForeColor)), brush, g, ПравыйНижнийУгол.X, StringAxisFormat, true, _width, true, _style);
                _drawingRectangle = new Rectangle(0, value - 2, ОбластьОтрисовкиКластеров.Width, 4);
                if (Selected)
                {
                    Size size = new Size(8, 8);
                    Rectangle rect = new Rectangle(new Point(10, value - 4), size);
                    Rectangle rectangle2 = new Rectangle(new Point(ОбластьОтрисовкиКластеров.Width - 10, value - 4), size);
                    Rectangle rect2 = new Rectangle(new Point(ОбластьОтрисовкиКластеров.Width / 2 - 4, value - 4), size);
                    g.FillRectangle(brush, rect);
                    g.FillRectangle(brush, rectangle2);
                    g.FillRectangle(brush, rect2);
                }
            }

            // The text label is drawn above the line, right-aligned to plotArea.
            if (Text != string.Empty)
            {
                SizeF sizeF2 = g.MeasureString(Text, Parameters.Font);
                int num3 = (int)sizeF2.Height + 3;
                int num4 = (int)sizeF2.Width + 3;
                // For text measuring 40x14, the box is 43x17, ends at the right edge of plotArea
                // and has its bottom on the line's Y.
                Rectangle rect3 = new Rectangle(Coordinates.plotArea.Width - num4, value - num3, num4, num3);
                g.DrawString(Text, Parameters.Font, brush, rect3);
            }
        }


        public override bool ProcessMouseDoubleClick(MouseEventArgs e)
        {
            // Double clicks are not handled, so returning false leaves them to other handlers.
            return false;
        }

        public override bool IsMouseOver(MouseEventArgs e)
        {
            // Only Y is tested, inclusive at both ends: for a line drawn at y=100 the band is
            // 98..102, at any X.
            if (e.Y < _drawingRectangle.Y)
            {
                return false;
            }

            if (e.Y > _drawingRectangle.Y + _drawingRectangle.Height)
            {
                return false;
            }

            return true;
        }

        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            // The scale at click time is remembered so Recalculate can rescale Price when
            // ChartScale later changes.
            _lastScale = Parameters.ChartScale;
            if (e.Button == MouseButtons.Left)
            {
                if (IsUnderCursor)
                {
                    // Placement attaches the line to the panel under the cursor, if there is one;
                    // otherwise it goes on the main chart using Parameters.topMargin as the price. The
                    // current defaults are applied before Owner is set.
                    IPanel panel = Data.FindPanelAt(e.Y, Parameters.barsType);
                    IsUnderCursor = false;
                    // The defaults go through the property setters, so Width clamping and Style's
                    // Custom mapping apply to them as well.
                    Color = DefaultLineColor;
                    Width = DefaultWidth;
                    Style = DefaultStyle;
                    Owner = panel;
                    Price = ((panel != null) ? panel.GetValueByY(e.Y) : Parameters.topMargin);
                    return true;
                }
            }
            else if (e.Button == MouseButtons.Right && Selected && IsMouseOver(e))
            {
                // A right click on the selected line opens the modal settings dialog for this
                // object.
                new DrawingObjectWindow(OwnerWindow, this).ShowDialog();
                return true;
            }

            return false;
        }
        public override System.Windows.Forms.Cursor GetCursor(MouseEventArgs e)
        {
            // The hand cursor shows while the line is waiting for placement, and the move cursor
            // shows over the selected line.
            if (IsUnderCursor)
            {
                return System.Windows.Forms.Cursors.Hand;
            }

            if (Selected && IsMouseOver(e))
            {
                return System.Windows.Forms.Cursors.SizeAll;
            }

            return base.GetCursor(e);
        }

        public override bool ProcessMouseDown(MouseEventArgs e)
        {
            if (!IsUnderCursor)
            {
                pressedPosition = e;
            }

            if (IsMouseOver(e) && Selected)
            {
                // Holding Ctrl at press time arms cloning, so the next mouse move makes a copy
                // instead of dragging.
                if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
                {
                    CTRLPressed = true;
                }

                Pressed = true;

                // Returning true consumes the press, so the base class does not also handle it.
                return true;
            }

            return base.ProcessMouseDown(e);
        }

        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            // Any button release ends a drag.
            Pressed = false;
            // Selection toggles only on a left release at exactly the press coordinates while over
            // the line; a move of even one pixel counts as a drag.
            if (e.Button == MouseButtons.Left && pressedPosition != null && pressedPosition.X == e.X && pressedPosition.Y == e.Y && IsMouseOver(e))
            {
                Selected = !Selected;
                return true;
            }

            return base.ProcessMouseUp(e);
        }

        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            if (Pressed)
            {
                // CTRLPressed is cleared first, so a press yields one copy. The original is
                // deselected and released, the current move is forwarded to the copy, and the copy
                // is then added to the chart's drawing objects.
                if (CTRLPressed)
                {
                    CTRLPressed = false;
                    DrawingObject o = Clone();
                    Selected = false;
                    Pressed = false;
                    o.ProcessMouseMove(e);
                    Data.DrawingObjects.Add(o);
                    return true;
                }

                // Dragging sets Price from the cursor on the owner panel; on the main chart it
                // uses Parameters.topMargin.
                Price = ((Owner != null) ? (((IPanel)Owner).GetValueByY(e.Y)) : (Parameters.topMargin));
                return true;
            }

            return base.ProcessMouseMove(e);
        }

        #endregion

        public override void Recalculate(ChartCore box)
        {
            base.Recalculate(box);
            // Main-chart Price is stored in scaled units, so a change of ChartScale rescales it by
            // old/new; panel lines are left alone.
            if (Owner == null && _lastScale != Parameters.ChartScale)
            {
                // Going from scale 1 to scale 5 gives a ratio of 0.2, so a Price of 5000 becomes
                // 1000.
                double num = (double)_lastScale / (double)Parameters.ChartScale;
                _lastScale = Parameters.ChartScale;
                Price *= num;
                _lastScale = Parameters.ChartScale;
            }
        }

        public override void Reset()
        {
            // A fresh instance carries the constructor and field defaults, and ApplySettings
            // copies them across.
            HLine settings = new HLine(ChartCore);
            ApplySettings(settings);
        }

        public override void SaveAsDefault()
        {
            try
            {
                // Stored under service "Settings" and key "DefaultHLine", the same pair
                // LoadDefault reads.
                string serviceName = "Settings";
                string fileKey = "DefaultHLine";
                string value = JSONHelper.Serialize(this);
                SettingsStorage.Save(serviceName, fileKey, value);
            }
            catch (Exception e)
            {
                // Failures are only logged at debug level, and nothing is saved.
                LoggerHelper.LogDebug(this, e.Message);
            }
        }

        public sealed override void LoadDefault()
        {
            try
            {
                string data = SettingsStorage.Load("Settings", "DefaultHLine");
                // A missing entry or bad JSON ends up in the catch below, and the current settings
                // stay unchanged.
                HLine settings = JSONHelper.Deserialize<HLine>(data);
                ApplySettings(settings);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private void ApplySettings(HLine settings)
        {
            // Copies only appearance, text and alert settings; Price, Owner and Selected are not
            // touched, so the line stays where it is.
            UseApproximationAlert = settings.UseApproximationAlert;
            ApproximationFilter = settings.ApproximationFilter;
            AlertFile = settings.AlertFile;
            AlertForeColor = settings.AlertForeColor;
            AlertBGColor = settings.AlertBGColor;
            Color = settings.Color;
            Width = settings.Width;
            Style = settings.Style;
            Text = settings.Text;
            ShowBelowChart = settings.ShowBelowChart;
        }

        public override string ToString()
        {
            // A constant name used whenever the object is shown as text.
            return "Horizontal Line";
        }
    }
}
