/*
 * Draws one column of a price ladder that shows, on each row, the summed unfilled size of working
 * buy and sell orders, plus a header button, and turns mouse clicks in the column into order
 * actions. Draw is called per row and records the column's x range and the hovered row's price and
 * rectangle. MouseMove stores the pointer for hover tests and clears the hovered price when the
 * pointer leaves that range. MouseClick reads those recorded values: a right-click cancels orders
 * at the hovered price, a left-click on the button flattens the position, and two left-clicks on
 * rows move orders from the first price to the second. The colour properties rebuild the cached
 * brushes that drawing uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Color = System.Windows.Media.Color;
using Resources = SyveFen.Properties.Resources;
using FontEditor = ChartWindows.FontEditor;

namespace SyveFen.TradingModule.Columns
{
    public class BothOrders : BaseColumn
    {
        private System.Drawing.Color _buttonColor = System.Drawing.Color.FromArgb(227, 227, 227);
        private System.Drawing.Rectangle _button;
        /// <summary>
        /// The brush fields without initialisers stay null until their property setter runs, and
        /// SettingsChanged runs each of those setters.
        /// </summary>
        private System.Drawing.Brush _buttonBrush;
        /// <summary>
        /// Last pointer event from MouseMove; Draw and DrawButton test it to pick hover colours.
        /// </summary>
        private System.Windows.Forms.MouseEventArgs _lastMousePosition;
        private System.Drawing.Color _buttonfontColor = System.Drawing.Color.Black;
        private System.Drawing.Brush _mouseOverButtonBrush;
        private System.Drawing.Brush _buyOrderVolumeBrush;
        private System.Drawing.Brush _sellOrderVolumeBrush;
        private System.Drawing.Brush _buttonTextBrush = System.Drawing.Brushes.Black;
        private System.Drawing.Font _buttonTop = new Font("Arial", 8, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, 204);
        private System.Drawing.Color _selectionColor = System.Drawing.Color.FromArgb(238, 232, 170);
        private System.Drawing.Color _buysColor = System.Drawing.Color.FromArgb(63, 111, 191);
        private System.Drawing.Color _sellsColor = System.Drawing.Color.Maroon;
        private System.Drawing.Color _modifyColor = System.Drawing.Color.Orange;
        /// <summary>
        /// Row under the pointer as of the last Draw. Right-click hit-tests this rectangle, and
        /// both click actions use its price; a price of 0 means the pointer left the column.
        /// </summary>
        private System.Drawing.Rectangle _cancelOrderRectangle;
        private decimal _cancelOrderPrice;
        private System.Drawing.Brush _modifyBrush;

        /// <summary>
        /// Orders picked by the first left-click of a modify, kept until the second click.
        /// </summary>
        private List<OBVENO.DataFeedsCore.Order> _orderstoModify = new List<Order>();
        /// <summary>
        /// Column's x range from the last Draw, used by MouseMove to tell when the pointer has left
        /// the column.
        /// </summary>
        private int _minX;
        private int _maxX;
        /// <summary>
        /// Price of the first left-click of a pending modify; 0 means no modify is pending.
        /// </summary>
        private decimal _lastClickPrice = 0;

        public BothOrders()
        {
        }

        /// <summary>
        /// Each colour property takes and returns a WPF colour and stores it converted through
        /// ColorHelper. Its setter rebuilds the cached brush before raising the change notice.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "Color")]
        [LocalizedCategory(typeof(Resources), "Button")]
        [PropertyOrder(20)]
        public Color ButtonColor
        {
            get => ColorHelper.To(this._buttonColor);
            set
            {
                this._buttonColor = ColorHelper.To(value);
                this._buttonBrush = new SolidBrush(this._buttonColor);
                OnPropertyChanged("ButtonColor");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Font")]
        [LocalizedCategory(typeof(Resources), "Button")]
        [PropertyOrder(30)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        public Font ButtonFont
        {
            get => this._buttonTop;
            set
            {
                this._buttonTop = value;
                OnPropertyChanged("ButtonFont");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "FontColor")]
        [LocalizedCategory(typeof(Resources), "Button")]
        [PropertyOrder(40)]
        public Color ButtonFontColor
        {
            get => ColorHelper.To(this._buttonfontColor);
            set
            {
                this._buttonfontColor = ColorHelper.To(value);
                this._buttonTextBrush = new SolidBrush(this._buttonfontColor);
                OnPropertyChanged("ButtonFontColor");
            }
        }

        /// <summary>
        /// Used only as the hover colour of the header button.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "MouseOver")]
        [LocalizedCategory(typeof(Resources), "Button")]
        [PropertyOrder(130)]
        public Color SelectionColor
        {
            get => ColorHelper.To(this._selectionColor);
            set
            {
                this._selectionColor = ColorHelper.To(value);
                this._mouseOverButtonBrush = new SolidBrush(_selectionColor);
                OnPropertyChanged("SelectionColor");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "BuyOrders")]
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        [PropertyOrder(150)]
        public Color MediaBuysColor
        {
            get
            {
                return ColorHelper.To(this._buysColor);
            }
            set
            {
                this._buysColor = ColorHelper.To(value);
                this._buyOrderVolumeBrush = new SolidBrush(this._buysColor);
                OnPropertyChanged("MediaBuysColor");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "SellOrders")]
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        [PropertyOrder(160)]
        public Color MediaSellsColor
        {
            get
            {
                return ColorHelper.To(this._sellsColor);
            }

            set
            {
                this._sellsColor = ColorHelper.To(value);
                this._sellOrderVolumeBrush = new SolidBrush(this._sellsColor);
                OnPropertyChanged("MediaSellsColor");
            }
        }

        /// <summary>
        /// Fills a row when a modify is pending and the pointer is over it, when the row holds the
        /// first clicked price, or when held orders are shown.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "ModifyColor")]
        [LocalizedCategory(typeof(Resources), "CommonSettings")]
        [PropertyOrder(170)]
        public Color ModifyColor
        {
            get => ColorHelper.To(this._modifyColor);
            set
            {
                this._modifyColor = ColorHelper.To(value);
                this._modifyBrush = new SolidBrush(this._modifyColor);
                OnPropertyChanged("ModifyColor");
            }
        }

        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            _minX = x;
            _maxX = x + Width - 1;
            Brush brush;
            brush = ColumnBrush;
            System.Drawing.Rectangle _rectangle = new System.Drawing.Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            // Remember this row as the click target; with a modify pending, the row under the
            // pointer is also tinted to show where the orders would go.
            if (Dombox.IsMouseInRectangle(_rectangle, this._lastMousePosition))
            {
                _cancelOrderPrice = price;
                _cancelOrderRectangle = _rectangle;
                if (_lastClickPrice != 0)
                {
                    brush = this._modifyBrush;
                }
            }
            int bidOrder = 0;
            string strBidOrder = string.Empty;
            int askOrder = 0;
            string strAskOrder = string.Empty;
            // Buy sizes add up and sell sizes are subtracted, so the sell total prints as a
            // negative number. The LMT/STP tag and the fill colour come from the last order seen,
            // so mixed types or directions show only the last one's. Example: buy limits of 3 and
            // 2 and then a sell stop of 4 give "5 LMT | -4 STP" on a fill in the sell colour.
            foreach (Order order in Dombox.levelOrders)
            {
                if (order.Direction == OrderDirections.Buy)
                {
                    bidOrder += order.Unfilled;
                    if (order.Type == OrderTypes.Limit)
                    {

                        brush = this._buyOrderVolumeBrush;
                        strBidOrder = bidOrder +
                        " LMT";

                    }
                    else
                    {
                        brush = this._buyOrderVolumeBrush;
                        strBidOrder = bidOrder + " STP";
                    }
                }
                if (order.Direction == OrderDirections.Sell)
                {
                    askOrder -= order.Unfilled;
                    if (order.Type == OrderTypes.Limit)
                    {
                        strAskOrder = askOrder + " LMT";
                        brush = this._sellOrderVolumeBrush;
                    }
                    else
                    {
                        strAskOrder = askOrder + " STP";
                        brush = this._sellOrderVolumeBrush;
                    }
                }
            }
            // Orders held for an OCO pair (not yet sent) replace the buy text with "Forward to " and add their
            // size to the buy total, which this text does not show.
            foreach (Order order in Dombox.visibleOrders)
            {
                bidOrder += order.Unfilled;
                brush = this._modifyBrush;
                strBidOrder = "Forward to ";
            }

            // The first clicked price of a pending modify keeps the modify colour, overriding the
            // order colours.
            if (price == _lastClickPrice)
            {
                brush = this._modifyBrush;
            }
            g.FillRectangle(brush, _rectangle);
            // Buy text comes first and is joined to the sell text by " | "; a row with neither
            // gets no text.
            var _orderCounter = string.Empty;
            if (strBidOrder != string.Empty)
                _orderCounter = strBidOrder;
            if (strAskOrder != string.Empty)
            {
                if (_orderCounter != string.Empty)
                    _orderCounter = _orderCounter + " | " + strAskOrder;
                else
                    _orderCounter = strAskOrder;
            }
            if (_orderCounter != string.Empty)
                g.DrawString(_orderCounter, this._font, this.TextBrush, _rectangle, ColorHelper.StringCenterFormat);
        }

        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            // Stores the button rectangle so MouseClick can hit-test it.
            this._button = new System.Drawing.Rectangle(x, y, this.Width - 1, height);
            System.Drawing.Brush brush = this._buttonBrush;
            if (Dombox.IsMouseInRectangle(this._button, this._lastMousePosition))
                brush = this._mouseOverButtonBrush;
            g.FillRectangle(brush, this._button);
            g.DrawString("Orders", ButtonFont, _buttonTextBrush, this._button, ColorHelper.StringCenterFormat);
        }

        public override void SettingsChanged()
        {
            // Assigning each property to itself reruns its setter. For ButtonColor,
            // MediaBuysColor, SelectionColor, ModifyColor and MediaSellsColor this recreates their
            // brushes from the current colours.
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ButtonColor = ButtonColor;
            FontColor = FontColor;
            ColumnColor = ColumnColor;
            MediaBuysColor = MediaBuysColor;
            SelectionColor = SelectionColor;
            ModifyColor = ModifyColor;
            MediaSellsColor = MediaSellsColor;
        }

        public override void MouseMove(MouseEventArgs e)
        {
            _lastMousePosition = e;
            // Outside the x range recorded by the last Draw, the hovered price is cleared so a
            // click elsewhere targets no price; the stored rectangle is left as it was.
            if (e.X < _minX || e.X > _maxX)
                _cancelOrderPrice = 0;
        }

        public override void MouseClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Acts only if the click falls in the row recorded as hovered.
                if (Dombox.IsMouseInRectangle(_cancelOrderRectangle, e))
                {
                    List<Order> list;
                    // The query runs under a lock on ActiveOrders, and ToList copies the matches,
                    // so the confirm call works on a snapshot. Because && binds tighter than ||,
                    // an order matches when it is a limit at this price or when its trigger price
                    // equals it.
                    lock (Dombox.ActiveOrders)
                    {
                        list = Dombox.ActiveOrders
                                    .Where(t => t.Portfolio == Dombox.Portfolio && t.Security == Dombox.Security &&
                                    (t.Price == _cancelOrderPrice &&  t.Type == OrderTypes.Limit || t.TriggerPrice == _cancelOrderPrice))
                                    .ToList();
                    }
                    if (list.Count != 0)
                    {
                        Dombox.ConfirmCancelOrders(list);
                    }
                }
            }
            if (e.Button == MouseButtons.Left)
            {
                if (Dombox.IsMouseInRectangle(_button, e))
                {
                    // A click on the header button flattens the position and skips the modify
                    // logic.
                    Dombox.ConfirmFlattenPosition();
                    return;
                }
                // First click: select active orders at the hovered price, matched as on
                // right-click but only in the Active state. If none match, nothing is remembered
                // and the click does nothing.
                if (_lastClickPrice == 0)
                {
                    lock (Dombox.ActiveOrders)
                    {
                        _orderstoModify = Dombox.ActiveOrders.Where(t => t.Portfolio == Dombox.Portfolio && t.Security == Dombox.Security &&
                        t.State == OrderStates.Active &&
                        ((t.Price == _cancelOrderPrice &&   t.Type == OrderTypes.Limit) || t.TriggerPrice == _cancelOrderPrice)).ToList();

                    }
                    if (_orderstoModify.Count != 0)
                    {
                        _lastClickPrice = _cancelOrderPrice;
                        return;
                    }
                }
                else
                {
                    // Second click: a different, nonzero price with selected orders asks to move
                    // them there. Any second click ends the pending modify, so clicking the same
                    // price again cancels it. Example: a first click at 100.25 selects its orders,
                    // and a click at 100.50 then calls ConfirmModifyOrders with 100.50.
                    if (_lastClickPrice != _cancelOrderPrice
                    && _orderstoModify.Count != 0
                    && _cancelOrderPrice != 0)
                    {
                        Dombox.ConfirmModifyOrders(_orderstoModify, _cancelOrderPrice);
                    }
                    _orderstoModify.Clear();
                    _lastClickPrice = 0;
                }
            }
        }

        public override string ToString()
        {
            // Returns the localised MyOrders text instead of the type name.
            return Resources.MyOrders;
        }
    }
}
