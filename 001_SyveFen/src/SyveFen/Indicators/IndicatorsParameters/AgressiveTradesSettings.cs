/*
 * Settings for an aggressive-trades indicator drawn over the price panel. Its grid properties hold
 * buy and sell colors, the visual object type, transparencies, size limits and a daily time
 * window. Most setters store the value and call CreateEvent, except StdDeviation and Filter, whose
 * setters only store it. GetPanel pairs this object with a BigTradesIndicator2 on the chart, and
 * IsAvailableForChartBox hides the indicator unless the session is offline.
 */
using System;
using OBVENO.Common;
using OBVENO.Common.Localization;
using SyveFen.Chartingg;
using SyveFen.Properties;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Indicators.other;
using System.Drawing;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class AgressiveTradesSettings : IndicatorSettings
    {
        private int _alpha;
        private int _filter;

        public Color BuyColor = Color.Green;
        public Color SellColor = Color.Red;
        private ObjectType _visualType = (ObjectType)2;
        private bool _alternativeSideDefinition = true;
        private int _visualObjectsTransparency = 70;
        private int _transparency = 20;
        private int _minSize = 5;
        private int _maxSize = 40;
        /// <summary>
        /// The default window runs from 00:00:00 to 23:59:59, covering the whole day. No check
        /// keeps TimeFrom at or before TimeTo.
        /// </summary>
        private TimeSpan timeFrom = new TimeSpan(0, 0, 0);
        private TimeSpan timeTo = new TimeSpan(23, 59, 59);

        public AgressiveTradesSettings() 
        {
            // The default goes through the StdDeviation property, so its upper cap applies here
            // too.
            IsSupportedSpreadCharts = false;
            //默认显示标准差为1
            StdDeviation = 1;
        }

        public override bool IsAvailableForChartBox(ChartCore chart)
        {

            // Returns false whenever AppSession.IsOffline() is false. Only offline sessions fall
            // through to the base rule.
            if (!AppSession.IsOffline())
                return false;

            return base.IsAvailableForChartBox(chart);
        }

        public override Panel GetPanel(ChartCore chart)
        {
            // OverlayOnPrice is true, so the indicator is drawn in the price panel rather than in
            // its own panel.
            return new Panel
            {
                Indicator = new BigTradesIndicator2(chart, this),
                OverlayOnPrice = true
            };
        }
        /// <summary>
        /// 标准差
        /// </summary>
        public int StdDeviation
        {
            get => _alpha;
            // The value is capped only from above: 5 becomes 3, but -2 is kept as -2.
            set => _alpha = Math.Min(3, value);
        }

        public int Filter
        {
            get => _filter;
            // The private setter means outside code changes this only through SetFilter, which
            // does not call CreateEvent.
            private set => _filter = value;
        }

        [LocalizedDisplayName(typeof(Resources), "Buys")]
        [LocalizedCategory(typeof(Resources), "Colors")]
        public System.Windows.Media.Color buycolor
        {
            get => BuyColor.To();
            set
            {
                BuyColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "Sells")]
        public System.Windows.Media.Color sellcolor
        {
            get => SellColor.To();
            set
            {
                SellColor = value.To();
                CreateEvent();
            }
        }

        public bool AlternativeSideDefinition
        {
            get => _alternativeSideDefinition;
            set
            {
                _alternativeSideDefinition = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualObjectsTransparency")]
        public int VisualObjectsTransparency
        {
            get => _visualObjectsTransparency;
            set
            {
                // Clamped to 0 through 100, so 150 becomes 100 and -5 becomes 0.
                _visualObjectsTransparency = Math.Min(Math.Max(0, value), 100);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ClusterSelectionTransparency")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int Transparency
        {
            get => _transparency;
            set
            {
                // Same 0 to 100 clamp as VisualObjectsTransparency.
                _transparency = Math.Min(Math.Max(0, value), 100);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "MinimumSize")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public int MinSize
        {
            get => _minSize;
            set
            {
                // Not clamped, and nothing keeps MinSize at or below MaxSize.
                _minSize = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "MinimumSize")]
        public int MaxSize
        {
            get => _maxSize;
            set
            {
                _maxSize = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        public ObjectType VisualType
        {
            get => _visualType;
            set
            {
                // The default is (ObjectType)2, set on the field above.
                _visualType = value;
                CreateEvent();
            }
        }

        public override string ToString() => ResourceStrings.LookupString(-1879465948);

        /// <summary>
        /// PropertyOrder 20 and 30 place TimeFrom before TimeTo in the property grid.
        /// </summary>
        [LocalizedDisplayName(typeof(Resources), "TimeFrom")]
        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        [PropertyOrder(20)]
        public TimeSpan TimeFrom
        {
            get => timeFrom;
            set
            {
                timeFrom = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "TimeFiltration")]
        [PropertyOrder(30)]
        [LocalizedDisplayName(typeof(Resources), "TimeTo")]
        public TimeSpan TimeTo
        {
            get => timeTo;
            set
            {
                timeTo = value;
                CreateEvent();
            }
        }

        public void SetFilter(int value) => Filter = value;
    }
}
