/*
 * Holds the drawing and calculation options for an overlay indicator, and builds the panel that
 * hosts an ExternalChartIndicator fed by the chart's candle creator. Each property setter stores
 * its value, some after clamping, then calls CreateEvent so OnChange subscribers can redraw. The
 * property grid works with System.Windows.Media colors while the indicator reads the
 * System.Drawing fields, and To() converts between the two in each accessor.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using OBVENO.Common.Localization;
using OBVENO.Types;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class ExternalChartSettings : IndicatorSettings
    {
        /// <summary>
        /// Read directly by the indicator; the lineColor property wraps it, and writing this field
        /// directly raises no change event.
        /// </summary>
        public Color LineColor = Color.RoyalBlue;

        private DashStyle dashStyle;

        /// <summary>
        /// Kept at 1 or more only when set through the width property; a direct write to this field
        /// skips both the clamp and CreateEvent.
        /// </summary>
        public int Width = 1;

        /// <summary>
        /// Starts as plain RoyalBlue and is only passed through GetOpailityColor once AreaColor or
        /// AreaOpacility is set.
        /// </summary>
        private Color areaColor = Color.RoyalBlue;

        public Color DownColor = Color.Red;

        public bool showGrid;

        private bool candleMode;

        private int externalPeriod = 60;

        /// <summary>
        /// Opacity level on a 0 to 10 scale, as enforced by the AreaOpacility setter.
        /// </summary>
        private int areaOpacity = 9;

        public Color gridColor = Color.FromArgb(50, 128, 128, 128);

        /// <summary>
        /// A new indicator and panel are made on each call; the indicator gets this settings object
        /// and the chart, and OverlayOnPrice places it on the price area.
        /// </summary>
        public override Panel GetPanel(ChartCore e)
        {
            Panel result = new ()
            {
                Indicator = new ExternalChartIndicator(e.Data.CandleCreator, this, e),
                OverlayOnPrice = true
            };
            return result;
        }

        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "AreaColor")]
        public System.Windows.Media.Color AreaColor
        {
            get
            {
                return areaColor.To();
            }
            set
            {
                // The incoming color is combined with the current opacity level, so what AreaColor
                // returns afterwards is the adjusted color, not the value that was set.
                areaColor = value.GetOpailityColor(areaOpacity);
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "ShowGrid")]
        public bool ShowGrid
        {
            get
            {
                return showGrid;
            }
            set
            {
                showGrid = value;
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "GridColor")]
        public System.Windows.Media.Color GridColor
        {
            get
            {
                return gridColor.To();
            }
            set
            {
                gridColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "AreaTransparency")]
        public int AreaOpacility
        {
            get
            {
                return areaOpacity;
            }
            set
            {
                // Clamped into 0..10: setting 15 stores 10, setting -3 stores 0.
                areaOpacity = Math.Min(Math.Max(value, 0), 10);
                // Rate is static, so this writes the same value for every ExternalChartSettings
                // instance.
                Rate = areaOpacity;
                // Reapplies the new level to the existing area color, so the color follows the
                // opacity without being picked again.
                areaColor = areaColor.GetOpailityColor(areaOpacity);
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "UpColor")]
        public System.Windows.Media.Color lineColor
        {
            get
            {
                return LineColor.To();
            }
            set
            {
                LineColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "DownColor")]
        public System.Windows.Media.Color lineColordown
        {
            get
            {
                return DownColor.To();
            }
            set
            {
                DownColor = value.To();
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "CandleMode")]
        public bool CandleMode
        {
            get
            {
                return candleMode;
            }
            set
            {
                candleMode = value;
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "Width")]
        public int width
        {
            get
            {
                return Width;
            }
            set
            {
                // Values below 1 become 1, so 0 or -5 store a one-pixel width.
                Width = Math.Max(value, 1);
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "VisualSettings")]
        [LocalizedDisplayName(typeof(Resources), "DashStyle")]
        public DashStyle Style
        {
            get
            {
                return dashStyle;
            }
            set
            {
                // Custom is replaced by Solid, so dashStyle never holds Custom.
                if (value == DashStyle.Custom)
                {
                    value = DashStyle.Solid;
                }
                dashStyle = value;
                CreateEvent();
            }
        }
        [LocalizedCategory(typeof(Resources), "CalculationSettings")]
        [LocalizedDisplayName(typeof(Resources), "ExternalPeriod")]
        [LocalizedDescription(typeof(Resources), "Intervalinminutes")]
        public int ExternalPeriod
        {
            get
            {
                return externalPeriod;
            }
            set
            {
                // At least one; 0 or a negative value stores 1.
                externalPeriod = Math.Max(value, 1);
                CreateEvent();
            }
        }
        /// <summary>
        /// Shared by all instances and overwritten by whichever instance last set AreaOpacility;
        /// its initial 9 matches the areaOpacity default.
        /// </summary>
        public static int Rate = 9;

        public override string ToString()
        {
            // Display name for these settings, looked up from the resource table.
            return ResourceStrings.LookupString(-1879465127);
        }
    }
}
