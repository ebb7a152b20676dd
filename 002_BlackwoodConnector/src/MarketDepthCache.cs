/*
 * Keeps a level-2 book per security and turns each quote message into the list of depth entries it
 * changed. GetMarketDepth gets the SecurityBook for the security through SafeGet, applies the
 * message with Update, then drains the pending changes with TakeDepths, so each change is reported
 * once. Inside a book, quotes are grouped by feed id and then by trimmed market maker, and each
 * maker holds at most one bid and one ask in a BookLevelPair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

using Garmedex.Messages;
using Garmedex.Types;

using Security = OBVENO.DataFeedsCore.Security;

internal sealed class MarketDepthCache
{
    private readonly Dictionary<Security, SecurityBook> _stocks
        = new Dictionary<Security, SecurityBook>();

    /// <summary>
    /// Returns only the entries this message touched. A same-price bid with a new size yields one
    /// entry, while a repriced bid yields two: the old level at volume 0, then the new level. The
    /// returned objects are the same instances the book keeps, so later messages can mutate them.
    /// </summary>
    public ICollection<MarketDepth> GetMarketDepth(Security security, MsgLevel2 msg)
    {
        var book = this._stocks.SafeGet(security, st => new SecurityBook());
        book.Update(security, msg);
        return book.TakeDepths();
    }

    public void Reset()
    {
        this._stocks.Clear();
    }

    private sealed class SecurityBook
    {
        /// <summary>
        /// Maps feed id, then market maker, to that maker's current bid/ask pair, so the same maker
        /// on two feeds is kept as two separate entries.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, BookLevelPair>> _stocks
            = new Dictionary<int, Dictionary<string, BookLevelPair>>();

        private readonly List<MarketDepth> _updated = new List<MarketDepth>();

        public void Update(Security security, MsgLevel2 msg)
        {
            var bidPrice = (decimal)msg.Bid.Value;
            var bidVolume = (int)msg.BidSize;
            var offerPrice = (decimal)msg.Ask.Value;
            var offerVolume = (int)msg.AskSize;
            var time = msg.Time.ToUtcOrNow();
            // Only an all-zero quote removes the maker; a zero on one side alone just clears that
            // side further down.
            var remove = bidPrice == 0 && bidVolume == 0 && offerPrice == 0 && offerVolume == 0;
            // Trimmed so that makers differing only by surrounding spaces share one entry.
            var ecn = msg.MarketMaker.Value.Trim();

            var dict = this._stocks.SafeGet((int)msg.FeedID, st => new Dictionary<string, BookLevelPair>());
            // A null pair means this maker has no entry on this feed yet.
            var depth = dict.TryGetValue(ecn);
            if (depth != null)
            {
                // Both sides are reported at volume zero before the maker entry is dropped, so
                // consumers see the levels vanish.
                if (remove)
                {
                    if (depth.GetBid() != null)
                    {
                        this.ClearBid(depth, time);
                    }

                    if (depth.GetAsk() != null)
                    {
                        this.ClearOffer(depth, time);
                    }

                    dict.Remove(ecn);
                    return;
                }

                // For example, a stored bid of 10.00 x 100 and a message bid of 10.05 x 200 clears
                // the old level and adds a new one, while 10.00 x 300 only updates the size of the
                // stored entry in place.
                if (bidPrice > 0 && bidVolume > 0)
                {
                    if (depth.GetBid() != null)
                    {
                        if (depth.GetBid().Price != bidPrice)
                        {
                            this.ClearBid(depth, time);
                            this.SetBid(depth, security, time, ecn, bidPrice, bidVolume);
                        }
                        else
                        {
                            this.UpdateDepth(depth.GetBid(), time, bidVolume);
                        }
                    }
                    else
                    {
                        this.SetBid(depth, security, time, ecn, bidPrice, bidVolume);
                    }
                }
                else if (depth.GetBid() != null)
                {
                    ClearBid(depth, time);
                }

                if (offerPrice > 0 && offerVolume > 0)
                {
                    if (depth.GetAsk() != null)
                    {
                        if (depth.GetAsk().Price != offerPrice)
                        {
                            this.ClearOffer(depth, time);
                            this.SetOffer(depth, security, time, ecn, offerPrice, offerVolume);
                        }
                        else
                        {
                            this.UpdateDepth(depth.GetAsk(), time, offerVolume);
                        }
                    }
                    else
                    {
                        this.SetOffer(depth, security, time, ecn, offerPrice, offerVolume);
                    }
                }
                else if (depth.GetAsk() != null)
                {
                    ClearOffer(depth, time);
                }
            }
            else
            {
                // A removal for an unknown maker produces no change.
                if (remove)
                {
                    return;
                }

                // A new maker with neither side positive, such as a bid of 5 x 0, is still stored
                // as an empty pair.
                depth = new BookLevelPair();
                if (bidPrice > 0 && bidVolume > 0)
                {
                    this.SetBid(depth, security, time, ecn, bidPrice, bidVolume);
                }

                if (offerPrice > 0 && offerVolume > 0)
                {
                    this.SetOffer(depth, security, time, ecn, offerPrice, offerVolume);
                }

                dict[ecn] = depth;
            }
        }

        /// <summary>
        /// Builds a fresh entry rather than reusing the old one, so a repriced level is a distinct
        /// object from the zero-volume entry reported for the old price.
        /// </summary>
        private void SetBid(BookLevelPair depth, Security security, DateTime time,
            string ecn, decimal price, int volume)
        {
            var bid = new MarketDepth
            {
                Security = security,
                Time = time,
                ECN = ecn,
                Type = MarketDataType.Bid,
                Price = price,
                Volume = volume
            };

            depth.SetBid(bid);
            this._updated.Add(depth.GetBid());
        }

        private void SetOffer(BookLevelPair depth, Security security, DateTime time, 
            string ecn, decimal price, int volume)
        {
            var offer = new MarketDepth
            {
                Security = security,
                Time = time,
                ECN = ecn,
                Type = MarketDataType.Ask,
                Price = price,
                Volume = volume
            };

            depth.SetAsk(offer);
            this._updated.Add(depth.GetAsk());
        }

        /// <summary>
        /// Mutates the stored entry in place and reports that same instance.
        /// </summary>
        private void UpdateDepth(MarketDepth depth, DateTime time, int volume)
        {
            depth.Time = time;
            depth.Volume = volume;
            this._updated.Add(depth);
        }

        /// <summary>
        /// The entry is recorded before the side is set to null, because GetBid returns null
        /// afterwards; the bid must be present on entry. ClearOffer follows the same order for the
        /// ask.
        /// </summary>
        private void ClearBid(BookLevelPair depth, DateTime time)
        {
            depth.GetBid().Volume = 0;
            depth.GetBid().Time = time;
            this._updated.Add(depth.GetBid());
            depth.SetBid(null);
        }

        private void ClearOffer(BookLevelPair depth, DateTime time)
        {
            depth.GetAsk().Volume = 0;
            depth.GetAsk().Time = time;
            this._updated.Add(depth.GetAsk());
            depth.SetAsk(null);
        }
        /// <summary>
        /// Copies the list and then clears it, so a second call with no Update in between returns
        /// an empty list.
        /// </summary>
        public IList<MarketDepth> TakeDepths()
        {
            var result = this._updated.ToList();
            this._updated.Clear();
            return result;
        }
    }

    /// <summary>
    /// Mutable holder for one maker's current bid and ask, where a null side means there is no
    /// quote on that side.
    /// </summary>
    public sealed class BookLevelPair
    {
        private MarketDepth _bid;
        private MarketDepth _offer;

        public BookLevelPair(MarketDepth bid = null, MarketDepth offer = null)
        {
            this.SetBid(bid);
            this.SetAsk(offer);
        }

        public MarketDepth GetBid() => this._bid;

        public void SetBid(MarketDepth depth)
        {
            this._bid = depth;
        }

        public MarketDepth GetAsk() => this._offer;

        public void SetAsk(MarketDepth depth)
        {
            this._offer = depth;
        }
    }
}
