/*
 * Sends futures order messages over a CGate connection and reports the replies, using one
 * connection with one publisher and one listener. Open must run first, because it creates all
 * three objects that Start, Stop and the Send methods use. Start runs Worker on a background
 * thread, and that thread opens and closes everything and pumps incoming data, so the listener
 * handler also runs there. Stop cancels and joins that thread before it closes and disposes the
 * objects. State changes, errors, fatal errors and replies reach subscribers through private
 * events that are wired by the Add and Remove methods.
 */
using System;
using System.IO;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using ru.micexrts.cgate;
using ru.micexrts.cgate.message;
using Connection = ru.micexrts.cgate.Connection;
using MessageType = ru.micexrts.cgate.MessageType;

internal sealed class PlazaClient : BaseLoggerSource
{
	private Connection _connection;
	/// <summary>
	/// Serves as the wait between listener or publisher reopen attempts, as the minimum gap between
	/// reports in Delay, and as Delay's wait time. Worker reads it on every check, so
	/// SetRetryInterval takes effect on the next pass.
	/// </summary>
	private TimeSpan _warningPeriod = TimeSpan.FromSeconds(3);
	private Listener _listener;
	private Publisher _publisher;
	private string _routerName;
	private DateTime _lastWarningTime;
	/// <summary>
	/// The listener and the publisher share this timestamp, so opening one also delays the other's
	/// next attempt by a full interval, and at most one of them is opened per pass.
	/// </summary>
	private DateTime _lastSendTime;
	private CancellationTokenSource _cancel;
	/// <summary>
	/// Stays non-null from Start until Stop, and acts as the started flag for both methods.
	/// </summary>
	private Thread _thread;

	public TimeSpan GetRetryInterval()
	{
		return _warningPeriod;
	}

	public void SetRetryInterval(TimeSpan interval)
	{
		_warningPeriod = interval;
	}

	private State _state;

	public State GetState()
	{
		return _state;
	}

	/// <summary>
	/// Raises StateChanged only when the value actually changes. Worker calls this on every pass,
	/// so subscribers run on the worker thread.
	/// </summary>
	public void SetState(State state)
	{
		if (_state == state)
			return;

		_state = state;
		StateChanged.SafeInvoke(_state);
	}

	private event Action<State> StateChanged;

	private event Action<Exception> Error;

	private event Action<Exception> FatalError;

	private event Action<long, string> Complete;

	public void AddStateListener(Action<State> listener)
	{
		StateChanged += listener;
	}

	public void RemoveStateListener(Action<State> listener)
	{
		StateChanged -= listener;
	}

	public void AddErrorListener(Action<Exception> listener)
	{
		Error += listener;
	}

	public void RemoveErrorListener(Action<Exception> listener)
	{
		Error -= listener;
	}

	public void AddFatalErrorListener(Action<Exception> listener)
	{
		FatalError += listener;
	}

	public void RemoveFatalErrorListener(Action<Exception> listener)
	{
		FatalError -= listener;
	}

	public void AddMessageListener(Action<long, string> listener)
	{
		Complete += listener;
	}

	public void RemoveMessageListener(Action<long, string> listener)
	{
		Complete -= listener;
	}

	public PlazaClient(ILoggerSource next) : base(next)
	{

	}

