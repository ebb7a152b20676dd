/*
 * Carries an account's buying power, equity, profit figures, share counts and risk measures on top
 * of the user fields from MsgUserBase. It supports two wire forms. Serialize and the two-argument
 * Deserialize move every field through Set and Get, keyed by the protected static index fields.
 * ToByteArray and the three-argument Deserialize use a fixed layout that starts where the parent's
 * fixed block ends. Each override calls the base version first, so parent fields are handled
 * before this class's fields, and the fixed layout holds only the first six values while the rest
 * travel only in the indexed form.
 */
namespace Garmedex.Messages
{
    using System;

    public class MsgAccount : MsgUserBase
    {
        /// <summary>
        /// Index keys for Get and Set, one per property below. The static constructor passes the
        /// type to SetFieldIndex before any instance is created or any static member is used.
        /// </summary>
        protected static readonly int BUYINGPOWER;
        protected static readonly int OPENEQUITY;
        protected static readonly int CLOSEDPROFIT;
        protected static readonly int OPENPROFIT;
        protected static readonly int TOTALSHARES;
        protected static readonly int OPENSHARES;
        protected static readonly int OCCREQ;
        protected static readonly int BETA;
        protected static readonly int NETDELTA;
        protected static readonly int VOLATILITY;
        protected static readonly int GIVEUPMPID;
        protected static readonly int OVERNIGHTOPENPROFIT;
        protected static readonly int OVERNIGHTCLOSEDPROFIT;

        public Property<double> BuyingPower;
        public Property<double> OpenEquity;
        public Property<double> ClosedProfit;
        public Property<double> OpenProfit;
        public Property<int> TotalShares;
        public Property<int> OpenShares;
        public Property<int> OCCRequirement;
        public Property<double> Beta;
        public Property<double> NetDelta;
        public Property<double> Volatility;
        public StringProperty GiveUpMPID;
        public Property<double> OvernightOpenProfit;
        public Property<double> OvernightClosedProfit;

        static MsgAccount() { SetFieldIndex(typeof(MsgAccount)); }
        public MsgAccount() : base() { }
        public MsgAccount(byte[] buffer, int offset) : base(buffer, offset) { }
        public MsgAccount(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(BUYINGPOWER, ref BuyingPower);
            Get(OPENEQUITY, ref OpenEquity);
            Get(CLOSEDPROFIT, ref ClosedProfit);
            Get(OPENPROFIT, ref OpenProfit);
            Get(TOTALSHARES, ref TotalShares);
            Get(OPENSHARES, ref OpenShares);
            Get(OCCREQ, ref OCCRequirement);
            Get(BETA, ref Beta);
            Get(NETDELTA, ref NetDelta);
            Get(VOLATILITY, ref Volatility);
            Get(GIVEUPMPID, ref GiveUpMPID);
            Get(OVERNIGHTOPENPROFIT, ref OvernightOpenProfit);
            Get(OVERNIGHTCLOSEDPROFIT, ref OvernightClosedProfit);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            // base.OldSize gives the end of the parent's fixed block; calling the overridden
            // OldSize would add this class's 40 bytes and skip past its own fields.
            int offset = index + base.OldSize(vTable);
            // Offsets from the parent's end are four doubles at +0, +8, +16 and +24, then
            // TotalShares at +32 and OpenShares at +36, ending at +40.
            BuyingPower = BitConverter.ToDouble(buff, offset);
            OpenEquity = BitConverter.ToDouble(buff, offset += 8);
            ClosedProfit = BitConverter.ToDouble(buff, offset += 8);
            OpenProfit = BitConverter.ToDouble(buff, offset += 8);
            TotalShares = BitConverter.ToInt32(buff, offset += 8);
            OpenShares = BitConverter.ToInt32(buff, offset += 4);
        }

        public override byte[] Serialize()
        {
            // Parent fields are written first. The value base.Serialize returns is dropped because
            // Data accumulates the whole message and is returned after this class's Set calls.
            base.Serialize();
            Set(BUYINGPOWER, BuyingPower);
            Set(OPENEQUITY, OpenEquity);
            Set(CLOSEDPROFIT, ClosedProfit);
            Set(OPENPROFIT, OpenProfit);
            Set(TOTALSHARES, TotalShares);
            Set(OPENSHARES, OpenShares);
            Set(OCCREQ, OCCRequirement);
            Set(BETA, Beta);
            Set(NETDELTA, NetDelta);
            Set(VOLATILITY, Volatility);
            Set(GIVEUPMPID, GiveUpMPID);
            Set(OVERNIGHTOPENPROFIT, OvernightOpenProfit);
            Set(OVERNIGHTCLOSEDPROFIT, OvernightClosedProfit);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] data = base.ToByteArray(vTable);

            // No index is added here because data is the array the base built, so the parent's
            // block starts at zero.
            int offset = base.OldSize(vTable);
            OldSetDouble(data, BuyingPower, offset);
            OldSetDouble(data, OpenEquity, offset += 8);
            OldSetDouble(data, ClosedProfit, offset += 8);
            OldSetDouble(data, OpenProfit, offset += 8);
            OldSetInt(data, TotalShares, offset += 8);
            OldSetInt(data, OpenShares, offset += 4);

            return data;
        }

        public override CS_MESSAGE Type { get { return CS_MESSAGE.ACCOUNT; } }

        public override string ToString()
        {
            return "ACCOUNT|UserID=" + UserID +
                "|BP=" + BuyingPower +
                "|OpenEQ=" + OpenEquity +
                "|ClP&L=" + ClosedProfit +
                "|OpP&L=" + OpenProfit +
                "|TotShares=" + TotalShares +
                "|OpenShares=" + OpenShares +
                "|OccReq=" + OCCRequirement +
                "|Beta=" + Beta +
                "|NetDelta=" + NetDelta +
                "|Volatility=" + Volatility +
                "|GiveUpMPID=" + GiveUpMPID +
                "|OvernightOpP&L=" + OvernightOpenProfit +
                "|OvernightClP&L=" + OvernightClosedProfit;
        }

        public override void Clear()
        {
            base.Clear();

            BuyingPower.Clear();
            OpenEquity.Clear();
            ClosedProfit.Clear();
            OpenProfit.Clear();
            TotalShares.Clear();
            OpenShares.Clear();
            OCCRequirement.Clear();
            Beta.Clear();
            NetDelta.Clear();
            Volatility.Clear();
            GiveUpMPID.Clear();
            OvernightOpenProfit.Clear();
            OvernightClosedProfit.Clear();
        }

        /// <summary>
        /// 40 bytes are four 8-byte doubles plus two 4-byte ints, matching the offsets used by the
        /// fixed-layout read and write.
        /// </summary>
        protected override int OldSize(bool vTable) { return base.OldSize(vTable) + 40; }
    }
}
