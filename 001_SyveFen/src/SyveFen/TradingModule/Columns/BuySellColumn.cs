/*
 * Keeps a per-price tally of traded volume for one side of a depth ladder and paints it into a
 * column: a buy column counts buy trades and follows the best ask, a sell column counts sell
 * trades and follows the best bid. NewTrades adds volume and stamps the time. BestBidAskUpdates
 * and NewTrades both call UpdatePrice whenever the tracked best price moves; it schedules the
 * level being left for clearing and clears a level on return once its deadline has passed. Draw
 * reads the two shared dictionaries to fill each row with best-price, last-trade and fading flash
 * colours. DrawButton records the button rectangle that MouseClick later hit-tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using OBVENO.Common.Collections;
using OBVENO.Common.Localization;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Properties;
using ChartWindows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SyveFen.TradingModule.Columns {
	public class BuySellColumn : BaseColumn {
		/// <summary>
		/// Keyed by price in price units (tick count times Dombox.TickSize). First is the summed
		/// volume on this column's side, and Second is the time it last grew, which drives the
		/// flash fade.
		/// </summary>
		readonly SyncDictionary<decimal, Pair<int, DateTime>> _dictionary =
			new SyncDictionary<decimal, Pair<int, DateTime>>();

		/// <summary>
		/// Maps a price key to the moment after which its volume may be cleared. A level is checked
		/// only when the tracked best price comes back to it, not on a timer.
		/// </summary>
		readonly SyncDictionary<decimal, DateTime> _priceToDelete = new SyncDictionary<decimal, DateTime>();
		Color _buttonColor = Color.FromArgb(227, 227, 227);
		Color _buttonfontColor = Color.Black;
		Brush _buttonTextBrush = Brushes.Black;
		Rectangle _button;
		/// <summary>
		/// _buttonBrush and _mouseOverButtonBrush get brushes only from the ButtonColor and
		/// SelectionColor setters, which SettingsChanged runs.
		/// </summary>
		Brush _buttonBrush;
		Brush _bestpricebrush = Brushes.DarkGray;
		Color _bestPriceColor = Color.DarkGray;
		Font _buttonTop = new Font("Calibri", 8, FontStyle.Bold, GraphicsUnit.Point, 204);
		Color _lastTradeColor = Color.Yellow;
		Brush _lastTradeBrush = Brushes.Yellow;
		bool _showFlash = true;
		Color _flashColor = Color.Orange;
		int _interval = 2500;
		int _flashperiod = 2000;
		Color _selectionColor = Color.FromArgb(238, 232, 170);
		/// <summary>
		/// Last mouse move, used by DrawButton to pick the hover brush.
		/// </summary>
		MouseEventArgs _lastMousePosition;
		Brush _mouseOverButtonBrush;
		BestPriceType _bestPricetype;
		bool _isBuy = true;
		OBVENOMarketDepthEventArgs _bestbid;
		OBVENOMarketDepthEventArgs _bestask;
		/// <summary>
		/// Best bid and ask in ticks as last passed to UpdatePrice. They start at zero, so the
		/// first move schedules key 0 for clearing.
		/// </summary>
		int _latestBidPrice;
		int _latestAskPrice;
		/// <summary>
		/// _lastTickDirection and _lastprice are set by every tick on either side, so Draw
		/// highlights the last trade only when the latest tick matched this column.
		/// </summary>
		TradeDirection _lastTickDirection;
		decimal _lastprice;

		public BuySellColumn() { }

		[LocalizedCategory(typeof(Resources), "LastTradeSettings")]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		[PropertyOrder(10)]
		public System.Windows.Media.Color LastTradeColor {
			// To converts between the WPF color shown in the property grid and the drawing color.
			// Setters of this kind also rebuild the matching brush so Draw picks up the change.
			get { return _lastTradeColor.To(); }
			set {
				_lastTradeColor = value.To();
				_lastTradeBrush = new SolidBrush(_lastTradeColor);
				OnPropertyChanged("LastTradeColor");
			}
		}

		[PropertyOrder(5)]
		[LocalizedCategory(typeof(Resources), "CommonSettings")]
		[LocalizedDisplayName(typeof(Resources), "ClearInterval")]
		public int Interval {
			// Milliseconds a level that the best price left keeps its volume. Zero makes
			// UpdatePrice clear a level as soon as the best price reaches it and schedule nothing.
			get { return _interval; }
			set {
				_interval = value;
				OnPropertyChanged("Interval");
			}
		}

		[PropertyOrder(10)]
		[LocalizedCategory(typeof(Resources), "FlashSettings")]
		[LocalizedDisplayName(typeof(Resources), "Show")]
		public bool ShowFlash {
			get { return _showFlash; }
			set {
				_showFlash = value;
				SetVisualName();
				OnPropertyChanged("ShowFlash");
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Color")]
		[PropertyOrder(20)]
		[LocalizedCategory(typeof(Resources), "FlashSettings")]
		public System.Windows.Media.Color FlashColor {
			get { return _flashColor.To(); }
			set {
				_flashColor = value.To();
				OnPropertyChanged("FlashColor");
			}
		}

		[PropertyOrder(30)]
		[LocalizedCategory(typeof(Resources), "FlashSettings")]
		[LocalizedDisplayName(typeof(Resources), "FlashPeriod")]
		public int FlashPeriod {
			get { return _flashperiod; }
			set {
				_flashperiod = value;
				SetVisualName();
				OnPropertyChanged("FlashPeriod");
			}
		}

		[PropertyOrder(130)]
		[LocalizedCategory(typeof(Resources), "Button")]
		[LocalizedDisplayName(typeof(Resources), "MouseOver")]
		public System.Windows.Media.Color SelectionColor {
			get { return _selectionColor.To(); }
			set {
				_selectionColor = value.To();
				_mouseOverButtonBrush = new SolidBrush(_selectionColor);
				OnPropertyChanged("SelectionColor");
			}
		}

		[LocalizedDisplayName(typeof(Resources), "Color")]
		[PropertyOrder(20)]
		[LocalizedCategory(typeof(Resources), "Button")]
		public System.Windows.Media.Color ButtonColor {
			get { return _buttonColor.To(); }
			set {
				_buttonColor = value.To();
				_buttonBrush = new SolidBrush(_buttonColor);
				OnPropertyChanged("ButtonColor");
			}
		}

		[Editor(typeof (ChartWindows.FontEditor), typeof (UITypeEditor))]
		[LocalizedDisplayName(typeof(Resources), "Font")]
		[PropertyOrder(30)]
		[LocalizedCategory(typeof(Resources), "Button")]
		public Font ButtonFont {
			get { return _buttonTop; }
			set {
				_buttonTop = value;
				OnPropertyChanged("ButtonFont");
			}
		}

		[LocalizedDisplayName(typeof(Resources), "FontColor")]
		[PropertyOrder(40)]
		[LocalizedCategory(typeof(Resources), "Button")]
		public System.Windows.Media.Color ButtonFontColor {
			get { return _buttonfontColor.To(); }
			set {
				_buttonfontColor = value.To();
				_buttonTextBrush = new SolidBrush(_buttonfontColor);
				OnPropertyChanged("ButtonFontColor");
			}
		}
		
		[LocalizedCategory(typeof(Resources), "BestPrice")]
		[LocalizedDisplayName(typeof(Resources), "Mode")]
		[PropertyOrder(10)]
		public BestPriceType BestPriceMode {
			get { return _bestPricetype; }
			set {
				_bestPricetype = value;
				OnPropertyChanged("BestPriceMode");
			}
		}

		[LocalizedCategory(typeof(Resources), "BestPrice")]
		[PropertyOrder(20)]
		[LocalizedDisplayName(typeof(Resources), "Color")]
		public System.Windows.Media.Color BestPriceColor {
			get { return _bestPriceColor.To(); }
			set {
				_bestPriceColor = value.To();
				_bestpricebrush = new SolidBrush(_bestPriceColor);
				OnPropertyChanged("BestPriceColor");
			}
		}

		[Browsable(false)]
		public bool IsBuy {
			get { return _isBuy; }
			set {
				_isBuy = value;
				SetVisualName();
				OnPropertyChanged("IsBuy");
			}
		}

		/// <summary>
		/// Caches whichever side arrived, then forwards only moves of this column's side to
		/// UpdatePrice. The latest price of both sides is recorded even when it is not forwarded.
		/// </summary>
		public override void BestBidAskUpdates(OBVENOMarketDepthEventArgs obj) {
			if (obj.type == MarketDataType.Bid)
				_bestbid = obj;

			if (obj.type == MarketDataType.Ask)
				_bestask = obj;

			if (_bestbid != null && _latestBidPrice != _bestbid.price) {
				if (!IsBuy)
					UpdatePrice(_latestBidPrice, _bestbid.price);
				_latestBidPrice = _bestbid.price;
			}

			if (_bestask != null && _latestAskPrice != _bestask.price) {
				if (IsBuy)
					UpdatePrice(_latestAskPrice, _bestask.price);
				_latestAskPrice = _bestask.price;
			}
		}

		/// <summary>
		/// Takes old and new best prices in ticks. With Interval 2500, if the ask moves from 101 to
		/// 102 at 10:00:00.000, level 101 gets deadline 10:00:02.500. If the ask returns to 101 at
		/// 10:00:01, the volume stays; if it returns at 10:00:03, the volume is removed.
		/// </summary>
		private void UpdatePrice(int lastprice, int newprice) {
			DateTime now;
			// Ticks to price units, matching the keys NewTrades writes.
			var priceKey = newprice * Dombox.TickSize;
			if (_interval == 0) {
				if (_dictionary.ContainsKey(priceKey)) {
					_dictionary.Remove(priceKey);
				}
			} else {
				//очистка object собранных на этот ценовой уровень
				if (_priceToDelete.ContainsKey(priceKey)) {
					// Returning after the deadline drops the old volume; returning before it keeps
					// the volume. In both cases the pending clear is cancelled.
					if (_priceToDelete[priceKey] < DateTime.Now) {
						if (_dictionary.ContainsKey(priceKey)) {
							_dictionary.Remove(priceKey);
						}
					}
					_priceToDelete.Remove(priceKey);
				}

				//постановка на удаления цены, с которой мы уходим
				var oldpriceKey = lastprice * Dombox.TickSize;
				// Any earlier deadline for the level being left is replaced by a fresh one.
				if (_priceToDelete.ContainsKey(oldpriceKey)) {
					_priceToDelete.Remove(oldpriceKey);
				}
				now = DateTime.Now;
				_priceToDelete.Add(oldpriceKey, now.AddMilliseconds(_interval));
			}
		}

		/// <summary>
		/// Trades on the opposite side still update _lastprice and _lastTickDirection but add no
		/// volume.
		/// </summary>
		public override void NewTrades(List<Tick> ticks) {
			foreach (var tick in ticks) {
				var found = false;
				decimal key = tick.Print.Price*Dombox.TickSize;
				_lastprice = key;
				// Every traded price gets an entry, even for opposite-side trades, so Draw finds a
				// zero-volume pair there.
				if (!_dictionary.ContainsKey(key))
					_dictionary.Add(key, new Pair<int, DateTime>(0, DateTime.Now));
				_lastTickDirection = tick.Direction;

				if (IsBuy) {
					if (tick.Direction == TradeDirection.Buy) {
						// A trade at a new price is treated as a best-price move, so level
						// clearing follows trades without waiting for a depth update.
						if (_bestask == null || tick.Print.Price != _bestask.price) {
							_bestask = new OBVENOMarketDepthEventArgs
							{
								price = tick.Print.Price,
								time = DateTime.Now,
								type = MarketDataType.Ask
							};
							if (_latestAskPrice != _bestask.price) {
								UpdatePrice(_latestAskPrice, _bestask.price);
								_latestAskPrice = _bestask.price;
							}
						}
						// UpdatePrice above may have removed this key, so it is added back before
						// volume is summed.
						if (!_dictionary.ContainsKey(key))
							_dictionary.Add(key, new Pair<int, DateTime>(0, DateTime.Now));
						// Increments the stored pair in place, so no write-back to the dictionary
						// is needed.
						_dictionary[key].First += tick.Print.Volume;
						found = true;
					}
				}
				else {
					if (tick.Direction == TradeDirection.Sell) {
						if (_bestbid == null || tick.Print.Price != _bestbid.price) {
							_bestbid = new OBVENOMarketDepthEventArgs
							{
								price = tick.Print.Price,
								time = DateTime.Now,
								type = MarketDataType.Bid
							};
							if (_latestBidPrice != _bestbid.price) {
								UpdatePrice(_latestBidPrice, _bestbid.price);
								_latestBidPrice = _bestbid.price;
							}
						}
						if (!_dictionary.ContainsKey(key))
							_dictionary.Add(key, new Pair<int, DateTime>(0, DateTime.Now));
						_dictionary[key].First += tick.Print.Volume;
						found = true;
					}
				}

				// Only counted ticks restart the flash timestamp.
				if (found)
					_dictionary[key].Second = DateTime.Now;
			}
		}

		/// <summary>
		/// Starts from the column brush. The best-price brush replaces it when BestPriceMode
		/// matches this side and the row equals Dombox's current best. The last-trade brush is
		/// checked afterwards, so it takes precedence.
		/// </summary>
		public override void Draw(Graphics g, decimal price, int x, int y) {
			var rec = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);
			var brush = ColumnBrush;
			if (!IsBuy) {
				if (_bestPricetype == BestPriceType.Bid &&
				    price == Dombox.GetBestBid().price*Dombox.TickSize) {
					brush = _bestpricebrush;
				}
			}
			else {
				if (_bestPricetype == BestPriceType.Ask &&
				    price == Dombox.GetBestAsk().price*Dombox.TickSize) {
					brush = _bestpricebrush;
				}
			}

			if (IsBuy && _lastTickDirection == TradeDirection.Buy && price == _lastprice)
				brush = _lastTradeBrush;
			else if (!IsBuy && _lastTickDirection == TradeDirection.Sell && price == _lastprice)
				brush = _lastTradeBrush;


			g.FillRectangle(brush, rec);

			// An empty pair has First of zero, so rows with no counted volume get only the
			// background.
			var priceCache = new Pair<int, DateTime>();
			if (_dictionary.ContainsKey(price)) {
				priceCache = _dictionary[price];
			}

			if (priceCache.First != 0) {
				var found = false;
				var brush2 = Color.Transparent;
				if (ShowFlash) {
					var interval = (DateTime.Now - priceCache.Second).TotalMilliseconds;
					if (interval < FlashPeriod) {
						// Opacity fades linearly from 255 at the update to 0 at FlashPeriod. With
						// FlashPeriod 2000 and 500 ms elapsed: 255 - Convert.ToInt32(63.75) = 255
						// - 64 = 191.
						int alpha = 255 - Convert.ToInt32(255 * interval / FlashPeriod);
						brush2 = Color.FromArgb(alpha, _flashColor);
						found = true;
					}
				}
				if (found)
					g.FillRectangle(new SolidBrush(brush2), rec);
				// Volume is drawn with the base column font and text brush, not the button
				// settings.
				g.DrawString(priceCache.First.ToString(), _font, TextBrush, rec,
					ColorHelper.StringCenterFormat);
			}
		}

		public override void DrawButton(Graphics g, int x, int y, int height) {
			// Stored so MouseClick hit-tests against the last drawn position.
			_button = new Rectangle(x, y, Width - 1, height);
			Brush brush = _buttonBrush;
			if (Dombox.IsMouseInRectangle(_button, _lastMousePosition))
				brush = _mouseOverButtonBrush;
			g.FillRectangle(brush, _button);
			g.DrawString(Resources.ClearBtn, ButtonFont, _buttonTextBrush, _button,
				ColorHelper.StringCenterFormat);
		}

		/// <summary>
		/// Assigning each property to itself reruns its setter, rebuilding the brushes from the
		/// stored colors.
		/// </summary>
		public override void SettingsChanged() {
			HeaderColor = HeaderColor;
			HeaderFontColor = HeaderFontColor;
			ButtonColor = ButtonColor;
			ColumnColor = ColumnColor;
			FontColor = FontColor;
			BestPriceColor = BestPriceColor;
			ButtonFontColor = ButtonFontColor;
			SelectionColor = SelectionColor;
		}

		public override void MouseMove(MouseEventArgs e) {
			// Only recorded here; the hover colour appears on the next DrawButton.
			_lastMousePosition = e;
		}

		/// <summary>
		/// A left click on the button clears all volume and pending clears. A right click calls
		/// Dombox.ClearAllTrades.
		/// </summary>
		public override void MouseClick(MouseEventArgs e) {
			// Uses _button from the last DrawButton; before the first draw it is an empty
			// rectangle.
			if (Dombox.IsMouseInRectangle(_button, e)) {
				if (e.Button == MouseButtons.Left) {
					ClearTrades();
				}
				else if (e.Button == MouseButtons.Right) {
					Dombox.ClearAllTrades();
				}
			}
		}

		/// <summary>
		/// Drops counted volume and pending deadlines together, so no leftover deadline removes
		/// volume gathered after the clear.
		/// </summary>
		public void ClearTrades() {
			_dictionary.Clear();
			_priceToDelete.Clear();
		}

		/// <summary>
		/// Column label chosen by side.
		/// </summary>
		public override string ToString() {
			if (IsBuy)
				return Resources.buyspreadtrades;
			return Resources.sellspreadtrades;
		}
	}
}
