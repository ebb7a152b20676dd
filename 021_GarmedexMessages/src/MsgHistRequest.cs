/*
 * Carries the parameters of a historical data request: request id, bar type, date range, interval
 * and a caller cookie. It moves them between objects and two wire formats. The indexed format goes
 * through Get/Set with the static field indexes and the message's Data buffer. The fixed-offset
 * format places six 4-byte values right after the base class's block, whose size comes from
 * base.OldSize. OldSize adds these 24 bytes so derived classes can locate data after them, and
 * both outbound paths refuse DBARTYPE.TICK.
 */
using System;
using Garmedex.Types;

namespace Garmedex.Messages
{
    /// <summary>
    ///  Request message for historical data.  This class is not meant to be
    ///  instantiated directly as there are specific request classes for the
    ///  various types of bars.
    /// </summary>
    public class MsgHistRequest : MsgUserBase
    {
        protected static readonly int REQID;                 // uint
        protected static readonly int REQTYPE;               // int - DBARTYPE
        protected static readonly int STARTDATE;             // int - seconds from BW epoch
        protected static readonly int ENDDATE;               // int - seconds form BW epoch
        protected static readonly int INTERVAL;              // uint 
        protected static readonly int COOKIE;                // int arbitrary user id - often request type id
        
        public Property<uint> ReqID;
        public Property<DBARTYPE> ReqType;
        public Property<DateTime> StartDate;
        public Property<DateTime> EndDate;
        public Property<uint> Interval;
        public Property<int> Cookie;

        public MsgHistRequest() : base() { }
        public MsgHistRequest(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgHistRequest(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) {}

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer,index);

            Get(REQID, ref ReqID);
            Get(REQTYPE, ref ReqType);
            Get(STARTDATE, ref StartDate);
            Get(ENDDATE, ref EndDate);
            Get(INTERVAL, ref Interval);
            Get(COOKIE, ref Cookie);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);

            // The 24-byte block starts here: ReqID +0, ReqType +4, StartDate +8, EndDate +12,
            // Interval +16, Cookie +20. For example, if base.OldSize returns 40 and index is 10,
            // ReqType is read from byte 54.
            int offset = index + base.OldSize(vTable);

            ReqID = BitConverter.ToUInt32(buff, offset);

            // The raw int is cast to DBARTYPE without a range check, so a code the enum lacks is
            // kept as a bare number.
            ReqType = (DBARTYPE) BitConverter.ToInt32(buff, offset + 4);
            // Helpers.ToDateTime turns each 32-bit count into a DateTime; the same conversion is
            // used for both dates.
            StartDate = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 8));
            EndDate = Helpers.ToDateTime(BitConverter.ToInt32(buff, offset + 12));

            Interval = BitConverter.ToUInt32(buff, offset + 16);
            Cookie = BitConverter.ToInt32(buff, offset + 20);
        }

        public override byte[] Serialize()
        {
            base.Serialize();

            // The check runs after base.Serialize, so the base fields are already in Data when a
            // TICK request throws.
            if ((DBARTYPE) ReqType == DBARTYPE.TICK)
            {
                throw (new Exception("TICK type not supported for CBWMsgHistRequest"));
            }

            Set(REQID, ReqID);
            Set(REQTYPE, ReqType);
            Set(STARTDATE, StartDate);
            Set(ENDDATE, EndDate);
            Set(INTERVAL, Interval);
            Set(COOKIE, Cookie);

            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] o = base.ToByteArray(vTable);

            // No index is added here, unlike the vTable Deserialize, so the block always starts at
            // base.OldSize in the array the base returned.
            int offset = base.OldSize(vTable);

            if ((DBARTYPE) ReqType == DBARTYPE.TICK)
            {
                throw (new Exception("TICK type not supported for CBWMsgHistRequest"));
            }

            OldSetUInt(o, ReqID, offset);
            // The enum is converted to its int code to fill the 4-byte slot at +4.
            OldSetInt(o, (Property<int>)(int)ReqType.Value, offset + 4);
            OldSetDateTime(o, StartDate, offset + 8);
            OldSetDateTime(o, EndDate, offset + 12);
            OldSetUInt(o, Interval, offset + 16);
            OldSetInt(o, Cookie, offset + 20);

            return o;
        }

        public override string ToString()
        {
            // Produces the pattern Type: Symbol|ReqType|start date|end date, with both dates in
            // short date form.
            return Type + ": " + (string) Symbol + "|" + ReqType.Value + "|" + StartDate.Value.ToShortDateString() + "|" + EndDate.Value.ToShortDateString();
        }

        public override void Clear()
        {
            base.Clear();

            ReqID.Clear();  
            ReqType.Clear();
            StartDate.Clear();
            EndDate.Clear();
            Interval.Clear();
            Cookie.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            // 24 bytes = six 4-byte fields (ReqID, ReqType, two dates, Interval, Cookie).
            return base.OldSize(vTable) + 24;
        }
    }
}
