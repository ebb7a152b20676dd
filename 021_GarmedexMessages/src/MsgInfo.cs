/*
 * Carries descriptive data for one symbol: name, exchange, categories, trading status, halt
 * condition, daily open/close/high/low, previous close, tier size and HTB status. The indexed
 * Get/Set format moves every field. The 216-byte fixed-offset block after the base block holds
 * only the name, the five enum codes, the tier size and four float prices. In that block, enums
 * are stored as int codes and prices as 4-byte floats. Prices are rounded to four decimals when
 * read back.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    /// Class for informative (non-critical) fields included in the MARKET_INDICATION msg
    /// </summary>
    public class MsgInfo : MsgFeedSymbolBase
    {
        protected static readonly int NAME;
        protected static readonly int EXCHANGE;
        protected static readonly int CATEGORY;
        protected static readonly int SECURITYSTATUS;
        protected static readonly int HALTCONDITION;
        protected static readonly int SECONDCATEGORY;
        protected static readonly int TIME;
        protected static readonly int OPEN;
        protected static readonly int CLOSE;
        protected static readonly int HIGH;
        protected static readonly int LOW;
        protected static readonly int PREVDAYCLOSE;
        protected static readonly int TIERSIZE;
        protected static readonly int HTBSTATUS;

        public StringProperty Name;
        public Property<SECURITY_EXCHANGE> Exchange;
        public Property<SECURITY_CATEGORY> Category;
        public Property<BW_SECURITY_STATUS> SecurityStatus;
        public Property<HALT_CONDITION> HaltCondition;
        public Property<SECURITY_CATEGORY> SecondCategory;
        public Property<DateTime> Time;
        public Property<double> Open;
        public Property<double> Close;
        public Property<double> High;
        public Property<double> Low;
        public Property<double> PrevDayClose;
        public Property<int> TierSize;
        public StringProperty HTBStatus;

        static MsgInfo() { SetFieldIndex(typeof(MsgInfo)); }
        public MsgInfo() : base() { }
        public MsgInfo(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgInfo(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer,index);

            Get(NAME, ref Name);
            Get(EXCHANGE, ref Exchange);
            Get(CATEGORY, ref Category);
            Get(SECURITYSTATUS, ref SecurityStatus);
            Get(HALTCONDITION, ref HaltCondition);
            Get(SECONDCATEGORY, ref SecondCategory);
            Get(TIME, ref Time);
            Get(OPEN, ref Open);
            Get(CLOSE, ref Close);
            Get(HIGH, ref High);
            Get(LOW, ref Low);
            Get(PREVDAYCLOSE, ref PrevDayClose);
            Get(TIERSIZE, ref TierSize);
            Get(HTBSTATUS, ref HTBStatus);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            int offset = index + base.OldSize(vTable);

            // The block holds Name as 128-byte text, five enum codes at +128 to +144, TierSize at
            // +192 and four float prices at +196 to +208. Bytes +148 to +191 are not read. Time,
            // PrevDayClose and HTBStatus are only filled by the indexed Deserialize.
            Name = OldGetString(buff, offset, 128);
            // Each enum is cast from its raw int without validation, so a code the enum lacks is
            // kept as a bare number.
            Exchange = (SECURITY_EXCHANGE)BitConverter.ToInt32(buff, offset + 128);
            Category = (SECURITY_CATEGORY)BitConverter.ToInt32(buff, offset + 132);
            SecurityStatus = (BW_SECURITY_STATUS)BitConverter.ToInt32(buff, offset + 136);
            HaltCondition = (HALT_CONDITION)BitConverter.ToInt32(buff, offset + 140);
            SecondCategory = (SECURITY_CATEGORY)BitConverter.ToInt32(buff, offset + 144);
            TierSize = BitConverter.ToInt32(buff, offset + 192);
            // Rounding to 4 decimals strips float widening noise: a stored 10.1 widens to
            // 10.100000381469727 and rounds back to 10.1.
            Open = Math.Round(BitConverter.ToSingle(buff, offset + 196), 4);
            Close = Math.Round(BitConverter.ToSingle(buff, offset + 200), 4);
            High = Math.Round(BitConverter.ToSingle(buff, offset + 204), 4);
            Low = Math.Round(BitConverter.ToSingle(buff, offset + 208), 4);
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            Set(NAME, Name);
            Set(EXCHANGE, Exchange);
            Set(CATEGORY, Category);
            Set(SECURITYSTATUS, SecurityStatus);
            Set(HALTCONDITION, HaltCondition);
            Set(SECONDCATEGORY, SecondCategory);
            Set(TIME, Time);
            Set(OPEN, Open);
            Set(CLOSE, Close);
            Set(HIGH, High);
            Set(LOW, Low);
            Set(PREVDAYCLOSE, PrevDayClose);
            Set(TIERSIZE, TierSize);
            Set(HTBSTATUS, HTBStatus);

            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] o = base.ToByteArray(vTable);

            // As in the other messages, the block starts at base.OldSize with no index added.
            int offset = base.OldSize(vTable);

            OldSetString(o, Name, offset, 128);
            // Enum properties are written as their int codes to fit the 4-byte slots.
            OldSetInt(o, (Property<int>)(int)Exchange.Value, offset + 128);
            OldSetInt(o, (Property<int>)(int)Category.Value, offset + 132);
            OldSetInt(o, (Property<int>)(int)SecurityStatus.Value, offset + 136);
            OldSetInt(o, (Property<int>)(int)HaltCondition.Value, offset + 140);
            OldSetInt(o, (Property<int>)(int)SecondCategory.Value, offset + 144);
            OldSetInt(o, TierSize, offset + 192);
            // Prices are narrowed to float here; the rounding in Deserialize is what restores
            // values like 10.1.
            OldSetFloat(o, (Property<float>)(float)(double)Open, offset + 196);
            OldSetFloat(o, (Property<float>)(float)(double)Close, offset + 200);
            OldSetFloat(o, (Property<float>)(float)(double)High, offset + 204);
            OldSetFloat(o, (Property<float>)(float)(double)Low, offset + 208);
            // The last slot at +212 is always written as zero, which completes the 216-byte block.
            OldSetInt(o, (Property<int>)0, offset + 212);

            return o;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.INFO; } }

        public override void Clear()
        {
            base.Clear();

            Name.Clear();
            Exchange.Clear();
            Category.Clear();
            SecurityStatus.Clear();
            HaltCondition.Clear();
            SecondCategory.Clear();
            Time.Clear();
            Open.Clear();
            Close.Clear();
            High.Clear();
            Low.Clear();
            PrevDayClose.Clear();
            TierSize.Clear();
            HTBStatus.Clear();
        }

        public override string ToString()
        {
            // Shows only the Info tag, the symbol and the HTB status, pipe-separated.
            return "Info|" + (string) Symbol + "|" + (string) HTBStatus;
        }

        protected override int OldSize(bool vTable)
        {
            // 216 bytes = 128-byte name + five ints (20) + 44 bytes this class leaves alone +
            // TierSize (4) + four floats (16) + the zero slot (4).
            return base.OldSize(vTable) + 216;
        }
    }
}
