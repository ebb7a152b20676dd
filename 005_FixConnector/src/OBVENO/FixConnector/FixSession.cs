/*
 * Runs one FIX session over a plain TCP connection. Connect opens the socket and starts a
 * background thread. That thread polls the stream in one-second waits, feeds the bytes to a
 * FixParser and raises NewMessage for each parsed message. It also sends a Heartbeat or
 * TestRequest once HeartbeatTimeout passes without outgoing or incoming traffic. Send stamps the
 * header, assigns the next sequence number under a lock and queues the message; only one
 * asynchronous write runs at a time, and EndWrite chains the next queued message. Disconnect
 * cancels the thread and waits for it, and the thread then tears down the socket, clears the queue
 * and reports the state change.
 */
namespace OBVENO.FixConnector
{
    using OBVENO.Common;
    using OBVENO.Common.Logging;
    using OBVENO.DataFeedsCore;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Сессия для работы по протоколу FIX.
    /// </summary>
    public class FixSession : BaseLoggerSource
    {
        /// <summary>
        /// Outgoing messages waiting for the write chain. Entries are queued in sequence-number
        /// order and are only touched under _readWriteSync.
        /// </summary>
        private readonly Queue<QuickFix.Message> _messages = new Queue<QuickFix.Message>();
        /// <summary>
        /// Guards _messages and _isSending together, so a message is never queued while the chain
        /// is deciding to stop.
        /// </summary>
        private readonly object _readWriteSync = new object();
        private readonly IdGenerator _testRequestIdGenerator = new IdGenerator(1);
        /// <summary>
        /// Guards _nextMsgSeqNum. Send takes this lock while already holding _readWriteSync, so any
        /// new code must take the two locks in that order.
        /// </summary>
        private readonly object _sync = new object();

        private TcpClient _client;
        private NetworkStream _stream;
        private FixParser _parser;
        private CancellationTokenSource _cts;
        private Thread _thread;
        private bool _isConnected;
        private bool _isLogout;
        /// <summary>
        /// True from the moment a Send starts a write chain until EndWrite finds the queue empty or
        /// the session thread shuts down. While it is true, Send only enqueues.
        /// </summary>
        private bool _isSending;
        /// <summary>
        /// A BeginRead still in progress. It is kept across Read calls so that a read that timed
        /// out is waited on again instead of being issued a second time into the same buffer.
        /// </summary>
        private IAsyncResult _readAsyncResult;
        /// <summary>
        /// Despite its name, this holds the time the last write started. The session thread
        /// compares it with HeartbeatTimeout to decide when a Heartbeat is due.
        /// </summary>
        private DateTime _nextHeartbeat;
        /// <summary>
        /// Time the last message was received; once it is HeartbeatTimeout old, a TestRequest is
        /// sent.
        /// </summary>
        private DateTime _nextTestRequest;
        private Action _connectionStateChanged;
        private Action<Exception> _error;
        private Action<Exception> _connectionError;
        private Action<QuickFix.Message> _newMessage;
        private string _senderId;
        private string _targetId;
        private string _beginString;
        private FixConnecionType _connecionType;
        private TimeSpan _heartbeatTimeout;
        /// <summary>
        /// Last sequence number assigned. It is not reset by Connect, so numbering continues across
        /// reconnections until ResetSeqNum is called.
        /// </summary>
        private int _nextMsgSeqNum;

        /// <summary>
        /// Initializes a new instance of the <see cref="FixSession"/> class.
        /// </summary>
        public FixSession()
        {
        }

        /// <summary>
        /// Отправитель в сессии FIX.
        /// </summary>
        public string SenderId
        {
            get { return _senderId; }
            set { _senderId = value; }
        }

        /// <summary>
        /// Получатель в сессии FIX.
        /// </summary>
        public string TargetId
        {
            get { return _targetId; }
            set { _targetId = value; }
        }

        public string BeginString
        {
            get { return _beginString; }
        }

        private void SetBeginString(string beginString)
        {
            _beginString = beginString;
        }

