/*
 * Turns received socket bytes into QuickFix messages with a FixParser and passes each one to a
 * single callback. It also packs queued outgoing messages into send buffers. The callback given at
 * construction gets both the parsed incoming messages and the Logout built by SendLogout. SenderId
 * and TargetId are read each time a message is packed, so they must be set before anything is
 * sent.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.SessionServer;
using OBVENO.FixConnector;
using QuickFix;
using QuickFix.Fields;
using QuickFix.FIX44;

namespace OBVENO.FixServer
{
    public sealed class SimpleFixSession : SocketSession<Message>
    {
        private readonly Action<SimpleFixSession, Message> _handler;

        private readonly FixParser _parser;
        /// <summary>
        /// A fixed 512-byte receive buffer is reused for every read, and Process passes the parser
        /// only the BytesTransferred part of it.
        /// </summary>
        private readonly byte[] _buffer;

        public string SenderId { get; set; }
        public string TargetId { get; set; }

        /// <summary>
        /// Throws on a null handler, because every received message is dispatched to it; the parser
        /// is built in acceptor mode.
        /// </summary>
        public SimpleFixSession(Socket socket, Action<SimpleFixSession, Message> handler)
            : base(SessionInfoType.Normal, socket)
        {
            if(handler == null)
                throw new ArgumentNullException("handler");

            _handler = handler;

            _buffer = new byte[512];

            _parser = new FixParser(FixConnecionType.Acceptor);
        }

        protected override void SetSendBuffer(ConcurrentQueue<Message> items, SocketAsyncEventArgs e)
        {
            var sb = new StringBuilder();

            // The message is peeked and only dequeued after it is appended, so one that would
            // overflow the batch stays queued for the next buffer; its header fields are stamped
            // again on that later pass.
            while (items.TryPeek(out var s))
            {
                s.Header.SetField(new SenderCompID(SenderId));
                s.Header.SetField(new TargetCompID(TargetId));
                s.Header.SetField(new SendingTime(DateTime.UtcNow));

                var str = s.ToString();

                // A batch stops at 1400 characters, counted before UTF-8 encoding, but a lone
                // message is never held back: with 900 characters already batched, a 600-character
                // message waits, while with none batched it goes at any size.
                if(str.Length + sb.Length > 1400 && sb.Length > 0)
                    break;

                this.LogDebug("Out {0} msg {1}.", SenderId, str);

                sb.Append(str);

                items.TryDequeue(out s);
            }

            var data = Encoding.UTF8.GetBytes(sb.ToString());
            e.SetBuffer(data, 0, data.Length);
        }

        protected override void SetReceiveBuffer(SocketAsyncEventArgs e)
        {
            e.SetBuffer(_buffer, 0, _buffer.Length);
        }

        /// <summary>
        /// Builds a Logout, setting Text only for a non-blank reason, and hands it to the same
        /// handler that receives parsed incoming messages.
        /// </summary>
        protected override void SendLogout(string reason = null)
        {
			var message = new Logout();

			if(!string.IsNullOrWhiteSpace(reason))
				message.Text = new Text(reason);

            _handler.Invoke(this, message);
        }

        protected override void Process(SocketAsyncEventArgs e)
        {
            foreach (var message in _parser.Process(e.Buffer, e.BytesTransferred))
            {
                this.LogDebug("In {0} msg {1}.", SenderId, message);
                _handler.Invoke(this, message);
            }
        }
    }
}
