/*
 * Order book display modes, each tagged with a resource key. Volume is 0 and so the default, and
 * AvgOrderVolume is 3.
 */
namespace SyveFen.TradingModule
{
    public enum DepthVisualMode
    {
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "Volume")]
        Volume,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "OrdersCount")]
        OrdersCount,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "VolumeXOrders")]
        VolumeXOrders,
        [OBVENO.Common.Localization.LocalizedDisplayName(typeof(SyveFen.Properties.Resources), "AvgOrderVolume")]
        AvgOrderVolume
    }
}
