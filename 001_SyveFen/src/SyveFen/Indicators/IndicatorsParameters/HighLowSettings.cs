/*
 * Holds the options for an overlay indicator drawn by HighLowTapeIndicator: a line color, median
 * and yesterday's-median colors, a line width and three switches for which lines appear. GetPanel
 * builds the panel that hosts the indicator on the price area. Each setter converts or clamps the
 * value, stores it in its backing field and calls CreateEvent so OnChange subscribers can redraw;
 * the color fields are public System.Drawing values while the properties expose
 * System.Windows.Media colors for editing.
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
    public sealed class HighLowSettings : IndicatorSettings
    {
        /// <summary>
        /// Opaque mid gray; the LineColor property wraps this field, and direct writes raise no
        /// change event.
        /// </summary>
        public Color color = Color.FromArgb(255, 135, 135, 135);

        public Color meduanaColor = Color.Lime;

        public Color yesterdaymeduanaColor = Color.Blue;

        /// <summary>
        /// Kept at 1 or more by the Width setter.
        /// </summary>
        private int width = 1;

        /// <summary>
        /// All three lines are shown by default.
        /// </summary>
        private bool showHighLow = true;

        private bool showMedian = true;

        private bool showYesterdayMedian = true;

        public override Panel GetPanel(ChartCore e)
        {
            // The indicator's name comes from the same resource key as ToString.
            Panel result = new ()
            {
                Indicator = new HighLowTapeIndicator(ResourceStrings.LookupString(-1879465178), this, e),
                OverlayOnPrice = true
            };
            return result;
        }

        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color LineColor
        {
            get
            {
                return color.To();
            }
            set
            {
                color = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "MedianColor")]
        public System.Windows.Media.Color MedianColor
        {
            get
            {
                return meduanaColor.To();
            }
            set
            {
                meduanaColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Colors")]
        [LocalizedDisplayName(typeof(Resources), "YesterdayMedianColor")]
        public System.Windows.Media.Color YesterdayMedianColor
        {
            get
            {
                return yesterdaymeduanaColor.To();
            }
            set
            {
                yesterdaymeduanaColor = value.To();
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
                // Values below 1 become 1, so 0 stores a one-pixel line.
                width = Math.Max(value, 1);
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Other")]
        [LocalizedDisplayName(typeof(Resources), "ShowHighLow")]
        public bool ShowHighLow
        {
            get
            {
                return showHighLow;
            }
            set
            {
                showHighLow = value;
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Other")]
        [LocalizedDisplayName(typeof(Resources), "ShowMedian")]
        public bool ShowMedian
        {
            get
            {
                return showMedian;
            }
            set
            {
                showMedian = value;
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "Other")]
        [LocalizedDisplayName(typeof(Resources), "ShowYesterdaysMedian")]
        public bool ShowYesterdayMedian
        {
            get
            {
                return showYesterdayMedian;
            }
            set
            {
                showYesterdayMedian = value;
                CreateEvent();
            }
        }
        public override string ToString()
        {
            // Returns the same resource text used as the indicator name in GetPanel.
            return ResourceStrings.LookupString(-1879465178);
        }
    }
}
