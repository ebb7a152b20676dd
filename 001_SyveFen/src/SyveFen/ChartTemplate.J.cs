using System.Collections.Generic;
using SyveFen.Indicators.IndicatorsParameters;

namespace SyveFen
{
    // Indicator lists the WinForms chart reads from a template.
    public partial class ChartTemplate
    {
        public List<RetailOpenInterestSettings> RetailsOI = new List<RetailOpenInterestSettings>();
        public List<IcebergIndicatorSettings> IcebergIndicators = new List<IcebergIndicatorSettings>();
    }
}
