/*
 * Keeps a Position's volume, average price and profit figures in step with incoming own trades,
 * reported position changes and quote changes. Each trade for the matching security and portfolio
 * goes into a MyTradesQueue, and the volume the queue returns is charged as realized PnL. When
 * average pricing is on, the trade is also stored as one-unit price entries, from which the
 * average price of the open position is rebuilt. The Process overloads end by recalculating
 * unrealized PnL from the security's best bid or ask. SetInitialPosition swaps in a new queue,
 * which drops what earlier trades left in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBVENO.DataFeedsCore
{
    public class PositionInfo
    {
        /// <summary>
        /// Starts from the initial position and is replaced whole by SetInitialPosition.
        /// </summary>
        private MyTradesQueue _tradesQueue;
        private readonly bool _calcAvgPrice;
        /// <summary>
        /// Only the four-argument constructors can turn this off.
        /// </summary>
        private readonly bool _calcPnL = true;
        /// <summary>
        /// One entry per traded unit, newest first: Item1 is true for a buy and Item2 is the price.
        /// It is filled only when average pricing is on.
        /// </summary>
        private readonly List<Tuple<bool, decimal>> _prices = new List<Tuple<bool, decimal>>();
        private Position _position;

        public PositionInfo(Position position, int initialPosition, bool calcAvgPrice = true)
        {
            if (position == null)
                throw new ArgumentNullException(nameof(position));

            Position = position;
            _calcAvgPrice = calcAvgPrice;
            _tradesQueue = new MyTradesQueue(initialPosition);
            InitialPosition = initialPosition;
        }

        /// <summary>
        /// A null initialPosition is not known yet: trades count from zero until SetInitialPosition.
        /// </summary>
        public PositionInfo(Position position, int? initialPosition, bool calcAvgPrice, bool calcPnL)
            : this(position, initialPosition ?? 0, calcAvgPrice, calcPnL)
        {
            // Overwrites the 0 stored by the chained constructor, so an unknown start stays null.
            InitialPosition = initialPosition;
        }

        public int? InitialPosition { get; private set; }

        /// <summary>
        /// Sets the starting position and restarts the trade queue from it.
        /// </summary>
        public void SetInitialPosition(int initialPosition)
        {
            InitialPosition = initialPosition;
            _tradesQueue = new MyTradesQueue(initialPosition);
        }

        /// <summary>
        /// calcPnL false leaves RealizedPnL and UnrealizedPnL to the caller.
        /// </summary>
        public PositionInfo(Position position, int initialPosition, bool calcAvgPrice, bool calcPnL)
            : this(position, initialPosition, calcAvgPrice)
        {
            _calcPnL = calcPnL;
        }

        public Position Position
        {
            get { return _position; }
            private set { _position = value; }
        }

        /// <summary>
        /// Returns false for a trade on another security or portfolio. Security is compared by
        /// reference because that class defines no equality. With average pricing on, a trade whose
        /// closed volume is zero returns only whether the average price moved, and PnL is left
        /// untouched.
        /// </summary>
        public bool Process(MyTrade newTrade)
        {
            if (newTrade.Security != Position.Security || newTrade.Portfolio != Position.Portfolio)
                return false;

            var closedVolume = _tradesQueue.Process(newTrade);

            if (_calcAvgPrice)
            {
                UpdatePrice(newTrade);

                var oldAveragePrice = Position.AveragePrice;
                Position.AveragePrice = AveragePrice;

                if (closedVolume == 0)
                    return oldAveragePrice != Position.AveragePrice;
            }

            // Realized PnL grows by TickCost / TickSize for each closed unit. With TickCost 10 and
            // TickSize 0.5, closing 3 adds 60. A zero TickSize skips this step so there is no
            // division by zero.
            if (_calcPnL && Position.Security.TickSize != 0)
                Position.RealizedPnL += Position.Security.TickCost / Position.Security.TickSize * closedVolume;

            RecalcUnrealizedPnL();
            return true;
        }

        /// <summary>
        /// An unchanged volume returns false and nothing is recalculated. The average is rebuilt
        /// after the volume is stored, because AveragePrice reads Position.Volume.
        /// </summary>
        public bool Process(int position)
        {
            if (Position.Volume == position)
                return false;

            Position.Volume = position;

            if (_calcAvgPrice)
                Position.AveragePrice = AveragePrice;

            Process();
            return true;
        }

        /// <summary>
        /// Returns whether recalculating unrealized PnL changed it; nothing else is touched.
        /// </summary>
        public bool Process()
        {
            var oldUnrealizedPnL = Position.UnrealizedPnL;

            RecalcUnrealizedPnL();
            return Position.UnrealizedPnL != oldUnrealizedPnL;
        }

        private void RecalcUnrealizedPnL()
        {
            // A zero best bid or ask is treated as no quote and leaves unrealized PnL as it was.
            // calcPnL false has the same effect.
            if (!_calcPnL || Position.Security.BestBidPrice == 0 || Position.Security.BestAskPrice == 0)
                return;

            var volume = Position.Volume;
            var absolutVolume = Math.Abs(volume);
            // A long position is valued at the bid, a short or flat one at the ask. Example: long
            // 3 at an average of 100 with a bid of 102 gives 6, which TickCost 10 and TickSize 0.5
            // turn into 120.
            var price = volume > 0 ? Position.Security.BestBidPrice : Position.Security.BestAskPrice;
            var unrealizedPnl = volume > 0
                ? (price - Position.AveragePrice) * absolutVolume
                : (Position.AveragePrice - price) * absolutVolume;

            if (Position.Security.TickSize != 0)
                Position.UnrealizedPnL = Position.Security.TickCost / Position.Security.TickSize * unrealizedPnl;
        }

        /// <summary>
        /// Puts trade.Volume copies of the same direction and price at the front. A volume of zero
        /// adds nothing, and a negative one makes Enumerable.Repeat throw.
        /// </summary>
        private void UpdatePrice(MyTrade trade)
        {
            var newPrices = Enumerable.Repeat(new Tuple<bool, decimal>(trade.OrderDirection == OrderDirections.Buy, trade.Price), trade.Volume);

            foreach (var newPrice in newPrices)
            {
                _prices.Insert(0, newPrice);
            }
        }

        /// <summary>
        /// Walks the entries newest first, counting +1 per buy and -1 per sell, and keeps them up
        /// to and including the first entry where the count equals Position.Volume; if the count
        /// never gets there, it keeps all of them. Example: newest-first Buy 105, Buy 100, Sell 98
        /// with volume 2 keeps the two buys.
        /// </summary>
        private decimal AveragePrice
        {
            get
            {
                var currPosition = 0;
                var correctOrder = true;

                var correctPriceList = _prices.TakeWhile(t =>
                {
                    if (!correctOrder)
                        return false;

                    currPosition += t.Item1 ? 1 : -1;

                    correctOrder = !(currPosition == Position.Volume);
                    return true;
                })
                .ToArray();

                var queue = new MyTradesQueue(0);

                // Replays the kept units oldest first through a fresh queue that starts flat, so
                // the result covers only the trades that built the current position.
                foreach (var p in correctPriceList.AsEnumerable().Reverse())
                {
                    queue.Process(new MyTrade { OrderDirection = p.Item1 ? OrderDirections.Buy : OrderDirections.Sell, Price = p.Item2, Volume = 1 });
                }

                return queue.AveragePrice;
            }
        }
    }
}
