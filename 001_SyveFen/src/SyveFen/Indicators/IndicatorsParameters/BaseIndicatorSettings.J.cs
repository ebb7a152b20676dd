using SyveFen.Chartingg.ChartControl;
using SyveFen.Indicators.other;

namespace SyveFen.Indicators.IndicatorsParameters
{
    // The WinForms ChartBox: the panels these settings build draw on a ChartCore, which it has not.
    public partial class BaseIndicatorSettings
    {
        public bool IsAvailableForChartBox(ChartBox chartBox) => false;

        public Panel GetPanel(ChartBox chartBox) => null;
    }
}
