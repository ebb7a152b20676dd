/*
 * Base for handlers that decode raw table packets. Process wraps the byte payload in a ByteReader
 * and reads an eight-byte header: record type, an ignored short, then column and row counts.
 * Non-table packets are rejected, and the reader, now positioned after the header, is handed to
 * the subclass through HandleMessage. Subclasses map column indexes to schema fields with GetField
 * and publish decoded results with RaiseMessageReceived, reaching subscribers added through the
 * same lock-free event pattern as MessageHandler.
 */
using System;
using System.Threading;

using OBVENO.Common;
using OBVENO.QuikConnector.Schemas;

internal abstract class SchemeHandlerBase : IMessageBridge
{
    private Action<Message> _processMessage;
    
    protected SchemeHandlerBase(Scheme scheme)
    {
        if(scheme == null)
            throw new ArgumentNullException("scheme");

        Scheme = scheme;
    }

    public Scheme Scheme { get; private set; }

    public event Action<Message> SubscribeMessages
    {
        add
        {
            Action<Message> initial, previous;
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

    /// <summary>
    /// Called with the reader already past the header, so the implementation reads the cells for
    /// nfields columns and row_count rows.
    /// </summary>
    protected abstract void HandleMessage(string role, ByteReader reader, short nfields, short row_count);

    protected void RaiseMessageReceived(Message message)
    {
        _processMessage.SafeInvoke(message);
    }

    protected Field GetField(int index)
    {
        // Guards against packets with more columns than the scheme describes, e.g. index 5 on a
        // 5-field scheme throws.
        if (Scheme.Count <= index)
            throw new InvalidOperationException(string.Format("message format for message {0} contains less fields then required", Scheme.TableName));

        return Scheme[index];
    }

    public void Process(string role, object data)
    {
        if (data == null)
            throw new ArgumentNullException("data");

        ByteReader reader = new ByteReader((byte[])data);

        RecordType type = reader.ReadType();
        // The second header short is read only to move the cursor; its value is discarded.
        reader.ReadInt16();
        if (type != RecordType.Table)
            throw new InvalidOperationException("invalid data format for quik message");

        // These two reads must follow the type check order exactly, since the header layout is
        // fixed.
        short columns = reader.ReadInt16();
        short rows = reader.ReadInt16();

        HandleMessage(role, reader, columns, rows);
    }
}
