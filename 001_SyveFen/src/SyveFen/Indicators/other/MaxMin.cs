/*
 * Holds a maximum and minimum pair; both start at zero.
 */
namespace SyveFen.Indicators.other
{
    public class MaxMin
    {
        public double Maximum;
        public double Minimum;
    }
}
