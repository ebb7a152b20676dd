/*
 * Collects one big trade: a run of trade prints and the bid/ask quotes seen around them, kept as
 * running totals of trade count, cumulative volume, first and last price, price range and
 * direction. Data enters through AddTick (Tick records; those carrying an ObvenoMarketData go to
 * AddObvenoMarketData) or through AddZenFireTick. Quote entries only replace the
 * PrevAsk/PrevBid/NewAsk/NewBid snapshots, while print entries update the totals. While the
 * direction is still Between, each print compares its price with the previous quotes to pick Buy
 * or Sell, so previous quotes must arrive before prints for that to work. Other constructors build
 * an instance from a ZenFireTick, a SimpleBigTrade or a bid/ask pair, or make a price-scaled copy
 * through ScaleIt.
 */
using System;
using System.Collections.Generic;

namespace OBVENO.Types
{
    public class BigTrade
    {
        /// <summary>
        /// Print ticks added by AddZenFireTick; quote ticks only update the snapshots and are not
        /// stored here.
        /// </summary>
        public List<ZenFireTick> ZenPrints = new List<ZenFireTick>();

        /// <summary>
        /// Print ticks added by AddTick or AddObvenoMarketData; ObvenoMarketData quote entries
        /// return before reaching this list.
        /// </summary>
        public List<Tick> Prints = new List<Tick>();

        public int PlusMinusCount;

        public byte ID;

        public bool HasBid;

        public bool HasAsk;

        public Markets Market = Markets.UNKNOWN;

        /// <summary>
        /// Reported by Time only when _hasCloseTime is set; AddObvenoMarketData writes it on the
        /// first print, but it has no effect on Time unless that flag is true.
        /// </summary>
        private DateTime _closeTime;

        /// <summary>
        /// Readonly, so only the ZenFireTick constructor (true) and the scaling copy can set it.
        /// </summary>
        private readonly bool _hasCloseTime;

        /// <summary>
        /// Zero means no print recorded yet; the add methods use that test to capture direction and
        /// start price, so a first print at price 0 would not be treated as the first.
        /// </summary>
        public int FirstPrice;

        public int LastPrice;

        public bool Calculated;

        public int CumulativeVol;

        public int TradesCount;

        public MarketData PrevAsk = new MarketData();

        public MarketData PrevBid = new MarketData();

        public MarketData NewAsk = new MarketData();

        public MarketData NewBid = new MarketData();

        public bool NewDepthIsBid;

        /// <summary>
        /// Inclusive count of prices from Minprice to Maxprice, for example 100..102 gives 3.
        /// </summary>
        public int PriceCount;

        /// <summary>
        /// Minprice and Maxprice come from FirstPrice and LastPrice only, not from every print in
        /// between.
        /// </summary>
        public int Minprice;

        public int Maxprice;

        private OBVENO.DataFeedsCore.TradeDirection _direction;

        public OBVENO.DataFeedsCore.TradeDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        /// <summary>
        /// Hidden volume: what traded beyond the shown size of the side hit while that level held.
        /// </summary>
        public int Icebergs
        {
            get
            {
                MarketData prev = Direction == OBVENO.DataFeedsCore.TradeDirection.Buy ? PrevAsk : Direction == OBVENO.DataFeedsCore.TradeDirection.Sell ? PrevBid : null;
                MarketData now = Direction == OBVENO.DataFeedsCore.TradeDirection.Buy ? NewAsk : NewBid;
                // Only Buy or Sell give a previous quote; Between gives null and returns 0.
                // Example: Buy with PrevAsk 100 x 20, NewAsk still at 100, CumulativeVol 50 gives
                // 30; if NewAsk moved to 101 the result is 0.
                if (prev == null || now == null || prev.Price == 0 || now.Price != prev.Price) return 0;
                return Math.Max(0, CumulativeVol - prev.Volume);
            }
        }

        public BigTrade()
        {
        }

