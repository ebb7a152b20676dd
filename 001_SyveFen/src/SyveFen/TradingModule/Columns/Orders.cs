/*
 * Draws one order column of a price ladder for a single side, bid or offer, and turns mouse clicks
 * on it into order actions sent through Dombox. Draw is called with a row price and position: it
 * records the column's horizontal bounds and, when the last mouse position lies inside the row,
 * stores that row's price and rectangle. MouseMove and MouseClick then read those values. A right
 * click on the stored row asks Dombox to confirm cancelling the matching orders, and a left click
 * on the header button asks for a market order. Left clicks on rows form a two-step move: the
 * first click selects active orders at a price, and the second asks Dombox to confirm moving them
 * to the new price.
 */
namespace SyveFen.TradingModule.Columns
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using OBVENO.DataFeedsCore;
    using OBVENO.Types;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using Color = System.Windows.Media.Color;
    using Font = System.Drawing.Font;
    using LC = OBVENO.Common.Localization.LocalizedCategoryAttribute;
    using LDN = OBVENO.Common.Localization.LocalizedDisplayNameAttribute;
    using R = Properties.Resources;

    #endregion

    public class Orders : BaseColumn
    {
        /// <summary>
        /// Header button area, set by DrawButton and hit-tested by MouseClick to place a market
        /// order.
        /// </summary>
        private Rectangle _button;

        private Brush _buttonBrush;

        private System.Drawing.Color _buttonColor = System.Drawing.Color.FromArgb(227, 227, 227);

        private System.Drawing.Color _buttonfontColor = System.Drawing.Color.Black;

        private Brush _buttonTextBrush = Brushes.Black;

        private Font _buttonTop = new Font("Arial", 8, FontStyle.Bold, GraphicsUnit.Point, (byte)204);

        /// <summary>
        /// Last mouse event seen by MouseMove. Draw and DrawButton test each rectangle against it
        /// to show hover.
        /// </summary>
        private MouseEventArgs _lastMousePosition;

        /// <summary>
        /// These brushes have no initializer, so they stay null until their colour setters run, for
        /// example through SettingsChanged.
        /// </summary>
        private Brush _mouseOverButtonBrush;

        private Brush _limitOrderVolumeBrush;

        private System.Drawing.Color _selectionColor = System.Drawing.Color.FromArgb(238, 232, 170);

        private Side _side;

        private System.Drawing.Color _buysColor = System.Drawing.Color.FromArgb(63, 111, 191);

        /// <summary>
        /// Row rectangle and price under the mouse at the last Draw. A price of 0 means no row, and
        /// MouseMove sets it to 0 when the pointer leaves the column.
        /// </summary>
        private Rectangle _cancelOrderRectangle;

        private decimal _cancelOrderPrice;

        private System.Drawing.Color _modifyColor = System.Drawing.Color.Orange;

        /// <summary>
        /// Orders picked by the first left click on a row, kept until the second left click moves
        /// them or drops them.
        /// </summary>
        private List<Order> _orderstoModify = new List<Order>();

        private Brush _modifyBrush;

        private Brush _bestpricebrush = Brushes.DarkGray;

        private bool _showbestPrice;

        private System.Drawing.Color _bestPriceColor = System.Drawing.Color.DarkGray;

        /// <summary>
        /// Inclusive horizontal bounds from the last Draw, for example x=100 and Width=50 give
        /// 100..149.
        /// </summary>
        private int _minX;

        private int _maxX;

        /// <summary>
        /// Price of the first left click while a move is pending. 0 means nothing is selected, and
        /// while it is non-zero Draw paints the hovered row and this row in the modify colour.
        /// </summary>
        private decimal _lastClickPrice = 0;

        public Orders()
        {
        }

        [PropertyOrder(20)]
        [LDN(typeof(R), "Color")]
        [LC(typeof(R), "Button")]
        public Color ButtonColor
        {
            get
            {
                return _buttonColor.To();
            }
            set
            {
                _buttonColor = value.To();
                // Draw reads the brush, not the colour, so each colour setter rebuilds its brush
                // here.
                _buttonBrush = new SolidBrush(_buttonColor);
                OnPropertyChanged("ButtonColor");
            }
        }

        [PropertyOrder(30)]
        [LC(typeof(R), "Button")]
        [LDN(typeof(R), "Font")]
        [Editor(typeof(ChartWindows.FontEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Font ButtonFont
        {
            get
            {
                return _buttonTop;
            }
            set
            {
                _buttonTop = value;
                OnPropertyChanged("ButtonFont");
            }
        }

        [PropertyOrder(40)]
        [LDN(typeof(R), "FontColor")]
        [LC(typeof(R), "Button")]
        public Color ButtonFontColor
        {
            get
            {
                return _buttonfontColor.To();
            }
            set
            {
                _buttonfontColor = value.To();
                _buttonTextBrush = new SolidBrush(_buttonfontColor);
                OnPropertyChanged("ButtonFontColor");
            }
        }

        [LC(typeof(R), "Button")]
        [PropertyOrder(130)]
        [LDN(typeof(R), "MouseOver")]
        public Color SelectionColor
        {
            get
            {
                return _selectionColor.To();
            }
            set
            {
                _selectionColor = value.To();
                _mouseOverButtonBrush = new SolidBrush(_selectionColor);
                OnPropertyChanged("SelectionColor");
            }
        }

        [LC(typeof(R), "CommonSettings")]
        [PropertyOrder(150)]
        [LDN(typeof(R), "AnyOrdersColor")]
        public Color MediaBuysColor
        {
            get
            {
                return _buysColor.To();
            }
            set
            {
                _buysColor = value.To();
                _limitOrderVolumeBrush = new SolidBrush(_buysColor);
                OnPropertyChanged("MediaBuysColor");
            }
        }

        [LC(typeof(R), "CommonSettings")]
        [PropertyOrder(150)]
        [LDN(typeof(R), "ModifyColor")]
        public Color ModifyColor
        {
            get
            {
                return _modifyColor.To();
            }
            set
            {
                _modifyColor = value.To();
                _modifyBrush = new SolidBrush(_modifyColor);
                OnPropertyChanged("ModifyColor");
            }
        }

        [PropertyOrder(10)]
        [LC(typeof(R), "BestPrice")]
        [LDN(typeof(R), "Show")]
        public bool BestPriceMode
        {
            get
            {
                return _showbestPrice;
            }
            set
            {
                _showbestPrice = value;
                OnPropertyChanged("BestPriceMode");
            }
        }

        [LC(typeof(R), "BestPrice")]
        [PropertyOrder(20)]
        [LDN(typeof(R), "Color")]
        public Color BestPriceColor
        {
            get
            {
                return _bestPriceColor.To();
            }
            set
            {
                _bestPriceColor = value.To();
                _bestpricebrush = new SolidBrush(_bestPriceColor);
                OnPropertyChanged("BestPriceColor");
            }
        }

        [Browsable(false)]
        public Side Side
        {
            get
            {
                return _side;
            }
            set
            {
                _side = value;
                // Side also picks the ToString label and which order directions this column shows
                // and acts on.
                SetVisualName();
                OnPropertyChanged("Side");
            }
        }

        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            _minX = x;
            _maxX = x + Width - 1;

            // The filled cell is one pixel narrower and shorter than the column width and row
            // height.
            Rectangle rect = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            var br = ColumnBrush;
            if (_showbestPrice)
            {
                if (Side == Side.Bid)
                {
                    // The best bid is scaled by TickSize before the exact compare, for example
                    // 4500 × 0.25 = 1125.00 matches only the row priced 1125.00.
                    if (price == (decimal)Dombox.GetBestBid().price * Dombox.TickSize)
                    {
                        br = _bestpricebrush;
                    }
                }
                else
                {
                    if (Side == Side.Offer)
                    {
                        if (price == (decimal)Dombox.GetBestAsk().price * Dombox.TickSize)
                        {
                            br = _bestpricebrush;
                        }
                    }
                }
            }
            // Recording the hovered row here is what lets a later click know its price. With a
            // move pending, the hover is painted as a preview of the destination.
            if (Dombox.IsMouseInRectangle(rect, _lastMousePosition))
            {
                _cancelOrderPrice = price;
                _cancelOrderRectangle = rect;
                if (_lastClickPrice != 0)
                {
                    br = _modifyBrush;
                }
            }
            // Brush choice is layered: each later assignment overrides the earlier ones, with the
            // pending-move source row last.
            var tempQty = 0;
            var text = string.Empty;
            // Every order in MyOrders adds to this row, with no price filter. Each side adds the
            // unfilled size of its own orders (buys on the bid, sells on the offer). The
            // label shows the running total with the type of the last matching order, for example
            // buys of 2 LMT then 3 STP give "5STP".
            foreach (var item in Dombox.levelOrders)
            {
                if (Side == Side.Bid && item.Direction == OrderDirections.Buy)
                {
                    tempQty += item.Unfilled;
                    if (item.Type == OrderTypes.Limit)
                    {
                        br = _limitOrderVolumeBrush;
                        text = tempQty + "LMT";
                    }
                    else
                    {
                        br = _limitOrderVolumeBrush;
                        text = tempQty + "STP";
                    }
                }
                if (Side == Side.Offer && item.Direction == OrderDirections.Sell)
                {
                    tempQty += item.Unfilled;
                    if (item.Type == OrderTypes.Limit)
                    {
                        text = tempQty + "LMT";
                        br = _limitOrderVolumeBrush;
                    }
                    else
                    {
                        text = tempQty + "STP";
                        br = _limitOrderVolumeBrush;
                    }
                }
            }
            // Orders held for an OCO pair (not yet sent) override the label with "MODIFY" and add their unfilled size,
            // on both sides.
            foreach (var item in Dombox.visibleOrders)
            {
                if (Side == Side.Bid && item.Direction == OrderDirections.Buy)
                {
                    tempQty += item.Unfilled;
                    br = _modifyBrush;
                    text = "MODIFY";
                }
                if (Side == Side.Offer && item.Direction == OrderDirections.Sell)
                {
                    tempQty += item.Unfilled;
                    br = _modifyBrush;
                    text = "MODIFY";
                }
            }
            // The row of the first click stays highlighted until the second click clears
            // _lastClickPrice.
            if (price == _lastClickPrice)
            {
                br = _modifyBrush;
            }
            g.FillRectangle(br, rect);
            // Text is drawn only when the total size is non-zero.
            if (tempQty != 0)
            {
                // Font and text brush come from the base column, not from the button settings.
                g.DrawString(text, _font, TextBrush, rect, ColorHelper.StringCenterFormat);
            }
        }

        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            _button = new Rectangle(x, y, Width - 1, height);
            Brush activeBrush = _buttonBrush;
            if (Dombox.IsMouseInRectangle(_button, _lastMousePosition))
            {
                activeBrush = _mouseOverButtonBrush;
            }
            g.FillRectangle(activeBrush, _button);
            // The button always reads "MKT", and MouseClick maps it to a market order for this
            // side.
            g.DrawString("MKT", ButtonFont, _buttonTextBrush, _button, ColorHelper.StringCenterFormat);
        }

        public override void SettingsChanged()
        {
            // Each self-assignment runs its setter, so every brush above is rebuilt from its
            // current colour.
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ButtonColor = ButtonColor;
            FontColor = FontColor;
            ColumnColor = ColumnColor;
            MediaBuysColor = MediaBuysColor;
            SelectionColor = SelectionColor;
            ModifyColor = ModifyColor;
        }

        public override void MouseMove(MouseEventArgs e)
        {
            _lastMousePosition = e;

            // Clearing the price when the pointer leaves the column stops a left click from using
            // a stale row. The rectangle is kept, but a right click still has to land inside it.
            if (e.X < _minX || e.X > _maxX)
            {
                _cancelOrderPrice = 0;
            }
        }

        public override void MouseClick(MouseEventArgs e)
        {
            // Right click on the stored row cancels this side's orders at that price.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (Dombox.IsMouseInRectangle(_cancelOrderRectangle, e))
                {
                    List<Order> ordersToCancel;
                    // Matches are copied with ToList while the lock is held, so the cancel call
                    // works on its own list. Limit orders match on Price, and any order whose
                    // TriggerPrice equals the row price matches whatever its type.
                    lock (Dombox.ActiveOrders)
                    {
                        //this gets the orders at the levels clicked
                        ordersToCancel = Dombox.ActiveOrders.Where(
                            t => t.Portfolio == Dombox.Portfolio && t.Security == Dombox.Security &&
                                ((Side == Side.Bid && t.Direction == OrderDirections.Buy) ||
                                (Side == Side.Offer && t.Direction == OrderDirections.Sell)) &&
                                ((t.Price == _cancelOrderPrice && t.Type == OrderTypes.Limit) || t.TriggerPrice == _cancelOrderPrice)).ToList();
                    }
                    // Nothing is sent when no order matches.
                    if (ordersToCancel.Count != 0)
                        Dombox.ConfirmCancelOrders(ordersToCancel);

                }
            }
            if (e.Button == MouseButtons.Left)
            {
                if (Dombox.IsMouseInRectangle(_button, e))
                {
                    if (Side == Side.Bid)
                    {
                        // Market orders carry a price of 0m, and Side picks buy or sell.
                        Dombox.ConfirmPlaceOrder(OrderDirections.Buy, OrderTypes.Market, 0m);
                    }
                    if (Side == Side.Offer)
                    {
                        Dombox.ConfirmPlaceOrder(OrderDirections.Sell, OrderTypes.Market, 0m);
                    }
                }
                else
                {//this is on a price column
                 //the order below selects the item but doesnt send a modify request
                 //it requires that a price column has been clicked
                    if (_lastClickPrice == 0)
                    {
                        // First click on a row: only orders in the Active state are picked. If
                        // none match, _lastClickPrice stays 0, so the next click is again treated
                        // as a first click.
                        lock (Dombox.ActiveOrders)
                            _orderstoModify = Dombox.ActiveOrders.Where(t =>
                                t.Portfolio == Dombox.Portfolio && t.Security == Dombox.Security &&
                                t.State == OrderStates.Active && //Only active Orders      
                                ((Side == Side.Bid && t.Direction == OrderDirections.Buy) ||
                                (Side == Side.Offer && t.Direction == OrderDirections.Sell)) &&
                                ((t.Price == _cancelOrderPrice && t.Type == OrderTypes.Limit) || t.TriggerPrice == _cancelOrderPrice)).ToList();
                        if (_orderstoModify.Count != 0)
                        {
                            _lastClickPrice = _cancelOrderPrice;
                        }
                    }
                    else
                    {
                        // Second click: a move is requested only when the new row differs, orders
                        // are held and the pointer is over a row. For example, select two buys at
                        // 1125.00, then click 1124.75 and both are offered for a move to 1124.75.
                        // Clicking 1125.00 again just drops the selection, since the state is
                        // reset either way.
                        if (_lastClickPrice != _cancelOrderPrice && _orderstoModify.Count != 0 && _cancelOrderPrice != 0)
                        {
                            Dombox.ConfirmModifyOrders(_orderstoModify, _cancelOrderPrice);
                        }
                        _orderstoModify.Clear();
                        _lastClickPrice = 0;
                    }
                }
            }
        }

        public override string ToString()
        {
            // The column label comes from localized resources chosen by Side.
            return Side == Side.Bid ? R.MyBuyOrders : R.MySellOrders;
        }
    }
}
