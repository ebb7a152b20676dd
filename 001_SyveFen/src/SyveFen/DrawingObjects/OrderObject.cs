/*
 * Draws one or more working orders at a shared price as a horizontal chart line with an axis price
 * tag, a type label, a quantity box and a cancel box, and turns mouse input on those areas into
 * cancel or price-change requests. Draw lays out the rectangles on each frame and stores them in
 * fields, so IsMouseOver and the mouse handlers hit-test against wherever the order was last
 * drawn. A left press sets Pressed, mouse moves update the pending _modifiedPrice, and mouse up
 * clones each order at the new price and hands old and new to the trading manager. Every handler
 * returns early when the trading settings hide orders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Chartingg;
using System.Runtime.Serialization;

namespace SyveFen.DrawingObjects
{
    // ReSharper disable once UnusedMember.Global
    public class OrderObject : DrawingObject
    {

        /// <summary>
        /// Set by a left press over any hit area and cleared on mouse up; while true the order
        /// draws semi-transparent and IsMouseOver always reports a hit.
        /// </summary>
        [DataMember] public bool Pressed;


        private readonly StringFormat FormatSF;

        /// <summary>
        /// Order price in ticks (price divided by tick size), recomputed from the order on every
        /// Draw.
        /// </summary>
        private double _price;

        /// <summary>
        /// Pending target price in ticks; zero means no modification is pending, and ProcessMouseUp
        /// always puts it back to zero.
        /// </summary>
        private int _modifiedPrice;

        /// <summary>
        /// Spans from the cancel box's left edge to the type label's right edge, covering cancel,
        /// quantity and label boxes as one hit area.
        /// </summary>
        private Rectangle _rectDel;

        /// <summary>
        /// Draw shows the first active order (or simply the first one when IsVirtualOCO), but
        /// cancel and modify act on every entry in the list.
        /// </summary>
        readonly List<Order> _orders;

        private Color _color;
        private Color _stopColor;
        private Color _textColor;

		/// <summary>
		/// Multiplied by 120 pixels in Draw to push the label boxes further left.
		/// </summary>
		readonly int _additionalOffceFromVolume;

		readonly TradingManager _trader;
        private Rectangle _cancelingRectangle;
        private bool _cancelingRectangleMouseOver;
        /// <summary>
        /// Makes only the first Draw call load colors from the settings.
        /// </summary>
        private bool _redraw = true;
        /// <summary>
        /// A strip 4 pixels tall over the order line, used as a hit area.
        /// </summary>
        private Rectangle _moveAreaRect;
        /// <summary>
        /// When true, Draw uses the first order whatever its state, shows its QuantityToFill and
        /// paints it orange.
        /// </summary>
        public bool IsVirtualOCO { get; set; }

        public OrderObject(List<Order> orders, int additionalOffset, TradingManager trader, ChartCore chart) : base(chart)
        {
            _orders = orders;
            _additionalOffceFromVolume = additionalOffset;
            _trader = trader;
            FormatSF = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        }
		/// <summary>
		/// Reads limit, stop and text colors from the trading settings; Draw calls it on its first
		/// pass.
		/// </summary>
		public override void UpdateColors()
		{
			_color = _trader.TradingSettings.LimitColors.To();
			_stopColor = _trader.TradingSettings.StopColor.To();
			_textColor = _trader.TradingSettings.OrderstextColor.To();
		}
		public override void Draw(Graphics g)
        {
            try
            {
	            if (_redraw)
	            {
		            _redraw = false;
		            UpdateColors();
	            }
	            if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.Hidden)
                    return;
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled && !Parameters.ChartTraderIsEnabled)
                    return;
                // With no active order and IsVirtualOCO off, nothing is drawn and the stored hit
                // rectangles keep their last values.
                var order = _orders.FirstOrDefault(x => x.State == OrderStates.Active);
                if (IsVirtualOCO)
                    order = _orders.First();
                if (order == null)
                    return;
                int xx;
                // Normal orders show the total unfilled across the list, e.g. two orders with 3
                // and 2 unfilled show 5.
                if (!IsVirtualOCO)
                    xx = _orders.Sum(x => x.Unfilled);
                else
                    xx = order.QuantityToFill;

                // Price in ticks, e.g. price 1.2345 with tick size 0.0001 gives 12345; Stop and
                // StopLimit use the trigger price instead.
                _price = (double)order.Price / Parameters.TickSize;
                if (order.Type == OrderTypes.Stop || order.Type == OrderTypes.StopLimit)
                    _price = (double)order.TriggerPrice / Parameters.TickSize;
                // A move counts as requested only when a pending price is set and differs from the
                // current one by more than 0.1 tick.
                var modificationRequested = Math.Abs(_modifiedPrice - _price) > 0.1 && _modifiedPrice != 0;

                // Limit orders use the limit color, every other type the stop color.
                var tempColor = _color;
                if (order.Type != OrderTypes.Limit)
                    tempColor = _stopColor;

                var kolSrit = "";
                kolSrit += (order.Direction == OrderDirections.Sell ? ResourceStrings.LookupString(-1879453111) : ResourceStrings.LookupString(-1879453116));
                kolSrit += (order.Type == OrderTypes.Limit ? ResourceStrings.LookupString(-1879453149) : ResourceStrings.LookupString(-1879453123));
                if (IsVirtualOCO) tempColor = System.Drawing.Color.Orange;
                var priceY = 0;
                var brush = new SolidBrush(tempColor);
                var textBrush = new SolidBrush(_textColor);
				var textPen = new Pen(_textColor);
				// While dragging or with a change pending, alpha-100 copies replace the brushes
				// and pen; the first set is disposed here so the finally block disposes only what
				// is current.
				if ((modificationRequested || Pressed))
				{
					brush.Dispose();
					textBrush.Dispose();
					textPen.Dispose();
					brush = new SolidBrush(System.Drawing.Color.FromArgb(100, tempColor));
					textBrush = new SolidBrush(System.Drawing.Color.FromArgb(100, _textColor));
					textPen = new Pen(textBrush);
				}
                try
                {
                string priceLabel = GetPriceString(_price);
                string modifiedPriceLabel = GetPriceString(_modifiedPrice);
                // Convert.ToInt32 rounds the tick value to the nearest row before mapping it to a
                // Y coordinate.
                priceY = Coordinates.GetRowY(Convert.ToInt32(_price), false);
				int modifiedPriceY = Coordinates.GetRowY(Convert.ToInt32(_modifiedPrice), false);
	            // Orders whose row lies below the drawing area are not drawn.
	            if (priceY > ОбластьОтрисовкиКластеров.Height)
		            return;
                // Example: OrdersOffset 50 with _additionalOffceFromVolume 1 gives width 170; the
                // line still spans 50 pixels from the axis, while the boxes sit left of X - 170,
                // leaving a 120 pixel gap.
                int width = _trader.TradingSettings.OrdersOffset;
		        int additionalWidthFromVolume = _additionalOffceFromVolume * 120;
                width += additionalWidthFromVolume;
				
				НарисоватьЦенуНаОси(priceLabel, priceY, textPen, textBrush, brush, g,
		            ПравыйНижнийУгол.X, StringAxisFormat);
				
                using (var linePen = new Pen(tempColor))
                g.DrawLine(linePen, ПравыйНижнийУгол.X, priceY, ПравыйНижнийУгол.X - width + additionalWidthFromVolume, priceY);
                _moveAreaRect = new Rectangle(ПравыйНижнийУгол.X - width + additionalWidthFromVolume, priceY - 2, width - additionalWidthFromVolume, 4);
                // Type label is 70 pixels wide and 14 tall, centred on the order row.
                var rect = new Rectangle(ПравыйНижнийУгол.X - width - 70, priceY - 7, 70, 14);
                g.FillRectangle(brush, rect);
                g.DrawRectangle(textPen, rect);
                g.DrawString(kolSrit, Parameters.OrderFont, textBrush, rect, FormatSF);
                // Quantity box is 25 pixels wide just left of the label, and the cancel box is 14
                // pixels wide left of that.
                var rect1 = new Rectangle(ПравыйНижнийУгол.X - width - 70 - 25, priceY - 7, 25, 14);
                g.FillRectangle(brush, rect1);
                g.DrawRectangle(textPen, rect1);
                g.DrawString(xx.ToString(), Parameters.OrderFont, textBrush, rect1, FormatSF);
                var cancelX = ПравыйНижнийУгол.X - width - 70 - 25 - 14;
                _cancelingRectangle = new Rectangle(cancelX, priceY - 7, 14, 14);
                g.FillRectangle(brush, _cancelingRectangle);
                g.DrawRectangle(textPen, _cancelingRectangle);
                // The cancel cross is 10 pixels when hovered and 6 pixels otherwise.
                if (_cancelingRectangleMouseOver)
                {
                    g.DrawLine(textPen, cancelX + 2, priceY - 7 + 2, cancelX + 2 + 10, priceY - 7 + 2 + 10);
                    g.DrawLine(textPen, cancelX + 2, priceY - 7 + 2 + 10, cancelX + 2 + 10, priceY - 7 + 2);
                }
                else
                {
                    g.DrawLine(textPen, cancelX + 4, priceY - 7 + 4, cancelX + 4 + 6, priceY - 7 + 4 + 6);
                    g.DrawLine(textPen, cancelX + 4, priceY - 7 + 4 + 6, cancelX + 4 + 6, priceY - 7 + 4);
                }
                _rectDel = new Rectangle(_cancelingRectangle.X, _cancelingRectangle.Y, rect.X + rect.Width - _cancelingRectangle.X, 14);
                // A pending move adds a second axis tag, a 90 pixel line and copies of the label
                // and quantity boxes at the target row, keeping their X positions.
                if (modificationRequested)
                {
                    НарисоватьЦенуНаОси(modifiedPriceLabel, modifiedPriceY, textPen, textBrush, brush, g,
						ПравыйНижнийУгол.X, StringAxisFormat);
		            using (var linePen = new Pen(tempColor))
		            g.DrawLine(linePen, ПравыйНижнийУгол.X, modifiedPriceY, ПравыйНижнийУгол.X - 90, modifiedPriceY);
		            rect.Y = rect1.Y = modifiedPriceY - 7;
                    g.FillRectangle(brush, rect);
                    g.DrawRectangle(textPen, rect);
                    g.DrawString(kolSrit, Parameters.OrderFont, textBrush, rect, FormatSF);
                    g.FillRectangle(brush, rect1);
                    g.DrawRectangle(textPen, rect1);
                    g.DrawString(xx.ToString(), Parameters.OrderFont, textBrush, rect1, FormatSF);
                }
                }
                finally
                {
                    brush.Dispose();
                    textBrush.Dispose();
                    textPen.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and this object is skipped for the frame.
                OBVENO.Common.Logging.LoggerHelper.LogError(this, string.Empty, ex);
            }
		}
        /// <summary>
        /// Tests the point against the rectangles from the last Draw, using inclusive bounds on all
        /// four edges, and as side effects updates _cancelingRectangleMouseOver and Size. Size
        /// becomes 1 without a hit and 2 with one, flips from 2 to 3 on a repeated hit (so
        /// successive hovered calls alternate 2 and 3), and is forced to 4 when Selected.
        /// </summary>
        public override bool IsMouseOver(MouseEventArgs e)
        {
	        bool result = false;
	        try
            {
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.Hidden)
                    return false;
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled && !Parameters.ChartTraderIsEnabled)
                    return false;

		        _cancelingRectangleMouseOver = (e.Y >= _cancelingRectangle.Y && e.Y <= _cancelingRectangle.Y + _cancelingRectangle.Height) &&
		                                       (e.X >= _cancelingRectangle.X && e.X <= _cancelingRectangle.X + _cancelingRectangle.Width);
		        if (_cancelingRectangleMouseOver)
			        result = true;

                if (Pressed)
					result = true;

		        if ((e.Y >= _rectDel.Y && e.Y <= _rectDel.Y + _rectDel.Height) && (e.X >= _rectDel.X && e.X <= _rectDel.X + _rectDel.Width))
		        {
					result = true;	
		        }

		        if ((e.Y >= _moveAreaRect.Y && e.Y <= _moveAreaRect.Y + _moveAreaRect.Height) && (e.X >= _moveAreaRect.X && e.X <= _moveAreaRect.X + _moveAreaRect.Width))
			        result = true;

		        if (result && Math.Abs(Size - 2) < 0.1)
		        {
					Size = 3;
		        }
		        else
		        {
			        Size = result ? 2 : 1;
		        }

		        if (Selected)
					Size = 4;
	        }
	        catch { }

	        return result;
		}
        /// <summary>
        /// Acts only on a left click while the cancel box is flagged as hovered, which depends on
        /// an earlier IsMouseOver call; a denied permission check still returns true so the click
        /// goes no further.
        /// </summary>
        public override bool ProcessMouseClick(MouseEventArgs e)
        {
            try
            {
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.Hidden)
                    return false;
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled && !Parameters.ChartTraderIsEnabled)
                    return false;
                if (e.Button == MouseButtons.Left)
                {
	                if(_cancelingRectangleMouseOver)
	                {
		                if (!_trader.CheckAllowingToOpenPosition(ResourceStrings.LookupString(-1879453143)))
			                return true;
		                
						// Each order is cancelled separately through the feed client and logged
						// with its id.
						foreach (var order in _orders)
						{
							OBVENO.Common.Logging.LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879452170) + order.Id);
							AppSession.GetFeedClient().CancelOrder(order);
						}
		                return true;
	                }
	                return false;
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// Calling IsMouseOver here also updates the hover flag and Size.
        /// </summary>
        public override Cursor GetCursor(MouseEventArgs e)
        {
            if (_cancelingRectangleMouseOver)
                return Cursors.Hand;
            if (IsMouseOver(e))
                return Cursors.Hand;
            if (Selected && IsMouseOver(e))
                return Cursors.SizeAll;
            return base.GetCursor(e);
        }
        /// <summary>
        /// A left press on any hit area starts a drag and consumes the event; Ctrl held at that
        /// moment also sets CTRLPressed, and other presses go to the base handler.
        /// </summary>
        public override bool ProcessMouseDown(MouseEventArgs e)
        {
	        bool result = false;
            try
            {
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.Hidden)
                    return false;
                if (_trader.TradingSettings.ShowOrders == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled && !Parameters.ChartTraderIsEnabled)
                    return false;

                if (IsMouseOver(e) && (e.Button == MouseButtons.Left))
                {
                    if (KeyWorker.PressedKey != null && KeyWorker.CtrlPressed)
                       CTRLPressed = true;

                    Pressed = true;
                    result = true;
                    return result;
                }
            }
            catch { }

            return base.ProcessMouseDown(e);
        }
        /// <summary>
        /// The first order's price in ticks is compared with the pending price; a left release with
        /// a different, nonzero target sends a modification for every order in the list.
        /// </summary>
        public override bool ProcessMouseUp(MouseEventArgs e)
        {
            try
            {
                var oldPrice = Convert.ToInt32((double)_orders[0].Price / Parameters.TickSize);
                if (oldPrice != _modifiedPrice)
                {
                    if (_modifiedPrice != 0 && e.Button == MouseButtons.Left)
                    {
	                    // When permission is refused the drag is discarded and true is returned
	                    // without calling the base handler.
	                    if (!_trader.CheckAllowingToOpenPosition(ResourceStrings.LookupString(-1879452177) + (decimal) (_modifiedPrice * Parameters.TickSize)))
	                    {
		                    _modifiedPrice = 0;
							Pressed = false;
							return true;
	                    }
                        foreach (var order in _orders)
                        {
                            Order newOrder = order.Clone();
                            // Each clone gets an empty Id before being passed to ModifyOrder
                            // together with the original.
                            newOrder.Id = string.Empty;
                            if (newOrder.Type == OrderTypes.StopLimit)
                            {
                                // StopLimit keeps the gap between limit and trigger: trigger 100
                                // and price 101 give dif 1, so a new trigger of 105 gives price
                                // 106.
                                var dif = newOrder.Price - newOrder.TriggerPrice;
                                newOrder.TriggerPrice =
                                    (decimal)(_modifiedPrice * Parameters.TickSize);
                                newOrder.Price = newOrder.TriggerPrice + dif;
                                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879452236) + order.Id + ResourceStrings.LookupString(-1879448366) + order.TriggerPrice + ResourceStrings.LookupString(-1879452270) + newOrder.TriggerPrice);
                            }
                            else if (newOrder.Type == OrderTypes.Stop)
                            {
                                // Stop orders move only their trigger price.
                                newOrder.TriggerPrice = (decimal)(_modifiedPrice * Parameters.TickSize);
                                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879452263) + order.Id + ResourceStrings.LookupString(-1879448366) + order.TriggerPrice + ResourceStrings.LookupString(-1879452270) + newOrder.TriggerPrice);
                            }
                            else
                            {
                                // All other types move their limit price.
                                newOrder.Price = (decimal)(_modifiedPrice * Parameters.TickSize);
                                OBVENO.Common.Logging.LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879452292) + order.Id + ResourceStrings.LookupString(-1879448366) + order.Price + ResourceStrings.LookupString(-1879452270) + newOrder.Price);
                            }

                            _trader.ModifyOrder(order, newOrder);
                        }
                    }
                }
            }
            catch { }

            // Reached after a normal modification or an exception, so the drag state never
            // outlives the release.
            _modifiedPrice = 0;
            Pressed = false;
            return base.ProcessMouseUp(e);
        }
        /// <summary>
        /// Refreshes hover state on every move; while pressed it sets the pending price and
        /// consumes the event.
        /// </summary>
        public override bool ProcessMouseMove(MouseEventArgs e)
        {
            try
            {
                IsMouseOver(e);
	            if (_cancelingRectangleMouseOver)
		             return true;

                if (Pressed)
                {
                    // The pending price is taken from Parameters.topMargin.
                    _modifiedPrice = Parameters.topMargin;
                    return true;
                }

                if (IsMouseOver(e))
                    return true;
            }
            catch { }

	        return base.ProcessMouseMove(e);
        }

        /// <summary>
        /// When the chart scale has changed since the last call, _price is scaled by old over new,
        /// e.g. old 2 and new 4 give k 0.5 and halve it; Draw later recomputes _price from the
        /// order.
        /// </summary>
        public override void Recalculate(ChartCore box)
        {
	        try
	        {
		        base.Recalculate(box);
		        if (Owner == null)
			        return;
		        if (_lastScale != Parameters.ChartScale)
		        {
			        double k = (double)_lastScale / Parameters.ChartScale;
			        _price *= k;
			        _lastScale = Parameters.ChartScale;
		        }
	        }
	        catch
	        {
	        }
        }
        /// <summary>
        /// Reset, SaveAsDefault and LoadDefault leave the object's state untouched.
        /// </summary>
        public override void Reset()
        {
        }
        public override void SaveAsDefault()
        {
        }
        public sealed override void LoadDefault()
        {
        }
        /// <summary>
        /// Returns the ResourceStrings entry for a fixed id as the object's display text.
        /// </summary>
        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879452322);
        }
    }
}
