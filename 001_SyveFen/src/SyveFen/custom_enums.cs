/*
 * Declares two enums in TimeAndSales.Windows. Each ColumnVisibility member has a
 * LocalizedDisplayName attribute keyed to a resource name, while the SpoofDetectionMode members
 * have no attributes.
 */
using OBVENO.Common.Localization;
using OBVENO.Types;
using System.Xml.Serialization;

namespace SyveFen {


}
namespace TimeAndSales.Windows {

    public enum ColumnVisibility {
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
