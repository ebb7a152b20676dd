/*
 * Holds which statistic rows a cluster statistics panel shows and derives the panel height from
 * them. Each Show* setter stores its flag and then calls OnSettingsChanged. That method sets
 * Height to _height times the number of enabled rows and invokes the handlers registered through
 * AddChangedHandler. GetPanel hands this same instance to a ClusterStatisticsIndicator, so the
 * indicator reads the object the setters change. Handlers are added and removed with a
 * compare-and-swap loop, so concurrent calls do not overwrite each other's updates.
 */
namespace SyveFen.Indicators.IndicatorsParameters
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using SyveFen.Chartingg;
    using SyveFen.Indicators.other;
    using OBVENO.Common.Localization;
    using SyveFen.Properties;

    public sealed class ClusterStatisticSettings : IndicatorSettings
    {
        /// <summary>
        /// A private delegate rather than a public event, so callers can subscribe only through
        /// AddChangedHandler and RemoveChangedHandler. It stays null until the first handler is
        /// added.
        /// </summary>
        private EventHandler SettingsChanged;

        /// <summary>
        /// CalculateHeight adds this value once for each enabled row. Because it is a public field,
        /// assigning it directly does not recompute Height until some Show* setter runs.
        /// </summary>
        public int _height = 15;
        /// <summary>
        /// Every row flag starts true, so by default all nine rows are counted in the height.
        /// </summary>
        private bool _showAsk = true;
        private bool _showBid = true;
        private bool _showDelta = true;
        private bool _showDeltaPerVolume = true;
        private bool _showSessionDelta = true;
        private bool _showSessionDeltaPerVolume = true;
        private bool _showSessionVolume = true;
        private bool _showVolume = true;
        private bool _showTime = true;

        public ClusterStatisticSettings()
        {
            // Clears the inherited IsSupportedSpreadCharts flag for this indicator type.
            IsSupportedSpreadCharts = false;
        }

        /// <summary>
        /// The indicator receives ToString() as its name and this instance as its settings. The
        /// panel turns off legend and digits and sets CustomDrawing.
        /// </summary>
        public override Panel GetPanel(ChartCore chart) => new Panel
        {
            Indicator = new ClusterStatisticsIndicator(chart.Data.CandleCreator, ToString(), this, chart),
            ShowLegend = false,
            ShowDigits = false,
            CustomDrawing = true
        };

        /// <summary>
        /// Builds the copy through the public setters, so each assignment runs OnSettingsChanged on
        /// the new instance and its Height ends up computed from the copied flags. The copy starts
        /// with no handlers attached.
        /// </summary>
        public ClusterStatisticSettings Copy()
        {
            return new ClusterStatisticSettings
            {
                ShowAsk = _showAsk,
                ShowBid = _showBid,
                ShowDelta = _showDelta,
                ShowSessionDelta = _showSessionDelta,
                ShowSessionDeltaPerVolume = ShowSessionDeltaPerVolume,
                ShowSessionVolume = ShowSessionVolume,
                ShowVolume = ShowVolume,
                ShowDeltaPerVolume = ShowDeltaPerVolume,
                ShowTime = ShowTime,
            };
        }

        public int CalculateHeight()
        {
            // Sums _height once per enabled flag. With the default 15, only ShowAsk and ShowBid
            // true gives 30, all nine true gives 135, and none gives 0.
            int height = 0;
            if (ShowAsk)
            {
                height += _height;
            }
            if (ShowBid)
            {
                height += _height;
            }
            if (ShowDelta)
            {
                height += _height;
            }
            if (ShowSessionDelta)
            {
                height += _height;
            }
            if (ShowSessionDeltaPerVolume)
            {
                height += _height;
            }
            if (ShowSessionVolume)
            {
                height += _height;
            }
            if (ShowVolume)
            {
                height += _height;
            }
            if (ShowDeltaPerVolume)
            {
                height += _height;
            }
            if (ShowTime)
            {
                height += _height;
            }

            return height;
        }


        /// <summary>
        /// Each Show* property follows the same pattern: store the flag, then call
        /// OnSettingsChanged, which refreshes Height and notifies handlers. The notification fires
        /// even when the assigned value equals the current one.
        /// </summary>
        [LocalizedCategory(typeof(Resources), "Asks1")]
        [LocalizedDisplayName(typeof(Resources), "ShowAsks")]
        public bool ShowAsk
        {
            get => _showAsk;
            set
            {
                _showAsk = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "Bids2")]
        [LocalizedDisplayName(typeof(Resources), "ShowBids")]
        public bool ShowBid
        {
            get => _showBid;
            set
            {
                _showBid = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "Delta3")]
        [LocalizedDisplayName(typeof(Resources), "ShowDelta")]
        public bool ShowDelta
        {
            get => _showDelta;
            set
            {
                _showDelta = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "DeltaVolume4")]
        [LocalizedDisplayName(typeof(Resources), "ShowDeltaVolume")]
        public bool ShowDeltaPerVolume
        {
            get => _showDeltaPerVolume;
            set
            {
                _showDeltaPerVolume = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "SessionDelta5")]
        [LocalizedDisplayName(typeof(Resources), "ShowDelta")]
        public bool ShowSessionDelta
        {
            get => _showSessionDelta;
            set
            {
                _showSessionDelta = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "SessionDeltaVolume6")]
        [LocalizedDisplayName(typeof(Resources), "ShowSessionDeltaVolume")]
        public bool ShowSessionDeltaPerVolume
        {
            get => _showSessionDeltaPerVolume;
            set
            {
                _showSessionDeltaPerVolume = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "Volume7")]
        [LocalizedDisplayName(typeof(Resources), "ShowVolume")]
        public bool ShowVolume
        {
            get => _showVolume;
            set
            {
                _showVolume = value;
                OnSettingsChanged();
            }
        }

        [LocalizedCategory(typeof(Resources), "SessionVolume8")]
        [LocalizedDisplayName(typeof(Resources), "ShowSessionVolume")]
        public bool ShowSessionVolume
        {
            get => _showSessionVolume;
            set
            {
                _showSessionVolume = value;
                OnSettingsChanged();
            }
        }
        
        [LocalizedCategory(typeof(Resources), "Time8")]
        [LocalizedDisplayName(typeof(Resources), "ShowTime")]
        public bool ShowTime
        {
            get => _showTime;
            set
            {
                _showTime = value;
                OnSettingsChanged();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        private void OnSettingsChanged()
        {
            // Height is updated before the handlers run, so a handler that reads Height sees the
            // new total.
            Height = CalculateHeight();
            // The null-conditional call reads the delegate only once. A handler removed on another
            // thread between the check and the call therefore cannot cause a null invocation.
            SettingsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Lock-free add: read the current delegate, build a combined one, and publish it only if
        /// the field still holds the value that was read. If another thread changed the field in
        /// the meantime, CompareExchange returns the newer value and the loop retries from it.
        /// Combining with a null handler leaves the list unchanged.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            var initialHandler = SettingsChanged;
            EventHandler assumedHandler;
            do
            {
                assumedHandler = initialHandler;
                var newHandler = (EventHandler)Delegate.Combine(assumedHandler, handler);
                initialHandler = Interlocked.CompareExchange(ref SettingsChanged, newHandler, assumedHandler);
            }
            while (initialHandler != assumedHandler);
        }

        /// <summary>
        /// Uses the same retry loop as AddChangedHandler, but with Delegate.Remove. That call drops
        /// the last matching occurrence of handler. It returns the list unchanged when handler is
        /// absent and yields null once the last handler is gone.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            var initialHandler = SettingsChanged;
            EventHandler assumedHandler;
            do
            {
                assumedHandler = initialHandler;
                var newHandler = (EventHandler)Delegate.Remove(assumedHandler, handler);
                initialHandler = Interlocked.CompareExchange(ref SettingsChanged, newHandler, assumedHandler);
            }
            while (initialHandler != assumedHandler);
        }

        /// <summary>
        /// The display name comes from the localized resource table, and GetPanel passes this
        /// string to the indicator.
        /// </summary>
        public override string ToString() => ResourceStrings.LookupString(-1879465031);
    }
}
