/*
 * Keeps a multicast ObjectIndexHandler that callers subscribe to and unsubscribe from without
 * locks, and invokes it with a sender and an integer index whenever RaiseChanged is called.
 */
using System;
using System.Threading;

public sealed class ChangeNotifier
{
    private ObjectIndexHandler handler;
    public static int InstanceCount;
    public int InstanceId;

    /// <summary>
    /// InstanceId takes the counter after it is incremented, so the first instance gets 1.
    /// </summary>
    public ChangeNotifier()
    {
        InstanceCount++;
        this.InstanceId = InstanceCount;
    }

    /// <summary>
    /// Combines into a snapshot and publishes it with CompareExchange, retrying whenever another
    /// thread replaced the delegate in between.
    /// </summary>
    public void AddHandler(ObjectIndexHandler value)
    {
        ObjectIndexHandler original;
        ObjectIndexHandler current = this.handler;
        do
        {
            original = current;
            ObjectIndexHandler combined = (ObjectIndexHandler) Delegate.Combine(original, value);
            current = Interlocked.CompareExchange<ObjectIndexHandler>(ref this.handler, combined, original);
        }
        while ((object) current != (object) original);
    }

    public void RemoveHandler(ObjectIndexHandler value)
    {
        ObjectIndexHandler original;
        ObjectIndexHandler current = this.handler;
        do
        {
            original = current;
            ObjectIndexHandler remaining = (ObjectIndexHandler) Delegate.Remove(original, value);
            current = Interlocked.CompareExchange<ObjectIndexHandler>(ref this.handler, remaining, original);
        }
        while ((object) current != (object) original);
    }

    public void RaiseChanged(object sender, int index)
    {
        // Reading into a local means a concurrent removal cannot turn the field null between the
        // check and the call.
        ObjectIndexHandler callback = this.handler;
        if ((object) callback != null)
        {
            callback(sender, index);
        }
    }
}
