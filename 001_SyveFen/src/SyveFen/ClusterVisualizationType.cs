/*
 * Cluster display styles with fixed numbers. Delta keeps 5 although it is listed after
 * VolumexTrades, so the values cover 0 to 25 with none repeated. A new member needs an unused
 * number, such as 26, not its position in the list.
 */
namespace SyveFen
{
    public enum ClusterVisualizationType
    {
        BidAsk = 0,
        BidAskLadder = 1,
        BidAskHistogram = 2,
        BidAskDigitalHistogram = 3,
        BidAskProfile = 4,
        GraduatedVolume = 6,
        DeltaColoredVolume = 7,
        VolumeHistogtram = 8,
        DigitalVolumeHistogram = 9,
        GraduatedTrades = 10,
        DeltaColoredTrades = 11,
        TradesHistogram = 12,
        DigitalTradesHistogram = 13,
        DeltaHistogram = 14,
        VolumexDelta = 15,
        VolumexTrades = 16,
        Delta = 5,
        DeltaColoredVolumeHistogram = 17,
        DeltaColoredTradesHistogram = 18,
        DeltaProfile = 19,
        GraduatedTime = 20,
        DeltaColoredTime = 21,
        TimeHistogram = 22,
        DigitalTimeHistogram = 23,
        BidAskDeltaProfile = 24,
        BidAskImbalance = 25
    }
}
