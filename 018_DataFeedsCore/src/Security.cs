/*
 * Describes a tradable instrument and is mapped by BLToolkit to the Security table. Properties
 * without MapIgnore are the persisted columns. The MapIgnore ones, such as best bid and ask, price
 * limits and the long Id, are held only in memory. Assigning TickSize also derives Digits, the
 * number of decimal places in the tick size.
 */
using System;
using System.Globalization;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace OBVENO.DataFeedsCore
{
    [TableName("Security")]
    public class Security : IEntity
    {
        private decimal _tickSize;
        private string _securityId;
        private string _code;
        private string _exchange;
        private string _instrument;
        private DateTime _expiration;
        private SecType _type;
        private decimal _tickCost;
        private int _digits;
        private decimal _minPrice;
        private decimal _maxPrice;
        private long _id;
        private decimal _bestAsk;
        private decimal _bestBid;
        private object _parent;
        private decimal _priceMultiplier;

        /// <summary>
        /// A new instance defaults to a future with a price multiplier of 1. Other values start at
        /// their type defaults.
        /// </summary>
        public Security()
        {
            Type = SecType.Future;
            PriceMultiplier = 1m;
        }

        /// <summary>
        /// The primary key is the string SecurityId, not the long Id, and it is stored in the
        /// column named Id.
        /// </summary>
        [PrimaryKey]
        [MapField("Id")]
        public string SecurityId
        {
            get { return _securityId; }
            set { _securityId = value; }
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Exchange
        {
            get { return _exchange; }
            set { _exchange = value; }
        }

        public string Instrument
        {
            get { return _instrument; }
            set { _instrument = value; }
        }

        public DateTime Expiration
        {
            get { return _expiration; }
            set { _expiration = value; }
        }

        public SecType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public decimal TickSize
        {
            get { return _tickSize; }
            set
            {
                _tickSize = value;
                // Digits has a private setter, so assigning TickSize is the only way to change it.
                Digits = TickSizeToDigits(_tickSize);
            }
        }

        public decimal TickCost
        {
            get { return _tickCost; }
            set { _tickCost = value; }
        }

        [MapIgnore]
        public int Digits
        {
            get { return _digits; }
            private set { _digits = value; }
        }

        [MapIgnore]
        public decimal MinPrice
        {
            get { return _minPrice; }
            set { _minPrice = value; }
        }

        [MapIgnore]
        public decimal MaxPrice
        {
            get { return _maxPrice; }
            set { _maxPrice = value; }
        }

        /// <summary>
        /// Open interest (number of open contracts).
        /// </summary>
        [MapIgnore]
        public int OpenInterest { get; set; }

        [MapIgnore]
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// PositionInfo treats a zero best ask or bid as no quote and skips unrealized PnL.
        /// </summary>
        [MapIgnore]
        public decimal BestAskPrice
        {
            get { return _bestAsk; }
            set { _bestAsk = value; }
        }

        [MapIgnore]
        public decimal BestBidPrice
        {
            get { return _bestBid; }
            set { _bestBid = value; }
        }

        [MapIgnore]
        public int BestBidVolume { get; set; }

        [MapIgnore]
        public int BestAskVolume { get; set; }

        public int LotSize { get; set; }

        /// <summary>First trading day.</summary>
        [MapIgnore]
        public DateTime FirstTrade { get; set; }

        /// <summary>Trading board (session) name.</summary>
        [MapIgnore]
        public string Board { get; set; }

        /// <summary>Currency code of the prices, e.g. "USD".</summary>
        [MapIgnore]
        public string Currency { get; set; }

        [MapIgnore]
        public FormatPriceStyle FormatPriceStyle { get; set; }

        public int IsinId { get; set; }

        public bool IsForts { get; set; }

        [MapIgnore]
        public EntityType EntityType => EntityType.Security;

        [MapIgnore]
        public object Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        [MapIgnore]
        public decimal PriceMultiplier
        {
            get { return _priceMultiplier; }
            set { _priceMultiplier = value; }
        }

        /// <summary>
        /// Returns Instrument, which stays null until it is set.
        /// </summary>
        public override string ToString()
        {
            return Instrument;
        }

        /// <summary>
        /// Counts the characters after the decimal point in the invariant-culture text of the tick
        /// size. Example: 0.25 gives 2 and 5 gives 0. 0.010 gives 3, because decimal keeps trailing
        /// zeros in its scale.
        /// </summary>
        private static int TickSizeToDigits(decimal tickSize)
        {
            var tickSizeInvariant = tickSize.ToString(CultureInfo.InvariantCulture).Replace(',', '.');
            var index = tickSizeInvariant.IndexOf('.');
            return index == -1
                ? 0
                : tickSizeInvariant.Substring(index + 1).Length;
        }
    }
}
