/*
 * Marks one executed trade on the chart as a filled triangle whose apex sits at the trade's bar
 * and price. A buy has its base below the apex and a sell has its base above it. When the mouse
 * origin is inside the triangle, it draws a tooltip with the trade details. Visibility and colour
 * are read from the TradingManager settings on every Draw, so changes there show at the next
 * repaint. The bar index and tick price are looked up on the first Draw and reused afterwards.
 */
namespace SyveFen.DrawingObjects
{
    using System;
    using System.Drawing;
    using SyveFen.Indicators.other;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using SyveFen.Chartingg;
    using OBVENO.Common;
    using OBVENO.Common.Localization;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using OBVENO.Indicators;
    using OBVENO.Types;
    using SyveFen.Properties;

    using System.Runtime.Serialization;

    [DataContract]
    public class MyTradeObject : DrawingObject
    {
        /// <summary>
        /// Trade price divided by TickSize and rounded; cached together with _bar.
        /// </summary>
        private int _price;

        private readonly MyTrade _trade;
        private readonly TradingManager _tradingManager;
        [DataMember]
        private int _size = 6;

        private System.Drawing.Color _color = System.Drawing.Color.Gray;
        /// <summary>
        /// -1 means not yet looked up; Draw fills _bar and _price while it is -1.
        /// </summary>
        private int _bar = -1;
        private Brush _brush = Brushes.Chocolate;

        public MyTradeObject(MyTrade trade, TradingManager tradingManager, ChartCore box) : base(box)
        {
            _tradingManager = tradingManager;
            _trade = trade;
        }

        public static int DefaultSize = 6;

        [DataMember]
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Size")]
        public int Sizee
        {
            get { return _size; }
            // The chained assignment makes this size the default for trade marks created later.
            set { _size = DefaultSize = value; }
        }

        public override void Draw(Graphics g)
        {
            // The colour comes from the trading settings on each call, replacing the field's
            // initial grey before any drawing.
            _color = _tradingManager.TradingSettings.TradesColor.To();
            _brush = new SolidBrush(_color);
            // Hidden settings stop drawing, and the conditional setting draws only while the chart
            // trader is enabled.
            if (_tradingManager.TradingSettings.ShowTrades == ChartTradingSettings.TradingObjectVisibility.Hidden)
                return;

            if (_tradingManager.TradingSettings.ShowTrades == ChartTradingSettings.TradingObjectVisibility.VisibleWhenChartTraderIsEnabled)
                if (!Parameters.ChartTraderIsEnabled) return;

            // Bar and price are computed once and cached. Price is divided by TickSize and rounded; for
            // example, 100.25 / 0.25 gives 401.
            if (_bar == -1)
            {
                _bar = Data.FindCandleIndex(_trade.Time);
                _price = Convert.ToInt32((double)_trade.Price/Parameters.TickSize);
            }
				
            var actualCellY = Coordinates.ValueToY(_price);
            var actualCellX = Coordinates.FindColumnAt(_bar);
            // The mark is skipped when its apex falls outside the drawing area's height or outside
            // 0..ПравыйНижнийУгол.X.
            if (actualCellY > ОбластьОтрисовкиКластеров.Height || actualCellY < 0) return;
            if (actualCellX > ПравыйНижнийУгол.X) return;
            if (actualCellX < 0) return;

            // With _size 6 and apex (200, 100), a buy fills (200,100), (206,106), (194,106) and a
            // sell fills (200,100), (206,94), (194,94).
            var path = new Point[3];
            if (_trade.OrderDirection == OrderDirections.Buy)
            {
                path[0] = new Point(actualCellX, actualCellY);
                path[1] = new Point(actualCellX + _size, actualCellY + _size);
                path[2] = new Point(actualCellX - _size, actualCellY + _size);
            }
            else
            {
                path[0] = new Point(actualCellX, actualCellY);
                path[1] = new Point(actualCellX + _size, actualCellY - _size);
                path[2] = new Point(actualCellX - _size, actualCellY - _size);
            }

            g.FillPolygon(_brush, path);

            // The tooltip shows when the mouse (origin) is within the triangle's X span and on the same side
            // of the apex as the triangle.
            if (Parameters.origin.X >= actualCellX - _size && Parameters.origin.X <= actualCellX + _size)
            {
                // && binds tighter than ||, so each line is a complete test for one direction.
                if (_trade.OrderDirection == OrderDirections.Buy && Parameters.origin.Y > actualCellY && Parameters.origin.Y <= actualCellY + _size ||
                    _trade.OrderDirection == OrderDirections.Sell && Parameters.origin.Y > actualCellY - _size && Parameters.origin.Y <= actualCellY)
                {
					// Arguments fill the looked-up template in order: security, a line break,
					// price, volume, direction, and the time formatted with a second looked-up
					// pattern.
					string helpText = string.Format(ResourceStrings.LookupString(-1879453056), _trade.Security, Environment.NewLine,
						_trade.Price, _trade.Volume, _trade.OrderDirection, _trade.Time.ToString(ResourceStrings.LookupString(-1879453078)));

					// The tooltip is anchored at the triangle's apex and drawn in the trade
					// colour.
					ChartCore.Drawer.DrawToollTip(helpText, actualCellX, actualCellY, g, _color);
                }
            }
        }
    }
}
