/*
 * Passes already decoded Message objects to subscribers: Process casts its payload to Message and
 * invokes the handlers. The handler list is changed lock-free, so subscribers can be added or
 * removed from any thread while messages flow.
 */
using System;
using System.Threading;

using OBVENO.Common;
using OBVENO.QuikConnector.Schemas;

internal sealed class MessageHandler : IMessageBridge
{
    private Action<Message> _processMessage;

    public MessageHandler(Scheme scheme)
    {
        if (scheme == null)
            throw new ArgumentNullException("scheme");

        Scheme = scheme;
    }

    public Scheme Scheme { get; private set; }

    public event Action<Message> SubscribeMessages
    {
        add
        {
            Action<Message> initial, previous;
            // Combine builds a new delegate; CompareExchange installs it only if no other thread
            // changed the field meanwhile, otherwise the loop retries with the fresh value.
            do
            {
                initial = _processMessage;

                var updated = (Action<Message>) Delegate.Combine(initial, value);

                previous = Interlocked.CompareExchange(ref _processMessage, updated, initial);
            } while (!ReferenceEquals(initial, previous));
        }

        remove
        {
            Action<Message> initial, previous;
            do
            {
                initial = _processMessage;

                var updated = (Action<Message>) Delegate.Remove(initial, value);

                previous = Interlocked.CompareExchange(ref _processMessage, updated, initial);
            } while (!ReferenceEquals(initial, previous));
        }
    }

    public void Process(string role, object data)
    {
        // The role argument is not used here; a payload that is not a Message throws
        // InvalidCastException.
        _processMessage.SafeInvoke((Message)data);
    }
}
