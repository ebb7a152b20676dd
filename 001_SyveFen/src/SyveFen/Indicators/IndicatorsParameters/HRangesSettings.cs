/*
 * Holds the color, width and volume-filter options for an overlay indicator drawn by
 * SwingVolumeIndicator, and builds the panel that hosts it. Each property converts between the
 * property grid's System.Windows.Media.Color and the System.Drawing.Color fields the indicator
 * reads, then calls CreateEvent so OnChange subscribers can redraw. The indicator's name and
 * ToString use the same resource key, so both show the same text.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;
using System;
using System.Drawing;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class HRangesSettings : IndicatorSettings
    {
        /// <summary>
        /// A new indicator and panel are made on each call; the indicator gets this settings object
        /// and the chart, and OverlayOnPrice places it on the price area.
        /// </summary>
        public override Panel GetPanel(ChartCore e)
        {
            Panel result = new ()
            {
                Indicator = new SwingVolumeIndicator(ResourceStrings.LookupString(-1879465164), this, e),
                OverlayOnPrice = true
            };
            return result;
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "BreakUpColor")]
        public System.Windows.Media.Color SwingUpColor
        {
            get
            {
                return SwingUp.To();
            }
            set
            {
                SwingUp = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "MaxVolColor")]
        public System.Windows.Media.Color VolumeColor
        {
            get
            {
                return VolColor.To();
            }
            set
            {
                VolColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "BreakDnColor")]
        public System.Windows.Media.Color SwingDnColor
        {
            get
            {
                return SwingDn.To();
            }
            set
            {
                SwingDn = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "FlatColor")]
        public System.Windows.Media.Color NeutralColor
        {
            get
            {
                return NeutColor.To();
            }
            set
            {
                NeutColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Other")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                // No lower bound is applied here, unlike the width setters of the other settings
                // classes, so zero or negative values are stored as given.
                width = value;
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Other")]
        [LocalizedDisplayName(typeof(Resources), "VolumeFilter")]
        public int VolumeFilter
        {
            get
            {
                return volumeFilter;
            }
            set
            {
                // Stored as given with no clamp; the default is 0.
                volumeFilter = value;
                CreateEvent();
            }
        }
        /// <summary>
        /// Public fields read directly by the indicator; writing them skips CreateEvent, so only
        /// the wrapper properties above notify subscribers.
        /// </summary>
        public Color SwingUp = Color.Green;

        public Color SwingDn = Color.Red;

        public Color NeutColor = Color.Gray;

        public Color VolColor = Color.LightBlue;

        private TimeSpan period = new (0, 0, 0);

        /// <summary>
        /// Default line width of 2 until Width is set.
        /// </summary>
        private int width = 2;

        private int volumeFilter;

        private bool enabled;

        public override string ToString()
        {
            return ResourceStrings.LookupString(-1879465164);
        }
    }
}
