/*
 * Base for feed messages with a symbol and feed id, reading and writing both fields in the current
 * and the old fixed layout. Subclasses call the base methods first and then handle their own
 * fields.
 */
using System;

namespace Garmedex.Messages
{
    public abstract class MsgFeedSymbolBase : Message
    {
        /// <summary>
        /// These are numbered only when a concrete subclass runs SetFieldIndex. Because the walk
        /// numbers base fields first, they take 0 and 1 and the subclass constants follow.
        /// </summary>
        protected static readonly int SYMBOL;
        protected static readonly int FEEDID;
        
        public StringProperty Symbol;
        public Property<int> FeedID;
        
        protected MsgFeedSymbolBase()
        {
        }

        protected MsgFeedSymbolBase(byte[] buffer, int index) : base(buffer, index)
        {
        }

        protected MsgFeedSymbolBase(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);

            Get(SYMBOL, ref Symbol);
            Get(FEEDID, ref FeedID);
        }

        /// <summary>
        /// Old layout: a 16-byte zero-terminated symbol, then a 4-byte feed id, placed after the 8-
        /// or 12-byte header counted from the original index.
        /// </summary>
        public override void Deserialize(byte[] buffer, int index, bool vTable)
        {
            base.Deserialize(buffer, index, vTable);
            int offset = index + base.OldSize(vTable);
            Symbol = OldGetString(buffer, offset, 16);
            FeedID = BitConverter.ToInt32(buffer, offset + 16);

        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(SYMBOL, Symbol);
            Set(FEEDID, FeedID);
            return Data;
        }

        public override void Populate(System.Data.DataRow row)
        {
            base.Populate(row);

            if (Symbol.Size() != 0)
                row["Symbol"] = Symbol.Value;
        }

        /// <summary>
        /// base.ToByteArray sizes the array through the virtual OldSize, so it already has room for
        /// these 20 bytes and for anything a subclass adds.
        /// </summary>
        public override byte[] ToByteArray(bool vTable)
        {
            byte[] returnValue = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            OldSetString(returnValue, Symbol, offset, 16);
            OldSetInt(returnValue, FeedID.Value, offset + 16);
            return returnValue;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.NONE; } }

        public override void Clear()
        {
            base.Clear();
            Symbol.Clear();
            FeedID.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            return base.OldSize(vTable) + 20;
        }


    }
}
