/*
 * Settings for Bollinger bands, which extend the SMA settings with a standard-deviation multiplier
 * and a band color. GetPanel creates a BollingerBandsIndicator from the chart's candle creator and
 * overlays it on price. Changing either property through the grid calls CreateEvent.
 */
using System;
using System.ComponentModel;
using OBVENO.Common.Localization;
using SyveFen.Chartingg;
using SyveFen.Properties;
using OBVENO.Types;
using System.Drawing;
using SyveFen.Indicators.other;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class BBandsSetting : SMASettings
    {
        private double _stdev = 2.0;

        public Color DevColor = Color.PaleVioletRed;

        public BBandsSetting()
        {
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [DisplayName("# of std. dev.")]
        public double StDev
        {
            get => _stdev;
            set
            {
                // Clamped to be non-negative, so -1 becomes 0 while 2.5 is kept.
                _stdev = Math.Max(value, 0);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "DevColor")]
        public System.Windows.Media.Color devColor
        {
            get => DevColor.To();
            set
            {
                DevColor = value.To();
                CreateEvent();
            }
        }

        public override Panel GetPanel(ChartCore chartBox)
        {
            // Unlike the ATR settings, no chart is passed to the indicator constructor.
            return new Panel
            {
                Indicator = new BollingerBandsIndicator(chartBox.Data.CandleCreator, ResourceStrings.LookupString(-1879465955), this),
                OverlayOnPrice = true
            };
        }

        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879465955);
        }
    }
}
