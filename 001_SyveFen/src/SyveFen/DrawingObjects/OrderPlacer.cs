/*
 * Draws a pair of order labels at the cursor price and turns mouse clicks there into order
 * requests raised through OnCallOpenOrder. Draw and ProcessMouseClick each rebuild a high/low
 * range from the spread, and _price, taken from Parameters.topMargin on every mouse move, is
 * scaled and compared with that range to pick the side and type of order. IsActive and Visible
 * must both be set for anything to be drawn or sent, and the origin must lie inside the cluster
 * and plot areas.
 */
namespace SyveFen.DrawingObjects
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Runtime.Serialization;
	using System.Windows.Forms;
	
	using OBVENO.Common;
	using OBVENO.DataFeedsCore;
	using OBVENO.Types;
	
	using SyveFen.Chartingg;
	
	[DataContract]
	public class OrderPlacer : DrawingObject
	{
		private const int Width = 1;
		
		public bool SpaceIsPressed;
		
		public event Action<decimal, OrderDirections, OrderTypes> OnCallOpenOrder;
		
		/// <summary>
		/// Checked together with Visible by Draw, ProcessMouseClick and GetCursor; with either
		/// false the label is hidden, clicks return false and the base cursor is used.
		/// </summary>
		public bool IsActive;

		public bool Visible;

		private readonly Color _color;
		/// <summary>
		/// Marked as a data member, so it is serialized; ProcessMouseMove overwrites it, and both
		/// Draw and ProcessMouseClick multiply it by ChartScale before comparing it with the range.
		/// </summary>
		[DataMember]
		private double _price;
		private readonly StringFormat _stringFormat;
		private readonly Font _font;

		public OrderPlacer(ChartCore chart = null) : base(chart)
		{
			_color = Color.Gray;
			_font = SystemFonts.DefaultFont;
			// Centering places each letter-and-price text in the middle of its filled rectangle.
			_stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		}
		
		public override void Draw(Graphics g)
		{
			base.Draw(g);
			
			// The cursor price is compared against a range: the spread's last long and short prices where they
			// are nonzero, otherwise best ask and bid, otherwise the last price for both bounds.
			var high = Data.LastClose;
			var low = Data.LastClose;

			if (Data.HasLiveSource())
			{
				if (Data.LiveSource.LastLongPrice != 0)
				{
					high = Data.LiveSource.LastLongPrice;
				}

				if (Data.LiveSource.LastShortPrice != 0)
				{
					low = Data.LiveSource.LastShortPrice;
				}
			}
			else
			{
				if (Data.Instrument.Depth.BestAsk() != null && Data.Instrument.Depth.BestBid() != null)
				{
					high = Data.Instrument.Depth.BestAsk().price;
					low = Data.Instrument.Depth.BestBid().price;
				}
			}

			if (!IsActive)
				return;

			if (!Visible)
				return;

			var top = 0;

			Brush brush, brushTen;

			var brushForText = new SolidBrush(_color);

			const int spacing = 5;
			
			var ticks = GetPriceString(_price);
			// This scaled value, not _price itself, is compared with high and low below.
			var actualY = _price * Parameters.ChartScale;

			top = Parameters.origin.Y;
			
			if (top > ОбластьОтрисовкиКластеров.Height)
				return;

			if (Parameters.origin.X > Coordinates.plotArea.X)
				return;
			
			// Strictly inside the range nothing is drawn: with low 100 and high 101, a value of
			// 100.5 returns here, while 100 or 101 still get labels.
			if (actualY > low && actualY < high)
				return;
			
			var textColor1 = ColorHelper.To(Parameters.Settings.AxisCurrentForeColor);
			
			// The axis price is painted first in AxisCurrentForeColor, then the two order labels
			// over the chart.
			НарисоватьЦенуНаОси(ticks,
			                top,
			                new Pen(textColor1),
			                new SolidBrush(textColor1),
			                brushForText,
			                g,
			                ПравыйНижнийУгол.X,
			                StringAxisFormat,
			                true,
			                1,
			                true, DashStyle.Solid);

			var inversed = ChartCore.TradingManager.TradingSettings.TradingMode == ChartTradingSettings.TradingFromChartMode.LBuyRSell;
			
			// At or below low, the left label is a green B and the right a crimson S; the block
			// below swaps them at or above high.
			var showText = "B" + ticks;
			var showTextTen = "S" + ticks;

			brush = Brushes.Green;
			brushTen = Brushes.Crimson;
			
			if (actualY >= high)
			{
				showText = "S" + ticks;
				showTextTen = "B" + ticks;

				brush = Brushes.Crimson;
				brushTen = Brushes.Green;
			}

			// In LBuyRSell mode the left label is a green B and the right a crimson S on both
			// sides of the range, matching ProcessMouseClick, where the left button buys and the
			// right button sells in this mode.
			if (inversed)
			{
				brush = Brushes.Green;
				brushTen = Brushes.Crimson;
				
				if (actualY >= high)
				{
					showText = "B" + ticks;
					showTextTen = "S" + ticks;
				}
				else
				{
					showText = "B" + ticks;
					showTextTen = "S" + ticks;
				}
			}

			var secondSize = g.MeasureString(showText, _font);
			var width = 0;
			
			// Moves both labels up so their bottom edge stays inside the cluster area.
			if(top + secondSize.Height > ОбластьОтрисовкиКластеров.Height)
			{
				top = ОбластьОтрисовкиКластеров.Height - (int)secondSize.Height;
			}

			// The left label starts at x 0 and is as wide as its text plus 5 px padding on each
			// side.
			var firstTextRectangle = new Rectangle(width, top, (int)secondSize.Width + spacing*2, (int)secondSize.Height);
			var firstSize = g.MeasureString(showTextTen, _font);
			
			var second = width + firstTextRectangle.Width;
			
			// If the right label would pass plotArea.X, both are shifted left so it ends exactly
			// there: with plotArea.X 50, a left label 30 wide and right text 25 wide, 30 + 25 + 10
			// = 65 exceeds 50, so the right label starts at 15 and the left at -15.
			if (second + firstSize.Width + spacing*2 > Coordinates.plotArea.X)
			{
				second = Coordinates.plotArea.X - (int)firstSize.Width - spacing*2;
				firstTextRectangle.X = second - firstTextRectangle.Width;
			}
			
			var secondTextRectangle = new Rectangle(second, top, (int) firstSize.Width + spacing*2, (int)firstSize.Height);
			
			g.FillRectangle(brushTen, secondTextRectangle);
			g.DrawString(showTextTen, _font, Brushes.White, secondTextRectangle, _stringFormat);
			
			g.FillRectangle(brush, firstTextRectangle);
			g.DrawString(showText, _font, Brushes.White, firstTextRectangle, _stringFormat);
		}

		public override bool ProcessMouseDoubleClick(MouseEventArgs e)
		{
			return false;
		}

		public override bool IsMouseOver(MouseEventArgs e)
		{
			return false;
		}

		public override bool ProcessMouseClick(MouseEventArgs e)
		{
			// Same range as in Draw, except for the missing-quote case handled below.
			var high = Data.LastClose;
			var low = Data.LastClose;

			if (Data.HasLiveSource())
			{
				if (Data.LiveSource.LastLongPrice != 0)
				{
					high = Data.LiveSource.LastLongPrice;
				}

				if (Data.LiveSource.LastShortPrice != 0)
				{
					low = Data.LiveSource.LastShortPrice;
				}
			}
			else
			{
				// Unlike Draw, a click without a spread needs both best quotes. It has no
				// fallback to the last price.
				if (Data.Instrument.Depth.BestAsk() == null || Data.Instrument.Depth.BestBid() == null)
					return false;

				high = Data.Instrument.Depth.BestAsk().price;
				low = Data.Instrument.Depth.BestBid().price;
			}

			if (!IsActive)
				return false;

			if (!Visible)
				return false;

			if (Parameters.origin.Y >= ОбластьОтрисовкиКластеров.Height)
				return false;

			if (Parameters.origin.X >= Coordinates.plotArea.X)
				return false;

			// Records the scale used for this click in the inherited _lastScale field.
			_lastScale = Parameters.ChartScale;
			var actualY = _price * _lastScale;
			// Because _lastScale now equals ChartScale, this works out to _price times
			// minPriceStep: with _price 12345 and a step of 0.25 the order price is 3086.25.
			var priceStep = (decimal)(actualY * Parameters.minPriceStep / Parameters.ChartScale);

			var inversed =  ChartCore.TradingManager.TradingSettings.TradingMode == ChartTradingSettings.TradingFromChartMode.LBuyRSell;

			// A true return marks the click as handled; false lets it pass on.
			if (e.Button == MouseButtons.Left)
			{
				if (inversed)
				{
					// In LBuyRSell mode the left button buys: a stop order above high, a limit
					// order otherwise.
					OnCallOpenOrder.SafeInvoke(priceStep, OrderDirections.Buy, actualY > high ? OrderTypes.Stop : OrderTypes.Limit);
					return true;
				}
				
				// In the other mode the left button places limit orders: buy at or below low, sell
				// at or above high.
				if (actualY <= low)
				{
					OnCallOpenOrder.SafeInvoke(priceStep, OrderDirections.Buy, OrderTypes.Limit);
				}
				else if (actualY >= high)
				{
					OnCallOpenOrder.SafeInvoke(priceStep, OrderDirections.Sell, OrderTypes.Limit);
				}
				else
				{
					// A click strictly inside the range raises no order.
					return false;
				}

				return true;
			}

			else if (e.Button == MouseButtons.Right)
			{
				if (inversed)
				{
					// In LBuyRSell mode the right button sells: a stop order below low, a limit
					// order otherwise.
					OnCallOpenOrder.SafeInvoke(priceStep, OrderDirections.Sell, actualY < low ? OrderTypes.Stop : OrderTypes.Limit);
					return true;
				}
				
				// In the other mode the right button places stop orders: sell at or below low, buy
				// at or above high.
				if (actualY <= low)
				{
					OnCallOpenOrder.SafeInvoke(priceStep, OrderDirections.Sell, OrderTypes.Stop);
				}
				else if (actualY >= high)
				{
					OnCallOpenOrder.SafeInvoke(priceStep, OrderDirections.Buy, OrderTypes.Stop);
				}
				else
				{
					return false;
				}

				return true;
			}
			
			
			// Buttons other than left and right are not handled.
			return false;
		}

		public override Cursor GetCursor(MouseEventArgs e)
		{
			// The hand cursor appears only under the same active, visible and in-area conditions
			// that Draw uses.
			if (!IsActive || !Visible)
			{
				return base.GetCursor(e);
			}
			if (Parameters.origin.Y > ОбластьОтрисовкиКластеров.Height)
			{
				return base.GetCursor(e);
			}
			
			if (Parameters.origin.X > Coordinates.plotArea.X)
			{
				return base.GetCursor(e);
			}
			
			return Cursors.Hand;
		}

		public override bool ProcessMouseMove(MouseEventArgs e)
		{
			// Every move resets _price from Parameters.topMargin, so Draw and the next click use
			// the value from the most recent move.
			_price = Parameters.topMargin;
			return base.ProcessMouseMove(e);
		}
		
		/// <summary>
		/// Nothing is rescaled here; _price is replaced on each mouse move instead.
		/// </summary>
		public override void Recalculate(ChartCore box)
		{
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

		public override string ToString()
		{
			return "Лимитный ордер";
		}
	}
}
