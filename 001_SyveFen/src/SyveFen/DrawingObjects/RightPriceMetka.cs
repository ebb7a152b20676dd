/*
 * A chart drawing object that marks a price with a short horizontal tick and a price label to its
 * right. Draw stores the label's bounds in _rectangle, and the hit test, the cursor choice and the
 * mouse handlers all test against those bounds. While IsUnderCursor is set, the mark is not drawn,
 * and a left click places it. After that, a press and release at the same point toggles selection,
 * and a drag while Pressed moves it, or copies it when Ctrl was held at the press. Recalculate
 * maps the stored time back to a column and rescales Price when the chart scale changes. The Color
 * and TextSize setters also write the static defaults that the next placed mark starts from.
 */
namespace SyveFen.DrawingObjects
{
	using System;
	using System.Drawing;
	using System.Runtime.Serialization;
	using System.Windows;
	using System.Windows.Forms;
	using System.Windows.Media;

	using global::SyveFen.Chartingg;
	using global::SyveFen.Indicators.other;
	using global::SyveFen.Properties;
	using global::OBVENO.Common;
	using global::OBVENO.Common.Localization;
	using global::OBVENO.Common.Logging;
	using global::OBVENO.Types;
	using global::ChartWindows;

	[DataContract]
	public class RightPriceMetka : DrawingObject
	{
		[DataMember]
		public static System.Windows.Media.Color DefaultLineColor = System.Windows.Media.Color.FromArgb((byte)144, (byte)26, (byte)127, (byte)224);

		public static double DefaultTextSize = 9;

		/// <summary>
		/// Time anchor of the mark's column; Recalculate turns it back into FirstPos so the mark
		/// follows its bar when columns shift.
		/// </summary>
		[DataMember]
		public DateTime _firstTime;

		[DataMember]
		public int FirstPos = -1;

		[DataMember]
		public double Price;

		/// <summary>
		/// Set by ProcessMouseDown when a selected mark is hit and cleared on mouse up; while true,
		/// ProcessMouseMove drags the mark.
		/// </summary>
		[DataMember]
		public bool Pressed;

		[DataMember]
		private double _textSize = 9;

		private System.Drawing.Color _color = System.Drawing.Color.FromArgb(144, 26, 127, 244);

		/// <summary>
		/// Label bounds from the last Draw. Before the first draw it is an empty rectangle at the
		/// origin, so only points within 3 pixels of the top-left corner hit.
		/// </summary>
		private Rectangle _rectangle = new Rectangle();

		/// <summary>
		/// Compared in ProcessMouseUp to tell a click without movement from a drag.
		/// </summary>
		private MouseEventArgs pressedPosition;

		public RightPriceMetka(ChartCore chartbox)
			: base(chartbox)
		{
		}

