/*
 * Holds one market data record in public fields that can be copied whole.
 */
using System;

namespace OBVENO.DataFeedsCore
{
    public class UniversalMarketData
    {
        public string Ecn;
        public decimal Price;
        public int Volume;
        public int OrdersCount;
        public DateTime Time;
        public MarketDataType Type;
        public TradeDirection Direction;

        public override string ToString()
        {
            return String.Format("{0}, {1}, Price {2}, Volume {3}", Time, Type, Price, Volume);
        }

        /// <summary>
        /// MemberwiseClone copies each field, so assigning a field on the copy leaves the original
        /// unchanged.
        /// </summary>
        public UniversalMarketData Copy()
        {
            return (UniversalMarketData)MemberwiseClone();
        }
    }
}
