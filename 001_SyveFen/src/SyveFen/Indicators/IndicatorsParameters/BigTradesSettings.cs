/*
 * Holds the settings for a big-trades overlay on the price chart: buy, sell and between colours,
 * two transparencies, marker sizes, a calculation mode, volume limits and an optional time-of-day
 * window. Most setters call CreateEvent after storing the value. The setters for CalculationMode,
 * AutoFilter, MinVol, MaxVol and BetweenColor only store the value. The class also keeps its own
 * delegate list, _changed, which is edited through lock-free add and remove methods. GetPanel
 * passes the chart and this object to a BigTradesIndicator drawn over the price. The constructor
 * sets MaxVol to 0 and turns off spread-chart support.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using SyveFen.Chartingg;
using SyveFen.Indicators.other;
using OBVENO.Common.Localization;
using OBVENO.Indicators;
using OBVENO.Types;
using Color = System.Drawing.Color;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using SyveFen.Properties;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class BigTradesSettings : IndicatorSettings
    {
        /// <summary>
        /// A combined multicast delegate that is changed only by AddChangedHandler and
        /// RemoveChangedHandler using compare-and-swap. It is null when no handlers are attached.
        /// </summary>
        EventHandler _changed;

        public BigTradesSettings()
        {
            MaxVol = 0;
            // Makes IsAvailableForChartBox return false for charts that have no instrument.
            IsSupportedSpreadCharts = false;
        }

        public override Panel GetPanel(ChartCore e)
         => new Panel
         {
             Indicator = new BigTradesIndicator(e.Data.CandleCreator, this.ToString(),e, this),
             OverlayOnPrice = true
         };


        /// <summary>
        /// Adds a handler without a lock. The method reads the current list, builds a combined list
        /// and swaps it in only if _changed still holds the list that was read. If another thread
        /// changed _changed in the meantime, the swap fails, and the loop retries using the newer
        /// list.
        /// </summary>
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler current = _changed;
            EventHandler previous;
            do
            {
                previous = current;
                var combined = (EventHandler)Delegate.Combine(previous, value);
                // CompareExchange returns the value it found. A result equal to previous means the
                // swap succeeded and the loop ends.
                current = System.Threading.Interlocked.CompareExchange(ref _changed, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as AddChangedHandler. Delegate.Remove drops the last
        /// matching entry, returns the list unchanged when the handler is absent, and yields null
        /// when the final handler is removed.
        /// </summary>
        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler current = _changed;
            EventHandler previous;
            do
            {
                previous = current;
                var remaining = (EventHandler)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref _changed, remaining, previous);
            } while (current != previous);
        }

        public Color BuyColor = Color.Green;
        public Color SellColor = Color.Red;
        bool _AutoFilter = true;
        int _minVol = 100;
        ObjectType _VisualType = ObjectType.MinMax;
        /// <summary>
        /// This public field is exposed to the property grid through BetweenColor.
        /// </summary>
        public Color betweencolor = Color.Gray;
        /// <summary>
        /// Both transparencies are percentages that the setters keep within 0 to 100.
        /// </summary>
        int _visualObjectsTransparency = 70;
        int _transparency = 20;
        int _size = 10;
        int _maxSize = 50;
        int _minSize = 5;

        [LocalizedCategory(typeof(Resources), nameof(Resources.Colors))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Buys))]
        public System.Windows.Media.Color buycolor
        {
            get => BuyColor.To();
            set
            {
                BuyColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Sells))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Colors))]
        public System.Windows.Media.Color sellcolor
        {
            get => SellColor.To();
            set
            {
                SellColor = value.To();
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.VisualObjectsTransparency))]
        public int VisualObjectsTransparency
        {
            get => _visualObjectsTransparency;
            set
            {
                // Clamped into 0 to 100. For example, 150 becomes 100, -20 becomes 0 and 70 is
                // kept.
                _visualObjectsTransparency = Math.Min(Math.Max(0, value), 100);
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.ClusterSelectionTransparency))]
        public int Transparency
        {
            get => _transparency;
            set
            {
                _transparency = Math.Min(Math.Max(0, value), 100);
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.FixedSizes))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        public bool FixedSizes
        {
            get => _fixedSizes;
            set
            {
                _fixedSizes = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Size))]
        public int Size
        {
            get => _size;
            set
            {
                // Size, MaxSize and MinSize are stored as given, with no range check and no check
                // against each other.
                _size = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaximumSize))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        public int MaxSize
        {
            get => _maxSize;
            set
            {
                _maxSize = value;
                CreateEvent();
            }
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinimumSize))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        public int MinSize
        {
            get => _minSize;
            set
            {
                _minSize = value;
                CreateEvent();
            }
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Visualization))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.VisualMode))]
        public ObjectType VisualType
        {
            get => _VisualType;
            set
            {
                _VisualType = value;
                CreateEvent();
            }
        }

        /// <summary>
        /// Chooses whether trades are counted as cumulative trades or as separate trades. The
        /// default is CumulativeTrades.
        /// </summary>
        [Serializable]
        public enum BigTradeCalculationMode
        {
            [LocalizedDisplayNameAttribute(typeof(Resources), nameof(Resources.CumulativeTrades))]
            CumulativeTrades,
            [LocalizedDisplayNameAttribute(typeof(Resources), nameof(Resources.SeparateTrades))]
            SeparateTrades
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Calculation))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.CalculationMode))]
        public BigTradeCalculationMode CalculationMode
        {
            get => _CalculationMode;
            // Unlike the visual settings, this setter stores the value without calling
            // CreateEvent, so a change raises no notification here.
            set => _CalculationMode = value;
        }

        [LocalizedCategory(typeof(Resources), nameof(Resources.Calculation))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.AutoFilter))]
        public bool AutoFilter
        {
            get => _AutoFilter;
            set => _AutoFilter = value;
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MinVolume))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Calculation))]
        public int MinVol
        {
            get => _minVol;
            // Has a floor of 5, so 3 becomes 5 and 100 is kept. The setter does not notify.
            set => _minVol = Math.Max(value, 5);
        }

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.MaxVol))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Calculation))]
        public int MaxVol
        {
            get => _maxVol;
            // Has no bounds and no notification. It defaults to 0, which the constructor also
            // assigns.
            set => _maxVol = value;
        }

        public override String ToString() => "Big Trades";

        [LocalizedDisplayName(typeof(Resources), nameof(Resources.Betweencolor))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.Colors))]
        public System.Windows.Media.Color BetweenColor
        {
            get => betweencolor.To();
            // Converts the WPF colour to System.Drawing and stores it in betweencolor without
            // calling CreateEvent.
            set => betweencolor = value.To();
        }

        /// <summary>
        /// The PropertyOrder values 10, 20 and 30 put UseTimeFilter, TimeFrom and TimeTo in that
        /// order within their category.
        /// </summary>
        [PropertyOrder(10)]
        [LocalizedCategory(typeof(Resources), nameof(Resources.TimeFiltration))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.UseTimeFilter))]
        public bool UseTimeFilter
        {
            get => _enableTimeFilter;

            set
            {
                _enableTimeFilter = value;
                CreateEvent();
            }
        }

        [PropertyOrder(20)]
        [LocalizedCategory(typeof(Resources), nameof(Resources.TimeFiltration))]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.TimeFrom))]
        public TimeSpan TimeFrom
        {
            // TimeFrom and TimeTo default to TimeSpan.Zero. Nothing here checks that TimeFrom
            // comes before TimeTo.
            get => _from;
            set
            {
                _from = value;
                CreateEvent();
            }
        }

        [PropertyOrder(30)]
        [LocalizedDisplayName(typeof(Resources), nameof(Resources.TimeTo))]
        [LocalizedCategory(typeof(Resources), nameof(Resources.TimeFiltration))]
        public TimeSpan TimeTo
        {
            get => _to;
            set
            {
                _to = value;
                CreateEvent();
            }
        }
        /// <summary>
        /// The backing fields are declared at the end of the class. The time filter is off by
        /// default, and the default mode is CumulativeTrades.
        /// </summary>
        BigTradeCalculationMode _CalculationMode = BigTradeCalculationMode.CumulativeTrades;
        bool _fixedSizes = false;
        bool _enableTimeFilter;
        TimeSpan _from;
        TimeSpan _to;
        int _maxVol;
    }
}
