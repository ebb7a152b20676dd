/*
 * Reads one market depth update from a binary stream, holding time, price, volume and side, with a
 * copy method and a text form.
 */
using System;
using System.IO;
using OBVENO.DataFeedsCore;

namespace OBVENO.Types
{
    public partial class OBVENOMarketDepthEventArgs
    {
        public DateTime time;

        public int price;

        public int Volume;

        public int OrdersCount;

        public MarketDataType type;

        public OBVENOMarketDepthEventArgs(BinaryReader reader) {
            // Skips one leading byte, then reads 8 + 1 + 4 + 4 bytes, 18 in total; OrdersCount is
            // not read from the stream.
            reader.ReadByte();
            time = DateTime.FromBinary(reader.ReadInt64());
            byte type = reader.ReadByte();
            // Only code 1 sets Ask; any other code leaves type at its default value.
            if (type == 1)
            {
                this.type = MarketDataType.Ask;
            }
            price = reader.ReadInt32();
            Volume = reader.ReadInt32();
        }

        /// <summary>
        /// Copies time, price, volume and type into a new instance; OrdersCount is not copied.
        /// </summary>
        public OBVENOMarketDepthEventArgs GetCopy()
        {
            OBVENOMarketDepthEventArgs obvenoMarketDepthEventArg = new OBVENOMarketDepthEventArgs();
            obvenoMarketDepthEventArg.time = time;
            obvenoMarketDepthEventArg.price = price;
            obvenoMarketDepthEventArg.Volume = Volume;
            obvenoMarketDepthEventArg.type = type;
            return obvenoMarketDepthEventArg;
        }

        public override string ToString()
        {
            return string.Format("{0} Price {1}, Volume {2}, Type {3}", time, price, Volume, type);
        }
    }
}
