/*
 * Records one market trade as an IEntity of kind Trade. It links to its Security object and holds
 * a TradeDirection, price, volume, time, open interest and an ECN string.
 */
using System;

namespace OBVENO.DataFeedsCore
{
    public class Trade : IEntity
    {
        private long _id;
        private TradeDirection _orderDirection;
        private decimal _price;
        private Security _security;
        private DateTime _time;
        private int _volume;
        private int _openInterest;
        private string _ecn;

        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public TradeDirection OrderDirection
        {
            get { return _orderDirection; }
            set { _orderDirection = value; }
        }

        public decimal Price
        {
            get { return _price; }
            set { _price = value; }
        }

        public Security Security
        {
            get { return _security; }
            set { _security = value; }
        }

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public int OpenInterest
        {
            get { return _openInterest; }
            set { _openInterest = value; }
        }

        /// <summary>
        /// The value is fixed for the class, so code holding an IEntity can tell a trade from a
        /// security.
        /// </summary>
        public EntityType EntityType => EntityType.Trade;

        public string ECN
        {
            get { return _ecn; }
            set { _ecn = value; }
        }

        /// <summary>
        /// The security prints through Security.ToString, which gives its Instrument. A null
        /// Security prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, OrderDirection {1}, Price {2}, Volume {3} ({4})",
                Time, OrderDirection, Price, Volume, Security);
        }
    }
}
