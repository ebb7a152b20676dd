/*
 * Tracks how much resting volume changes at each price level of one side of the order book and
 * draws the result as a column of the DOM ladder. MarketDepthChanged keeps the last depth entry
 * per price for bids and asks and, when a level's volume moves from one nonzero value to another,
 * adds the difference to a per-price record in _dictionary. NewTrades adds traded volume to
 * records that already exist, and BestBidAskUpdates can wipe everything when the best price on the
 * watched side moves. Draw reads _dictionary for each row and shows the totals, with a fading
 * flash after a fresh change. The Clear button, laid out by DrawButton and hit-tested by
 * MouseClick, empties the records.
 */
namespace SyveFen.TradingModule.Columns
{
    using SyveFen.Properties;
    using OBVENO.Common;
    using OBVENO.Common.Collections;
    using OBVENO.Common.Localization;
    using OBVENO.Types;
    using OBVENO.DataFeedsCore;
    using ChartWindows;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using Xceed.Wpf.Toolkit.PropertyGrid;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    public class DomChanges : BaseColumn
    {
        /// <summary>
        /// Per-price record keyed by the scaled price: Item1 is the running net volume change,
        /// Item2 the time of the last accepted change, Item3 how many changes were accepted, and
        /// Item4 the size of the most recent one. It is also the lock object that BestBidAskUpdates
        /// and Draw share.
        /// </summary>
        private readonly SyncDictionary<decimal, Pair<int, DateTime, int, int>> _dictionary = new SyncDictionary<decimal, Pair<int, DateTime, int, int>>();
        private int _maxValue;
        private Color _buttonColor = Color.FromArgb(0xe3, 0xe3, 0xe3);
        private Color _buttonfontColor = Color.Black;
        /// <summary>
        /// Rectangle where the Clear button was last drawn; MouseClick tests clicks against it, so
        /// the button has no hit area until DrawButton has run.
        /// </summary>
        private Rectangle _button;
        private Brush _buttonBrush;
        private Brush _buttonTextBrush = Brushes.Black;
        private Font _buttonTop = new Font("Roboto", 8f, FontStyle.Bold, GraphicsUnit.Point, 0xcc);
        /// <summary>
        /// Last mouse position seen by MouseMove, used by DrawButton to choose the hover brush.
        /// </summary>
        private MouseEventArgs _lastMousePosition;
        private Brush _mouseOverButtonBrush;
        private bool _showFlash = true;
        private Color _flashColor = Color.LightBlue;
        private int _flashperiod = 500;
        private BestPriceType _bestPricetype;
        private Brush _bestpricebrush = Brushes.DarkGray;
        private Color _bestPriceColor = Color.DarkGray;
        private Color _selectionColor = Color.FromArgb(0xee, 0xe8, 170);
        private OBVENOMarketDepthEventArgs _bestbid;
        private OBVENOMarketDepthEventArgs _bestask;
        /// <summary>
        /// Last depth entry seen at each scaled ask price; MarketDepthChanged compares each new
        /// entry against it to get the volume difference.
        /// </summary>
        private SyncDictionary<decimal, OBVENOMarketDepthEventArgs> _asks = new SyncDictionary<decimal, OBVENOMarketDepthEventArgs>();
        private SyncDictionary<decimal, OBVENOMarketDepthEventArgs> _bids = new SyncDictionary<decimal, OBVENOMarketDepthEventArgs>();
        private ChangesType _type = ChangesType.AskChanges;
        private VisualType _visualType;
        private int _filter;
        private bool _autoclear;

        public DomChanges()
        {
        }

        [LocalizedCategory(typeof(Resources), "FlashSettings"), PropertyOrder(10), LocalizedDisplayName(typeof(Resources), "Show")]
        public bool ShowFlash
        {
            get
            {
                return this._showFlash;
            }
            set
            {
                this._showFlash = value;
                this.SetVisualName();
                this.OnPropertyChanged(ResourceStrings.LookupString(-1879475676));
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Color"), PropertyOrder(20), LocalizedCategory(typeof(Resources), "FlashSettings")]
        public System.Windows.Media.Color FlashColor
        {
            get
            {
                return ColorHelper.To(this._flashColor);
            }
            set
            {
                this._flashColor = ColorHelper.To(value);
                this.OnPropertyChanged("FlashColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "FlashSettings"), LocalizedDisplayName(typeof(Resources), "FlashPeriod"), PropertyOrder(30)]
        public int FlashPeriod
        {
            get
            {
                return this._flashperiod;
            }
            set
            {
                this._flashperiod = value;
                this.SetVisualName();
                this.OnPropertyChanged("FlashPeriod");
            }
        }

        [LocalizedCategory(typeof(Resources), "BestPrice"), PropertyOrder(10), LocalizedDisplayName(typeof(Resources), "Mode")]
        public BestPriceType BestPriceMode
        {
            get
            {
                return this._bestPricetype;
            }
            set
            {
                this._bestPricetype = value;
                this.OnPropertyChanged("BestPriceMode");
            }
        }

        [LocalizedCategory(typeof(Resources), "BestPrice"), LocalizedDisplayName(typeof(Resources), "Color"), PropertyOrder(20)]
        public System.Windows.Media.Color BestPriceColor
        {
            get
            {
                return ColorHelper.To(this._bestPriceColor);
            }
            set
            {
                this._bestPriceColor = ColorHelper.To(value);
                this._bestpricebrush = new SolidBrush(this._bestPriceColor);
                this.OnPropertyChanged("BestPriceColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "Button"), LocalizedDisplayName(typeof(Resources), "MouseOver"), PropertyOrder(130)]
        public System.Windows.Media.Color SelectionColor
        {
            get
            {
                return ColorHelper.To(this._selectionColor);
            }
            set
            {
                this._selectionColor = ColorHelper.To(value);
                this._mouseOverButtonBrush = new SolidBrush(this._selectionColor);
                this.OnPropertyChanged("SelectionColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "Button"), PropertyOrder(20), LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color ButtonColor
        {
            get
            {
                return ColorHelper.To(this._buttonColor);
            }
            set
            {
                this._buttonColor = ColorHelper.To(value);
                this._buttonBrush = new SolidBrush(this._buttonColor);
                this.OnPropertyChanged("ButtonColor");
            }
        }

        [PropertyOrder(30), EditorAttribute(typeof(ChartWindows.FontEditor), typeof(UITypeEditor)), LocalizedCategory(typeof(Resources), "Button"), LocalizedDisplayName(typeof(Resources), "Font")]
        public Font ButtonFont
        {
            get
            {
                return this._buttonTop;
            }
            set
            {
                this._buttonTop = value;
                this.OnPropertyChanged("ButtonFont");
            }
        }

        [LocalizedDisplayName(typeof(Resources), "FontColor"), PropertyOrder(40), LocalizedCategory(typeof(Resources), "Button")]
        public System.Windows.Media.Color ButtonFontColor
        {
            get
            {
                return ColorHelper.To(this._buttonfontColor);
            }
            set
            {
                this._buttonfontColor = ColorHelper.To(value);
                this._buttonTextBrush = new SolidBrush(this._buttonfontColor);
                this.OnPropertyChanged("ButtonFontColor");
            }
        }

        [LocalizedCategory(typeof(Resources), "CommonSettings"), PropertyOrder(1), LocalizedDisplayName(typeof(Resources), "Type")]
        public ChangesType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
                this.SetVisualName();
                this.OnPropertyChanged("Type");
            }
        }

        [PropertyOrder(2), LocalizedDisplayName(typeof(Resources), "VisualMode"), LocalizedCategory(typeof(Resources), "CommonSettings")]
        public VisualType VisualMode
        {
            get
            {
                return this._visualType;
            }
            set
            {
                this._visualType = value;
                this.SetVisualName();
                this.OnPropertyChanged("VisualMode");
            }
        }

        [LocalizedCategory(typeof(Resources), "CommonSettings"), PropertyOrder(3), LocalizedDisplayName(typeof(Resources), "Filter")]
        public int Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                this._filter = value;
                this.SetVisualName();
                this.OnPropertyChanged("Filter");
            }
        }

        [LocalizedCategory(typeof(Resources), "CommonSettings"), PropertyOrder(3), LocalizedDisplayName(typeof(Resources), "UseAutoClear")]
        public bool UseAutoClear
        {
            get
            {
                return this._autoclear;
            }
            set
            {
                this._autoclear = value;
                this.SetVisualName();
                this.OnPropertyChanged("UseAutoClear");
            }
        }

        /// <summary>
        /// Remembers the latest best bid and best ask. With UseAutoClear on, a change of best price
        /// on the side that Type watches clears the change records and that side's stored book, so
        /// counting starts over at the new price. The first update on a side only stores it,
        /// because there is no earlier price to compare.
        /// </summary>
        public override void BestBidAskUpdates(OBVENOMarketDepthEventArgs obj)
        {
            if (obj.type == MarketDataType.Bid)
            {
                if ((this._bestbid != null) && ((this._type == ChangesType.BidChanges) && ((this._bestbid.price != obj.price) && this._autoclear)))
                {
                    lock (this._dictionary)
                    {
                        this._dictionary.Clear();
                        this._bids.Clear();
                    }
                }
                this._bestbid = obj;
            }
            if (obj.type == MarketDataType.Ask)
            {
                if ((this._bestask != null) && ((this._type == ChangesType.AskChanges) && ((this._bestask.price != obj.price) && this._autoclear)))
                {
                    lock (this._dictionary)
                    {
                        this._dictionary.Clear();
                        this._asks.Clear();
                    }
                }
                this._bestask = obj;
            }
        }

        /// <summary>
        /// Empties the change records without taking the _dictionary lock, unlike
        /// BestBidAskUpdates.
        /// </summary>
        public void ClearValues()
        {
            this._dictionary.Clear();
            this._maxValue = 0;
        }

        /// <summary>
        /// Only depth entries for the side chosen by Type are processed: AskChanges skips bids
        /// here, and BidChanges skips asks through the next condition. A price seen for the first
        /// time is only stored, so its first volume never counts as a change.
        /// </summary>
        public override void MarketDepthChanged(IEnumerable<OBVENOMarketDepthEventArgs> obj)
        {
            foreach (OBVENOMarketDepthEventArgs args in obj)
            {
                if ((this._type == ChangesType.AskChanges) && (args.type == MarketDataType.Bid))
                {
                    continue;
                }
                if ((this._type != ChangesType.BidChanges) || (args.type != MarketDataType.Ask))
                {
                    SyncDictionary<decimal, OBVENOMarketDepthEventArgs> dictionary = this._asks;
                    if (args.type == MarketDataType.Bid)
                    {
                        dictionary = this._bids;
                    }
                    // Prices are stored as price times Dombox.TickSize; NewTrades and the
                    // best-price checks in Draw use the same formula, so Draw's price argument
                    // must be on this scale to find a record.
                    decimal key = ((decimal) args.price) * Dombox.TickSize;
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, args);
                    }
                    else
                    {
                        OBVENOMarketDepthEventArgs args2 = dictionary[key];
                        dictionary[key] = args;
                        // A level that appears (old volume zero) or disappears (new volume zero)
                        // is not counted; only a move between two nonzero volumes is.
                        if ((args2.Volume != 0) && (args.Volume != 0))
                        {
                            if (!this._dictionary.ContainsKey(key))
                            {
                                // The record is created before the filter check, so a level can
                                // have a record whose count is still zero; Draw leaves such rows
                                // blank.
                                this._dictionary.Add(key, new Pair<int, DateTime, int, int>(0, default, 0, 0));
                            }
                            // Pair is a class (NewTrades assigns through the indexer's result), so
                            // changing this local updates the stored record.
                            Pair<int, DateTime, int, int> pair = this._dictionary[key];
                            int num = args.Volume - args2.Volume;
                            // Example: old volume 50, new 30 gives -20. With Filter 10 this
                            // passes, so Item1 falls by 20, Item3 rises by one, Item4 becomes -20
                            // and Item2 is stamped now. With Filter 0 every repeat, even one with
                            // no change in volume, passes and adds to the count.
                            if (Math.Abs(num) >= this._filter)
                            {
                                pair.Item1 += num;
                                pair.Item2 = DateTime.Now;
                                pair.Item3 += 1;
                                pair.Item4 = num;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the volume of each trade at or above Filter to the running total of a price that
        /// already has a record. Count, time and last change stay as they are, so a trade does not
        /// trigger a flash.
        /// </summary>
        public override void NewTrades(List<Tick> ticks)
        {
            foreach (Tick tick in ticks)
            {
                decimal key = ((decimal) tick.Print.Price) * Dombox.TickSize;
                if (tick.Print.Volume >= this._filter)
                {
                    if (this._dictionary.ContainsKey(key))
                    {
                        this._dictionary[key].Item1 += tick.Print.Volume;
                    }
                }
            }
        }

        public override void Draw(Graphics g, decimal price, int x, int y)
        {
            Pair<int, DateTime, int, int> pair;
            // Row rectangle is one pixel smaller than the column width and row height, which
            // leaves a gap between neighbouring cells.
            Rectangle rect = new Rectangle(x, y, base.Width - 1, Dombox.Settings.RowHeight - 1);
            Brush brush = base.ColumnBrush;
            // In Bid or Ask best-price mode, the row at the current best price of that side is
            // filled with the best-price brush in place of the column brush.
            if ((this.BestPriceMode == BestPriceType.Bid) && (price == ((decimal) Dombox.GetBestBid().price) * Dombox.TickSize))
            {
                brush = this._bestpricebrush;
            }
            if ((this.BestPriceMode == BestPriceType.Ask) && (price == ((decimal) Dombox.GetBestAsk().price) * Dombox.TickSize))
            {
                brush = this._bestpricebrush;
            }
            g.FillRectangle(brush, rect);
            // Only the lookup happens under the lock; the fields are read afterwards from the
            // record reference that was fetched.
            lock (this._dictionary)
            {
                if (this._dictionary.ContainsKey(price))
                {
                    pair = this._dictionary[price];
                }
                else
                {
                    pair = new Pair<int, DateTime, int, int>(0, default, 0, 0);
                }
            }
            int item = pair.Item1;
            int num2 = pair.Item3;
            int num3 = pair.Item4;
            DateTime time = pair.Item2;
            // Item3 is the count of accepted changes, so price levels that never passed the filter
            // show only the background.
            if (num2 != 0)
            {
                bool flag = false;
                Color transparent = Color.Transparent;
                if (this.ShowFlash)
                {
                    // The flash fades linearly over FlashPeriod milliseconds. Example: period 500
                    // and 125 ms elapsed give alpha 255 - 64 = 191; at 500 ms or more no flash is
                    // drawn. With a period of zero the comparison fails, so the division never
                    // runs.
                    double totalMilliseconds = (DateTime.Now - time).TotalMilliseconds;
                    if (totalMilliseconds < this.FlashPeriod)
                    {
                        int num6 = 0xff - Convert.ToInt32((double) ((255.0 * totalMilliseconds) / ((double) this.FlashPeriod)));
                        transparent = Color.FromArgb(num6, this._flashColor);
                        flag = true;
                    }
                }
                if (flag)
                {
                    g.FillRectangle(new SolidBrush(transparent), rect);
                }
                // Changes shows only the running total, centred. Changes_Latest puts the total on
                // the left and the last change in brackets on the right. Any other mode adds the
                // change count in the centre as well.
                if (this._visualType == VisualType.Changes)
                {
                    g.DrawString(item.ToString(), this._font, base.TextBrush, rect, ColorHelper.StringCenterFormat);
                }
                else if (this._visualType == VisualType.Changes_Latest)
                {
                    g.DrawString(item.ToString(), this._font, base.TextBrush, rect, ColorHelper.StringLeftFormat);
                    g.DrawString(String.Format("[{0}]", num3), this._font, base.TextBrush, rect, ColorHelper.StringRightFormat);
                }
                else
                {
                    g.DrawString(item.ToString(), this._font, base.TextBrush, rect, ColorHelper.StringLeftFormat);
                    g.DrawString(String.Format("[{0}]", num3), this._font, base.TextBrush, rect, ColorHelper.StringRightFormat);
                    g.DrawString(String.Format("{0}х", num2), this._font, base.TextBrush, rect, ColorHelper.StringCenterFormat);
                }
            }
        }

        /// <summary>
        /// Each call records the button rectangle for MouseClick, and draws it with the hover brush
        /// while the last known mouse position is inside it.
        /// </summary>
        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            this._button = new Rectangle(x, y, base.Width - 1, height);
            Brush brush = this._buttonBrush;
            if (Dombox.IsMouseInRectangle(this._button, this._lastMousePosition))
            {
                brush = this._mouseOverButtonBrush;
            }
            g.FillRectangle(brush, this._button);
            g.DrawString("Clear", this.ButtonFont, this._buttonTextBrush, this._button, ColorHelper.StringCenterFormat);
        }

        /// <summary>
        /// Selects which side of the book is tracked, and whose best-price move triggers the
        /// auto-clear.
        /// </summary>
        public enum ChangesType
        {
            [LocalizedDisplayName(typeof(Resources), "BidChanges")]
            BidChanges,
            [LocalizedDisplayName(typeof(Resources), "AskChanges")]
            AskChanges
        }

        /// <summary>
        /// Selects which parts of a record Draw shows in each row.
        /// </summary>
        public enum VisualType
        {
            [LocalizedDisplayName(typeof(Resources), "Changes")]
            Changes,
            [LocalizedDisplayName(typeof(Resources), "Changes_Latest")]
            Changes_Latest,
            [LocalizedDisplayName(typeof(Resources), "Changes_Latest_Count")]
            Changes_Latest_Count
        }

        /// <summary>
        /// Assigns each colour property to itself so that the setters rebuild the brushes from the
        /// stored colours. _buttonBrush and _mouseOverButtonBrush have no initial value and are
        /// only built by those setters.
        /// </summary>
        public override void SettingsChanged()
        {
            this.HeaderColor = this.HeaderColor;
            this.HeaderFontColor = this.HeaderFontColor;
            this.ButtonColor = this.ButtonColor;
            this.ColumnColor = this.ColumnColor;
            this.FontColor = this.FontColor;
            this.BestPriceColor = this.BestPriceColor;
            this.ButtonFontColor = this.ButtonFontColor;
            this.SelectionColor = this.SelectionColor;
        }

        public override void MouseMove(MouseEventArgs e)
        {
            this._lastMousePosition = e;
        }

        /// <summary>
        /// A left click inside the last drawn button rectangle clears every change record; the
        /// stored bid and ask books are kept, so later updates are still compared against them.
        /// </summary>
        public override void MouseClick(MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left) && Dombox.IsMouseInRectangle(this._button, e))
            {
                this._dictionary.Clear();
                this._maxValue = 0;
            }
        }

        /// <summary>
        /// The display name of the column is the localized DomChanges resource.
        /// </summary>
        public override string ToString()
        {
            return Resources.DomChanges;
        }
    }
}
