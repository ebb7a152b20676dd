using System.ComponentModel;

namespace SyveFen
{
    public partial class ChartColorSettings
    {
        /// <summary>Most bars the WinForms chart keeps; 0 means no limit.</summary>
        [Browsable(false)]
        public int MaxCandlesCount { get; set; }
    }
}
