/*
 * Draws an open position at its average price, as an axis price label, a line running left by
 * PositionOffset, a PnL box, a volume box and a close grip, and closes the position when the grip
 * is left-clicked. Draw stores the grip rectangle and the span up to the PnL box in _position and
 * _priceRectangle, and IsMouseOver hit-tests mouse events against these last drawn rectangles.
 * IsMouseOver also sets _inGrip, which Draw, ProcessMouseClick and GetCursor then read, so a hit
 * test has to come before the click that closes the position. The ShowPosition setting and a zero
 * or missing position hide the object and turn off its mouse handling.
 */
namespace SyveFen.DrawingObjects
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore;
	using OBVENO.Types;
	
	using SyveFen.Chartingg;
	
	using Color = System.Drawing.Color;
	using Point = System.Drawing.Point;
	using Rectangle = System.Drawing.Rectangle;

	public class PositionObject : DrawingObject
	{
		public Position Position;
		
		private readonly StringFormat _stringFormat;
		private double _price;
		private Rectangle _priceRectangle;
		private Rectangle _position;
		/// <summary>
		/// _inGrip holds the result of the last grip hit test; _colorsChanged makes the first Draw
		/// build the brushes.
		/// </summary>
		private bool _inGrip, _colorsChanged;
		private Brush _positiveBrush;
		private Brush _negativeBrush;
		private Brush _positiveVolumeBrush;
		private Brush _negativeVolumeBrush;
		private Brush _pnlTextBrush;
		private Brush _pnlBrush;
		private Pen _pen;
		private Brush _gripBrush;
		private readonly TradingManager _tradingManager;

		public PositionObject(Position position, TradingManager tradingManager, ChartCore chart) : base(chart)
		{
			Position = position;
			_tradingManager = tradingManager;
			_stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
			// Brushes are not built here; the first Draw with a nonzero position calls
			// UpdateColors, and only the constructor sets this flag, so later rebuilds need a
			// direct UpdateColors call.
			_colorsChanged = true;
		}

		public override void Draw(Graphics g)
		{
			try
			{
				Size = 0;

				if (Position == null || Position.Volume == 0)
					return;
			
				if (_colorsChanged)
				{
					_colorsChanged = false;
					UpdateColors();
				}
				
				if (Position == null || Position.Volume == 0)
					return;

				if (_tradingManager.TradingSettings.ShowPosition == ChartTradingSettings.TradingObjectVisibility.Hidden)
					return;
				
				// In this mode the position is drawn only while Parameters.autoScroll is true;
				// IsMouseOver and ProcessMouseClick use the same test.
				if (_tradingManager.TradingSettings.ShowPosition == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled && !Parameters.autoScroll)
					return;
	            
				// Average price converted to price steps: 101.5 with a step of 0.25 gives 406.
				_price = (double)Position.AveragePrice/Parameters.minPriceStep;
				
				var brush = _pnlBrush; 

				// A PnL of exactly zero keeps the background brush.
				if (Position.UnrealizedPnL > 0)
					brush = _positiveBrush;
				
				if (Position.UnrealizedPnL < 0)
					brush = _negativeBrush;

				var volumeBrush = _positiveVolumeBrush;
				
				if (Position.Volume < 0)
					volumeBrush = _negativeVolumeBrush;

				var priceTextTop = GetPriceString(_price);
				// Convert.ToInt32 rounds the step count to the nearest integer to choose the row.
				var top = Coordinates.GetRowY(Convert.ToInt32(_price), false);

				if (top > ОбластьОтрисовкиКластеров.Height)
				{
					return ;
				}

				var x = _tradingManager.TradingSettings.PositionOffset;

				const int width = 1;
				
				НарисоватьЦенуНаОси(priceTextTop, top , _pen, _pnlTextBrush, brush, g, ПравыйНижнийУгол.X, StringAxisFormat, false, 1, false, DashStyle.Solid);

				g.DrawLine(new Pen(brush), ПравыйНижнийУгол.X, top, ПравыйНижнийУгол.X - x, top);
				
				
				
				const int spacingHeight = 14;
				
				var pnlString = GetPnl(Position);

				// With PnL mode None the PnL box has no width, otherwise it is at least 70 px or
				// the text width plus 5.
				var PnlWidth = _tradingManager.TradingSettings.PnLMode == ChartTradingSettings.PnlType.None ? 0 : Math.Max(70, (int)g.MeasureString(pnlString, Parameters.titleFont).Width + 5);
					
				// Boxes are 14 px tall and centered on the price row.
				var pnlRectangle = new Rectangle(ПравыйНижнийУгол.X - x - PnlWidth, top - 7, PnlWidth, 14);
				
				if (PnlWidth > 0)
				{
					g.FillRectangle(brush, pnlRectangle);
					g.DrawRectangle(_pen, pnlRectangle);
					g.DrawString(pnlString, Parameters.titleFont, _pnlTextBrush, pnlRectangle, _stringFormat);
				}
				
				// Boxes are laid out right to left from the line's left end: with the corner at
				// 800, offset 100 and PnL width 70, the PnL box spans 630–700, the volume box
				// 605–630 and the grip 591–605.
				var volumeRectangle = new Rectangle(ПравыйНижнийУгол.X - x - PnlWidth - 25, top - 7, 25, spacingHeight);
				
				g.FillRectangle(_pnlBrush, volumeRectangle);
				g.DrawRectangle(_pen, volumeRectangle);

				g.DrawString(Position.Volume.ToString(), Parameters.titleFont, volumeBrush, volumeRectangle, _stringFormat);
				
				const int gripSpacing = 14;
				
				var height = top-7;
				var gripStartPoint = ПравыйНижнийУгол.X - x - PnlWidth - 25 - gripSpacing;
				
				_position = new Rectangle(gripStartPoint, height, gripSpacing, gripSpacing);
				
				g.FillRectangle(_gripBrush, _position);
				g.DrawRectangle(_pen, _position);

				// A hovered grip shows a 10 px cross inset by 2 px; otherwise the cross is 6 px
				// and inset by 4 px.
				if (_inGrip)
				{
					g.DrawLine(_pen, gripStartPoint + width*2, height + width*2, gripStartPoint + width*2 + 10,height + width*2 + 10);
					g.DrawLine(_pen, gripStartPoint + width*2, height + width*2 + 10, gripStartPoint + width*2 + 10, height + width*2);
				}
				else
				{
					g.DrawLine(_pen, gripStartPoint + width*4, height + width*4, gripStartPoint + width*4 + 6,height + 6 + width*4);
					g.DrawLine(_pen, gripStartPoint + width*4, height + 6 + width*4, gripStartPoint + width*4 + 6, height + width*4);
				}
				
				// The clickable span runs from the grip's left edge to the PnL box's right edge;
				// IsMouseOver tests this and the grip rectangle.
				_priceRectangle = new Rectangle(_position.X, _position.Y, pnlRectangle.X + pnlRectangle.Width - _position.X, 14);
			}
			catch(Exception exc)
			{
				// A drawing error is logged and swallowed, leaving the hit rectangles from the
				// previous draw.
				this.LogError(String.Empty, exc);
			}
		}

		private string GetPnl(Position position)
        {
        	// A placeholder is shown when there is no open volume.
        	if(position == null || position.Volume == 0)
        		return "........";
        	
            switch (_tradingManager.TradingSettings.PnLMode)
            {
                case ChartTradingSettings.PnlType.Money:
                    return $"{position.UnrealizedPnL} {position.GetCurrencyString()}";
                case ChartTradingSettings.PnlType.Ticks:
                    // PnL in ticks divides by the absolute volume times the tick cost: 50 over 2 ×
                    // 12.5 gives 2, for long and short positions alike.
                    return "" + position.UnrealizedPnL / (Math.Abs(position.Volume) * position.Security.TickCost);
                case ChartTradingSettings.PnlType.Percent:
                    // With a zero balance the percentage is skipped and control falls to the
                    // volume text below.
                    if (position.Portfolio.Balance != 0)
                    {
                        return $"" + (position.UnrealizedPnL * 100) / position.Portfolio.Balance;
                    }

                    break;
                case ChartTradingSettings.PnlType.None:
                    return string.Empty;
            }

            // Reached for a zero balance in Percent mode and for any other mode value.
            return position.Volume.ToString();
        }

		public override bool ProcessMouseDoubleClick(MouseEventArgs e)
		{
			return false;
		}

		public override bool IsMouseOver(MouseEventArgs e)
		{
			if (Position == null)
				return false;
			
			if (_tradingManager.TradingSettings.ShowPosition == ChartTradingSettings.TradingObjectVisibility.Hidden)
				return false;					
				
			if (_tradingManager.TradingSettings.ShowPosition == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled
			    && !Parameters.autoScroll)
				return false;
				
			if (Position.Volume == 0)
				return false;
			var isMouseOver = false;
			
			// Bounds are inclusive on both ends; before the first Draw both rectangles are empty
			// at 0,0, so only that point matches.
			_inGrip = (e.Y >= _position.Y) && (e.Y <= _position.Y + _position.Height) && (e.X >= _position.X) && (e.X <= _position.X + _position.Width);
			
			if (_inGrip)
				isMouseOver = true;
			
			if (e.Y >= _priceRectangle.Y && e.Y <= _priceRectangle.Y + _priceRectangle.Height && e.X >= _priceRectangle.X && e.X <= _priceRectangle.X + _priceRectangle.Width)
				isMouseOver = true;
			
			return isMouseOver;
		}

		public override bool ProcessMouseClick(MouseEventArgs e)
		{
			if (Position == null)
				return false;

			if (Position.Volume == 0)
				return false;
			
			if (_tradingManager.TradingSettings.ShowPosition == ChartTradingSettings.TradingObjectVisibility.Hidden)
				return false;
				
			if (_tradingManager.TradingSettings.ShowPosition == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled
			    && !Parameters.autoScroll)
				return false;
			
			// Only a left click that the last hit test placed on the grip closes the position.
			if (_inGrip && e.Button == MouseButtons.Left)
			{	
				// A refused check still returns true, so the click is consumed without closing.
				if (!_tradingManager.CheckAllowingToOpenPosition("Невозможно закрыть позицию"))
					return true;

				// Exceptions from ClosePosition are logged, and _inGrip is cleared either way.
				try
				{
					this.LogInfo($"Close: {Position}");
					_tradingManager.ClosePosition(Position);
				}
				catch (Exception exc)
				{
					this.LogError(String.Empty, exc);
				}

				_inGrip = false;
				
				return true;
			}
			return false;
		}

		public override Cursor GetCursor(MouseEventArgs e)
		{
			if (Position == null || Position.Volume == 0)
				return base.GetCursor(e);
			
			// Reads _inGrip from the previous hit test before IsMouseOver refreshes it below.
			if (_inGrip)
				return Cursors.Hand;
				
			if (Selected && IsMouseOver(e))
				return Cursors.SizeAll;
				
			return base.GetCursor(e);
		}

		public override bool ProcessMouseDown(MouseEventArgs e)
		{
			if (Position == null || Position.Volume == 0)
				return false;
			
			// A left press over a selected position is consumed, and CTRLPressed records whether
			// Ctrl was held.
			if (IsMouseOver(e) && Selected && e.Button == MouseButtons.Left)
			{
				if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
					CTRLPressed = true;
				
				return true;
			}

			return base.ProcessMouseDown(e);
		}
		
		public override bool ProcessMouseMove(MouseEventArgs e)
		{		
			if (Position == null)
				return false;
			
			if (Position.Volume == 0)
				return false;
			
			// This call refreshes _inGrip, which the redraw and the next click rely on.
			if (IsMouseOver(e))
				return true;
			
			if (_inGrip)
				return true;

			return base.ProcessMouseMove(e);
		}
		
		public override void Recalculate(ChartCore box)
		{
			base.Recalculate(box);

			if (Owner != null)
				return;

			// Rescales _price by old scale over new: going from 2 to 4 halves it, so 406 becomes
			// 203.
			if (_lastScale != Parameters.ChartScale)
			{
				var scaleCoeff = _lastScale / (double)Parameters.ChartScale;
				_lastScale = Parameters.ChartScale;

				_price *= scaleCoeff;

				_lastScale = Parameters.ChartScale;
			}
		}

		public override void Reset()
		{
		}

		public override void SaveAsDefault()
		{
		}

		public sealed override void LoadDefault()
		{
		}
		
		public override void UpdateColors()
		{
			_positiveVolumeBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.PositionPositiveVolumeColors));
			_negativeVolumeBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.PositionNegativeVolumeColors));

			_pnlTextBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.PositionTextColors));

			_pnlBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.PositionBackGround));

			// The pen uses the background color, so borders and the grip cross are drawn in it.
			_pen = new Pen(_pnlBrush);

			_positiveBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.PositionPositive));
			
			_negativeBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.PositionNegative));
			
			_gripBrush = new SolidBrush(ColorHelper.To(_tradingManager.TradingSettings.ClosepositionColor));
		}

		public override string ToString()
		{
			return "Графическое представление открытой позиции";
		}
	}
}
