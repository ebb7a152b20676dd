/*
 * Contract for a chart panel that holds indicators, converts between values and pixel positions,
 * draws itself, and reports its settings and contents. GetYByValue turns a double into an int Y
 * and GetValueByY does the reverse, while GetHeightByRange scales a value span. Indicators are
 * added as Indicator but removed, moved and looked up as object. The bool results report whether
 * the call took effect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SyveFen.Indicators.IndicatorsParameters;
using OBVENO.Indicators;
using OBVENO.Types;

namespace SyveFen.Indicators.other
{
    public interface IPanel
    {
        /// <summary>
        /// Subscribers receive the Indicator involved in the panel change.
        /// </summary>
        event Action<OBVENO.Indicators.Indicator> OnChangingPanel;
        double CashMaxValue { get; set; }
        double CashMinValue { get; set; }
        Point ChartPoint { get; set; }
        Rectangle ChartRectangle { get; set; }
        Rectangle CloseRectangle { get; set; }
        bool OverlayOnPrice { get; set; }
        bool CustomDrawing { get; set; }
        string StringFormat { get; }
        int Height { get; set; }
        bool IsVisibleAtBottomPanels { get; }
        bool ShowLegend { get; set; }
        bool ShowDigits { get; set; }
        int GetYByValue(double value);
        Point Point { get; set; }
        Rectangle Rectangle { get; set; }
        double GetHeightByRange(double range);
        double GetValueByY(int y);
        void Delete();
        /// <summary>
        /// Besides itself, Draw receives another IPanel along with the layout and settings.
        /// </summary>
        void Draw(Graphics g, IPanel panel, ChartLayout coordinates, TimeAndSalesSettings parameters);
        void DrawObjects(Graphics g, ChartLayout coordinates, TimeAndSalesSettings parameters);
        bool OnTopOfPrice { get; }
        Dictionary<string, LabelStyle> Labels { get; }
        MaxMin GetMaxMin(int i);
        string Legend { get; }
        List<DataSeries> OldSeries { get; }
        bool UseScale { get; }
        List<IDataSeries> DataSeries { get; }
        /// <summary>
        /// Has a setter, so callers can replace the whole map of points for each series.
        /// </summary>
        Dictionary<IDataSeries, List<Point>> Points { get; set; }
        List<LineSeries> LineSeries { get; }
        bool IsSupportedMultiIndicators { get; }
        void AddIndicator(OBVENO.Indicators.Indicator indicator);
        bool RemoveIndicator(object indicator);
        bool IsEmpty { get; }
        List<object> GetListOfObjects { get; }
        string Id { get; set; }
        void RemovePanelId(string panelId);
        bool MoveIndicator(object indicator, bool moveUp);
        bool ContainsIndicator(object indicator);
        PanelSettings GetSettings();
        bool IsNewVersion { get; }
    }
}
