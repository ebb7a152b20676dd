using System;
using OBVENO.QuikConnector.Schemas;

/// <summary>
/// Bridge between a schema and its message subscribers. Handlers are added and removed by delegate.
/// </summary>
internal interface IMessageBridge
{
    Scheme Scheme { get; }

    event Action<Message> SubscribeMessages;

    /// <summary>
    /// Hands the data received for the scheme (with its special event, if any) to the bridge.
    /// </summary>
    void Process(string role, object data);
}
