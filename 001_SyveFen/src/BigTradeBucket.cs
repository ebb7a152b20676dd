/*
 * Holds a bucket time with the big trades gathered under it and a separate trade count.
 */
using System;
using System.Collections.Generic;
using OBVENO.Types;

internal sealed class BigTradeBucket
{
    public int TradeCount;
    public DateTime BucketTime;
    public List<BigTrade> Trades = new List<BigTrade>();
}
