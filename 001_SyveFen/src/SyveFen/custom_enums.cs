using OBVENO.Common.Localization;
using OBVENO.Types;
using System.Xml.Serialization;

namespace SyveFen {

    /// <summary>
    /// Range of trade history that price totals are built from; Custom leaves the range to be set
    /// elsewhere rather than derived from the calendar.
    /// </summary>
    public enum AllPriceInterval {
        Contract,
        CurrentWeek,
        CurrentDay,
        CurrentMonth,
        LastWeek,
        LastDay,
        LastMonth,
        Custom
    }

}
namespace TimeAndSales.Windows {

    public enum ColumnVisibility {
        /// <summary>
        /// Display names come from the resource file, so each key must exist there.
        /// </summary>
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Visible")]
        Visible,
        [LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Hidden")]
        Hidden,
    }

    public enum SpoofDetectionMode {
        AboveAsk_BelowBid,
        Buys_LMT_Sells_LMT,
        Delta_AB_Spoof,
    }

}