        /// <summary>
        /// Тип ECN.
        /// </summary>
        public FixConnecionType ConnecionType
        {
            get { return _connecionType; }
            set { _connecionType = value; }
        }

        /// <summary>
        /// Таймаут heartbeat.
        /// </summary>
        public TimeSpan HeartbeatTimeout
        {
            get { return _heartbeatTimeout; }
            set { _heartbeatTimeout = value; }
        }

        /// <summary>
        /// Активна ли сессия (установлено ли соединение).
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
        }

        private void SetIsConnected(bool isConnected)
        {
            // Raises ConnectionStateChanged only on a real transition, so setting the same state
            // twice is silent.
            if (_isConnected == isConnected)
                return;

            _isConnected = isConnected;
            _connectionStateChanged.SafeInvoke();
        }

        public int NextMsgSeqNum
        {
            get { return _nextMsgSeqNum; }
        }

        private void SetNextMsgSeqNum(int nextMsgSeqNum)
        {
            _nextMsgSeqNum = nextMsgSeqNum;
        }

        /// <summary>
        /// Изменение состояния соединение.
        /// </summary>
        public event Action ConnectionStateChanged
        {
            add
            {
                // Lock-free subscribe. The loop reads the current delegate, builds the combined
                // one, and stores it only if the field still holds what was read. If another
                // thread changed the field in between, CompareExchange returns the newer delegate
                // and the loop retries from it. The remove accessor and the three other events use
                // the same loop.
                var handler = _connectionStateChanged;
                Action initial;

                do
                {
                    initial = handler;
                    var next = (Action)Delegate.Combine(initial, value);
                    handler = Interlocked.CompareExchange(ref _connectionStateChanged, next, initial);
                }
                while (handler != initial);
            }
            remove
            {
                var handler = _connectionStateChanged;
                Action initial;

                do
                {
                    initial = handler;
                    var next = (Action)Delegate.Remove(initial, value);
                    handler = Interlocked.CompareExchange(ref _connectionStateChanged, next, initial);
                }
                while (handler != initial);
            }
        }

        /// <summary>
        /// Ошибка при работе сессии.
        /// </summary>
        public event Action<Exception> Error
        {
            add
            {
                var handler = _error;
                Action<Exception> initial;

                do
                {
                    initial = handler;
                    var next = (Action<Exception>)Delegate.Combine(initial, value);
                    handler = Interlocked.CompareExchange(ref _error, next, initial);
                }
                while (handler != initial);
            }
            remove
            {
                var handler = _error;
                Action<Exception> initial;

                do
                {
                    initial = handler;
                    var next = (Action<Exception>)Delegate.Remove(initial, value);
                    handler = Interlocked.CompareExchange(ref _error, next, initial);
                }
                while (handler != initial);
            }
        }

        /// <summary>
        /// Ошибка во время установки соединения.
        /// </summary>
        public event Action<Exception> ConnectionError
        {
            add
            {
                var handler = _connectionError;
                Action<Exception> initial;

                do
                {
                    initial = handler;
                    var next = (Action<Exception>)Delegate.Combine(initial, value);
                    handler = Interlocked.CompareExchange(ref _connectionError, next, initial);
                }
                while (handler != initial);
            }
            remove
            {
                var handler = _connectionError;
                Action<Exception> initial;

                do
                {
                    initial = handler;
                    var next = (Action<Exception>)Delegate.Remove(initial, value);
                    handler = Interlocked.CompareExchange(ref _connectionError, next, initial);
                }
                while (handler != initial);
            }
        }

        /// <summary>
        /// Новое входящее сообщение.
        /// </summary>
        public event Action<QuickFix.Message> NewMessage
        {
            add
            {
                var handler = _newMessage;
                Action<QuickFix.Message> initial;

                do
                {
                    initial = handler;
                    var next = (Action<QuickFix.Message>)Delegate.Combine(initial, value);
                    handler = Interlocked.CompareExchange(ref _newMessage, next, initial);
                }
                while (handler != initial);
            }
            remove
            {
                var handler = _newMessage;
                Action<QuickFix.Message> initial;

                do
                {
                    initial = handler;
                    var next = (Action<QuickFix.Message>)Delegate.Remove(initial, value);
                    handler = Interlocked.CompareExchange(ref _newMessage, next, initial);
                }
                while (handler != initial);
            }
        }

