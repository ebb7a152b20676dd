/*
 * Carries a timestamp and three double values for a feed symbol as a GREEKS_INFO message, adding
 * four fields after the base symbol and feed id.
 */
using System;

namespace Garmedex.Messages
{
    public class MsgGreeksInfo : MsgFeedSymbolBase
    {
        protected static readonly int TIME;
        protected static readonly int HISTORICALVOL;
        protected static readonly int BETA;
        protected static readonly int OPENINTEREST;
        static MsgGreeksInfo()
        {
            Message.SetFieldIndex(typeof(MsgGreeksInfo));
        }

        public Property<DateTime> Time;
        public Property<double> HistoricalVolatility;
        public Property<double> Beta;
        public Property<double> OpenInterest;


        public MsgGreeksInfo()
        {
        }

        public MsgGreeksInfo(byte[] data, int index)
            : base(data, index) {
        }

        /// <summary>
        /// The base reads the symbol and feed id first. The old-layout overload is not overridden,
        /// so such buffers yield only the base fields.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(TIME, ref Time);
            Get(HISTORICALVOL, ref HistoricalVolatility);
            Get(BETA, ref Beta);
            Get(OPENINTEREST, ref OpenInterest);
        }

        /// <summary>
        /// Base fields are written first, matching their lower indexes.
        /// </summary>
        public override byte[] Serialize()
        {
            base.Serialize();

            Set(TIME, Time);
            Set(HISTORICALVOL, HistoricalVolatility);
            Set(BETA, Beta);
            Set(OPENINTEREST, OpenInterest);
            return Data;
        }


        /// <summary>
        /// Volatility and beta are rounded to two decimals, so 0.3456 shows as 0.35; Time is left
        /// out.
        /// </summary>
        public override string ToString()
        {
            return "GreeksInfo|" + (string)Symbol + "|" + Math.Round((double)HistoricalVolatility, 2) + "|" + Math.Round((double)Beta, 2) + "|" + OpenInterest;
        }

        public override void Clear()
        {
            base.Clear();
            Time.Clear();
            HistoricalVolatility.Clear();
            Beta.Clear();
            OpenInterest.Clear();
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.GREEKS_INFO; } }
    }
}
