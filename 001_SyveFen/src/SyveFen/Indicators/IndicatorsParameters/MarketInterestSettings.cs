/*
 * Holds the visibility switches for nine rows of a custom-drawn indicator panel and keeps the
 * inherited Height equal to the total height of the rows switched on. Each switch setter stores
 * its value and calls RaiseSettingsChanged. That method recomputes Height through CalculateHeight
 * and then invokes any handlers registered through AddChangedHandler. Handlers live in a private
 * delegate field updated with compare-and-swap loops instead of a C# event. GetPanel passes this
 * instance to a ClusterBigTradeIndicator labelled "MarketInterest".
 */
using OBVENO.Indicators;

using System.ComponentModel;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public sealed class MarketInterestSettings : IndicatorSettings
    {

        #region Events

        /// <summary>
        /// Multicast delegate of change handlers. Only AddChangedHandler and RemoveChangedHandler
        /// write it, and it is null while no handler is registered.
        /// </summary>
        private System.EventHandler _changed;

        #endregion

        #region Fields

        private bool _showMiAsk = true;
        private bool _showMiBid = true;
        private bool _showMiDelta = true;
        private bool _showMiLAsk = true;
        private bool _showMiLBid = true;
        private bool _showMiLDelta = true;
        private bool _showMpAsk = true;
        private bool _showMpBid = true;
        private bool _showMpDelta = true;

        /// <summary>
        /// Height of a single row; CalculateHeight adds it once for each enabled row.
        /// </summary>
        public int _height = 15;
        #endregion

        #region Constructors

        /// <summary>
        /// Disables spread charts and Russian-market instruments for this indicator, just as the
        /// divergence settings do.
        /// </summary>
        public MarketInterestSettings()
        {
            IsSupportedSpreadCharts = false;
            IsSupportedRussianMarket = false;
        }

        #endregion

        #region methods

        /// <summary>
        /// Same check chain as the other settings class: settings loaded first, then charts with no
        /// instrument, then the market flag that matches IsRussianMarket.
        /// </summary>
        public override bool IsAvailableForChartBox(Chartingg.ChartCore e)
        {
            if (!AppSession.IsSettingsLoaded())
                return false;

            if (e.Data.Instrument == null && !IsSupportedSpreadCharts)
                return false;

            if (e.Data.Instrument != null && e.Data.Instrument.IsRussianMarket() && !IsSupportedRussianMarket)
                return false;

            if (e.Data.Instrument != null && !e.Data.Instrument.IsRussianMarket() && !IsSupportedAmericanMarket)
                return false;

            return true;
        }

        /// <summary>
        /// Return Panel to be used for the chart specified
        /// </summary>
        public override Indicators.other.Panel GetPanel(Chartingg.ChartCore e)
        {
            // Builds the panel around a ClusterBigTradeIndicator, given the chart's candle
            // creator, the label "MarketInterest", this instance and the chart. Legend and digits
            // are switched off and CustomDrawing is set.
            return new Indicators.other.Panel
            {
                Indicator = new ClusterBigTradeIndicator(e.Data.CandleCreator, "MarketInterest", this, e),
                ShowLegend = false,
                ShowDigits = false,
                CustomDrawing = true
            };
        }

        /// <summary>
        /// Each row switch stores its value and calls RaiseSettingsChanged, so Height changes as
        /// soon as a row is turned on or off.
        /// </summary>
        [System.ComponentModel.DisplayName("Mi(ask)")]
        public bool ShowMiAsk
        {
            get => _showMiAsk;
            set
            {
                _showMiAsk = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Mi(bid)")]
        public bool ShowMiBid
        {
            get => _showMiBid;
            set
            {
                _showMiBid = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Delta Mi")]
        public bool ShowMiDelta
        {
            get => _showMiDelta;
            set
            {
                _showMiDelta = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Mi(L) ask")]
        public bool ShowMiLAsk
        {
            get => _showMiLAsk;
            set
            {
                _showMiLAsk = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Mi(L) bid")]
        public bool ShowMiLBid
        {
            get => _showMiLBid;
            set
            {
                _showMiLBid = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Delta Mi(L)")]
        public bool ShowMiLDelta
        {
            get => _showMiLDelta;
            set
            {
                _showMiLDelta = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Mp(ask)")]
        public bool ShowMpAsk
        {
            get => _showMpAsk;
            set
            {
                _showMpAsk = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Mp(bid)")]
        public bool ShowMpBid
        {
            get => _showMpBid;
            set
            {
                _showMpBid = value;
                RaiseSettingsChanged();
            }
        }

        [System.ComponentModel.DisplayName("Delta Mp")]
        public bool ShowMpDelta
        {
            get => _showMpDelta;
            set
            {
                _showMpDelta = value;
                RaiseSettingsChanged();
            }
        }

        /// <summary>
        /// Adds _height once per enabled switch. With all nine on and _height 15 the result is 135;
        /// with only ShowMiAsk and ShowMpDelta on it is 30; with none on it is 0.
        /// </summary>
        public int CalculateHeight()
        {
            int pp = 0;

            if (ShowMiAsk)
                pp += _height;
            if (ShowMiBid)
                pp += _height;
            if (ShowMiDelta)
                pp += _height;
            if (ShowMiLAsk)
                pp += _height;
            if (ShowMiLBid)
                pp += _height;
            if (ShowMiLDelta)
                pp += _height;
            if (ShowMpAsk)
                pp += _height;
            if (ShowMpBid)
                pp += _height;
            if (ShowMpDelta)
                pp += _height;

            return pp;
        }

        // Events
        public void AddChangedHandler(System.EventHandler eh)
        {
            // Lock-free add: read the current list, build a combined delegate, and publish it only
            // if _changed still equals the snapshot. If another thread changed it first,
            // CompareExchange returns the newer value and the loop retries against it.
            // Delegate.Combine on a null snapshot yields eh alone.
            System.EventHandler current = _changed;
            System.EventHandler snapshot;
            do
            {
                snapshot = current;
                System.EventHandler updated = System.Delegate.Combine(snapshot, eh) as System.EventHandler;
                current = System.Threading.Interlocked.CompareExchange(ref _changed, updated, snapshot);
            }
            while (current != snapshot);
        }

        public void RemoveChangedHandler(System.EventHandler eh)
        {
            // Same retry loop as AddChangedHandler. Delegate.Remove drops the last occurrence of
            // eh and returns null once the list is empty, which leaves _changed null.
            System.EventHandler current = _changed;
            System.EventHandler snapshot;
            do
            {
                snapshot = current;
                System.EventHandler updated = System.Delegate.Remove(snapshot, eh) as System.EventHandler;
                current = System.Threading.Interlocked.CompareExchange(ref _changed, updated, snapshot);
            }
            while (current != snapshot);
        }

        private void RaiseSettingsChanged()
        {
            // Height is recomputed before handlers run, so any handler reading Height sees the
            // value for the new set of rows.
            Height = CalculateHeight();

            if (_changed != null)
                _changed(this, new System.EventArgs());
        }

        #endregion

        /// <summary>
        /// Return human-readable string for current settings
        /// </summary>
        /// <returns>String represenation of the current settings</returns>
        public override string ToString() => "MarketInterest";
    }
}
