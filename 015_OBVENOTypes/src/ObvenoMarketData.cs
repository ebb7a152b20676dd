/*
 * Decodes one market event record (quote, trade print or new depth) from a binary stream or byte
 * array in one of three layouts chosen by ProtocolType, and writes it back out in the 22-byte
 * layout. Each decoder sets the properties it knows, and the type helpers classify the DataType
 * into print, buy, sell or between. BigTrade reads these through GetDirection when it counts
 * prints. Only FromBytes keeps the input array, which GetBytes then returns unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace OBVENO.Types
{
    public class ObvenoMarketData
    {
        /// <summary>
        /// The numeric values are part of the byte format, because FromBytes casts the stored byte
        /// straight to this enum and GetBytes writes (byte)Type back; renumbering changes how
        /// stored records read.
        /// </summary>
        public enum DataType
        {
            PrevAsk = 0,
            PrevBid = 1,
            PrintBetween = 10,
            PrintBetweenLast = 11,
            PrintBetweenAny = 12,
            PrintBuy = 13,
            PrintBuyLast = 14,
            PrintBuyAny = 15,
            PrintSell = 16,
            PrintSellLast = 17,
            PrintSellAny = 18,
            NewAsk = 50,
            NewBid = 51,
            NewAskLast = 52,
            NewBidLast = 53
        }

        public enum ProtocolType
        {
            AtasmarketData = 0,
            ZenFire = 1,
            Plaza2 = 2
        }

        /// <summary>
        /// Set only by FromBytes; when present GetBytes returns it instead of rebuilding the bytes.
        /// </summary>
        private byte[] _rawData;

        private DateTime _time;

        private byte _bigtradeId;

        private int _ecnId;

        private int _price;

        private int _volume;

        private int _orders;

        /// <summary>
        /// Read only by the 20-byte layout; GetBytes writes it into the EcnId slot when it is
        /// nonzero.
        /// </summary>
        private int _oi;

        private DataType _type;

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        public byte BigTradeId
        {
            get
            {
                return _bigtradeId;
            }
            set
            {
                _bigtradeId = value;
            }
        }

        public int EcnId
        {
            get
            {
                return _ecnId;
            }
            set
            {
                _ecnId = value;
            }
        }

        public int Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }

        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
            }
        }

        public int Orders
        {
            get
            {
                return _orders;
            }
            set
            {
                _orders = value;
            }
        }

        public int OI
        {
            get
            {
                return _oi;
            }
            set
            {
                _oi = value;
            }
        }

        public DataType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public ObvenoMarketData(BinaryReader reader, ProtocolType protocolType)
        {
            // ZenFire and AtasmarketData each take exactly 22 bytes from the stream, but with
            // different layouts.
            if (protocolType == ProtocolType.ZenFire)
            {
                FromReaderByteArrayOld(reader.ReadBytes(22));
                return;
            }
            if (protocolType == ProtocolType.AtasmarketData)
            {
                FromBytes(reader.ReadBytes(22));
                return;
            }
            // Any other value, including Plaza2, reads the 20-byte layout.
            FromReader(reader);
        }

        public ObvenoMarketData()
        {
        }

        public ObvenoMarketData(byte[] array)
        {
            FromBytes(array);
        }

        private void FromReaderByteArrayOld(byte[] array) {
            // Bytes 0-7 are decoded with FromBinary, which also restores DateTimeKind, unlike the
            // other two layouts that read raw ticks.
            Time = DateTime.FromBinary(BitConverter.ToInt64(array, 0));
            BigTradeId = array[8];
            // Codes 0-4 map to PrevAsk, PrevBid, PrintBetween, NewAsk and NewBid; any other code
            // leaves Type unchanged, which is PrevAsk for a new instance.
            byte type = array[9];
            if (type == 0) {
                Type = DataType.PrevAsk;
            }
            if (type == 1) {
                Type = DataType.PrevBid;
            }
            if (type == 2) {
                Type = DataType.PrintBetween;
            }
            if (type == 3) {
                Type = DataType.NewAsk;
            }
            if (type == 4) {
                Type = DataType.NewBid;
            }
            // Price, Volume and Orders sit at offsets 10, 14 and 18; EcnId and OI stay 0.
            Price = BitConverter.ToInt32(array, 10);
            Volume = BitConverter.ToInt32(array, 14);
            Orders = BitConverter.ToInt32(array, 18);
        }

        /// <summary>
        /// Layout: 0-7 time ticks, 8 big trade id, 9 type code, 10-13 EcnId, 14-17 price, 18-21
        /// volume. The array needs at least 22 bytes, or the reads throw.
        /// </summary>
        private void FromBytes(byte[] array)
        {
            _rawData = array;
            Time = new DateTime(BitConverter.ToInt64(array, 0));
            BigTradeId = array[8];
            // The cast accepts any byte, so a code with no named DataType is stored as is and
            // every Is* check is false for it.
            Type = (DataType)array[9];
            EcnId = BitConverter.ToInt32(array, 10);
            Price = BitConverter.ToInt32(array, 14);
            Volume = BitConverter.ToInt32(array, 18);
        }

        private void FromReader(BinaryReader reader)
        {
            // Layout: 0-7 time ticks, 8-11 price, 12-15 signed volume, 16-19 OI; there is no big
            // trade id or ECN id.
            byte[] tickBytes = reader.ReadBytes(20);
            Time = new DateTime(BitConverter.ToInt64(tickBytes, 0));
            Price = BitConverter.ToInt32(tickBytes, 8);
            int value = BitConverter.ToInt32(tickBytes, 12);
            Volume = Math.Abs(value);
            // The sign carries the side: -5 gives Volume 5 and PrintSell, 5 gives PrintBuy, and 0
            // gives PrintSell with Volume 0.
            Type = ((value <= 0) ? DataType.PrintSell : DataType.PrintBuy);
            OI = BitConverter.ToInt32(tickBytes, 16);
        }

        /// <summary>
        /// Builds the same 22-byte layout that FromBytes reads, in BitConverter's machine byte
        /// order; Orders is not written.
        /// </summary>
        public IEnumerable<byte> GetBytes()
        {
            if (_rawData != null)
            {
                // Returns the same array passed to FromBytes, so changing it afterwards changes
                // this output.
                return _rawData;
            }
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(Time.Ticks));
            bytes.Add(BigTradeId);
            bytes.Add((byte)Type);
            // The slot at offset 10 holds OI when it is nonzero, otherwise EcnId; a record from
            // the 20-byte layout with OI 7 reads back through FromBytes with EcnId 7 and OI 0.
            bytes.AddRange(BitConverter.GetBytes(OI != 0 ? OI : EcnId));
            bytes.AddRange(BitConverter.GetBytes(Price));
            bytes.AddRange(BitConverter.GetBytes(Volume));
            return bytes;
        }

        public bool IsPrint
        {
            get
            {
                // True for each of the nine Print values (Between, Buy and Sell, each plain, Last
                // or Any); false for quote and depth types.
                if (Type != DataType.PrintBetween && Type != DataType.PrintBetweenAny && Type != DataType.PrintBetweenLast && Type != DataType.PrintBuy && Type != DataType.PrintBuyAny && Type != DataType.PrintBuyLast && Type != DataType.PrintSell && Type != DataType.PrintSellAny)
                {
                    return Type == DataType.PrintSellLast;
                }
                return true;
            }
        }

        public bool IsBuyTrade
        {
            get
            {
                if (Type != DataType.PrintBuy && Type != DataType.PrintBuyLast)
                {
                    return Type == DataType.PrintBuyAny;
                }
                return true;
            }
        }

        public bool IsSellTrade
        {
            get
            {
                if (Type != DataType.PrintSell && Type != DataType.PrintSellLast)
                {
                    return Type == DataType.PrintSellAny;
                }
                return true;
            }
        }

        public bool IsBetweenTrade
        {
            get
            {
                if (Type != DataType.PrintBetween && Type != DataType.PrintBetweenLast)
                {
                    return Type == DataType.PrintBetweenAny;
                }
                return true;
            }
        }

        /// <summary>
        /// Buy is checked before Sell; any non-print type such as NewAsk also returns Between.
        /// </summary>
        public OBVENO.DataFeedsCore.TradeDirection GetDirection()
        {
            if (IsBuyTrade)
            {
                return OBVENO.DataFeedsCore.TradeDirection.Buy;
            }
            if (IsSellTrade)
            {
                return OBVENO.DataFeedsCore.TradeDirection.Sell;
            }
            return OBVENO.DataFeedsCore.TradeDirection.Between;
        }

        public override string ToString()
        {
            return string.Format("Type: {0}, Time {1}, Price {2}, Volume {3}, OrderId(ECN) {4}, BigTradeId {5}", Type, Time, Price, Volume, EcnId, BigTradeId);
        }
    }
}
