using System;
using OBVENO.QuikConnector.Schemas;

/// <summary>
/// Bridge between a schema and its message subscribers. Handlers are added and removed by delegate.
/// </summary>
internal interface IMessageBridge
{
    Scheme Scheme();

    void SubscribeMessages(Action<Message> handler);

    void UnsubscribeMessages(Action<Message> handler);

    /// <summary>
    /// Sends a named value through the bridge.
    /// </summary>
    void SendMessage(string name, object value);
}
