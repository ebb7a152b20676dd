using OBVENO.Types;
using System.Linq;

namespace SyveFen
{
    // Iceberg levels and totals of the bar, read by the old chart's BidAskIceberg histogram.
    public partial class Candle
    {
        public PriceInfo MaxAskIcebergLevel
        {
            get { lock (syncRoot) return AllPrices.Values.OrderByDescending(p => p.AskIcebergs).FirstOrDefault() ?? new PriceInfo(); }
        }
        public PriceInfo MaxBidIcebergLevel
        {
            get { lock (syncRoot) return AllPrices.Values.OrderByDescending(p => p.BidIcebergs).FirstOrDefault() ?? new PriceInfo(); }
        }
        public int TotalAskIcebergs
        {
            get { lock (syncRoot) return AllPrices.Values.Sum(p => p.AskIcebergs); }
        }
        public int TotalBidIcebergs
        {
            get { lock (syncRoot) return AllPrices.Values.Sum(p => p.BidIcebergs); }
        }
    }
}
