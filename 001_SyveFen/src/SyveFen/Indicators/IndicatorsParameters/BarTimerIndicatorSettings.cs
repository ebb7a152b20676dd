/*
 * Holds the user-editable settings for a bar timer overlay on the price panel: a pixel offset
 * pair, a foreground and background colour, a size and a corner location. Every property setter
 * stores the new value and then calls the inherited CreateEvent, so listeners are notified after
 * each edit. GetPanel hands this same settings object to the indicator it creates, by reference
 * rather than as a copy. The colour properties are typed as WPF colours for editing, but they
 * convert with To() and store System.Drawing colours in the public fields.
 */
using System;
using System.Windows.Media;
using OBVENO.Common.Localization;
using OBVENO.Types;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using SyveFen.Properties;
using Color = System.Drawing.Color;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class BarTimerIndicatorSettings : IndicatorSettings
    {
        int _offsetX = 10;
        int _offsetY = 10;
        /// <summary>
        /// Alpha 218 out of 255 makes the default green slightly transparent.
        /// </summary>
        public Color BuyColor = Color.FromArgb(218, 0, 128, 0);
        public Color BackGroundBuy = Color.Gainsboro;        
        int _size = 15;
        Location _location = Location.BottomRight;

        /// <summary>
        /// The indicator is named after ToString ("Bar Timer") and draws on top of the price chart
        /// instead of in its own pane.
        /// </summary>
        public override Panel GetPanel(ChartCore e)
        => new Panel
        {
            Indicator = new BarTimerIndicator(e.Data.CandleCreator, this.ToString(), this, e),
            OverlayOnPrice = true
        };

        [LocalizedCategory(typeof(Resources), nameof(Resources.Settings))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.OffsetX))]
        public int OffsetX
        {
            get => _offsetX;
            set
            {
                _offsetX = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.OffsetY))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Settings))]
        public int OffsetY
        {
            get => _offsetY;
            set
            {
                _offsetY = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Colors))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Color))]
        public System.Windows.Media.Color buycolor
        {
            get => BuyColor.To();
            set
            {
                BuyColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Colors))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.BackGround))]
        public System.Windows.Media.Color BuyBackgroundColor
        {
            get => BackGroundBuy.To();
            set
            {
                BackGroundBuy = value.To();
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Size))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Settings))]
        public int Size
        {
            get => _size;
            set
            {
                // Clamped to at least 1, so 0 or -5 become 1 while 15 is kept.
                _size = Math.Max(value, 1);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Location))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Settings))]
        public Location location
        {
            get => _location;
            set
            {
                _location = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// Also used in GetPanel as the indicator's display name.
        /// </summary>
        public override String ToString() => "Bar Timer";

        /// <summary>
        /// Names the chart corner where the timer is placed. The default is BottomRight.
        /// </summary>
        public enum Location
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
        }
    }
}
