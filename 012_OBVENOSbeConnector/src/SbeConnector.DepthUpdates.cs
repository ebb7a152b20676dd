using System;
using System.Collections.Generic;
using OBVENO.SbeConnector.Messages;
using OBVENO.DataFeedsCore;
using Security = OBVENO.DataFeedsCore.Security;

namespace OBVENO.SbeConnector
{
    public sealed partial class SbeConnector
    {
        /// <summary>
        /// Turns the book levels of a snapshot or incremental refresh into market depths of the
        /// security; a deleted level comes with volume 0.
        /// </summary>
        private static IEnumerable<MarketDepth> BatchUpdateDepth(MarketDataRefresh message, Security security)
        {
            var time = new DateTime((long)message.TransactTime);
            var entries = message.Entries;
            var depths = new List<MarketDepth>(entries.Count);

            while (entries.HasNext)
            {
                var entry = entries.Next();
                depths.Add(new MarketDepth
                {
                    Security = security,
                    Time = time,
                    Type = entry.EntryType == MDEntryType.OFFER ? MarketDataType.Ask : MarketDataType.Bid,
                    Price = (decimal)entry.Price,
                    Volume = entry.UpdateAction == MDUpdateAction.Delete ? 0 : entry.Volume,
                    ECN = EcnHelper.ToEcn((EcnId)entry.Ecn)
                });
            }

            return depths;
        }
    }
}