        /// <summary>
        /// Установить соединение по сессии.
        /// </summary>
        /// <param name="server">Указывает IP-адрес или имя узла DNS удаленного узла.</param>
        /// <param name="port">Указывает номер TCP-порта удаленного узла.</param>
        public void Connect(string server, int port)
        {
            LoggerHelper.LogInfo(this, "Подключение к {0}:{1}", server, port);

            // A non-null _thread means a session thread is still running; the thread clears this
            // field itself as it exits, and only then can Connect succeed again.
            if (_thread != null)
                throw new InvalidOperationException("Поток для сессии уже был создан");

            SetBeginString(FeedMappingExtensions.GetConnectionName(ConnecionType));

            // A fresh parser per connection, so no partial bytes from the previous socket are
            // carried into the new stream.
            _parser = new FixParser(ConnecionType);
            _client = new TcpClient();
            _client.Connect(server, port);
            _stream = _client.GetStream();
            // Drops any pending read from an earlier connection; Read would otherwise wait on a
            // result that belongs to the old stream.
            _readAsyncResult = null;
            _isLogout = false;

            LoggerHelper.LogInfo(this, "Запуск потока для обработки сообщений в сессии");

            _thread = new Thread(ThreadFunction)
            {
                IsBackground = true,
                Name = TargetId
            };
            // Must be created before Start, because ThreadFunction reads _cts.Token as soon as it
            // runs.
            _cts = new CancellationTokenSource();
            _thread.Start();

            LoggerHelper.LogInfo(this, "Конец установки соединения с {0}:{1}", server, port);
        }

        /// <summary>
        /// Прервать соединение.
        /// </summary>
        public void Disconnect()
        {
            LoggerHelper.LogInfo(this, "Вызов ToDisconnect");

            var thread = _thread;
            if (thread == null)
            {
                LoggerHelper.LogWarn(this, "Поток не было создан. Прервать сессию невозможно");
                return;
            }

            // The session thread checks the token at the top of each pass, and a pass can spend up
            // to the 1000 ms read wait. Join therefore blocks for about that long, or longer if
            // NewMessage handlers are slow. No Logout message is sent here.
            _cts.Cancel();
            thread.Join();

            LoggerHelper.LogInfo(this, "Конец прерывания соединения");
        }

        /// <summary>
        /// Отправить сообщение FIX.
        /// </summary>
        /// <param name="message">Сообщение FIX.</param>
        public void Send(QuickFix.Message message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            if (_stream == null)
                throw new InvalidOperationException("Поток сессии равен null");

            // These three fields are set outside the lock, because they do not depend on the order
            // in which messages are sent.
            message.Header.SetField(new QuickFix.Fields.BeginString(BeginString));
            message.Header.SetField(new QuickFix.Fields.SenderCompID(SenderId));
            message.Header.SetField(new QuickFix.Fields.TargetCompID(TargetId));

            lock (_readWriteSync)
            {
                // SendingTime, MsgSeqNum and the enqueue happen under one lock, so queue order
                // matches sequence order. For example, if two threads send at once, the one that
                // gets 7 is written before the one that gets 8.
                message.Header.SetField(new QuickFix.Fields.SendingTime(DateTime.UtcNow));
                message.Header.SetField(new QuickFix.Fields.MsgSeqNum(GetNextMsgSeqNum()));
                _messages.Enqueue(message);

                // A write chain is already running, and EndWrite will pick up this message after
                // the current write completes.
                if (_isSending)
                    return;

                _isSending = true;
            }

            // Runs outside the lock. Only the caller that switched _isSending to true starts the
            // chain, so at most one BeginWrite is in progress at a time.
            BeginWrite();
        }

