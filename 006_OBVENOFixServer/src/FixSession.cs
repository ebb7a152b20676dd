/*
 * Runs one accepted FIX client connection over a raw socket. Start begins an asynchronous receive
 * loop that feeds a 512-byte buffer into an acceptor-mode FixParser and raises NewMessage for each
 * parsed message. Send stamps the header and queues the message under _sync. The _sending flag
 * keeps at most one BeginSend in flight, and each completion sends the next batch of up to 15
 * until the queue is empty. Sending a logout message, reading zero bytes or hitting a receive
 * error leads to CloseConnection. It runs once, clears the queue, shuts the socket down and raises
 * ConnectionClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.FixConnector;

using QuickFix;
using QuickFix.Fields;


namespace OBVENO.FixServer
{
    public class FixSession : BaseLoggerSource
    {
        #region Properties

        public Socket Socket { get; private set; }

        public FixParser Parser { get; private set; }

        public byte[] Buffer { get; private set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// Send uses Id to overwrite the comp IDs in each outgoing header. While Id is null,
        /// outgoing messages must carry SenderCompID and TargetCompID themselves.
        /// </summary>
        public ClientId Id { get; set; }

        #endregion

        #region Events

        public event Action<Exception> Error;

        public event Action ConnectionClosed;

        public event Action<FixSession, Message> NewMessage;

        #endregion

        #region Fields

        private readonly List<Message> _outQueue = new List<Message>();

        private readonly object _sync = new object();
        private bool _sending;

        #endregion

        #region Constructor

        public FixSession(Socket socket)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");

            Socket = socket;
            // SendTimeout is 1000 ms. Lingering for 10 seconds lets Close wait for queued outgoing
            // bytes before the socket is released.
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
            Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 10));

            Buffer = new byte[512];
            Parser = new FixParser(FixConnecionType.Acceptor);
        }

        #endregion

        #region Public methods

        public void Start()
        {
            LoggerHelper.LogDebug(this, "Starting...");

            lock (_sync)
            {
                IsClosed = false;
                _outQueue.Clear();
            }

            // Only one receive is outstanding at a time, because the next BeginReceive is issued
            // only after the current buffer has been parsed and dispatched. This lets the single
            // shared Buffer be reused safely.
            Socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, ReceiveCallback, this);

            LoggerHelper.LogDebug(this, "Started.");
        }

        public void Stop()
        {
            LoggerHelper.LogDebug(this, "Stopping...");
            if (Socket != null)
            {
                try
                {
                    Socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException ex)
                {
                    LoggerHelper.LogWarn(this, "Shutdown for {0} failed: {1}", Id, ex.Message);
                }

                Socket.Close();
            }

            LoggerHelper.LogDebug(this, "Stopped.");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// NewMessage handlers run on this callback's thread before the next receive is posted, so
        /// a slow handler delays reading. A read of zero bytes means the peer closed the connection
        /// gracefully.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            try
            {
                var read = Socket.EndReceive(result);

                if (read != 0)
                {
                    foreach (var msg in Parser.Process(Buffer, read))
                    {
                        LoggerHelper.LogDebug(this, "In {0} msg {1}.", Id, msg);
                        NewMessage.SafeInvoke(this, msg);
                    }

                    Socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, ReceiveCallback, this);
                }
                else
                {
                    CloseConnection();
                }
            }
            catch (ObjectDisposedException)
            {
                LoggerHelper.LogWarn(this, "Socket for {0} disposed.", Id);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, string.Format("Receive from {0} error.", Id), ex);
                Error.SafeInvoke(ex);

                CloseConnection();
            }
        }

        public void Send(Message message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            if (Socket == null)
                throw new InvalidOperationException("Connection not established.");
            // Before logon has set Id, a message without both comp IDs is refused.
            if (Id == null)
            {
                if (!message.Header.IsSetField(Tags.SenderCompID) ||
                    !message.Header.IsSetField(Tags.TargetCompID))
                    throw new InvalidOperationException("Session is not logged.");
            }
            else
            {
                message.Header.SetField(new SenderCompID(Id.SenderId));
                message.Header.SetField(new TargetCompID(Id.TargetId));
            }

            // SendingTime is set when the message is queued, not when its batch is actually
            // written.
            message.Header.SetField(new SendingTime(DateTime.UtcNow));

            lock (_sync)
            {
                if (IsClosed)
                {
                    LoggerHelper.LogWarn(this, "Session {0:X} already closed.", GetHashCode());
                    return;
                }

				_outQueue.Add(message);

                // If a send is already in flight, the message only waits in the queue for that
                // send's completion to pick it up. The warning above 100 pending messages does not
                // limit the queue.
                if (_sending)
                {
                    if (_outQueue.Count > 100)
                    {
                        LoggerHelper.LogWarn(this, "Queue size {0}.", _outQueue.Count);
                    }
                    return;
                }

                // The caller that finds no send in flight claims the _sending flag and drains the
                // queue itself.
                _sending = true;
            }

            InternalSend();
        }

        private void InternalSend()
		{
			var logout = false;

            var sb = new System.Text.StringBuilder();

            Message[] messaages;

            lock (_sync)
            {
	            // At most 15 messages go out per BeginSend. For example, 40 queued messages go out
	            // as 15, 15 and 10 across three completions.
	            if (_outQueue.Count < 15)
	            {
		            messaages = _outQueue.ToArray();
		            _outQueue.Clear();
	            }
	            else
	            {
		            messaages = _outQueue.Take(15).ToArray();
		            _outQueue.RemoveRange(0, 15);
	            }
            }

            foreach (var message in messaages)
            {
	            var str = message.ToString();
	            sb.Append(str);

	            LoggerHelper.LogDebug(this, "Out {0} msg {1}.", Id, str);

	            // Appending stops at a logout message. Any later messages in the same batch are
	            // already removed from the queue and are not written.
	            if (message.Header.GetField(Tags.MsgType) == MsgType.LOGOUT)
	            {
		            logout = true;
		            break;
	            }
            }

            var data = Encoding.UTF8.GetBytes(sb.ToString());

            try
            {
                Socket.BeginSend(data, 0, data.Length, SocketFlags.None, res =>
                    {
                        try
                        {
                            Socket.EndSend(res);

                            // After a logout the session waits one second and then closes.
                            // CloseConnection sets IsClosed, so the check below returns before
                            // anything else is sent.
                            if (logout)
                            {
                                Thread.Sleep(1000);
                                CloseConnection();
                            }

                            var sendMore = false;

                            lock (_sync)
                            {
                                if (IsClosed)
                                    return;

                                // The flag is cleared only when the queue is empty. This happens
                                // under the same lock Send uses, so a message queued concurrently
                                // is either picked up here or starts a new send.
                                if (_outQueue.Count > 0)
                                    sendMore = true;
                                else
                                    _sending = false;
                            }

                            if (sendMore)
                                InternalSend();
                        }
                        catch (ObjectDisposedException)
                        {
                            LoggerHelper.LogWarn(this, "Socket for sender {0} was disposed.", Id);
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.LogError(this, "Send error.", ex);

                            Error.SafeInvoke(ex);
                        }
                    }, null);
            }
            catch (ObjectDisposedException)
            {
                LoggerHelper.LogWarn(this, "Socket for sender {0} was disposed.", Id);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, "Send error.", ex);

                Error.SafeInvoke(ex);
            }
        }

        /// <summary>
        /// IsClosed makes this method run once even when the receive and send paths both reach it.
        /// Stop and the event run outside the lock so handlers cannot deadlock against _sync.
        /// </summary>
        private void CloseConnection()
        {
            lock (_sync)
            {
                if (IsClosed)
                    return;

                IsClosed = true;
                _outQueue.Clear();
            }

            Stop();

            ConnectionClosed.SafeInvoke();
        }

        public override string ToString()
        {
            return "Fix";
        }

        #endregion
    }
}
