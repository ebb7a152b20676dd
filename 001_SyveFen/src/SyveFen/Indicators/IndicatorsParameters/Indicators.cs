/*
 * Three sealed settings classes hold the options for three chart indicators. Each one builds,
 * through GetPanel, a Panel that is overlaid on price and wraps an indicator constructed with this
 * settings object. Every property setter stores the new value and then calls CreateEvent. Colors
 * are kept as System.Drawing values, and the WPF Color properties convert them on each get and set
 * through ColorHelper.To. The first two classes decide through IsAvailableForChartBox whether a
 * chart can use them: settings must be loaded, a chart without an instrument is refused unless
 * spread charts are supported, and the instrument's market must match the supported flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Indicators;
using OBVENO.Common.Localization;
using OBVENO.Types;
using System.ComponentModel;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators;
using SyveFen.Indicators.other;
using SyveFen.Properties;



namespace SyveFen.Indicators.IndicatorsParameters
{
    sealed public class MarketSpreaderSettings : IndicatorSettings
    {
        /// <summary>
        /// These public System.Drawing colors back the WPF Color properties below. The bid pair
        /// uses explicit ARGB shades and the ask pair uses named colors.
        /// </summary>
        public System.Drawing.Color BuyColorBid = System.Drawing.Color.FromArgb(255, 43, 188, 43);
        public System.Drawing.Color SellColorBid = System.Drawing.Color.FromArgb(255, 145, 13, 13);
        public System.Drawing.Color BuyColorAsk = System.Drawing.Color.Green;
        public System.Drawing.Color SellColorAsk = System.Drawing.Color.Red;

        #region Settings

        /// <summary>
        /// The default is 100. The MinVol setter raises any value below 10 to 10.
        /// </summary>
        private int _minVol = 100;
        private ObjectType _visualType = ObjectType.Circle;
        private int _size = 10;
        /// <summary>
        /// The default is 80. The setter clamps this only from below, at 0.
        /// </summary>
        private int _opacity = 80;
        private bool _fixedSizes;
        /// <summary>
        /// The default is 0. The MaxVol setter stores any value unchanged, negatives included.
        /// </summary>
        private int _maxVol;

        public MarketSpreaderSettings()
        {
            // Clearing spread support makes IsAvailableForChartBox refuse charts whose
            // Data.Instrument is null.
            this.IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// The checks run in order and the first failing one returns false. For example, a null
        /// instrument fails at the second check because spread charts are unsupported. An
        /// instrument whose IsRussianMarket() is true passes only if IsSupportedRussianMarket is
        /// set, and any other instrument passes only if IsSupportedAmericanMarket is set.
        /// </summary>
        public override bool IsAvailableForChartBox(ChartCore chart)
        {
            if (AppSession.IsSettingsLoaded() == false) return false;
            if (chart.Data.Instrument == null && !this.IsSupportedSpreadCharts) return false;

            if (chart.Data.Instrument != null && chart.Data.Instrument.IsRussianMarket() && !IsSupportedRussianMarket) return false;
            if (chart.Data.Instrument != null && !chart.Data.Instrument.IsRussianMarket() && !IsSupportedAmericanMarket) return false;

            return true;
        }
        public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chart)
        {
            // The indicator gets the chart's instrument, the chart and this object, so it can read
            // the settings later.
            return new SyveFen.Indicators.other.Panel() { Indicator = new BigTradeIndicator2(chart.Data.Instrument,chart,this), OverlayOnPrice = true };
        }

        /// <summary>
        /// This backing delegate is changed only by the subscribe and unsubscribe methods below.
        /// </summary>
        private System.EventHandler eventUpdateLayout;

        #region Events

        /// <summary>
        /// Subscribing is lock-free. The method reads the current delegate, combines the handler
        /// into a new one, and publishes it only if the field still holds what was read. If another
        /// thread swapped the field in between, CompareExchange returns that newer delegate and the
        /// loop retries from it, so concurrent subscriptions are not lost.
        /// </summary>
        public void SubscribeChanged(System.EventHandler handler)
        {
            System.EventHandler eventHandler2 = this.eventUpdateLayout;
            System.EventHandler eventHandler;
            do
            {
                eventHandler = eventHandler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Combine(eventHandler, handler);
                eventHandler2 = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.eventUpdateLayout, value, eventHandler);
            }
            while (eventHandler2 != eventHandler);
        }

        /// <summary>
        /// Removal follows the same compare-and-retry loop as SubscribeChanged. If the handler is
        /// not in the invocation list, Delegate.Remove returns the delegate unchanged, so the
        /// exchange stores the same value.
        /// </summary>
        public void UnsubscribeChanged(System.EventHandler handler)
        {
            System.EventHandler eventHandler2 = this.eventUpdateLayout;
            System.EventHandler eventHandler;
            do
            {
                eventHandler = eventHandler2;
                System.EventHandler value = (System.EventHandler)System.Delegate.Remove(eventHandler, handler);
                eventHandler2 = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.eventUpdateLayout, value, eventHandler);
            }
            while (eventHandler2 != eventHandler);
        }

        #endregion


        [LocalizedCategory(typeof(Resources), "Colors")]
        [DisplayName("Buys with Bids")]
        public Color buycolorBid
        { 
            // Each read converts the stored color to a WPF Color. Each write converts it back
            // before calling CreateEvent.
            get => ColorHelper.To(BuyColorBid); 
            set { BuyColorBid = ColorHelper.To(value); CreateEvent(); } 
        }

        [DisplayName("Sells with Bids")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public Color sellcolorBid
        {
            get => ColorHelper.To(SellColorBid);
            set { SellColorBid = ColorHelper.To(value);CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [DisplayName("Buys with Asks")]
        public Color buycolorAsk
        {
            get => ColorHelper.To(BuyColorAsk);
            set { BuyColorAsk = ColorHelper.To(value);CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [DisplayName("Sells with Asks")]
        public Color sellcolorAsk
        {
            get => ColorHelper.To(SellColorAsk);
            set { SellColorAsk = ColorHelper.To(value);CreateEvent(); }
        }

         [DisplayName("Clusters Visibility")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int ClusterOpacility
        {
            get => _opacity;
            // Negative input becomes 0, so setting -20 stores 0. Values above 100 are kept as
            // given.
            set { _opacity = Math.Max(value, 0); CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "FixedSizes")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public bool FixedSizes
        {
            get => _fixedSizes;
            set { _fixedSizes = value; CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "Size")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int Size
        {
            get => _size;
            // The size is stored without a range check.
            set { _size = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        public ObjectType VisualType
        {
            get => _visualType;
            set { _visualType = value; CreateEvent(); }
        }

        [LocalizedDisplayName(typeof(Resources), "MinVolume")]
        [LocalizedCategory(typeof(Resources), "Filters")]
        public int MinVol
        {
            get => _minVol;
            // Values below 10 are raised to 10. For example, 5 stores 10, while 250 stores 250.
            set { _minVol = Math.Max(value, 10); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Filters")]
        [LocalizedDisplayName(typeof(Resources), "MaxVol")]
        public int MaxVol
        {
            get => _maxVol;
            set { _maxVol = value; CreateEvent(); }
        }

        public override string ToString()
        {
            return "MarketSpreader";
        }

        #endregion
    }

    /// <summary>
    /// This class holds the options for the indicator built by GetPanel, with separate bid and ask
    /// filters and a color for each side and for both.
    /// </summary>
    sealed public class MarketStopSettings : IndicatorSettings
    {
        #region Settings

        private bool _fixedSizes;
        private int _askFilter = 100;
        private ObjectType _visualType = ObjectType.Triangle;
        private int _opacity = 30;
        private int _size = 10;
        private int _bidFilter = 100;
        private System.Drawing.Color askcolor = System.Drawing.Color.Firebrick;
        private System.Drawing.Color bidcolor = System.Drawing.Color.Green;
        private System.Drawing.Color bothcolor = System.Drawing.Color.Orange;

        /// <summary>
        /// With both flags cleared, IsAvailableForChartBox accepts only charts whose instrument is
        /// not in the Russian market, and only when IsSupportedAmericanMarket is set.
        /// </summary>
        public MarketStopSettings()
        {
            this.IsSupportedRussianMarket = false;
            this.IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// The checks are the same as in MarketSpreaderSettings. Because of the constructor flags,
        /// they now reject both a null instrument and a Russian-market instrument.
        /// </summary>
        public override bool IsAvailableForChartBox(ChartCore chart)
        {
            if (AppSession.IsSettingsLoaded() == false) return false;
            if (chart.Data.Instrument == null && !this.IsSupportedSpreadCharts) return false;

            if (chart.Data.Instrument != null && chart.Data.Instrument.IsRussianMarket() && !IsSupportedRussianMarket) return false;
            if (chart.Data.Instrument != null && !chart.Data.Instrument.IsRussianMarket() && !IsSupportedAmericanMarket) return false;

            return true;
        }
        public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chart)
        {
            // This builds BigTradeIndicator, while MarketSpreaderSettings builds
            // BigTradeIndicator2.
            return new SyveFen.Indicators.other.Panel() { Indicator = new BigTradeIndicator(chart.Data.Instrument,chart,this), OverlayOnPrice = true };
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [DisplayName("Clusters Visibility")]
        public int ClusterOpacility
        {
            get => _opacity;
            // The clamp is the same as in MarketSpreaderSettings: only negatives are changed, to
            // 0.
            set { _opacity = Math.Max(value, 0); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "FixedSizes")]
        public bool FixedSizes
        {
            get => _fixedSizes;
            set { _fixedSizes = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "Size")]
        public int Size
        {
            get => _size;
            set { _size = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        public ObjectType VisualType
        {
            get => _visualType;
            set { _visualType = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Calculation")]
        [DisplayName("Bid Limits Filter")]
        public int BidFilter
        {
            // Both filters default to 100 and are stored without a range check.
            get => _bidFilter;
            set { _bidFilter = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Calculation")]
        [DisplayName("Ask Limits Filter")]
        public int AskFilter
        {
            get => _askFilter;
            set { _askFilter = value; CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Calculation")]
        [DisplayName("Ask limits Color")]
        public Color AskColorr
        {
            // The three colors default to Firebrick for ask, Green for bid and Orange for both.
            // Each converts on get and set like the colors above.
            get => ColorHelper.To(askcolor);
            set { askcolor = ColorHelper.To(value); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Calculation")]
        [DisplayName("Bid limits Color")]
        public Color BidColorr
        {
            get => ColorHelper.To(bidcolor);
            set { bidcolor = ColorHelper.To(value); CreateEvent(); }
        }

        [LocalizedCategory(typeof(Resources), "Calculation")]
        [DisplayName("Both filters Color")]
        public Color BothColorr
        {
            get => ColorHelper.To(bothcolor);
            set { bothcolor = ColorHelper.To(value); CreateEvent(); }
        }

        public override string ToString()
        {
            return "MarketStop";
        }
        #endregion
    }

    sealed public class MaxLevelSettings : IndicatorSettings
    {
        #region Settings

        /// <summary>
        /// The interval starts at default(APInterval) until it is set.
        /// </summary>
        private APInterval _interval;
        private WideClusterType _type = WideClusterType.Volume;
        private System.Drawing.Color colorr = System.Drawing.Color.Aqua;
        private bool showText;
        private int _borderWidth = 1;

        public MaxLevelSettings()
        {
            // Only spread-chart support is disabled here. This class does not override
            // IsAvailableForChartBox.
            this.IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// The copy constructor assigns through the public properties, not the fields. Each
        /// assignment therefore calls CreateEvent, and Width passes through its clamp again. It
        /// does not change IsSupportedSpreadCharts the way the parameterless constructor does.
        /// </summary>
        public MaxLevelSettings(MaxLevelSettings original)
        {
            this.Interval = original.Interval;
            this.Color = original.Color;
            this.ShowText = original.ShowText;
            this.Type = original.Type;
            this.Width = original.Width;
            this.InitializeDefaults();
        }

        public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chart)
        {
            // The indicator gets the chart's candle creator and the name returned by ToString,
            // which is "MaxLevel", along with this object and the chart.
            return new SyveFen.Indicators.other.Panel() { Indicator = new LevelPanelIndicator(chart.Data.CandleCreator, ToString(), this, chart), OverlayOnPrice = true };
        }

        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        [LocalizedDisplayName(typeof(Resources), "Interval")]
        public APInterval Interval { get => _interval; set { _interval = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public Color Color { get => ColorHelper.To(colorr); set { colorr = ColorHelper.To(value); CreateEvent(); } }

        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        [LocalizedDisplayName(typeof(Resources), "ShowDescription")]
        public bool ShowText { get => showText; set { showText = value; CreateEvent(); } }

        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        [LocalizedDisplayName(typeof(Resources), "Type")]
        public WideClusterType Type { get => _type; set { _type = value; CreateEvent(); } }

        [LocalizedDisplayName(typeof(Resources), "Width")]
        [LocalizedCategory(typeof(Resources), "CategoryMain")]
        public int Width { get => _borderWidth; set { _borderWidth = Math.Max(1, value); CreateEvent(); } }

        public void InitializeDefaults()
        {
        }

        public override string ToString()
        {
            // This fixed name is also the one passed to LevelPanelIndicator in GetPanel.
            return "MaxLevel";
        }
        #endregion
    }
}
