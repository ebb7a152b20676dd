/*
 * Collects everything saved for one workspace: generic styled-window settings, the layouts panel,
 * the active and known layout names, the alert window and its flag, and one list per kind of
 * window, such as charts, tapes, DOMs and trading DOMs. Every collection starts as an empty list
 * rather than null, so code that reads a newly constructed WorkSpace can enumerate them without
 * checks.
 */
namespace SyveFen
{
    using OBVENO.View;
    using System.Collections.Generic;
    using Properties;

    public class WorkSpace
    {

        public WorkSpace()
        {
            // The list is set through the property so the backing field is non-null before any
            // caller sees the object; the public setter can later replace it with another instance
            // or with null.
            this.WindowSettings = new List<StyledWindowSettings>();
        }

        // Properties
        public List<StyledWindowSettings> WindowSettings
        {
            get
            {
                return this._windowSettings;
            }
            set
            {
                this._windowSettings = value;
            }
        }

        // Fields
        public LayoutsPanelSettings LayoutsSettings = new LayoutsPanelSettings();
        public string LayoutName = Resources.Left;
        public List<string> Layouts = new List<string>();
        public SyveFen.Alerts.AlertWindowSettings AlertWindow = new SyveFen.Alerts.AlertWindowSettings();
        public List<SyveFen.View.NewsWindowSetting> NewsWindows = new List<SyveFen.View.NewsWindowSetting>();
        public List<ChartWindowSetting> charts = new List<ChartWindowSetting>();
        public List<TickWindowSetting> tickCharts = new List<TickWindowSetting>();
        public List<TapeWindowSetting> tapes = new List<TapeWindowSetting>();
        public List<SpreadTapeWindowSettings> sTapes = new List<SpreadTapeWindowSettings>();
        public List<AllPriceWindowSettings> aPrices = new List<AllPriceWindowSettings>();
        public List<DOMWindowSettings> doms = new List<DOMWindowSettings>();
        public List<LimitTapeWindowSettings> ltapes = new List<LimitTapeWindowSettings>();
        public List<TradingDOMSettings> TradingDOMs = new List<TradingDOMSettings>();
        public bool ShowAlert;
        private List<StyledWindowSettings> _windowSettings;
    }
}
