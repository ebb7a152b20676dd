/*
 * Holds signal colors, EMA, slope and regression periods, a length and high/low levels for an
 * indicator drawn by TimeSalesIndicator off the price area, and limits it to accounts with
 * unlimited permission. GetPanel builds the indicator from the chart's candle creator and
 * instrument and attaches it to the chart. Each property stores its value without clamping and
 * calls CreateEvent so OnChange subscribers can redraw.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;
using System.ComponentModel;
using System.Drawing;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class LRSSettings : IndicatorSettings
    {
        /// <summary>
        /// Public field behind Length, default 5.
        /// </summary>
        public int _Length = 5;

        private Color buyColor = Color.Blue;

        private Color sellColor = Color.Red;

        private int ema1 = 10;

        private int ema2 = 40;

        private int slopePeriod = 8;

        private int linRegPeriod = 8;

        /// <summary>
        /// Upper and lower levels, 1.0 and -1.0 by default; H_lvl and L_lvl wrap them and raise
        /// change events.
        /// </summary>
        public double HLevel = 1.0;

        public double LLevel = -1.0;

        /// <summary>
        /// Returns true only when the session's account permission is Unlimited, whatever chart is
        /// passed.
        /// </summary>
        public override bool IsAvailableForChartBox(ChartCore chartBox)
        {
            return AppSession.GetAccountPermission() == AccountPermission.Unlimited;
        }

        public override Panel GetPanel(ChartCore e)
        {
            var indicator = new TimeSalesIndicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879465198), this, e.Data.Instrument, e);
            indicator.Chart = e;
            // OverlayOnPrice false keeps the indicator off the price area.
            Panel result = new ()
            {
                Indicator = indicator,
                OverlayOnPrice = false
            };
            return result;
        }

        /// <summary>
        /// Labelled with a fixed English name rather than a localized resource.
        /// </summary>
        [DisplayName("Buy signal Color")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public System.Windows.Media.Color BuyColor
        {
            get
            {
                return buyColor.To();
            }
            set
            {
                buyColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Settings")]
        [DisplayName("Sell signal Color")]
        public System.Windows.Media.Color SellColor
        {
            get
            {
                return sellColor.To();
            }
            set
            {
                sellColor = value.To();
                CreateEvent();
            }
        }
        /// <summary>
        /// This and the period setters below accept any integer, including zero or negatives, and
        /// store it unchanged.
        /// </summary>
        public int EMA1
        {
            get
            {
                return ema1;
            }
            set
            {
                ema1 = value;
                CreateEvent();
            }
        }
        public int EMA2
        {
            get
            {
                return ema2;
            }
            set
            {
                ema2 = value;
                CreateEvent();
            }
        }
        public int POfSlope
        {
            get
            {
                return slopePeriod;
            }
            set
            {
                slopePeriod = value;
                CreateEvent();
            }
        }
        public int POfLinReg
        {
            get
            {
                return linRegPeriod;
            }
            set
            {
                linRegPeriod = value;
                CreateEvent();
            }
        }
        public int Length
        {
            get
            {
                return _Length;
            }
            set
            {
                _Length = value;
                CreateEvent();
            }
        }
        public double H_lvl
        {
            get
            {
                return HLevel;
            }
            set
            {
                HLevel = value;
                CreateEvent();
            }
        }
        public double L_lvl
        {
            get
            {
                return LLevel;
            }
            set
            {
                LLevel = value;
                CreateEvent();
            }
        }
        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879465198);
        }
    }
}
