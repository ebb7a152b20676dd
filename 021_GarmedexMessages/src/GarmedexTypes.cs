// The message library's own value types, written from the callers in 021 and 002.
using System;

namespace Garmedex.Types
{
    public enum OrderSide { Undefined = 0, Buy = 1, Sell = 2, Short = 3, Cover = 4, Writer = 5, BUYSTOCKONLY = 6, Unknown = 99 }

    public enum OrderType { Market = 1, Limit = 2, Stop = 3, StopLimit = 4 }

    public enum OrderStatus { ostOpened = 1, ostModified = 2 }

    /// <summary>Feeds (routes); 0 is no feed.</summary>
    public enum FeedId { None = 0, AEX = 1, MacKeeper = 2, TELERATE = 3 }

    public enum EntityType { }

    public enum RequestType { }

    public enum CommissionType { }

    public enum SubscribeType { }

    [Flags]
    public enum SubscribeTradeDataType { }

    public enum LINK_ID { }
}

namespace Garmedex.CoreObjects { }

namespace Garmedex.Messages.Extensions { }

namespace Garmedex.Messages
{
    /// <summary>Marks a member with its slot for pooled messages.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PoolAttribute : Attribute
    {
        public PoolAttribute(int index) { }
    }
}
