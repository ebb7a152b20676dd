/*
 * Holds the layout, color and display options of a depth-of-market indicator whose panel is
 * overlaid on price. Each setter stores its value and then signals a change. Some setters call the
 * inherited CreateEvent, and others call OnChanged, which invokes the private handlers managed by
 * AddChangedHandler and RemoveChangedHandler. Color properties expose WPF colors to the editor and
 * store System.Drawing colors in fields via To(). GetPanel passes this instance to the indicator,
 * so the indicator and the setters share one object.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Threading;
    using SyveFen.Chartingg;
    using SyveFen.Indicators.other;
    using OBVENO.Common.Localization;
    using SyveFen.Properties;
    using OBVENO.Types;
    using Color = System.Windows.Media.Color;
    using ColorConverter = System.Windows.Media.ColorConverter;

    public sealed class DOMSettings : IndicatorSettings
    {
        /// <summary>
        /// This delegate list can be reached only through AddChangedHandler and
        /// RemoveChangedHandler, and only OnChanged invokes it. It is null until a handler is
        /// added.
        /// </summary>
        private EventHandler SettingsChanged;

        /// <summary>
        /// _useScale and _customPriceLevelsHeight start at false and 0. The other fields start with
        /// the explicit values given here.
        /// </summary>
        private bool _useScale;
        private int _customPriceLevelsHeight;
        private bool _autoProportion = true;
        private int _proportion = 100;
        private bool _rightToLeft = true;
        private int _width = 100;
        /// <summary>
        /// Public color fields are the stored values, and the WPF-typed properties below wrap them.
        /// Assigning a field directly raises no change notification.
        /// </summary>
        public System.Drawing.Color BuyColor = System.Drawing.Color.Green;
        public System.Drawing.Color SellColor = System.Drawing.Color.Red;
        public System.Drawing.Color BuyBG = System.Drawing.Color.Transparent;
        public System.Drawing.Color SellBg = System.Drawing.Color.Transparent;
        public System.Drawing.Color TextColor = System.Drawing.Color.White;
        /// <summary>
        /// Unlike the public color fields, the best bid and ask backgrounds can be changed only
        /// through their properties. Both start transparent.
        /// </summary>
        private System.Drawing.Color _bestBidBackGround = System.Drawing.Color.Transparent;
        private System.Drawing.Color _bestAskBackGround = System.Drawing.Color.Transparent;
        private bool _showCumulativeValues = true;

        public DOMSettings() => IsSupportedSpreadCharts = false;

        /// <summary>
        /// The indicator takes ToString() as its name and this instance as its settings.
        /// OverlayOnPrice marks the panel as drawn on the price area.
        /// </summary>
        public override Panel GetPanel(ChartCore chart) => new Panel
        {
            Indicator = new DepthOfMarketIndicator(chart.Data.CandleCreator, ToString(), this, chart),
            OverlayOnPrice = true
        };

        [LocalizedDisplayName(typeof(Resources), "UseAutoSize")]
        [LocalizedCategory(typeof(Resources), "HistogramSize")]
        public bool AutoProportion
        {
            get => _autoProportion;
            set
            {
                _autoProportion = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// No range check is applied here: any int, including zero or a negative value, is stored
        /// as given, unlike CustomPriceLevelsHeight.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "ProportionVolume")]
        [LocalizedCategory(typeof(Resources), "HistogramSize")]
        public int Proportion
        {
            get => _proportion;
            set
            {
                _proportion = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Width")]
        [LocalizedCategory(typeof(Resources), "HistogramSize")]
        public int Width
        {
            // Like Proportion, the width is stored without validation and defaults to 100.
            get => _width;
            set
            {
                _width = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Righttoleft")]
        [LocalizedCategory(typeof(Resources), "HistogramSize")]
        public bool RightToLeft
        {
            get => _rightToLeft;
            set
            {
                _rightToLeft = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// Lock-free add: read the delegate, combine it with handler, and publish the result only
        /// if the field is still unchanged. Otherwise retry from the value CompareExchange
        /// returned, so two concurrent adds never drop one another.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            var initialHandler = SettingsChanged;
            EventHandler assumedHandler;
            do
            {
                assumedHandler = initialHandler;
                var newHandler = (EventHandler)Delegate.Combine(assumedHandler, handler);
                initialHandler = Interlocked.CompareExchange(ref SettingsChanged, newHandler, assumedHandler);
            }
            while (initialHandler != assumedHandler);
        }

        /// <summary>
        /// Uses the same compare-and-swap loop with Delegate.Remove. Removing a handler that is not
        /// registered leaves the list as it is, and removing the last one sets the field back to
        /// null.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            var initialHandler = SettingsChanged;
            EventHandler assumedHandler;
            do
            {
                assumedHandler = initialHandler;
                var newHandler = (EventHandler)Delegate.Remove(assumedHandler, handler);
                initialHandler = Interlocked.CompareExchange(ref SettingsChanged, newHandler, assumedHandler);
            }
            while (initialHandler != assumedHandler);
        }

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        private void OnChanged()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, new EventArgs());
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "BidRows")]
        public Color buycolor
        {
            // Color properties convert on each get and set. The getter therefore always mirrors
            // the current public field, including values assigned to the field directly.
            get => BuyColor.To();
            set
            {
                BuyColor = value.To();
                OnChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "TextColor")]
        public Color textcolor
        {
            get => TextColor.To();
            set
            {
                TextColor = value.To();
                OnChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "AskRows")]
        public Color sellcolor
        {
            get => SellColor.To();
            set
            {
                SellColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "BidsBackGround")]
        public Color BidBackground
        {
            get => BuyBG.To();
            set
            {
                BuyBG = value.To();
                OnChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "AsksBackGround")]
        public Color sellbg
        {
            get => SellBg.To();
            set
            {
                SellBg = value.To();
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "BestBidBackGround")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public Color BestBidBackGround
        {
            get => _bestBidBackGround.To();
            set
            {
                _bestBidBackGround = value.To();
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "BestAskBackGround")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public Color BestAskBackGround
        {
            get => _bestAskBackGround.To();
            set
            {
                _bestAskBackGround = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Other")]
        [LocalizedDisplayName(typeof(Resources), "ShowCumulativeValues")]
        public bool ShowCumulativeValues
        {
            get => _showCumulativeValues;
            set
            {
                _showCumulativeValues = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "UseScale")]
        [LocalizedCategory(typeof(Resources), "Other")]
        public bool UseScale
        {
            get => _useScale;
            set
            {
                _useScale = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "CustomPriceLevelsHeight")]
        [LocalizedCategory(typeof(Resources), "Other")]
        public int CustomPriceLevelsHeight
        {
            get => _customPriceLevelsHeight;
            set
            {
                // Negative input is clamped: setting -5 stores 0 and setting 12 stores 12, so the
                // stored height is never below zero. CreateEvent still fires after clamping.
                _customPriceLevelsHeight = Math.Max(0, value);
                CreateEvent();
            }
        }

        /// <summary>
        /// The display name comes from the localized resource table. GetPanel also passes it to the
        /// indicator as its name.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879465071);
    }
}