        private void BeginWrite()
        {
            QuickFix.Message message;

            lock (_readWriteSync)
            {
                // Cannot be empty here: the chain runs only when Send has just queued a message or
                // EndWrite has seen a non-empty queue.
                message = _messages.Dequeue();
            }

            // Tag 35 is MsgType and "5" is Logout in the FIX standard. Once a Logout is sent,
            // socket errors are expected and are no longer reported as connection errors.
            if (message.Header.GetField(35) == "5")
                _isLogout = true;

            var messageString = message.ToString();
            var bytes = Encoding.UTF8.GetBytes(messageString);

            LoggerHelper.LogDebug(this, "Start Write: {0}", messageString);

            // Every write resets the heartbeat clock, including writes of heartbeats themselves.
            _nextHeartbeat = DateTime.Now;

            try
            {
                // EndWrite runs as the completion callback, usually on a thread-pool thread.
                _stream.BeginWrite(bytes, 0, bytes.Length, EndWrite, null);
            }
            catch (ObjectDisposedException)
            {
                LoggerHelper.LogWarn(this, "Stream уже был закрыт. Отправка отменяется");
            }
            catch (SocketException sex)
            {
                LoggerHelper.LogError(this, "Ошибка при отправке сообщения", sex);

                // After a Logout, a failure to send is treated as normal closure and only logged.
                if (!_isLogout)
                    _connectionError.SafeInvoke(sex);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, "Ошибка при отправке сообщения", ex);
                _error.SafeInvoke(ex);
            }
        }

        public void ResetSeqNum()
        {
            lock (_sync)
            {
                // The next message sent after this gets sequence number 1.
                SetNextMsgSeqNum(0);
            }
        }

        private int GetNextMsgSeqNum()
        {
            lock (_sync)
            {
                // Increments and stores inside one lock, so concurrent senders never receive the
                // same number. For example, if the stored value is 41, the caller gets 42 and 42
                // is stored.
                var result = NextMsgSeqNum + 1;
                SetNextMsgSeqNum(result);

                return result;
            }
        }

        private void ThreadFunction()
        {
            // ConnectionStateChanged handlers for the connected state run on this session thread.
            SetIsConnected(true);

            _nextTestRequest = DateTime.Now;
            _nextHeartbeat = DateTime.Now;
            var cancellationToken = _cts.Token;
            // An 8 KiB buffer is reused for every read; the parser is given only the first length
            // bytes.
            var bytes = new byte[8 * 1024];

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Returns 0 when nothing arrived within 1000 ms. The heartbeat checks below
                    // still run in that case, so the loop wakes about once a second even on a
                    // silent link.
                    var length = Read(bytes, 1000);
                    var dt = DateTime.Now;

                    foreach (var message in _parser.Process(bytes, length))
                    {
                        LoggerHelper.LogDebug(this, "Received: {0}", message);

                        if (message.Header.GetField(35) == "5")
                            _isLogout = true;

                        // Any received message counts as proof the link is alive and delays the
                        // next TestRequest.
                        _nextTestRequest = dt;
                        _newMessage.SafeInvoke(message);
                    }

                    // For example, with a 30-second timeout and the last write at 10:00:00, a pass
                    // at 10:00:30.4 sends a Heartbeat, and that write moves the mark to
                    // 10:00:30.4. With a zero timeout, this condition holds on every pass.
                    if (dt - _nextHeartbeat >= HeartbeatTimeout)
                    {
                        LoggerHelper.LogDebug(this, "Отправка heartbeat");
                        this.Send(new QuickFix.FIX44.Heartbeat());
                    }

                    // The mark moves only when a message arrives, so this condition stays true on
                    // each later pass until the peer sends something.
                    if (dt - _nextTestRequest >= HeartbeatTimeout)
                    {
                        LoggerHelper.LogDebug(this, "Отправка testRequest");
                        this.Send(new QuickFix.FIX44.TestRequest(new QuickFix.Fields.TestReqID(_testRequestIdGenerator.GetString())));
                    }
                }
                catch (OperationCanceledException)
                {
                    LoggerHelper.LogWarn(this, "Stream уже был закрыт. Работа функции чтения прекращается");
                    break;
                }
                catch (SocketException sex)
                {
                    LoggerHelper.LogError(this, "Ошибка при чтении из потока", sex);

                    // A socket error ends the loop. It is reported through ConnectionError unless
                    // a Logout has been seen, in which case the closed socket is expected.
                    if (!_isLogout)
                        _connectionError.SafeInvoke(sex);

                    break;
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogError(this, "Ошибка при чтении из потока", ex);
                    // Other exceptions, including those raised by NewMessage handlers, are
                    // reported and the loop continues with the next read.
                    _error.SafeInvoke(ex);
                }
            }

            // Clearing _thread lets Connect be called again. This happens before the state change
            // is raised, so a ConnectionStateChanged handler can reconnect.
            _thread = null;
            _readAsyncResult = null;
            _isLogout = false;

            _stream.Dispose();
            _client.Close();

            // With _stream set to null, later Send calls throw InvalidOperationException instead
            // of writing to a closed socket.
            _stream = null;
            _client = null;

            lock (_readWriteSync)
            {
                // Messages queued but not yet written are dropped, and the next connection starts
                // with an idle write chain.
                _messages.Clear();
                _isSending = false;
            }

            LoggerHelper.LogInfo(this, "Поток сессии завершен");
            SetIsConnected(false);
        }

        private int Read(byte[] bytes, int timeout)
        {
            try
            {
                if (_readAsyncResult == null)
                    _readAsyncResult = _stream.BeginRead(bytes, 0, bytes.Length, null, null);

                // Waits at most timeout milliseconds; if the read has not completed, the pending
                // result stays stored for the next call.
                _readAsyncResult.AsyncWaitHandle.WaitOne(timeout);

                if (!_readAsyncResult.IsCompleted)
                    return 0;

                var ar = _readAsyncResult;
                _readAsyncResult = null;
                var read = _stream.EndRead(ar);

                // A completed read of zero bytes means the peer closed the connection. It is
                // turned into a ConnectionReset SocketException so the session loop ends through
                // its connection-error path.
                if (read == 0)
                    throw new SocketException(Convert.ToInt32(SocketError.ConnectionReset));

                return read;
            }
            catch (IOException ex)
            {
                var socketException = ex.InnerException as SocketException;

                // A socket timeout reported through IOException counts as "no data yet" rather
                // than a failure.
                if (socketException != null && socketException.SocketErrorCode == SocketError.TimedOut)
                {
                    return 0;
                }
                else if (socketException != null)
                {
                    // Other socket errors are unwrapped so the loop's SocketException handler sees
                    // them; any other IOException is rethrown unchanged.
                    throw socketException;
                }

                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("Type = {0}, Sender = {1}, Target = {2}", ConnecionType, SenderId, TargetId);
        }

        private void EndWrite(IAsyncResult ar)
        {
            try
            {
                _stream.EndWrite(ar);

                var doSending = false;

                lock (_readWriteSync)
                {
                    // The queue check and the clearing of _isSending happen under the same lock as
                    // Send's enqueue. A message queued at the same moment is therefore either seen
                    // here or starts a new chain in Send.
                    if (_messages.Count > 0)
                        doSending = true;
                    else
                        _isSending = false;
                }

                // The next write is started from this completion callback, which keeps the
                // messages strictly one after another on the stream.
                if (doSending)
                    BeginWrite();
            }
            catch (ObjectDisposedException)
            {
                LoggerHelper.LogWarn(this, "Stream уже был закрыт. Отправка отменяется");
            }
            catch (Exception ex)
            {
                LoggerHelper.LogError(this, "Ошибка при отправке сообщения", ex);
                _error.SafeInvoke(ex);
            }
        }
    }
}
