/*
 * Holds the user-editable options for a signal indicator drawn over price: a filter threshold with
 * an auto switch, buy and sell colours, and alert settings. The colour properties store
 * System.Drawing colours and read or write them as WPF colours through To(). The filter,
 * auto-filter and colour setters call the inherited CreateEvent after storing a value. GetPanel
 * passes this same settings object to the indicator it creates.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using System;
using System.Windows.Media;
using OBVENO.Common.Localization;
using OBVENO.Types;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class BlackBoxSettings : IndicatorSettings
    {
        /// <summary>
        /// These fields store System.Drawing colours. The buycolor and sellcolor properties below
        /// expose them as WPF colours and call CreateEvent on set. Assigning the fields directly
        /// does neither.
        /// </summary>
        public System.Drawing.Color BuyColor = System.Drawing.Color.Green;
        public System.Drawing.Color SellColor = System.Drawing.Color.Red;



        /// <summary>
        /// The three alert values have plain setters that never call CreateEvent, unlike the filter
        /// and colour properties.
        /// </summary>
        private bool useAlerts;
        private string alertFile = "alarm.wav";
        private System.Drawing.Color alertBackground = System.Drawing.Color.Black;

        public bool autofilter = true;
        /// <summary>
        /// This is the backing value for Filter. Its default of 0.01 equals the floor the Filter
        /// setter enforces, but writing this public field directly skips that clamp and
        /// CreateEvent.
        /// </summary>
        public double filter = 0.01;

        public BlackBoxSettings()
        {
        }

        
     

        [LocalizedDisplayName(typeof(Resources), "UseAlerts"), LocalizedCategory(typeof(Resources), "Alerts4")]

        public bool UseAlerts
        {
            get => useAlerts;
            set => useAlerts = value;
        }

        [LocalizedCategory(typeof(Resources), "Alerts4"), LocalizedDisplayName(typeof(Resources), "AlertFile")]

        public string AlertFile
        {
            get => alertFile;
            set => alertFile = value;
        }

        [LocalizedDisplayName(typeof(Resources), "BackGround"), LocalizedCategory(typeof(Resources), "Alerts4")]

        public System.Windows.Media.Color AlertBGColor
        {
            get => alertBackground.To();
            set => alertBackground = value.To();
        }


        [LocalizedCategory(typeof(Resources), "Parameters"), LocalizedDisplayName(typeof(Resources), "Filter")]

        public double Filter
        {
            get => filter;
            set
            {
                // The value is clamped to at least 0.01: setting 0 or -3 stores 0.01, while 0.25
                // is kept as given.
                filter = Math.Max(0.01, value);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Parameters"), LocalizedDisplayName(typeof(Resources), "AutoFilter")]

        public bool AutoFilter
        {
            get => autofilter;
            set
            {
                autofilter = value;
                CreateEvent();
            }
        }


        [LocalizedCategory(typeof(Resources), "Colors"), LocalizedDisplayName(typeof(Resources), "BuyColor")]

        public Color buycolor
        {
            // Each read converts the stored System.Drawing colour to a WPF colour, and each write
            // converts it back before CreateEvent.
            get => BuyColor.To();
            set
            {
                BuyColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Colors"), LocalizedDisplayName(typeof(Resources), "SellColor")]

        public Color sellcolor
        {
            get => SellColor.To();
            set
            {
                SellColor = value.To();
                CreateEvent();
            }
        }
        /// <summary>
        /// Builds a panel drawn over the price area and hands the chart and this settings instance
        /// to a new BlackBoxIndicator.
        /// </summary>
        public override SyveFen.Indicators.other.Panel GetPanel(ChartCore chart)
        {
            return new SyveFen.Indicators.other.Panel
            {
                Indicator = new BlackBoxIndicator(chart, this),
                OverlayOnPrice = true
            };
        }

        public override string ToString()
        {
            return "BlackBox Signals";
        }


    }
}
