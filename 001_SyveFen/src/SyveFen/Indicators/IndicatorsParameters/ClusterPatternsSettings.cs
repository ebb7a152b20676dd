/*
 * Extends the cluster search options with filters on location within the bar, candle direction,
 * average-trade bounds, pip distances from high and low, delta values and a time-of-day window.
 * Every property in this file calls the inherited CreateEvent after storing its value. The two
 * transparency values are clamped to 0..100. The bar and price ranges are kept at 1 or more, and
 * the other numbers are stored as given. GetPanel overrides panel creation so that a
 * ClusterPatternsIndicator receives this settings object and draws over price. ToString is
 * inherited, so the label stays that of the base class.
 */
using System;
using OBVENO.Common.Localization;
using OBVENO.Types;
using SyveFen.Indicators.other;
using SyveFen.Chartingg;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class ClusterPatternsSettings : ClusterSearchSettings
    {
        /// <summary>
        /// Both the location and the direction filter default to the Any member.
        /// </summary>
        private ClusterPatternsSettings.Location priceLocation = ClusterPatternsSettings.Location.Any;
        private ClusterPatternsSettings.CandleDirection candleDirection = ClusterPatternsSettings.CandleDirection.Any;
        /// <summary>
        /// The average-trade bounds default to 0. Like the pip and delta values, their setters
        /// store them without any range check or min/max ordering.
        /// </summary>
        private int maxAverageTrade;
        private int minAverageTrade;
        /// <summary>
        /// BarsCount and PriceRange start at 1, the smallest value their setters allow.
        /// </summary>
        private int barsCount = 1;
        private int priceRange = 1;
        /// <summary>
        /// Both pip distances default to 1000.
        /// </summary>
        private int pipsFromLow = 1000;
        private int pipsFromHigh = 1000;
        private bool onlyOneSelectionPerBar;
        private bool useTimeFilter;
        /// <summary>
        /// Both times default to TimeSpan.Zero. No setter here requires TimeFrom to come before
        /// TimeTo.
        /// </summary>
        private TimeSpan timeFrom;
        private TimeSpan timeTo;
        /// <summary>
        /// The defaults of 70 and 20 already lie inside the 0..100 range that both setters clamp
        /// to.
        /// </summary>
        private int visualObjectsTransparency = 70;
        private int transparency = 20;
        private int deltaFilter;
        private int deltaImbalance;

        /// <summary>
        /// The base constructor runs first. This one also sets IsSupportedSpreadCharts to false.
        /// </summary>
        public ClusterPatternsSettings()
        {
            IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// Returns a price-overlay panel whose indicator gets the chart and this settings instance.
        /// </summary>
        public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chart)
        {
            return new SyveFen.Indicators.other.Panel()
            {
                Indicator = new ClusterPatternsIndicator(chart, this),
                OverlayOnPrice = true
            };
        }

        /// <summary>
        /// The PropertyOrder values 10, 20 and 30 make the Xceed property grid list UseTimeFilter,
        /// TimeFrom and TimeTo in that order.
        /// </summary>
        [PropertyOrder(10)]
        [LocalizedDisplayName(typeof(Resources), "UseTimeFilter")]
        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        public bool UseTimeFilter
        {
            get => useTimeFilter;
            set
            {
                useTimeFilter = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "TimeFrom")]
        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        public TimeSpan TimeFrom
        {
            get => timeFrom;
            set
            {
                timeFrom = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "TimeTo")]
        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        [PropertyOrder(30)]
        public TimeSpan TimeTo
        {
            get => timeTo;
            set
            {
                timeTo = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "VisualObjectsTransparency")]
        [LocalizedCategory(typeof(Resources), "Visualization3")]
        public int VisualObjectsTransparency
        {
            get => visualObjectsTransparency;
            set
            {
                // The value is clamped into 0..100: 150 stores 100, -5 stores 0, and 40 is kept.
                visualObjectsTransparency = Math.Min(Math.Max(0, value), 100);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ClusterSelectionTransparency")]
        [LocalizedCategory(typeof(Resources), "Visualization3")]
        public int Transparency
        {
            get => transparency;
            set
            {
                // This uses the same 0..100 clamp as VisualObjectsTransparency.
                transparency = Math.Min(Math.Max(0, value), 100);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "OnlyOneSelectionPerBar")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public bool OnlyOneSelectionPerBar
        {
            get => onlyOneSelectionPerBar;
            set
            {
                onlyOneSelectionPerBar = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "BarsRange")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public int BarsCount
        {
            get => barsCount;
            set
            {
                // Values below 1 become 1, so 0 or -2 stores 1 and 3 stays 3.
                barsCount = Math.Max(1, value);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "PriceRange")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public int PriceRange
        {
            get => priceRange;
            set
            {
                // This uses the same floor of 1 as BarsCount.
                priceRange = Math.Max(1, value);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "PriceLocation")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public ClusterPatternsSettings.Location PriceLocation
        {
            get => priceLocation;
            set
            {
                priceLocation = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "CandleDirection")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public ClusterPatternsSettings.CandleDirection Candledirection
        {
            get => candleDirection;
            set
            {
                candleDirection = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "MaximumAverageTrade")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public int MaxAverageTrade
        {
            get => maxAverageTrade;
            set
            {
                // No check against MinAverageTrade is made, so a maximum below the minimum is
                // stored as given.
                maxAverageTrade = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "MinimumAverageTrade")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public int MinAverageTrade
        {
            get => minAverageTrade;
            set
            {
                minAverageTrade = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "PipsfromHigh")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public int PipsFromHigh
        {
            get => pipsFromHigh;
            set
            {
                // Negative or zero distances are accepted unchanged, as are the delta values
                // below.
                pipsFromHigh = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "PipsfromLow")]
        [LocalizedCategory(typeof(Resources), "AdditionalFilters2")]
        public int PipsFromLow
        {
            get => pipsFromLow;
            set
            {
                pipsFromLow = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "AdditionalDeltaFilter11")]
        [LocalizedDisplayName(typeof(Resources), "DeltaFilter")]
        public int DeltaFilter
        {
            get => deltaFilter;
            set
            {
                deltaFilter = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "DeltaImbalance")]
        [LocalizedCategory(typeof(Resources), "AdditionalDeltaFilter11")]
        public int DeltaImbalance
        {
            get => deltaImbalance;
            set
            {
                deltaImbalance = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// The members take implicit values by position, AtHigh = 0 through AtHighOrLow = 5.
        /// Inserting or reordering members changes which number each one has.
        /// </summary>
        [Serializable]
        public enum Location
        {
            [LocalizedDisplayName(typeof(Resources), "AtHigh")] AtHigh,
            [LocalizedDisplayName(typeof(Resources), "AtLow")] AtLow,
            [LocalizedDisplayName(typeof(Resources), "Any")] Any,
            [LocalizedDisplayName(typeof(Resources), "UpperWick")] UpperWick,
            [LocalizedDisplayName(typeof(Resources), "LowerWick")] LowerWick,
            [LocalizedDisplayName(typeof(Resources), "AtHighOrLow")] AtHighOrLow,
        }

        /// <summary>
        /// By position the values are Bearich = 0, Bullish = 1 and Any = 2.
        /// </summary>
        [Serializable]
        public enum CandleDirection
        {
            [LocalizedDisplayName(typeof(Resources), "Bearich")] Bearich,
            [LocalizedDisplayName(typeof(Resources), "Bullish")] Bullish,
            [LocalizedDisplayName(typeof(Resources), "Any")] Any,
        }
    }
}
