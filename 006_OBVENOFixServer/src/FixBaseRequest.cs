/*
 * Abstract base for incoming FIX requests, carrying the requesting client and the request id.
 */
using OBVENO.DataFeedsCore;

namespace OBVENO.FixServer
{
    public abstract class FixBaseRequest : IEntity
    {
        public abstract EntityType EntityType { get; }
        public ClientId Client { get; set; }
        public string RequestId { get; set; }
    }
}
