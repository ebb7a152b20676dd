using SyveFen;

namespace ChartWindows
{
    // Which feed a tick or book from the data server may reach charts by: the server's own, the client connectors', or both.
    public sealed partial class TradingCore
    {
        public bool IsServerFeedEnabled() => AppSession.GetDataFeedType() != DataFeedType.ClientDataFeed;
        public bool IsClientFeedEnabled() => AppSession.GetDataFeedType() != DataFeedType.OurFeedFromServer;
    }
}
