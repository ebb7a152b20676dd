using System.Linq;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen;
using Xunit;

namespace Tests.Part001
{
    // Trading side of 001 (issue 20) as far as it loads without WPF. The hub (ChartWindows.TradingCore) loads, but
    // connectors join it only through IConnectionParams, whose ShowConnectionWindow(Window, bool) makes every
    // connection params class fail to load under Mono; TradeCopier holds a WPF Window field.
    public class HubTests
    {
        private static OBVENOMarketDepthEventArgs L(MarketDataType side, int price, int volume) =>
            new OBVENOMarketDepthEventArgs { type = side, price = price, Volume = volume };

        [Fact]
        public void DomBookFromDepthUpdates()
        {
            var dom = new DomManager();
            dom.CalculateDepth(new[] { L(MarketDataType.Bid, 100, 5), L(MarketDataType.Bid, 99, 3), L(MarketDataType.Ask, 101, 2), L(MarketDataType.Ask, 102, 4) });
            Assert.Equal((100, 101, 99, 102), (dom.BestBidPrice, dom.BestAskPrice, dom.MinBidPrice, dom.MaxAskPrice));
            Assert.Equal((8, 6, 2, 2, 5), (dom.CumBidsVolume, dom.CumAsksVolume, dom.BidsLevelsCount, dom.AsksLevelsCount, dom.MaxDepthVolume));

            // Zero volume deletes a level; a price quoted on the other side leaves its old side.
            dom.CalculateDepth(new[] { L(MarketDataType.Bid, 100, 0), L(MarketDataType.Bid, 101, 7) });
            Assert.Equal(new[] { 101, 99 }, dom.GetBidRow.Select(x => x.price).OrderByDescending(x => x));
            Assert.Equal(new[] { 102 }, dom.GetAskRow.Select(x => x.price));
            Assert.Equal((101, 102, 7, 10), (dom.BestBidPrice, dom.BestAskPrice, dom.MaxDepthVolume, dom.CumBidsVolume));
        }
    }
}
