/*
 * Holds the user-editable settings for a market power indicator and builds the chart panel that
 * shows it. Each property setter clamps or converts its input, stores it in a backing field, then
 * calls CreateEvent. GetPanel passes this settings object itself to the new MarketPowerIndicator,
 * so the indicator sees the values these setters write. Colors are kept as System.Drawing colors
 * in public fields and exposed as WPF colors through ColorHelper on the matching properties.
 */
using System;
using System.Windows.Media;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class MarketPowerSettings : ShowLegendedSettings
    {
        /// <summary>
        /// Lower bound of the volume filter, default 0; the VolFrom setter keeps it non-negative.
        /// </summary>
        private int volFrom;

        /// <summary>
        /// Upper bound of the volume filter, default 0; the VolTo setter keeps it non-negative.
        /// </summary>
        private int volTo;

        /// <summary>
        /// The three visibility flags all start true and are changed through ShowSMA, ShowHighLow
        /// and ShowCumulative.
        /// </summary>
        private bool showSma = true;

        private bool showHighLow = true;

        private bool showCumulative = true;

        /// <summary>
        /// Public color fields are the stored values; the lower-case properties below read and
        /// write them with a conversion, while direct field writes skip both the conversion and
        /// CreateEvent.
        /// </summary>
        public System.Drawing.Color HighLow = System.Drawing.Color.SkyBlue;

        public System.Drawing.Color LineColor = System.Drawing.Color.CornflowerBlue;

        /// <summary>
        /// SMA period, default 14; only the Period setter enforces its minimum of 1, so a direct
        /// write to this field is not clamped.
        /// </summary>
        public int period = 14;

        public int Width = 2;

        public System.Drawing.Color MALineColor = System.Drawing.Color.Gray;

        public MarketPowerSettings()
        {
            // With spread support off, IsAvailableForChartBox rejects any chart whose data has no
            // instrument.
            base.IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// A chart with no instrument is treated as a spread chart and is offered only when spread
        /// charts are supported, which the constructor turns off. Otherwise the instrument's IsRussianMarket()
        /// result selects which market flag must be set.
        /// </summary>
        public override bool IsAvailableForChartBox(ChartCore e)
        {
            if ((e.Data.Instrument == null) && !this.IsSupportedSpreadCharts)
            {
                return false;
            }

            if ((e.Data.Instrument != null) && e.Data.Instrument.IsRussianMarket() && !base.IsSupportedRussianMarket)
            {
                return false;
            }

            if ((e.Data.Instrument != null) && !e.Data.Instrument.IsRussianMarket() && !base.IsSupportedAmericanMarket)
            {
                return false;
            }

            return true;
        }

        public override Panel GetPanel(ChartCore e)
        {
            Panel panel = new Panel();
            // The panel title comes from the same resource lookup that ToString returns, so the
            // panel and the settings list show the same name.
            panel.Indicator = new MarketPowerIndicator(e.Data.CandleCreator, ResourceStrings.LookupString(-1879465285), this, e);
            // Set to false so the indicator is not drawn as an overlay on the price panel.
            panel.OverlayOnPrice = false;
            return panel;
        }

        [LocalizedCategory(typeof(Resources), "Visualization")]
        [LocalizedDisplayName(typeof(Resources), "ShowSMA")]
        public bool ShowSMA
        {
            get
            {
                return this.showSma;
            }

            set
            {
                showSma = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ShowHighLow")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public bool ShowHighLow
        {
            get
            {
                return this.showHighLow;
            }

            set
            {
                showHighLow = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ShowCumulative")]
        [LocalizedCategory(typeof(Resources), "Visualization")]
        public bool ShowCumulative
        {
            get
            {
                return this.showCumulative;
            }

            set
            {
                showCumulative = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "VolumeFilter")]
        [LocalizedDisplayName(typeof(Resources), "MinVolume")]
        public int VolFrom
        {
            get
            {
                return this.volFrom;
            }

            set
            {
                // Negative input is clamped, so setting -5 stores 0. VolFrom and VolTo are clamped
                // independently, which means VolFrom can end up larger than VolTo.
                volFrom = Math.Max(value, 0);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "VolumeFilter")]
        [LocalizedDisplayName(typeof(Resources), "MaxVol")]
        public int VolTo
        {
            get
            {
                return this.volTo;
            }

            set
            {
                volTo = Math.Max(value, 0);
                CreateEvent();
            }
        }

        public override string ToString()
        {
            // Returns the same localized name used as the panel title in GetPanel.
            return ResourceStrings.LookupString(-1879465285);
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "HighLowColor")]
        public System.Windows.Media.Color highLowColor
        {
            get
            {
                // Each get converts the stored System.Drawing color to a WPF color. The setter
                // converts the other way and overwrites the field.
                return ColorHelper.To(this.HighLow);
            }

            set
            {
                HighLow = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color lineColor
        {
            get
            {
                return ColorHelper.To(this.LineColor);
            }

            set
            {
                LineColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "SMAColor")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public System.Windows.Media.Color MAlineColor
        {
            get
            {
                return ColorHelper.To(this.MALineColor);
            }

            set
            {
                MALineColor = ColorHelper.To(value);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "Width")]
        [LocalizedCategory(typeof(Resources), "Settings")]
        public int width
        {
            get
            {
                return this.Width;
            }

            set
            {
                // Line width is kept at 1 or more, so setting 0 stores 1.
                Width = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Settings")]
        [LocalizedDisplayName(typeof(Resources), "SMAPeriod")]
        public int Period
        {
            get
            {
                return this.period;
            }

            set
            {
                // Period is kept at 1 or more, so setting 0 or -3 stores 1. This way the SMA
                // period set through the property is never zero or negative.
                period = Math.Max(value, 1);
                CreateEvent();
            }
        }
    }
}
