/*
 * Draws one side of an order-book ladder: each price row shows that side's resting volume, order
 * count or average order size, with a histogram bar and highlights for the best price and the
 * filter. The column also draws a button that sends a market order, and clicks on its rows place
 * or cancel orders. Drawing and input share state: MouseMove only stores the pointer, and Draw and
 * DrawButton use it to highlight the hovered cell and to record the rectangles and row price that
 * MouseClick hit-tests later. A click therefore acts on the layout and hovered row from the last
 * paint. SettingsChanged must run before drawing so that the brushes with no initial value get
 * built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Properties;
using ChartWindows;
using Color = System.Windows.Media.Color;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SyveFen.TradingModule.Columns
{
    /// <summary>
    /// One column instance serves either bids or offers, chosen by Side, and that choice also sets
    /// the direction of every order it sends.
    /// </summary>
    public class Limits : BaseColumn
    {
        private System.Drawing.Color _buttonColor = System.Drawing.Color.FromArgb(227, 227, 227);
        private System.Drawing.Color _buttonfontColor = System.Drawing.Color.Black;
        private Brush _buttonTextBrush = Brushes.Black;
        private Font _buttonTop = new Font("Arial", 8, FontStyle.Bold, GraphicsUnit.Point, (byte)204);
        private Brush _bestpricebrush = Brushes.DarkGray;
        /// <summary>
        /// These two brushes and _histogramBrush have no initial value and are built only by the
        /// ButtonColor, SelectionColor and HistogramColor setters, which SettingsChanged runs.
        /// </summary>
        private Brush _buttonBrush;
        private Brush _mouseOverButtonBrush;
        /// <summary>
        /// Set while painting and read by MouseClick, so hit tests use where the button and hovered
        /// row were last drawn.
        /// </summary>
        private Rectangle _button;
        private Rectangle _openOrderRectangle;
        /// <summary>
        /// Price of the row that was under the pointer at the last paint; a row click orders at
        /// this price, not at one worked out from the click point.
        /// </summary>
        private decimal _openOrderPrice;
        private Rectangle _header;
        private System.Drawing.Color _bestPriceColor = System.Drawing.Color.DarkGray;
        /// <summary>
        /// Last MouseMove event; it stays null until the pointer first moves over the column.
        /// </summary>
        private MouseEventArgs _lastMousePosition;
        private Side _side;
        private bool _showbestPrice;
        private string _buttontext = "X";
        private Brush _unvailableBrush = Brushes.Gray;
        private System.Drawing.Color _unvailableRowsColor = System.Drawing.Color.Gray;
        private bool _showUnvailableRows;
        private System.Drawing.Color _selectionColor = System.Drawing.Color.FromArgb(238, 232, 170);
        private Mode _visualMode = Mode.Volume;
        /// <summary>
        /// Zero turns the filter highlight off; otherwise rows whose shown quantity is strictly
        /// greater than this value get the filter color.
        /// </summary>
        private int _filter;
        private Brush _filterbrush = Brushes.DarkGray;
        private System.Drawing.Color _filterColor = System.Drawing.Color.DarkGray;
        private bool _showHistogram = true;
        private Brush _histogramBrush;
        private System.Drawing.Color _histogramColor = System.Drawing.Color.Crimson;
        private bool _righttoleft = true;
        private bool _showCumulativeValues;
        
        [LocalizedDisplayName(typeof(Resources), "Show"),
        LocalizedCategory(typeof(Resources), "BestPrice"),
        PropertyOrder(10)]
        public bool BestPriceMode {
            get => _showbestPrice;
            set
            {
                _showbestPrice = value;
                OnPropertyChanged("BestPriceMode");
            }
        }
        
        [LocalizedDisplayName(typeof(Resources), "Color"),
        LocalizedCategory(typeof(Resources), "BestPrice"),
        PropertyOrder(20)]
        public Color BestPriceColor {
            // The grid edits a WPF color while drawing uses a GDI color, so the getter and setter
            // convert between them, and the setter also rebuilds the brush used to paint.
            get => _bestPriceColor.To();
            set
            {
                _bestPriceColor = value.To();
                _bestpricebrush = new SolidBrush(_bestPriceColor);
                OnPropertyChanged("BestPriceColor");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "TextTxt"),
         LocalizedCategory(typeof (Resources), "Button"), PropertyOrder(10)]
        public string ButtonText
        {
            get => _buttontext;
            set
            {
                _buttontext = value;
                OnPropertyChanged("ButtonText");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Color"),
         LocalizedCategory(typeof (Resources), "Button"), PropertyOrder(20)]
        public Color ButtonColor
        {
            get => _buttonColor.To();
            set
            {
                _buttonColor = value.To();
                _buttonBrush = new SolidBrush(_buttonColor);
                OnPropertyChanged("ButtonColor");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Font"),
         LocalizedCategory(typeof (Resources), "Button"), PropertyOrder(30)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        public Font ButtonFont
        {
            get => _buttonTop;
            set
            {
                _buttonTop = value; 
                OnPropertyChanged("ButtonFont");
            }
        }
        
        [LocalizedDisplayName(typeof (Resources), "FontColor"),
         LocalizedCategory(typeof (Resources), "Button"), PropertyOrder(40)]
        public Color ButtonFontColor
        {
            get => _buttonfontColor.To();
            set
            {
                _buttonfontColor = value.To();
                _buttonTextBrush = new SolidBrush(_buttonfontColor);
                OnPropertyChanged("ButtonFontColor");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "UnvailableRowFontColor"),
         LocalizedCategory(typeof (Resources), "CommonSettings"), PropertyOrder(110)]
        public Color UnvailableRowFontColor
        {
            get => _unvailableRowsColor.To();
            set
            {
                _unvailableRowsColor = value.To();
                _unvailableBrush = new SolidBrush(_unvailableRowsColor);
                OnPropertyChanged("UnvailableRowFontColor");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "ShowUnvailableRows"),
         LocalizedCategory(typeof (Resources), "CommonSettings"), PropertyOrder(110)]
        public bool ShowUnvailableRows
        {
            get => _showUnvailableRows;
            set
            {
                _showUnvailableRows = value;
                OnPropertyChanged("ShowUnvailableRows");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "SelectedRowColor"),
         LocalizedCategory(typeof (Resources), "CommonSettings"), PropertyOrder(130)]
        public Color SelectionColor
        {
            get => _selectionColor.To();
            set
            {
                _selectionColor = value.To();
                _mouseOverButtonBrush = new SolidBrush(_selectionColor);
                OnPropertyChanged("SelectionColor");
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Side Side
        {
            get => _side;
            set
            {
                _side = value;
                SetVisualName();
                OnPropertyChanged("Side");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Mode"),
         LocalizedCategory(typeof (Resources), "CommonSettings"), PropertyOrder(10)]
        public Mode VisualMode
        {
            get => _visualMode;
            set
            {
                _visualMode = value;
                SetVisualName();
                OnPropertyChanged("VisualMode");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Filter"),
         LocalizedCategory(typeof (Resources), "Filter"), PropertyOrder(3)]
        public int Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                SetVisualName();
                OnPropertyChanged("Filter");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Color"),
         LocalizedCategory(typeof (Resources), "Filter"), PropertyOrder(4)]
        public Color FilterColor
        {
            get => _filterColor.To();
            set
            {
                _filterColor = value.To();
                _filterbrush = new SolidBrush(_filterColor);
                OnPropertyChanged("FilterColor");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Show"),
         LocalizedCategory(typeof (Resources), "Histogram"), PropertyOrder(10)]
        public bool ShowHistogram
        {
            get => _showHistogram;
            set
            {
                _showHistogram = value;
                SetVisualName();
                OnPropertyChanged("ShowHistogram");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Color"),
         LocalizedCategory(typeof (Resources), "Histogram"), PropertyOrder(20)]
        public Color HistogramColor
        {
            get => _histogramColor.To();
            set
            {
                _histogramColor = value.To();
                _histogramBrush = new SolidBrush(_histogramColor);
                OnPropertyChanged("HistogramColor");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "Righttoleft"),
         LocalizedCategory(typeof (Resources), "Histogram"), PropertyOrder(30)]
        public bool RightToLeft
        {
            get => _righttoleft;
            set
            {
                _righttoleft = value;
                SetVisualName();
                OnPropertyChanged("RightToLeft");
            }
        }

        [LocalizedDisplayName(typeof (Resources), "ShowCumulativeValues"),
         LocalizedCategory(typeof (Resources), "Header"), PropertyOrder(115)]
        public bool ShowCumulativeValues
        {
            get => _showCumulativeValues;
            set
            {
                _showCumulativeValues = value;
                OnPropertyChanged("ShowCumulativeValues");
            }
        }

        public override void DrawHeader(Graphics g, int x, int y)
        {
            // Width and height are one pixel smaller than the cell so the fill stays inside it.
            var headerRectangle = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            // Kept so MouseClick can ignore clicks that land on the header.
            _header = headerRectangle;
            g.FillRectangle(TopBrush, headerRectangle);
            var headerText = Headertext;
            // With cumulative values on, the static header text is replaced by the total volume
            // for this column's side.
            if (ShowCumulativeValues)
                headerText = Side == Side.Offer ? Dombox.GetTotalAskVolume().ToString() : Dombox.GetTotalBidVolume().ToString();
            g.DrawString(headerText, HeaderFont, HeaderTextBrush, headerRectangle, ColorHelper.StringCenterFormat);
        }

        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            var rectangle = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
            var colBrush = ColumnBrush;
            // Best levels are stored in ticks, so they are multiplied by TickSize before being
            // compared with the row price; for example a best bid of 1234 ticks at TickSize 0.25
            // highlights the 308.50 row.
            if (_showbestPrice)
                if (Side == Side.Bid && Dombox.GetBestBid() != null && price == Dombox.GetBestBid().price * Dombox.TickSize)
                    colBrush = _bestpricebrush;
                else if (Side == Side.Offer && Dombox.GetBestAsk() != null && price == Dombox.GetBestAsk().price * Dombox.TickSize)
                    colBrush = _bestpricebrush;

            // mouseOver1 is true when the row is not hovered and mouseOver2 when it is; the
            // hovered row takes the selection color and becomes the target of the next click.
            bool mouseOver1 = true, mouseOver2 = false;
            if (Dombox.IsMouseInRectangle(rectangle, _lastMousePosition))
            {
                mouseOver2 = true;
                _openOrderPrice = price;
                _openOrderRectangle = rectangle;
                colBrush = _mouseOverButtonBrush;
                mouseOver1 = false;
            }

            g.FillRectangle(colBrush, rectangle);
            var unavaible = false;
            // The live snapshot is tried first; only if it has no level at this price and
            // unavailable rows are shown does the book level fill in, marked so it gets the gray
            // text and no histogram. With no level at all, only the background is drawn.
            var level = Dombox.FindSnapshotLevel(price, Side == Side.Offer);
            if (level == null && _showUnvailableRows)
            {
                unavaible = true;
                level = Dombox.FindBookLevel(price, Side == Side.Offer);
            }
            if (level == null) 
                return;
            
            var volume = level.Volume;
            if (VisualMode == Mode.OrdersCount)
                volume = level.OrdersCount;

            // The hovered row skips the filter fill so the selection color stays visible. The
            // compared value follows the mode, so with Filter 50 a volume of 50 is not highlighted
            // but 51 is.
            if (!mouseOver2 && Filter != 0 && volume > Filter)
                g.FillRectangle(_filterbrush, rectangle);

            // The bar scale uses the larger maximum of both sides, so bid and ask bars compare
            // directly; a zero maximum skips the bar and so avoids dividing by zero.
            var maxHistValue = Math.Max(Dombox.maxBidVolume, Dombox.maxAskVolume);
            if (maxHistValue != 0)
                if (mouseOver1 && ShowHistogram && !unavaible)
                {
                    // The bar length always comes from Volume, even in OrdersCount mode; for
                    // example Width 101, volume 30 and maximum 60 give 100 * 30 / 60 = 50 pixels.
                    var psize = (Width - 1) * level.Volume / maxHistValue;
                    Rectangle rect;
                    // Right-to-left anchors the bar at the cell's right edge, so it grows
                    // leftward.
                    if (_righttoleft)
                        rect = new Rectangle(x + Width - 1 - psize, y, psize, Dombox.Settings.RowHeight - 1);
                    else
                        rect = new Rectangle(x, y, psize, Dombox.Settings.RowHeight - 1);
                    g.FillRectangle(_histogramBrush, rect);
                }
      
            var volText = level.Volume.ToString(CultureInfo.InvariantCulture);
            if (VisualMode == Mode.OrdersCount)
                volText = level.OrdersCount.ToString(CultureInfo.InvariantCulture);

            // Average mode divides volume by order count; when the count is zero the text stays
            // the plain volume.
            if (VisualMode == Mode.AvgVolume)
                if (level.OrdersCount != 0)
                    volText = (level.Volume / level.OrdersCount).ToString("", CultureInfo.InvariantCulture);

            var color = TextBrush;
            if (unavaible)
                color = _unvailableBrush;
            g.DrawString(volText, _font, color, rectangle, ColorHelper.StringCenterFormat);
        }

        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            // The button rectangle is stored so MouseClick can test it; the hover check uses the
            // position from the last MouseMove.
            _button = new Rectangle(x, y, Width - 1, height);
            var buttonDraw = _buttonBrush;
            if (Dombox.IsMouseInRectangle(_button, _lastMousePosition))
                buttonDraw = _mouseOverButtonBrush;
            g.FillRectangle(buttonDraw, _button);

            g.DrawString(_buttontext, ButtonFont, _buttonTextBrush, _button, ColorHelper.StringCenterFormat);
        }

        public override void SettingsChanged()
        {
            // Assigning each color property to itself runs its setter, which for this class's
            // colors rebuilds the matching brush from the stored color. BestPriceColor,
            // ButtonFontColor and UnvailableRowFontColor are not listed; their brushes start with
            // default values and change only through their own setters.
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ButtonColor = ButtonColor;
            FontColor = FontColor;
            ColumnColor = ColumnColor;
            SelectionColor = SelectionColor;
            HistogramColor = HistogramColor;
            FilterColor = FilterColor;
        }

        public override void MouseMove(MouseEventArgs e)
        {
            // Only stored; the hover highlight changes on the next paint.
            _lastMousePosition = e;
        }

        public override void MouseClick(MouseEventArgs e)
        {
            // The header is checked first, so a click there never reaches the order logic.
            if (Dombox.IsMouseInRectangle(_header, e))
                return;
            if (Dombox.IsMouseInRectangle(_button, e))
            {
                // The button sends a market order at price 0; the bid column buys and the offer
                // column sells.
                Dombox.ConfirmPlaceOrder(Side == Side.Bid ? OrderDirections.Buy : OrderDirections.Sell,
                    OrderTypes.Market, 0);
                return;
            }
            // Row clicks are judged against the row that was hovered at the last paint.
            if (Dombox.IsMouseInRectangle(_openOrderRectangle, e))
            {
                var direction = Side == Side.Bid ? OrderDirections.Buy : OrderDirections.Sell;
                var type = OrderTypes.Limit;
                // In simple entry, a left click picks the order type from where the row sits
                // against the best price. On the bid side, one tick above the best bid is Market,
                // any higher row is Stop, and the rest are Limit; for example best bid 100 ticks
                // at 0.5 gives 50.5 Market, 51.0 Stop, 50.0 Limit.
                if (Dombox.Settings.SimpleOrderEntry)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        if (Side == Side.Bid)
                        {
                            if (Dombox.GetBestBid() != null)
                            {
                                if (_openOrderPrice == (Dombox.GetBestBid().price + 1) * Dombox.TickSize)
                                    type = OrderTypes.Market;
                                else if (_openOrderPrice > Dombox.GetBestBid().price * Dombox.TickSize)
                                    type = OrderTypes.Stop;
                            }
                            else return;
                        }
                        else
                        {
                            // The offer side mirrors the bid side: one tick below the best ask is
                            // Market, any lower row is Stop, and the rest are Limit; with no best
                            // ask the click does nothing.
                            if (Dombox.GetBestAsk() != null)
                            {
                                if (_openOrderPrice == (Dombox.GetBestAsk().price - 1) * Dombox.TickSize)
                                    type = OrderTypes.Market;
                                else if (_openOrderPrice < Dombox.GetBestAsk().price * Dombox.TickSize)
                                    type = OrderTypes.Stop;
                            }
                            else return;
                        }
                    }
                    else
                    {
                        // In simple entry a right click cancels instead. It matches orders for
                        // this portfolio and security in this side's direction that are either
                        // limit orders at the row price or orders of any type whose trigger price
                        // equals it.
                        if (e.Button == MouseButtons.Right)
                        {
                            List<Order> ordersToCancel;
                            // The list is copied while holding the lock on ActiveOrders, so the
                            // confirmation runs on a fixed snapshot outside the lock.
                            lock (Dombox.ActiveOrders)
                                ordersToCancel = Dombox.ActiveOrders.Where(t => t.Portfolio == Dombox.Portfolio && t.Security == Dombox.Security &&
                                                                               (Side == Side.Bid && t.Direction == OrderDirections.Buy ||
                                                                                Side == Side.Offer && t.Direction == OrderDirections.Sell) &&
                                                                               (t.Price == _openOrderPrice && t.Type == OrderTypes.Limit || t.TriggerPrice == _openOrderPrice)).ToList();
                            if (ordersToCancel.Count != 0)
                                Dombox.ConfirmCancelOrders(ordersToCancel);
                        }

                        // In simple entry, any button other than left ends here, so only a left
                        // click places an order.
                        return;
                    }
                }
                else
                    if (e.Button == MouseButtons.Right)
                        type = OrderTypes.Stop;
                        
                 // Market orders are sent with price 0, the same as the button order.
                 var orderPrice = _openOrderPrice;
                 if (type == OrderTypes.Market)
                    orderPrice = 0;
                    
               Dombox.ConfirmPlaceOrder(direction, type, orderPrice);
            }
        }

        /// <summary>
        /// The display name follows the side: Asks for the offer column and Bids otherwise.
        /// </summary>
        public override string ToString() => Side == Side.Offer ? Resources.Asks : Resources.Bids;

        /// <summary>
        /// Values start at 1, and VisualMode starts as Volume.
        /// </summary>
        public enum Mode
        {
            [LocalizedDisplayName(typeof (Resources), "Volume")] Volume = 1,
            [LocalizedDisplayName(typeof (Resources), "OrdersCount")] OrdersCount = 2,
            [LocalizedDisplayName(typeof (Resources), "AvgVolume")] AvgVolume = 3
        }
    }
}
