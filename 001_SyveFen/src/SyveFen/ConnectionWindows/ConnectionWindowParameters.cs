/*
 * Wraps the list of configured connections so it can be written and read with
 * DataContractSerializer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyveFen.ConnectionWindows
{
    /// <summary>
    /// The list is typed by interface, so the serializer can only write or rebuild an element whose
    /// concrete class is listed here; a new connection class needs its own KnownType entry or
    /// serializing the list fails.
    /// </summary>
    [DataContractAttribute]
    [KnownTypeAttribute(typeof(IBConnectionParams))]
    [KnownTypeAttribute(typeof(DemoParams))]
    [KnownTypeAttribute(typeof(TTConnectionParams))]
    [KnownTypeAttribute(typeof(FixConnectionParams))]
    [KnownTypeAttribute(typeof(IQFeedConnectionParams))]
    [KnownTypeAttribute(typeof(T4ConnectionParams))]
    [KnownTypeAttribute(typeof(TransaqConnectionParams))]
    [KnownTypeAttribute(typeof(CQGConnectionParams))]
    [KnownTypeAttribute(typeof(OECConnectionParams))]
    [KnownTypeAttribute(typeof(SmartComConnectionParams))]
    [KnownTypeAttribute(typeof(NinjaConnectionParams))]
    [KnownTypeAttribute(typeof(BlackwoodConnectionParams))]
    [KnownTypeAttribute(typeof(QuikConnectionParams))]
    [KnownTypeAttribute(typeof(QuikLuaConnectionParams))]
    [KnownTypeAttribute(typeof(SBEConnectionParams))]
    [KnownTypeAttribute(typeof(PlazaConnectionParams))]
    [KnownTypeAttribute(typeof(RithmicConnectionParams))]
    [KnownTypeAttribute(typeof(RithmicPlusConnectionParams))]
    [KnownTypeAttribute(typeof(IConnectionParams))]
    internal class ConnectionWindowParameters
    {
        /// <summary>
        /// Public field, serialized as the only data member.
        /// </summary>
        [DataMemberAttribute]
        public List<IConnectionParams> connections = new List<IConnectionParams>();
    }
}