	/// <summary>
	/// Only constructs the connection, publisher and listener here; their Open calls happen later,
	/// in Worker, once Start has run.
	/// </summary>
	public void Open(string server, string section, string routerName, bool isDemo, string port)
	{
		_routerName = routerName;
		// Picks one of two resource strings depending on isDemo for the config path. A non-blank
		// port appends another resource-formatted fragment that contains the port.
		var iniConfig = string.Format("release\\{0}.ini", isDemo ? ResourceStrings.GetString(-1381760796) : ResourceStrings.GetString(-1381760776), section, _routerName);
		if (!string.IsNullOrWhiteSpace(port))
			iniConfig += string.Format(ResourceStrings.GetString(-1381761002), port);

		this.LogInfo("[MX:CONN] Creating connection with out:class={0}", iniConfig);
		_connection = new Connection(iniConfig);
		var publisherPath = string.Format("p2mq://FORTS_SRV;category=FORTS_MSG;name={0}", Path.Combine(server, "FORTS_USERORD_REPL"));
		this.LogInfo("[MX:PUB] Creating publisher name={0}", publisherPath);
		_publisher = new Publisher(_connection, publisherPath);
		this.LogInfo("[MX:LIS] Creating listener name={0}", "FORTS_SRV");
		_listener = new Listener(_connection, "FORTS_SRV");
		// Runs inside _connection.Process on the worker thread. A CGateException returns its error
		// code to the library, and any other outcome returns 0.
		_listener.Handler += (conn, listener, message) =>
		{
			try
			{
				if (message.Type != MessageType.MsgData)
					return 0;

				var dataMessage = (DataMessage)message;
				int userId = dataMessage[ "user_id" ].asInt();
				// Rows with user_id 0 are dropped, so only rows with a nonzero id reach Complete.
				if (userId == 0)
					return 0;

				// For example, user_id 42 with error_message "rejected" produces the text "(42)
				// rejected". The long value is the message's UserId, which the Send methods set
				// from ExtId on outgoing messages.
				Complete.SafeInvoke((long)dataMessage.UserId, string.Format("({0}) {1}", userId, dataMessage[ "error_message" ].asString()));
				return 0;
			}
			catch (CGateException exception)
			{
				Error.SafeInvoke(new Exception(string.Format("[MX:LIS] Error {0}: ({1})", _routerName, exception.ErrCode, exception.Message), exception));
				return (int)exception.ErrCode;
			}
			catch (Exception exception)
			{
				Error.SafeInvoke(new InvalidOperationException(string.Format("Critical error watch dog {0}", _routerName), exception));
				return 0;
			}
		};
	}

