/*
 * Carries a per-symbol market-sorter record in either of two encodings. The record holds three
 * 16-byte move arrays, their sizes, and change, volume, percent-change and range figures.
 * Deserialize(buffer, index) and Serialize move every field through Get/Set keyed by the static
 * index constants. The vTable overload of Deserialize and ToByteArray instead read and write a
 * fixed 76-byte block that starts right after the parent's block, as measured by base.OldSize. In
 * that block the arrays sit at 0, 16 and 32, the Int32 sizes at 48, 52 and 56, a float at 60, a
 * UInt32 at 64 and floats at 68 and 72.
 */
using System;

namespace Garmedex.Messages
{
    /// <summary>
    /// bi-directional CS_MESSAGE indicating top stocks active in market based
    /// on volume, % gain/loss, etc.
    /// </summary>
    public class MsgMarketSorter : MsgFeedSymbolBase
    {
        /// <summary>
        /// Runs once before the class is first used, so SetFieldIndex has been called for this type
        /// before any Get or Set that takes the index constants below.
        /// </summary>
        static MsgMarketSorter()
        {
            SetFieldIndex(typeof(MsgMarketSorter));
        }

        #region support vars
        protected static readonly int UPMOVES = -1;
        protected static readonly int DOWNMOVES = -1;
        protected static readonly int PRINTMOVES = -1;
        protected static readonly int UPMOVESIZE = -1;
        protected static readonly int DOWNMOVESIZE = -1;
        protected static readonly int PRINTMOVESIZE = -1;
        protected static readonly int CHANGE = -1;
        protected static readonly int VOLUME = -1;
        protected static readonly int PERCENTCHANGE = -1;
        protected static readonly int RANGE = -1;
        /// <summary>
        /// Length of each move array and the stride between them in the fixed block; the later
        /// offsets 48 to 72 and the 76 in OldSize are literals that assume 16 (3 × 16 = 48), so
        /// changing this alone misplaces those fields.
        /// </summary>
        public readonly int MaxMoves = 16;
        #endregion support vars

        #region properties
        public BinaryProperty UpMoves;
        public BinaryProperty DownMoves;
        public BinaryProperty PrintMoves;
        public Property<Int32> UpMoveSize;
        public Property<Int32> DownMoveSize;
        public Property<Int32> PrintMoveSize;
        public Property<double> Change;
        public Property<uint> Volume;
        public Property<double> PercentChange;
        public Property<double> Range;
        #endregion properties


        #region standard methods

        public MsgMarketSorter()
            : base()
        {
        }
        public MsgMarketSorter(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgMarketSorter(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(UPMOVES, ref UpMoves, MaxMoves);
            Get(DOWNMOVES, ref DownMoves, MaxMoves);
            Get(PRINTMOVES, ref PrintMoves, MaxMoves);
            Get(UPMOVESIZE, ref UpMoveSize);
            Get(DOWNMOVESIZE, ref DownMoveSize);
            Get(PRINTMOVESIZE, ref PrintMoveSize);
            Get(CHANGE, ref Change);
            Get(VOLUME, ref Volume);
            Get(PERCENTCHANGE, ref PercentChange);
            Get(RANGE, ref Range);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            // Each pass copies byte i of all three arrays: UpMoves from offset + i, DownMoves from
            // offset + 16 + i, PrintMoves from offset + 32 + i; at i = 15 the last byte read is
            // offset + 47, just before UpMoveSize.
            for (int i = 0; i < MaxMoves; i++)
            {
                // A MaxMoves-byte array is created only when the property holds none, so an
                // existing array is overwritten in place and must have at least 16 bytes.
                if ( UpMoves.Value == null ) 
                    UpMoves = new byte[MaxMoves];
                if ( UpMoves.Value != null )
                    UpMoves.Value[i] = buff[offset+i];

                if ( DownMoves.Value == null ) 
                    DownMoves = new byte[MaxMoves];
                if ( DownMoves.Value != null )
                    DownMoves.Value[i] = buff[offset+MaxMoves + i];

                if ( PrintMoves.Value == null ) 
                    PrintMoves = new byte[MaxMoves];
                if ( PrintMoves.Value != null )
                    PrintMoves.Value[i] = buff[offset+MaxMoves * 2 + i];
            }

            UpMoveSize = BitConverter.ToInt32(buff, 48 + offset);
            DownMoveSize = BitConverter.ToInt32(buff, 52 + offset);
            PrintMoveSize = BitConverter.ToInt32(buff, 56 + offset);

            // Change, PercentChange and Range are read as 4-byte floats and widened to double
            // without the rounding the Level messages apply to prices.
            Change = BitConverter.ToSingle(buff, 60 + offset);
            Volume = BitConverter.ToUInt32(buff, 64 + offset);
            PercentChange = BitConverter.ToSingle(buff, 68 + offset);
            Range = BitConverter.ToSingle(buff, 72 + offset);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(UPMOVES, UpMoves);
            Set(DOWNMOVES, DownMoves);
            Set(PRINTMOVES, PrintMoves);

            Set(UPMOVESIZE, UpMoveSize);
            Set(DOWNMOVESIZE, DownMoveSize);
            Set(PRINTMOVESIZE, PrintMoveSize);

            Set(CHANGE, Change);
            Set(VOLUME, Volume);
            Set(PERCENTCHANGE, PercentChange);
            Set(RANGE, Range);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            // No index is added here: the returned buffer starts with the parent's block, so this
            // class's block begins at base.OldSize.
            int offset = base.OldSize(vTable);
            // BinaryProperties are Size 1 w/ a fixed length byte[16] array
            if ( UpMoves.Size() > 0 )
                Array.Copy(UpMoves, 0, buff, offset, MaxMoves);
            // Each array is copied only when its Size() is above zero, otherwise its 16-byte slot
            // stays as base.ToByteArray returned it; Array.Copy takes exactly MaxMoves bytes and
            // throws if the source holds fewer.
            if ( DownMoves.Size() > 0 )
                Array.Copy(DownMoves, 0, buff, offset + MaxMoves, MaxMoves);
            if ( PrintMoves.Size() > 0 )
                Array.Copy(PrintMoves, 0, buff, offset + MaxMoves * 2, MaxMoves);

            OldSetInt(buff, UpMoveSize, offset + 48);
            OldSetInt(buff, DownMoveSize, offset + 52);
            OldSetInt(buff, PrintMoveSize, offset + 56);

            // The doubles are narrowed to float, so a value read back through this format can
            // differ from the one that was set.
            OldSetFloat(buff, (float)Change, 60 + offset);
            OldSetUInt(buff, Volume, 64 + offset);
            OldSetFloat(buff, (float)PercentChange, 68 + offset);
            OldSetFloat(buff, (float)Range, 72 + offset);
            return buff;
        }

        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.MARKET_SORTER; }
        }

        public override void Clear()
        {
            base.Clear();
            UpMoves.Clear();
            DownMoves.Clear();
            PrintMoves.Clear();
            UpMoveSize.Clear();
            DownMoveSize.Clear();
            PrintMoveSize.Clear();
            Change.Clear();
            Volume.Clear();
            PercentChange.Clear();
            Range.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // Adds 76 bytes: three 16-byte arrays (48) plus seven 4-byte fields (28).
            return base.OldSize(vTable) + 76;
        }
        #endregion standard methods
    }
}