        /// <summary>
        /// Copies the parent with every price divided down by scale through Scale and each print
        /// scaled by its own ScaleIt; volumes, counts, ID, times and flags carry over unchanged.
        /// </summary>
        public BigTrade(BigTrade parent, int scale, bool ScaleByLowerValue)
        {
            PlusMinusCount = parent.PlusMinusCount;
            ID = parent.ID;
            TradesCount = parent.TradesCount;
            Market = parent.Market;
            _closeTime = parent._closeTime;
            _hasCloseTime = parent._hasCloseTime;
            CumulativeVol = parent.CumulativeVol;
            foreach (ZenFireTick tick in parent.ZenPrints)
            {
                ZenPrints.Add(tick.ScaleIt(scale, ScaleByLowerValue));
            }
            foreach (Tick print in parent.Prints)
            {
                Prints.Add(print.ScaleIt(scale, ScaleByLowerValue));
            }
            PrevAsk = parent.PrevAsk.GetCopy();
            PrevBid = parent.PrevBid.GetCopy();
            NewAsk = parent.NewAsk.GetCopy();
            NewBid = parent.NewBid.GetCopy();
            // Only the Price of each snapshot is scaled; Volume keeps the parent's value.
            PrevAsk.Price = Scale(PrevAsk.Price, scale);
            PrevBid.Price = Scale(PrevBid.Price, scale);
            NewAsk.Price = Scale(NewAsk.Price, scale);
            NewBid.Price = Scale(NewBid.Price, scale);
            FirstPrice = Scale(parent.FirstPrice, scale);
            LastPrice = Scale(parent.LastPrice, scale);
            Calculated = parent.Calculated;
            Direction = parent.Direction;
            NewDepthIsBid = parent.NewDepthIsBid;
            Minprice = Scale(parent.Minprice, scale);
            Maxprice = Scale(parent.Maxprice, scale);
            // Recomputed from the scaled bounds: 1230..1259 at scale 10 becomes 123..125, so
            // PriceCount 3.
            PriceCount = Maxprice - Minprice + 1;
        }

        /// <summary>
        /// Fixes Time to the tick's time through _hasCloseTime; no print is counted, so the tick
        /// must still be passed to AddZenFireTick to add its volume.
        /// </summary>
        public BigTrade(ZenFireTick tick)
        {
            ID = tick.Id;
            _hasCloseTime = true;
            _closeTime = tick.Time;
        }

        public BigTrade(SimpleBigTrade simpleBTrade)
        {
            ID = simpleBTrade.ID;
            // GetRange(0, Count) builds a new list holding the same Tick references; Ticks must
            // not be empty, or Prints[0] below throws.
            Prints = simpleBTrade.Ticks.GetRange(0, simpleBTrade.Ticks.Count);
            FirstPrice = Prints[0].Print.Price;
            LastPrice = Prints[Prints.Count - 1].Print.Price;
            CumulativeVol = simpleBTrade.Volume;
            TradesCount = Prints.Count;
            Minprice = Math.Min(FirstPrice, LastPrice);
            Maxprice = Math.Max(FirstPrice, LastPrice);
            // All four snapshots point to one shared object at the first print's price with Volume
            // 1, so changing Price or Volume through one changes all four.
            NewAsk = (NewBid = (PrevAsk = (PrevBid = new MarketData
            {
                Price = Prints[0].Print.Price,
                Volume = 1
            })));
            // Direction comes only from the first tick; later ticks do not change it here.
            Direction = Prints[0].Direction;
            PriceCount = Maxprice - Minprice + 1;
        }

        /// <summary>
        /// Keeps the given instances as the previous quotes, so a caller changing them later
        /// changes this trade too.
        /// </summary>
        public BigTrade(MarketData bid, MarketData ask)
        {
            PrevAsk = ask;
            PrevBid = bid;
        }

        public string GetToolTip()
        {
            string way = "logo.png";
            if (Direction == OBVENO.DataFeedsCore.TradeDirection.Sell)
            {
                way = "logp.png";
            }
            if (Direction == OBVENO.DataFeedsCore.TradeDirection.Buy)
            {
                way = "logc.png";
            }
            // The image name is passed as an argument but not shown in the text.
            return string.Format("Volume : {0}\r\nBid Volume : {2}\r\nAsk Volume : {3}\r\nBig Trade Prints", CumulativeVol, way, NewBid.Volume, NewAsk.Volume);
        }

