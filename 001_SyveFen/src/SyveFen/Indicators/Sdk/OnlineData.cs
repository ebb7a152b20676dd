using System;
using System.Collections.Generic;
using OBVENO.DataFeedsCore;

namespace OBVENO.Indicators
{
    /// <summary>One trade or one quote change, prices in money.</summary>
    public class MarketDataArg
    {
        public MarketDataType DataType;
        public TradeDirection Direction;
        public decimal Price;
        public int Volume;
        public DateTime Time;
    }

    /// <summary>A big trade: its prints and the quotes before and after it.</summary>
    public class CumulativeTrade
    {
        public TradeDirection Direction;
        public decimal FirstPrice;
        public decimal Lastprice;
        public DateTime Time;
        public int Volume;
        public MarketDataArg PreviousAsk, PreviousBid, NewAsk, NewBid;
        public List<MarketDataArg> Ticks;
    }

    /// <summary>Live trades, quotes and big trades of a chart's instrument.</summary>
    public interface IOnlineDataProvider
    {
        event Action<MarketDataArg> NewTick;
        event Action<MarketDataArg> DepthChanged;
        event Action<CumulativeTrade> CumulativeTrade;
        void Subscribe();
        void Unsubscribe();
    }
}
