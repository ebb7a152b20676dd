/*
 * Settings for the average true range indicator, holding line color, period and line width. Each
 * property set from the settings grid stores the value and then calls CreateEvent. GetPanel builds
 * a Panel whose indicator uses the chart's candle creator, a localized name and this settings
 * object.
 */
using OBVENO.Common.Localization;
using SyveFen.Indicators.other;
using SyveFen.Chartingg;
using System.Drawing;
using SyveFen.Properties;
using OBVENO.Types;
using System;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class ATRSettings : ShowLegendedSettings
    {
        public Color LineColor = Color.Firebrick;
        public int period = 14;
        public int Width = 2;

        public ATRSettings()
        {
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color lineColor
        {
            get => LineColor.To();
            set
            {
                LineColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int width
        {
            get => Width;
            set
            {
                // The width is clamped to at least 1, so 0 or -3 become 1. Setting the public
                // Width field directly skips this clamp.
                Width = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "Period")]
        public int Period
        {
            get => period;
            set
            {
                // The period is clamped to at least 1 in the same way, for example 0 becomes 1.
                period = Math.Max(value, 1);
                CreateEvent();
            }
        }

        public override Panel GetPanel(ChartCore chartBox)
        {
            return new Panel
            {
                Indicator = new AverageTrueRangeIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879465922), (this),chartBox),
            };
        }

        public override string ToString()
        {
            // Uses the same lookup as the indicator name in GetPanel.
            return ResourceStrings.LookupString(-1879465922);
        }
    }
}
