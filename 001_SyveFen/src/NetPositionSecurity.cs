/*
 * Derives the net position of a spread made of the order legs from Account.GetData. Legs are
 * matched to positions through the feed client's security binding. CalculateNetPosition builds
 * candidate spread counts from each position's volume divided by its leg's signed quantity. It
 * keeps the candidates that every leg's position can cover, takes the one with the largest
 * magnitude, and sums each leg's proportional unrealized PnL.
 */
using OBVENO.DataFeedsCore;
using System;
using System.Collections.Generic;
using System.Linq;

sealed class NetPositionSecurity : Security
{
    public SpreadCalculator Account;
    public List<OBVENO.DataFeedsCore.Security> Securities = new List<OBVENO.DataFeedsCore.Security>();
    public NetPositionSecurity()
    {

    }
    public OBVENO.DataFeedsCore.Position CalculateNetPosition(List<OBVENO.DataFeedsCore.Position> e)
    {
        OBVENO.DataFeedsCore.Position g = null;
        // Seeded with 0, but 0 never passes the coverage check while any leg exists, because its
        // required size m is 0.
        List<int> f = new List<int>() { 0 };
        int x = 0;
        OrderCollection dx = Account.GetData();
        foreach (OBVENO.DataFeedsCore.Position i in e)
        {
            if (i.Security.Code == null) continue;
            x = 0;
            var u = AppSession.GetFeedClient().FindSecurityBinding(i.Security);
            if (u == null) continue;

            foreach (var w in dx.Entries)
            {
                if (w.Symbol != u) continue;
                // Signed leg size, positive for buys and negative for sells. For example, a leg
                // selling 2 against a position of -6 gives x = -6 / -2 = 3.
                int l = w.Quantity * ((w.Direction == OrderDirections.Buy) ? 1 : -1);
                if (i.Volume > 0 && i.Volume >= l)
                {
                    x = i.Volume / l;
                }
                if (i.Volume < 0 && i.Volume <= l)
                {
                    x = i.Volume / l;
                }
                break;
            }
            if (!f.Contains(x)) f.Add(x);
        }

        List<int> ne = new List<int>();
        foreach (int v in f)
        {
            bool fG = false;
            foreach (OrderSummary h in dx.Entries)
            {
                var m = v * h.Quantity * ((h.Direction == OrderDirections.Buy) ? 1 : -1);
                var cT = e.FirstOrDefault(p => p.Security.Code != null && AppSession.GetFeedClient().FindSecurityBinding(p.Security) == h.Symbol);
                if (cT == null)
                {
                    fG = true;
                    break;
                }

                // A candidate survives only if every leg's position reaches its required size in
                // the same direction. A leg with no matching position rejects the candidate.
                if (m > 0 && cT.Volume >= m || m < 0 && cT.Volume <= m)
                    continue;

                fG = true;
                break;
            }
            if (!fG) ne.Add(v);
        }

        int rx = 0;
        foreach (int z in ne)
        {
            // The strict comparison keeps the earlier candidate when two candidates have the same
            // magnitude.
            if (Math.Abs(z) > Math.Abs(rx))
            {
                rx = z;
            }
        }
        g = new OBVENO.DataFeedsCore.Position { Security = this };
        if (rx == 0) return g;

        decimal aP = 0;
        decimal aY = 0;

        foreach (OrderSummary cB in dx.Entries)
        {

            OBVENO.DataFeedsCore.Position cC = e.FirstOrDefault(p => p.Security.Code != null && AppSession.GetFeedClient().FindSecurityBinding(p.Security) == cB.Symbol);
            if (cC != null)
            {
                if (cC.Volume != 0)
                    aY += Math.Abs(rx) * cB.Quantity * cC.UnrealizedPnL / Math.Abs(cC.Volume);
                int f1 = cB.Quantity * Convert.ToInt32(cB.Multiplier) * (cB.Direction == OrderDirections.Buy ? 1 : -1);
                aP += f1 * cC.AveragePrice;
            }
        }

        g.Volume = rx;
        g.UnrealizedPnL = aY;
        g.AveragePrice = aP;
        return g;
    }
}
