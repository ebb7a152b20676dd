/*
 * Connects the tape window to an instrument and applies new filter and alert settings. Assigning
 * Instrument moves three trade subscriptions from the old instrument to the new one and creates a
 * fresh MarketEventHub for it. UpdateInstrument relies on this: it only assigns the property and
 * then requests history.
 */
namespace ChartWindows
{
    using Strings = SyveFen.Properties.Resources;
    using SyveFen.NewTape;

    public sealed partial class TapeWindow
    {
        public void ApplySettings(SmartTapeFiltersSettings filterSettings, TapeAlertSettings alertSettings)
        {
            this._viewmodel.SmartFilterSettings = filterSettings;
            this._viewmodel.AlertSettings = alertSettings;
            // Rebuilding makes the new filters and alerts apply to trades the view model already
            // holds, not only to later ones.
            this._viewmodel.RebuildItems();
        }

        public void UpdateInstrument(Instrument2 instrument, bool refresh)
        {
            // The title change is posted through the window's dispatcher, while the subscription
            // swap and history request below run on the calling thread.
            OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, delegate {
                this.Title = instrument.Name + " " + Strings.Tape;
            });
            this.Instrument = instrument;
            // LoadHistory reads _eventHub, which the setter has just replaced, so the request uses
            // the new hub's tracked index.
            this.LoadHistory();
        }

        public Instrument2 Instrument
        {
            get => 
                this._instrument;
            set
            {
                if (this._instrument != null)
                {
                    // Removal works with freshly created delegates because delegate equality
                    // compares target and method, so these match the delegates added below for the
                    // same instrument.
                    this._instrument.RemoveBigTradesHandler(new Instrument2.BigTradeHandler(this.AddOrUpdateZenItems));
                    this._instrument.RemoveTradeHandler(new Instrument2.TradeCallback(this.AddOrUpdateSingle));
                    this._eventHub.UnsubscribeBigTradesUpdated(new BigTradeListHandler(this.AddOrUpdateItems));
                }
                // With a null value only the removals run, which is how closing the window
                // detaches it from trade callbacks.
                this._instrument = value;
                if (this._instrument != null)
                {
                    this._instrument.AddBigTradesHandler(new Instrument2.BigTradeHandler(this.AddOrUpdateZenItems));
                    this._instrument.AddTradeHandler(new Instrument2.TradeCallback(this.AddOrUpdateSingle));
                    this._eventHub = new MarketEventHub(this._instrument);
                    this._eventHub.SubscribeBigTradesUpdated(new BigTradeListHandler(this.AddOrUpdateItems));
                    this._viewmodel.Instrument = this._instrument;
                }
            }
        }
    }
}