		[LocalizedDisplayName(typeof(Resources), "TextSize")]
		[DataMember]
		public double TextSize
		{
			get { return _textSize; }
			// Also updates DefaultTextSize, so the next placed mark uses this size.
			set
			{
				var value2 = value;
				_textSize = value2;
				DefaultTextSize = value2;
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Color")]
		[DataMember]
		public System.Windows.Media.Color Color
		{
			get
			{
				return _color.To();
			}
			set
			{
				_color = value.To();
				DefaultLineColor = value;
			}
		}

		public override void Draw(Graphics g)
		{
			// A mark still following the cursor has not been placed yet, so nothing is drawn.
			if (IsUnderCursor)
			{
				return;
			}

			var brush = new SolidBrush(_color);
            if (Owner == null)
            {
                var priceString = GetPriceString(Price);

                var pen = new System.Drawing.Pen(brush);
                var y = Coordinates.GetRowY(Convert.ToInt32(Price), false);
                // In Clusters mode the x position moves by half a bar width, to the column centre.
                var x = Coordinates.FindColumnAt(FirstPos - 1, false);
                if (Parameters.barsType == BarsType.Clusters)
                {
                    x += Parameters.BarWidth / 2;
                }

                // Rows above or below ОбластьОтрисовкиКластеров are skipped.
                if (y > ОбластьОтрисовкиКластеров.Height || y < 0)
                {
                    return;
                }

                // The tick is one bar wide but at least 5 pixels, so a BarWidth of 3 gives 5.
                var tipSize = Parameters.BarWidth;
                if (tipSize < 5)
                {
                    tipSize = 5;
                }

                g.DrawLine(pen, x, y, x + tipSize, y);   
                var font = new Font(
                    Parameters.Font.FontFamily,
                    (float)_textSize);
                var size = g.MeasureString(priceString, font);

                // The label is dropped if it would extend past ПравыйНижнийУгол.X.
                if (x + size.Width + tipSize > ПравыйНижнийУгол.X)
                {
                    return;
                }

                if (x + size.Width + tipSize < 0)
                {
                    return;
                }

                // Adds 3 pixels of padding and centres the label on y; for a text height of 12.4,
                // height is 15 and the top is at y - 7.
                var height = (int)size.Height + 3;
                var width = (int)size.Width + 3;
                    
                _rectangle = new Rectangle(x + tipSize, y - height/2, width, height);
                g.DrawString(priceString, font, brush, _rectangle);
                if (Selected)
                {
                    g.DrawRectangle(new System.Drawing.Pen(brush), _rectangle);
                }
            }
        }

		public override bool ProcessMouseDoubleClick(MouseEventArgs e)
		{
			return false;
		}

		public override bool IsMouseOver(MouseEventArgs e)
		{
			// Allows 3 pixels of slack on each side; with X 100 and width 40, hits run from X 97
			// to 143.
			if (e.Y >= this._rectangle.Y - 3 && e.Y <= _rectangle.Y + _rectangle.Height + 3 &&
				e.X >= _rectangle.X - 3 && e.X <= _rectangle.X + _rectangle.Width + 3)
			{
				return true;
			}

			return false;
		}

		public override bool ProcessMouseClick(MouseEventArgs e)
		{
			// Records the scale that Recalculate compares against.
			this._lastScale = Parameters.ChartScale;

			if (e.Button == MouseButtons.Left)
			{
				if (IsUnderCursor)
				{
					// A click over a panel is not consumed, and the mark stays unplaced.
					var panel = Data.FindPanelAt(e.Y, Parameters.barsType);
					if (panel != null)
					{
						return false;
					}

					IsUnderCursor = false;
					// Setting Color and TextSize from the defaults also writes them back to the
					// statics.
					Color = DefaultLineColor;
					Price = Parameters.topMargin;
					TextSize = DefaultTextSize;
					FirstPos = Parameters.bottomMargin + 1;
					this._firstTime = GetTimeByPos(FirstPos);
					return true;
				}
			}
			else if (e.Button == MouseButtons.Right && Selected && IsMouseOver(e))
			{
				var window = new DrawingObjectWindow(OwnerWindow, this);
				((Window)window).ShowDialog();
				return true;
			}

			return false;
		}

		public override Cursor GetCursor(MouseEventArgs e)
		{
			if (this.IsUnderCursor)
			{
				return System.Windows.Forms.Cursors.Hand;
			}
			else if (this.Selected && this.IsMouseOver(e))
			{
				return System.Windows.Forms.Cursors.SizeAll;
			}

			return base.GetCursor(e);
		}

		public override bool ProcessMouseDown(MouseEventArgs e)
		{
			// The press point is kept only after the mark is placed.
			if (!IsUnderCursor)
			{
				this.pressedPosition = e;
			}

			if (IsMouseOver(e) && Selected)
			{
				// Ctrl at the press turns the next drag into a copy.
				if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
				{
					CTRLPressed = true;
				}

				this.Pressed = true;
				return true;
			}

			return base.ProcessMouseDown(e);
		}

		public override bool ProcessMouseUp(MouseEventArgs e)
		{
			Pressed = false;
			if (e.Button == MouseButtons.Left)
			{
				if (this.pressedPosition != null &&
					this.pressedPosition.X == e.X && this.pressedPosition.Y == e.Y && this.IsMouseOver(e))
				{
					Selected = !Selected;
					return true;
				}
			}

			return base.ProcessMouseUp(e);
		}

		public override bool ProcessMouseMove(MouseEventArgs e)
		{
			if (this.Pressed)
			{
				// The original mark is deselected and stops dragging. The clone receives this move
				// event and is added to the drawing list.
				if (CTRLPressed)
				{
					CTRLPressed = false;
					var newLine = Clone();
					Selected = false;
					Pressed = false;
					newLine.ProcessMouseMove(e);
					Data.DrawingObjects.Add(newLine);
					return true;
				}

				// With an owner, Price follows the cursor's value on that panel; without one, it
				// is reset to topMargin.
				this.Price = this.Owner != null ? ((IPanel)this.Owner).GetValueByY(e.Y) : Parameters.topMargin;
				this.FirstPos = Parameters.bottomMargin + 1;
				this._firstTime = GetTimeByPos(FirstPos);

				return true;
			}

			return base.ProcessMouseMove(e);
		}

		public override void Recalculate(ChartCore box)
		{
			base.Recalculate(box);
			if (Owner == null)
			{
				FirstPos = GetPosByTime(_firstTime);
				if (_lastScale != Parameters.ChartScale)
				{
					// Scales Price by the old-to-new ratio; going from scale 2 to 4 gives 0.5, so
					// 100 becomes 50.
					var change = (double)_lastScale / (double)Parameters.ChartScale;
					_lastScale = Parameters.ChartScale;
					Price *= change;
					_lastScale = Parameters.ChartScale;
				}
			}
		}

		public override void Reset()
		{
			// A fresh instance carries the field-initializer colour and size; applying it also
			// overwrites the static defaults.
			var settings = new RightPriceMetka(ChartCore);
			ApplySettings(settings);
		}

		public override void SaveAsDefault()
		{
			try
			{
				// The same folder and name keys are used by LoadDefault.
				var folder = ResourceStrings.LookupString(-1879452669);
				var name = ResourceStrings.LookupString(-1879453476);

				var json = JSONHelper.Serialize(this);
				SettingsStorage.Save(folder, name, json);
			}
			catch (Exception ex)
			{
				// Failures are only logged, and the current settings are kept.
				this.LogDebug(ex.Message);
			}
		}

		public sealed override void LoadDefault()
		{
			try
			{
				var json = SettingsStorage.Load(ResourceStrings.LookupString(-1879452669), ResourceStrings.LookupString(-1879453476));
				var settings = JSONHelper.Deserialize<RightPriceMetka>(json);
				this.ApplySettings(settings);
			}
			catch (Exception ex)
			{
				this.LogDebug(ex.Message);
			}
		}

		/// <summary>
		/// Copies colour and size through the setters, so the static defaults change too, then
		/// hands the rest to ApplyDefault.
		/// </summary>
		private void ApplySettings(RightPriceMetka settings)
		{
			Color = settings.Color;
			TextSize = settings.TextSize;
			this.ApplyDefault(settings);
		}

		public override string ToString()
		{
			return ResourceStrings.LookupString(-1879451673);
		}
	}
}
