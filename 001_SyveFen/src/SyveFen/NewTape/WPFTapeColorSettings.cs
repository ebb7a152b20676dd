/*
 * Holds the display settings of a trade tape as bindable properties, grouped and labelled for an
 * Xceed property grid through localized attributes. Every public setter raises PropertyChanged
 * with its own name. The setters of ShowDoi, PriceDigits, ShowMilliseconds, ShowLevelI and every
 * color except SpeedColor also fire OnChangindRecalculatingProperty. SetSettings copies a whole
 * set from a TapeColorSettings or from another instance, mostly through those setters, so
 * listeners hear about each change. Several setters clamp or ignore input, so a value read back
 * can differ from the one written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using OBVENO.Common;
using OBVENO.Common.Localization;
using OBVENO.Types;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SyveFen.NewTape
{
	[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ColorSettings")]
	public class WPFTapeColorSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing delegate for OnChangindRecalculatingProperty; the custom accessors below update
		/// it with compare-and-swap instead of a lock.
		/// </summary>
		private Action onChangindRecalculatingProperty;

		public WPFTapeColorSettings()
		{
		}

		public event Action OnChangindRecalculatingProperty
		{
			add
			{
				// Lock-free subscribe: build the combined delegate from a snapshot and publish it
				// only if the field still holds that snapshot; if another thread swapped it
				// meanwhile, CompareExchange returns the newer value and the loop retries with it,
				// so no concurrent subscription is lost.
				Action action = onChangindRecalculatingProperty;
				while (true)
				{
					Action action2 = action;
					action = Interlocked.CompareExchange(ref onChangindRecalculatingProperty, (Action)Delegate.Combine(action2, value), action);
					if ((object)action != action2)
					{
						continue;
					}
					break;
				}
			}
			remove
			{
				// Same compare-and-swap retry as add, using Delegate.Remove; removing a handler
				// that was never added leaves the delegate unchanged.
				Action action = onChangindRecalculatingProperty;
				while (true)
				{
					Action action2 = action;
					action = Interlocked.CompareExchange(ref onChangindRecalculatingProperty, (Action)Delegate.Remove(action2, value), action);
					if ((object)action != action2)
					{
						continue;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Copies every setting except ShowDoi, which keeps its current value. Width, interval and
		/// speed color are written straight to their fields, so they raise no PropertyChanged and
		/// the interval skips its minimum-of-1 clamp. The rest go through setters, so one call can
		/// fire OnChangindRecalculatingProperty nine times, once per recalculating property.
		/// </summary>
		public void SetSettings(TapeColorSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			_buySellWidth = settings.IbuySellWidth;
			_buySellInterval = settings.BuySellInterval;
			IshowBuySell = settings.IshowBuySell;
			_speedColor = settings.SpeedColor;
			PriceDigits = settings.PriceDigits;
			ShowMilliseconds = settings.ShowMilliseconds;
			ShowLevelI = settings.ShowLevelI;
			AboveAskBelowBid = settings.AboveAskBelowBid;
			BackGround = settings.BackGround;
			BackGround2 = settings.BackGround2;
			BuyColor = settings.BuyColor;
			SellColor = settings.SellColor;
			BetweenColor = settings.BetweenColor;
			FontSize = settings.FontSize;
			DisabledMarkets = settings.DisabledMarkets;
		}

		/// <summary>
		/// Same copy from another instance, plus ShowDoi, so ten recalculating notifications per
		/// call. DisabledMarkets is assigned by reference, so afterwards both objects share one
		/// list and edits through either show in the other.
		/// </summary>
		public void SetSettings(WPFTapeColorSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			_buySellWidth = settings.IbuySellWidth;
			_buySellInterval = settings.BuySellInterval;
			IshowBuySell = settings.IshowBuySell;
			_speedColor = settings.SpeedColor;
			PriceDigits = settings.PriceDigits;
			ShowMilliseconds = settings.ShowMilliseconds;
			ShowLevelI = settings.ShowLevelI;
			AboveAskBelowBid = settings.AboveAskBelowBid;
			BackGround = settings.BackGround;
			BackGround2 = settings.BackGround2;
			BuyColor = settings.BuyColor;
			SellColor = settings.SellColor;
			BetweenColor = settings.BetweenColor;
			FontSize = settings.FontSize;
			DisabledMarkets = settings.DisabledMarkets;
			ShowDoi = settings.ShowDoi;
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BuySellInterval")]
		[LocalizedDescription(typeof(SyveFen.Properties.Resources), "InSeconds")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "BuySellIndicator")]
		public int BuySellInterval
		{
			get
			{
				return _buySellInterval;
			}
			set
			{
				// Values below 1 are raised to 1, e.g. 0 or -5 becomes 1; this setter fires no
				// recalculation event.
				_buySellInterval = Math.Max(1, value);
				OnPropertyChanged("BuySellInterval");
			}
		}

		/// <summary>
		/// PropertyOrder 11 places this after IbuySellWidth (10) within the buy/sell indicator
		/// category of the grid.
		/// </summary>
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowBuySellIndicator")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "BuySellIndicator")]
		[PropertyOrder(11)]
		public bool IshowBuySell
		{
			get
			{
				return _showBuySell;
			}
			set
			{
				_showBuySell = value;
				OnPropertyChanged("IshowBuySell");
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BuySellWidth")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "BuySellIndicator")]
		[PropertyOrder(10)]
		public int IbuySellWidth
		{
			get
			{
				return _buySellWidth;
			}
			set
			{
				_buySellWidth = value;
				OnPropertyChanged("IbuySellWidth");
			}
		}

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowDoi")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "OpenInterest")]
		public bool ShowDoi
		{
			get
			{
				return _showDoi;
			}
			set
			{
				_showDoi = value;
				OnPropertyChanged("ShowDoi");
				// This and the other setters that call SafeInvoke notify recalculation subscribers
				// on every assignment, even when the new value equals the old one, since no
				// comparison is made.
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private Color _speedColor = Colors.CornflowerBlue;

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "SpeedColor")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		public Color SpeedColor
		{
			get
			{
				return _speedColor;
			}
			set
			{
				_speedColor = value;
				// SpeedColor only raises PropertyChanged; it is not among the recalculating
				// properties.
				OnPropertyChanged("SpeedColor");
			}
		}

		private Color _aboveAskBelowBelowBidColor = Colors.MidnightBlue;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "AboveAskandBelowBid")]
		public Color AboveAskBelowBid
		{
			get
			{
				return _aboveAskBelowBelowBidColor;
			}
			set
			{
				_aboveAskBelowBelowBidColor = value;
				OnPropertyChanged("AboveAskBelowBid");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private Color _backGroundColor = Colors.Black;

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BackGround")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		public Color BackGround
		{
			get
			{
				return _backGroundColor;
			}
			set
			{
				_backGroundColor = value;
				OnPropertyChanged("BackGround");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		/// <summary>
		/// Opaque (alpha 255) with all three channels at 20, a near-black just lighter than the
		/// Black default of BackGround.
		/// </summary>
		private Color _backGroundColor2 = Color.FromArgb(byte.MaxValue, 20, 20, 20);

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "AlternativeBackGroundColor")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		public Color BackGround2
		{
			get
			{
				return _backGroundColor2;
			}
			set
			{
				_backGroundColor2 = value;
				OnPropertyChanged("BackGround2");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private Color _buyColor = Colors.Lime;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "BuyColor")]
		public Color BuyColor
		{
			get
			{
				return _buyColor;
			}
			set
			{
				_buyColor = value;
				OnPropertyChanged("BuyColor");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private Color _sellColor = Colors.Red;

		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "SellColor")]
		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		public Color SellColor
		{
			get
			{
				return _sellColor;
			}
			set
			{
				_sellColor = value;
				OnPropertyChanged("SellColor");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private Color _betweenColor = Colors.Gray;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeColors")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Betweencolor")]
		public Color BetweenColor
		{
			get
			{
				return _betweenColor;
			}
			set
			{
				_betweenColor = value;
				OnPropertyChanged("BetweenColor");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private double _fontSize = 12.0;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeFont")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "FontSize")]
		public double FontSize
		{
			get
			{
				return _fontSize;
			}
			set
			{
				// Values of 9 or less are ignored with no notification, and larger values are
				// capped at 30: 8 leaves the size as it was, 14 stays 14, 45 becomes 30. No
				// recalculation event is fired here.
				if (value > 9.0)
				{
					_fontSize = Math.Min(value, 30.0);
					OnPropertyChanged("FontSize");
				}
			}
		}

		private int _priceDigits;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeOtherParameters")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "PriceDigits")]
		public int PriceDigits
		{
			get
			{
				return _priceDigits;
			}
			set
			{
				// Negative digit counts are raised to 0, e.g. -2 becomes 0.
				_priceDigits = Math.Max(0, value);
				OnPropertyChanged("PriceDigits");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private bool _showmillisecinds;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeOtherParameters")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowMilliseconds")]
		public bool ShowMilliseconds
		{
			get
			{
				return _showmillisecinds;
			}
			set
			{
				_showmillisecinds = value;
				OnPropertyChanged("ShowMilliseconds");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		private bool _showLevelI;

		[LocalizedCategory(typeof(SyveFen.Properties.Resources), "TapeOtherParameters")]
		[LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "ShowPrevL1Data")]
		public bool ShowLevelI
		{
			get
			{
				return _showLevelI;
			}
			set
			{
				_showLevelI = value;
				OnPropertyChanged("ShowLevelI");
				onChangindRecalculatingProperty.SafeInvoke();
			}
		}

		/// <summary>
		/// Starts false; SetSettings(TapeColorSettings) never changes it.
		/// </summary>
		private bool _showDoi;

		private bool _showBuySell = true;

		/// <summary>
		/// Defaults: indicator shown, interval 20, width 10. Width has no clamp, so negative values
		/// are stored as given.
		/// </summary>
		private int _buySellInterval = 20;

		private int _buySellWidth = 10;

		/// <summary>
		/// A public field, so replacing the list or changing its contents raises neither
		/// PropertyChanged nor a recalculation event.
		/// </summary>
		public List<string> DisabledMarkets = new List<string>();

		public event PropertyChangedEventHandler PropertyChanged;

		[MethodId]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The ?. reads the event once, so a handler removed between check and call cannot
			// cause a null reference; with no subscribers nothing happens.
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
