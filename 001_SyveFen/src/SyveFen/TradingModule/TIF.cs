/*
 * Time in force values, with GTC as 0 and DAY as 1.
 */
namespace SyveFen.TradingModule
{
    public enum TIF
    {
        GTC, DAY
    }
}