        public DateTime Time
        {
            get
            {
                // Precedence: fixed close time, then first Tick print, then first ZenFire print,
                // then default(DateTime) when both lists are empty.
                if (_hasCloseTime)
                {
                    return _closeTime;
                }
                if (Prints.Count != 0)
                {
                    return Prints[0].Time;
                }
                if (!ZenPrints.IsAny())
                {
                    return default(DateTime);
                }
                return ZenPrints[0].Time;
            }
        }

        public DateTime LastTime
        {
            get
            {
                // Needs at least one print in Prints or ZenPrints; with both empty it indexes
                // ZenPrints[-1] and throws ArgumentOutOfRangeException.
                if (Prints.Count == 0)
                {
                    return ZenPrints[ZenPrints.Count - 1].Time;
                }
                return Prints[Prints.Count - 1].Time;
            }
        }

        private void AddObvenoMarketData(Tick tick)
        {
            ObvenoMarketData data = tick.ObvenoMarketData;
            // Quote entries replace one snapshot with a new MarketData and return before any
            // counting, so they never reach Prints.
            if (data.Type == ObvenoMarketData.DataType.PrevAsk)
            {
                MarketData ask = new MarketData
                {
                    Price = data.Price,
                    Volume = data.Volume
                };
                PrevAsk = ask;
                return;
            }
            if (data.Type == ObvenoMarketData.DataType.PrevBid)
            {
                PrevBid = new MarketData
                {
                    Price = data.Price,
                    Volume = data.Volume
                };
                return;
            }
            // The Last variants are handled the same as plain NewAsk and NewBid.
            if (data.Type == ObvenoMarketData.DataType.NewAsk || data.Type == ObvenoMarketData.DataType.NewAskLast)
            {
                NewAsk = new MarketData
                {
                    Price = data.Price,
                    Volume = data.Volume
                };
                return;
            }
            if (data.Type == ObvenoMarketData.DataType.NewBid || data.Type == ObvenoMarketData.DataType.NewBidLast)
            {
                NewBid = new MarketData
                {
                    Price = data.Price,
                    Volume = data.Volume
                };
                return;
            }
            // Any type not matched above counts as a print; the first one sets start time,
            // direction from its type code and FirstPrice.
            if (FirstPrice == 0)
            {
                _closeTime = data.Time;
                Direction = data.GetDirection();
                FirstPrice = data.Price;
            }
            TradesCount++;
            CumulativeVol += data.Volume;
            LastPrice = data.Price;
            // Example: PrevBid 99, PrevAsk 100, print at 100 gives Buy, at 99 gives Sell, in
            // between stays Between. With a crossed book both tests pass and Sell wins because it
            // is assigned last; once Buy or Sell, later prints do not change it.
            if (Direction == OBVENO.DataFeedsCore.TradeDirection.Between && PrevAsk != null && PrevBid != null && PrevAsk.Price != 0 && PrevBid.Price != 0)
            {
                if (data.Price >= PrevAsk.Price)
                {
                    Direction = OBVENO.DataFeedsCore.TradeDirection.Buy;
                }
                if (data.Price <= PrevBid.Price)
                {
                    Direction = OBVENO.DataFeedsCore.TradeDirection.Sell;
                }
            }
            // Example: prints at 100, 103, 101 give Minprice 100, Maxprice 101, PriceCount 2,
            // because only the first and last prices count.
            Minprice = Math.Min(FirstPrice, LastPrice);
            Maxprice = Math.Max(FirstPrice, LastPrice);
            PriceCount = Maxprice - Minprice + 1;
            Prints.Add(tick);
        }

