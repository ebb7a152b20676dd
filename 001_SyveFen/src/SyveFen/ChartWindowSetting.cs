/*
 * Plain container for the saved state of one chart window: instrument, bar type and period
 * parameters, loading range, linked tape, cluster and other windows, drawing objects, trading
 * panel choices and the window's placement and size. All members are public fields with inline
 * defaults, so a new instance already describes a 144-tick chart loading 3 days; ToString
 * condenses a few fields into one line.
 */
using OBVENO.Indicators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyveFen
{
    public class ChartWindowSetting
    {
        public List<TickWindowSetting> LinkedTickClusters = new List<TickWindowSetting>();
        public List<TapeWindowSetting> LinkedTapes = new List<TapeWindowSetting>();
        public List<SpreadTapeWindowSettings> LinkedSpreadTapes = new List<SpreadTapeWindowSettings>();
        public List<OBVENO.View.StyledWindowSettings> LinkedWindows = new List<OBVENO.View.StyledWindowSettings>();
        public List<SyveFen.DrawingObjects.DrawingObject> DrawingObjectses = new List<SyveFen.DrawingObjects.DrawingObject>();
        public int SecondsBarsPeriod = 10;
        public string instrument = string.Empty;
        public bool ScaleByLowerValue = false;
        public int DaysToLoad = 3;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, and ToString prints that value until an end
        /// date is assigned.
        /// </summary>
        public DateTime EndDate = new DateTime();
        /// <summary>
        /// Has no initializer, so it stays null unless set.
        /// </summary>
        public SyveFen.Spreads.SpreadSettings SpreadSettings;
        public ChartTemplate template = new ChartTemplate();
        public bool ChartTraderIsEnabled;
        public string SelectedAccount = String.Empty;
        public int Volume = 1;
        public int TIF = 0;
        public bool IsWPFSetting = false;
        public bool IsContinious = false;
        public bool PanelsIsHidden = false;
        public System.Windows.Forms.FormWindowState State = System.Windows.Forms.FormWindowState.Normal;
        public System.Windows.WindowState ChartWindowState = System.Windows.WindowState.Normal;
        public string TemplateType = "AllIndicators";
        public string LayoutName = "-";
        public OBVENO.Types.TF MinuteInterval = OBVENO.Types.TF.M15;
        public int CustomMinutesInterval = 3;
        public ChartPeriod ChartType = ChartPeriod.Tick;
        public int TickPeriod = 144;
        public int RangePeriod = 4;
        public int Width = 5;
        public int DeltaPeriod = 0;
        public int OpenOffset = 4;
        public int TickTrend = 2;
        public int TickReversal = 6;
        public int OrderFlowFilter = 0;
        public int VolumePeriod = 0;
        public int ReversalBarsProveValue = 0;
        public int MaxCumulativeTradesFilter = 0;
        public int ReversalBarsValue = 0;
        public int CumulativeTradesFilter = 0;
        public System.Drawing.Point location;
        public System.Drawing.Size size;
        public OBVENO.View.WindowPlacementPosition WindowPosition;
        public SyveFen.Layouts.DesigningCanvasSettings Canvas = new SyveFen.Layouts.DesigningCanvasSettings();
        public double Left, Top, WindowWidth, WindowHeight;
        /// <summary>
        /// With defaults this gives "Period - Tick, DTL - 3, DO:0, ED:" followed by the minimum
        /// date, then the template's indicator count and "BI:M15"; BI always shows MinuteInterval,
        /// even for tick charts. It reads template.Indicators, so template must not be null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Period - {0}, DTL - {1}, DO:{2}, ED:{3}, IND:{4}, BI:{5}", ChartType, DaysToLoad, DrawingObjectses.Count, EndDate, template.Indicators.Count, MinuteInterval);
        }
    }
}
