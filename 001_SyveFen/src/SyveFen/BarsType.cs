/*
 * Ways to draw bars; values run from 0 for Candles.
 */
namespace SyveFen
{
    public enum BarsType
    {
        Candles,
        Clusters,
        TransparentCandles,
        Line,
        Bar
    }
}