	public void SendOrder(Order order)
	{
		using (var message = (DataMessage)_publisher.NewMessage(MessageKeyType.KeyName, "fut_new_order"))
		{
			decimal record;
			// A limit order uses its own price. A market order takes the security's MaxPrice when
			// buying and MinPrice otherwise. Any other type throws before anything is posted, and
			// using still disposes the message.
			switch (order.Type)
			{
				case OrderTypes.Limit:
					record = order.Price;
					break;
				case OrderTypes.Market:
					record = order.Direction == OrderDirections.Buy
						? order.Security.MaxPrice
						: order.Security.MinPrice;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			message.UserId = (uint)order.ExtId;
			message[ "isin_id" ].set(order.Security.Instrument);
			message[ "client_code" ].set(order.Portfolio.GetAccountSuffix());
			message[ "type" ].set(1);
			// Shifts the direction enum up by one, so its first value is sent as 1 and its second
			// as 2.
			message[ "dir" ].set((int)order.Direction + 1);
			message[ "amount" ].set(order.QuantityToFill);
			message[ "price" ].set(record.FormatDecimal());
			message[ "id_ord" ].set(order.ExtId);
			if (order.Comment != null)
				message[ "comment" ].set(order.Comment);

			// Without an expiry, the order gets a date one year from today, written as yyyyMMdd.
			message[ "date_exp" ].set((order.ExpiryDate ?? DateTime.Today.AddYears(1)).FormatDate());
			Post(message);
		}
	}

	/// <summary>
	/// Posts fut_cancel_order keyed by the exchange id that ToLong parses from order.Id, tagged
	/// with ExtId as UserId.
	/// </summary>
	public void SendOrderStatusRequest(Order order)
	{
		using (var message = (DataMessage)_publisher.NewMessage(MessageKeyType.KeyName, "fut_cancel_order"))
		{
			message.UserId = (uint)order.ExtId;
			message[ "id_ord" ].set(order.Id.ToLong());
			Post(message);
		}
	}

	public void SendOrderChange(Order order, Order newOrder, int extId)
	{
		using (var message = (DataMessage)_publisher.NewMessage(MessageKeyType.KeyName, "fut_replace_order"))
		{
			// The reply is matched by the new order's ExtId, while id_ord names the existing order
			// through its Id.
			message.UserId = (uint)newOrder.ExtId;
			message[ "replID" ].set(extId);
			message[ "id_ord" ].set(order.Id.ToLong());
			message[ "amount" ].set(newOrder.QuantityToFill);
			message[ "price" ].set(newOrder.Price.FormatDecimal());
			message[ "comment" ].set(newOrder.ExtId);
			Post(message);
		}
	}

	/// <summary>
	/// A CGateException is turned into an Error event and not rethrown, so callers of the Send
	/// methods never see a post failure.
	/// </summary>
	private void Post(Message message)
	{
		try
		{
			_publisher.Post(message, PublishFlag.NeedReply);
		}
		catch (CGateException e)
		{
			Error.SafeInvoke(new Exception(string.Format("[MX:PUB] Error {0}: ({1})", e.ErrCode, e.Message), e));
		}
	}

	public void Start()
	{
		if (_thread != null)
			throw new InvalidOperationException("Already started.");

		_thread = new Thread(Worker)
		          {
		          	IsBackground = true, 
					Name = _routerName
		          };
		// The token source is created before the thread starts, so Worker always reads a live
		// token.
		_cancel = new CancellationTokenSource();
		_thread.Start();
	}

	public void Stop()
	{
		if (_thread == null)
			return;

		// The worker is cancelled and joined before anything is closed, so it cannot touch objects
		// while they are being disposed.
		_cancel.Cancel();
		_thread.Join();
		_thread = null;

		// Each object is closed only while Active, then disposed in this order: listener,
		// publisher, connection.
		if (_listener.State == State.Active)
			_listener.Close();

		_listener.Dispose();

		if (_publisher.State == State.Active)
			_publisher.Close();

		_publisher.Dispose();

		if (_connection.State == State.Active)
			_connection.Close();

		_connection.Dispose();
	}

	private void Worker()
	{
		var token = _cancel.Token;
		// Each pass reads the connection state once and acts on it.
		while (!token.IsCancellationRequested)
		{
			try
			{
				var state = _connection.State;
				SetState(state);

				switch (state)
				{
					case State.Error:
						// Closing an errored connection makes the next pass see Closed and try to
						// open it again.
						_connection.Close();
						break;
					case State.Closed:
						try
						{
							_connection.Open(string.Empty);
						}
						catch (CGateException e)
						{
							// A failed open goes to FatalError, throttled by Delay, and this
							// thread then waits one interval before retrying.
							Delay(token, new Exception(string.Format("Error watch dog {0}: ({1}): {2}", _routerName, e.ErrCode, e.Message), e), FatalError);
						}

						break;
					case State.Active:
						// Waits up to 1 ms for incoming data and dispatches it to the listener
						// handler. Ok and TimeOut are normal results.
						var errorCode = _connection.Process(1);
						switch (errorCode)
						{
							case ErrorCode.Ok:
							case ErrorCode.TimeOut:
								break;
							default:
								Error.SafeInvoke(new Exception(string.Format("[MX] {0} Connection process error: {1}", _routerName, CGate.GetErrorDesc(errorCode))));
								break;
						}

						if (_listener.State == State.Closed && DateTime.Now - _lastSendTime > GetRetryInterval())
						{
							_lastSendTime = DateTime.Now;
							_listener.Open(string.Empty);
						}
						else if (_listener.State == State.Error)
							_listener.Close();

						if (_publisher.State == State.Closed && DateTime.Now - _lastSendTime > GetRetryInterval())
						{
							_lastSendTime = DateTime.Now;
							_publisher.Open(string.Empty);
						}
						else if (_publisher.State == State.Error)
							_publisher.Close();

						break;
				}
			}
			catch (CGateException e)
			{
				// A CGateException is reported through Error at most once per interval, with a
				// wait in between. Any other exception is reported at once and the loop continues
				// with no wait.
				Delay(token, new Exception(string.Format("Error watch dog {0}: ({1}): {2}", _routerName, e.ErrCode, e.Message), e), Error);
			}
			catch (Exception e)
			{
				Error.SafeInvoke(new InvalidOperationException(string.Format("Critical error watch dog {0}", _routerName), e));
			}
		}

		// Once cancellation stops the loop, subscribers get a final Closed.
		SetState(State.Closed);
	}

	/// <summary>
	/// Reports only when more than one interval has passed since the last report. It then waits one
	/// interval, or less if cancellation is signalled first.
	/// </summary>
	private void Delay(CancellationToken token, Exception exception, Action<Exception> action)
	{
		if (DateTime.Now - _lastWarningTime > GetRetryInterval())
		{
			_lastWarningTime = DateTime.Now;
			action.SafeInvoke(exception);
		}

		token.WaitHandle.WaitOne(GetRetryInterval());
	}

	public override string ToString()
	{
		return string.Format("Publisher: {0}", _routerName);
	}
}
