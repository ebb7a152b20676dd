/*
 * Enumerates the window kinds: chart, tick cluster, several tapes, price views and DOMs.
 */
namespace SyveFen.ViewModel.Support
{
    public enum WindowType
    {
        Chart,
        TickCluster,
        Tape,
        SpreadTape,
        AllPrice,
        SmartDom,
        TapeLimit,
        TradingDOM,
        TapeVizualizer
    }
}
