/*
 * Holds the base options for a cluster search: a calculation mode with minimum and maximum values,
 * a visual mode with colour and size settings, and alert settings. Calculation and visual setters
 * call the inherited CreateEvent after storing a value, while the alert setters only store it. The
 * colour values are kept as System.Drawing colours and exposed as WPF colours through To().
 * ClusterPatternsSettings derives from this class and adds its own filters and panel.
 */
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;
using System.Drawing;
using System.Windows.Media;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class ClusterSearchSettings : IndicatorSettings
    {
        private MiddleClusterType calculationType = MiddleClusterType.Volume;
        /// <summary>
        /// This is the backing value for the Filter property, with a default of 1000. The maxValue
        /// field, exposed as MaxFilter, defaults to 0.
        /// </summary>
        private int minValue = 1000;
        private ObjectType visualType = ObjectType.StackedImbalance;
        private System.Drawing.Color color = System.Drawing.Color.Magenta;
        private bool fixedSizes;
        private int maxValue;
        /// <summary>
        /// Size, MaxSize and MinSize default to 10, 50 and 5. None of their setters clamps the
        /// value or checks that MinSize is at most MaxSize.
        /// </summary>
        private int size = 10;
        private int maxSize = 50;
        private int minSize = 5;
        private bool useAlerts;
        private string alertFile = "alarm.wav";
        private System.Drawing.Color alertBackground = System.Drawing.Color.Black;

        /// <summary>
        /// This runs before any subclass constructor, so ClusterPatternsSettings starts with the
        /// flag already false.
        /// </summary>
        public ClusterSearchSettings() => IsSupportedSpreadCharts = false;

        [LocalizedCategory(typeof(Resources), "Visualization3")]
        [LocalizedDisplayName(typeof(Resources), "FixedSizes")]
        public bool FixedSizes
        {
            get => fixedSizes;
            set
            {
                fixedSizes = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization3")]
        [LocalizedDisplayName(typeof(Resources), "Size")]
        public int Size
        {
            get => size;
            set
            {
                size = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization3")]
        [LocalizedDisplayName(typeof(Resources), "MaximumSize")]
        public int MaxSize
        {
            get => maxSize;
            set
            {
                maxSize = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization3")]
        [LocalizedDisplayName(typeof(Resources), "MinimumSize")]
        public int MinSize
        {
            get => minSize;
            set
            {
                minSize = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), "VisualMode")]
        [LocalizedCategory(typeof(Resources), "Visualization3")]
        public ObjectType VisualType
        {
            get => visualType;
            set
            {
                visualType = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Visualization3")]
        [LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Colorr
        {
            // Each read converts the stored System.Drawing colour to a WPF colour, and each write
            // converts it back before CreateEvent.
            get => color.To();
            set
            {
                color = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Calculation1")]
        [LocalizedDisplayName(typeof(Resources), "CalculationMode")]
        public MiddleClusterType Type
        {
            get => calculationType;
            set
            {
                calculationType = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), "Calculation1")]
        [LocalizedDisplayName(typeof(Resources), "MinValue")]
        public int Filter
        {
            get => minValue;
            set
            {
                minValue = value;
                CreateEvent();
            }
        }

        [LocalizedDescription(typeof(Resources), "MaxValueDescription")]
        [LocalizedCategory(typeof(Resources), "Calculation1")]
        [LocalizedDisplayName(typeof(Resources), "MaxValue")]
        public int MaxFilter
        {
            get => maxValue;
            set
            {
                maxValue = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// The alert properties store their value without calling CreateEvent, unlike the visual
        /// and calculation settings above.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "Alerts4")]
        [LocalizedDisplayName(typeof(Resources), "UseAlerts")]
        public bool UseAlerts
        {
            get => useAlerts;
            set => useAlerts = value;
        }

        [LocalizedCategory(typeof(Resources), "Alerts4")]
        [LocalizedDisplayName(typeof(Resources), "AlertFile")]
        public string AlertFile
        {
            get => alertFile;
            set => alertFile = value;
        }

        [LocalizedDisplayName(typeof(Resources), "BackGround")]
        [LocalizedCategory(typeof(Resources), "Alerts4")]
        public System.Windows.Media.Color AlertBGColor
        {
            get => alertBackground.To();
            set => alertBackground = value.To();
        }

        /// <summary>
        /// This returns a fixed label, and ClusterPatternsSettings does not override it, so
        /// instances of both classes show the same text.
        /// </summary>
        public override string ToString() => "Cluster Search Custom";
    }
}
