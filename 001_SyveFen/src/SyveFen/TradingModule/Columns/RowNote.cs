/*
 * Holds the settings of a note tied to a price row: its text, a highlight color, and an alert with
 * a filter value and a sound file. Unlike the column classes it raises no change notifications.
 * The Color setter keeps the brush returned by RowBrush in step with the stored color.
 */
namespace SyveFen.TradingModule.Columns
{
    using global::SyveFen;
    using System.Drawing;
    using Properties;
    using OBVENO.Common.Localization;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using OBVENO.Types;
    using ColorHelper = OBVENO.Types.ColorHelper;
    
    public class RowNote
    {
        private string _text;
        /// <summary>
        /// Starts at 3; the setter accepts any integer, including zero or negative values.
        /// </summary>
        private int _approximationFilter = 3;
        /// <summary>
        /// Default sound file name, stored as given with no check that the file exists.
        /// </summary>
        private string _alert = "AlertRowNote.wav";
        private bool _useAproximationAlert;
        /// <summary>
        /// Starts as the same crimson as _color, so RowBrush returns a usable brush before Color is
        /// ever set.
        /// </summary>
        private Brush _rowBrush = Brushes.Crimson;

        public bool WaitPrice = true;
        private Color _color = System.Drawing.Color.Crimson;

        public RowNote()
        {
        }

        [PropertyOrder(10) , LocalizedDisplayName(typeof(Resources), "TextTxt")]
        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// Converts the WPF color to GDI+ and creates a new brush on every set.
        /// </summary>
        [PropertyOrder(20) ,LocalizedDisplayName(typeof(Resources), "Color")]
        public System.Windows.Media.Color Color
        {
            get
            {
                return _color.To();
            }

            set
            {
                _color = value.To();
                _rowBrush = new SolidBrush(_color);
            }
        }



        [LocalizedDisplayName(typeof(Resources), "UseAlert")]
        [LocalizedCategory(typeof(Resources), "Alerts"), PropertyOrder(30)]
        public bool UseApproximationAlert
        {
            get
            {
                return _useAproximationAlert;
            }

            set
            {
                _useAproximationAlert = value;
            }
        }

        [LocalizedDisplayName(typeof(Resources), "ApproximationFilter")]
        [PropertyOrder(40) , LocalizedCategory(typeof(Resources), "Alerts")]
        public int ApproximationFilter
        {
            get
            {
                return _approximationFilter;
            }

            set
            {
                _approximationFilter = value;
            }
        }

        [LocalizedCategory(typeof(Resources), "Alerts")]
        [PropertyOrder(50), LocalizedDisplayName(typeof(Resources), "AlertFile")]
        public string AlertFile
        {
            get
            {
                return _alert;
            }

            set
            {
                _alert = value;
            }
        }

        /// <summary>
        /// Returns the cached brush rather than building one, so callers get the brush for the
        /// latest Color value.
        /// </summary>
        public Brush RowBrush()
        {
            return _rowBrush;
        }



    }
}