        /// <summary>
        /// The direction argument is used only when the first print arrives (FirstPrice still 0);
        /// after that it is ignored.
        /// </summary>
        public void AddZenFireTick(ZenFireTick tick, OBVENO.DataFeedsCore.TradeDirection direction = OBVENO.DataFeedsCore.TradeDirection.Between)
        {
            if (tick.Type == ZenFireTickType.Print)
            {
                if (FirstPrice == 0)
                {
                    Direction = direction;
                    FirstPrice = tick.Price;
                }
                TradesCount++;
                CumulativeVol += tick.Volume;
                LastPrice = tick.Price;
                // Same inference rule as AddObvenoMarketData: at or above PrevAsk gives Buy, at or
                // below PrevBid gives Sell, with Sell checked last.
                if (Direction == OBVENO.DataFeedsCore.TradeDirection.Between && PrevAsk != null && PrevBid != null && PrevAsk.Price != 0 && PrevBid.Price != 0)
                {
                    if (tick.Price >= PrevAsk.Price)
                    {
                        Direction = OBVENO.DataFeedsCore.TradeDirection.Buy;
                    }
                    if (tick.Price <= PrevBid.Price)
                    {
                        Direction = OBVENO.DataFeedsCore.TradeDirection.Sell;
                    }
                }
                Minprice = Math.Min(FirstPrice, LastPrice);
                Maxprice = Math.Max(FirstPrice, LastPrice);
                PriceCount = Maxprice - Minprice + 1;
                ZenPrints.Add(tick);
                return;
            }
            // Quote ticks also carry Orders here, unlike ObvenoMarketData entries; tick types
            // other than the five handled are ignored.
            if (tick.Type == ZenFireTickType.PrevAsk)
            {
                PrevAsk = new MarketData
                {
                    Price = tick.Price,
                    Volume = tick.Volume,
                    Orders = tick.Orders
                };
                return;
            }
            if (tick.Type == ZenFireTickType.PrevBid)
            {
                PrevBid = new MarketData
                {
                    Price = tick.Price,
                    Volume = tick.Volume,
                    Orders = tick.Orders
                };
                return;
            }
            if (tick.Type == ZenFireTickType.NewAsk)
            {
                NewAsk = new MarketData
                {
                    Price = tick.Price,
                    Volume = tick.Volume,
                    Orders = tick.Orders
                };
                return;
            }
            if (tick.Type == ZenFireTickType.NewBid)
            {
                NewBid = new MarketData
                {
                    Price = tick.Price,
                    Volume = tick.Volume,
                    Orders = tick.Orders
                };
            }
        }

        public void AddTick(Tick t)
        {
            // Entries carrying ObvenoMarketData take the decoded path, and their own Print fields
            // are not read.
            if (t.ObvenoMarketData != null)
            {
                AddObvenoMarketData(t);
                return;
            }
            // TradesCount and CumulativeVol grow for every plain tick, but direction and range are
            // only refreshed below when the tick carries new depth.
            TradesCount++;
            CumulativeVol += t.Print.Volume;
            if (FirstPrice == 0)
            {
                FirstPrice = t.Print.Price;
            }
            LastPrice = t.Print.Price;
            // A nonzero PrevAsk price marks that the tick carries quotes; both sides are then
            // replaced together by the tick's own instances, not by copies.
            if (t.PrevAsk.Price != 0)
            {
                PrevAsk = t.PrevAsk;
                PrevBid = t.PrevBid;
            }
            Prints.Add(t);
            // Prints.Count is at least 1 after the Add above, so only NewBidOrAsk.Price decides
            // this branch.
            if (t.NewBidOrAsk.Price != 0 && Prints.Count != 0)
            {
                NewDepthIsBid = t.NewDepthIsBid;
                Direction = t.Direction;
                // The changed side comes from the tick and the other side from the first print's
                // previous quote; for example, with new ask depth NewAsk is t.NewBidOrAsk and
                // NewBid is Prints[0].PrevBid.
                if (!NewDepthIsBid)
                {
                    NewBid = Prints[0].PrevBid;
                    NewAsk = t.NewBidOrAsk;
                }
                else
                {
                    NewBid = t.NewBidOrAsk;
                    NewAsk = Prints[0].PrevAsk;
                }
                Minprice = Math.Min(FirstPrice, LastPrice);
                Maxprice = Math.Max(FirstPrice, LastPrice);
                PriceCount = Maxprice - Minprice + 1;
                // Set only once a tick with new depth has arrived; ticks without new depth leave
                // Minprice, Maxprice and PriceCount unchanged.
                Calculated = true;
            }
        }

        private int Scale(int val, int scaleVal)
        {
            // Removes the remainder and then divides: 1237 at scale 10 becomes (1237 - 7) / 10 =
            // 123. A scale of 0 throws DivideByZeroException, and ScaleByLowerValue plays no part
            // here.
            return (val - val % scaleVal) / scaleVal;
        }

        public BigTrade ScaleIt(int scale, bool ScaleByLowerValue)
        {
            // Returns a new instance and does not reassign this one's fields.
            return new BigTrade(this, scale, ScaleByLowerValue);
        }
    }
}
