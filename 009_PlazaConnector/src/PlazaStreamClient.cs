/*
 * Runs a cgate connection on a background thread, with one replication listener per stream, and
 * passes stream data and transaction events on to registered handlers. Initialize builds the
 * connection and one StreamListener for each stream group, leaving out FutOrderBook. Start
 * launches ProcessConnection, which opens the connection, processes it and polls every listener
 * while the connection is Active. Listener callbacks come back through the private On… methods to
 * the handler delegates. Each listener keeps its lifenum and table revisions in an XML .rev file,
 * so a reopened listener resumes from them. IsReady turns true only when every listener is Online.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.PlazaConnector;
using OBVENO.PlazaConnector.Schemas;

using MoreLinq;

using ru.micexrts.cgate;
using ru.micexrts.cgate.message;

using Message = OBVENO.PlazaConnector.Schemas.Message;
using Stream = OBVENO.PlazaConnector.Schemas.Stream;

#endregion

/// <summary>
/// Derives from BaseLoggerSource, so LogInfo calls go to the parent logger passed to the
/// constructor, including those the nested listeners make through _trader.
/// </summary>
internal sealed class PlazaStreamClient : BaseLoggerSource
{
	#region Nested Types

	/// <summary>
	/// Only Online counts toward IsReady; see OnListenerStateChanged.
	/// </summary>
	private enum StreamState
	{
		Opened,
		Closed,
		Online,
		Error
	}

	/// <summary>
	/// Wraps one cgate listener for one stream and reports its own state changes to the owning
	/// client through _stateChanged.
	/// </summary>
	private sealed class StreamListener
	{
		#region Fields

		private readonly string _basesPath;
		private readonly PlazaStreamClient _trader;
		/// <summary>
		/// Keyed by TableName, so duplicate table names in one stream make the constructor throw.
		/// In red-line mode an extra key points at the first scheme, so Values can hold that scheme
		/// twice; most loops call Distinct to visit each scheme once.
		/// </summary>
		private readonly Dictionary<string, Scheme> _schemesByName;
		private readonly ru.micexrts.cgate.Listener _dataListener;

		private readonly Stream _stream;
		/// <summary>
		/// True when any scheme saves revisions. When false, LoadRevisions and SaveRevisions return
		/// at once.
		/// </summary>
		private readonly bool _touched;
		private DateTime _lastError;
		private DateTime _lastStateChanged;
		private StreamState _state;
		/// <summary>
		/// Last replstate received. When it is not blank, GetReplicationScheme sends it instead of
		/// per-table revisions.
		/// </summary>
		private string _replState;
		private uint _lifeNum;

		private Action<StreamListener, StreamState> _stateChanged;

		#endregion

		#region Constructors

		public StreamListener(string basesPath, PlazaStreamClient trader, Stream stream, IEnumerable<Scheme> streamSchemes)
		{
			// Materialised once because it is enumerated several times below.
			var schemes = streamSchemes as Scheme[] ?? streamSchemes.ToArray();
			_basesPath = basesPath;
			_trader = trader;
			_schemesByName = schemes.ToDictionary(s => s.TableName);

			_stream = stream;
			_touched = schemes.Any(x => x.SaveRevisions);

			// In red-line mode, messages named FORTS_TNBEGIN_REPL resolve to the stream's first
			// scheme. Groups from Initialize are never empty, so index 0 exists.
			if (trader._redLine)
				_schemesByName.Add("FORTS_TNBEGIN_REPL", schemes[0]);

			// Runs before any open, so the first GetReplicationScheme call in Poll already uses
			// the saved lifenum and revisions.
			LoadRevisions();

			_trader.LogInfo("Creating listener '{0}' with scheme '{1}'", _stream.Name, GetListenerScheme());

			_dataListener = new ru.micexrts.cgate.Listener(_trader._connection, GetListenerScheme());
			_dataListener.Handler += DataHandler;
		}

		#endregion

		#region Properties And Indexers

		public StreamState State
		{
			get { return _state; }
		}

		#endregion

		#region Methods

		public void SetState(StreamState newState)
		{
			// Setting the same state again raises no event.
			if (_state == newState) return;

			_state = newState;

			_stateChanged.SafeInvoke(this, _state);
		}

		public void AddStateChanged(Action<StreamListener, StreamState> stateChanged)
		{
			_stateChanged += stateChanged;
		}

		public void RemoveStateChanged(Action<StreamListener, StreamState> stateChanged)
		{
			_stateChanged -= stateChanged;
		}

		private string GetListenerScheme()
		{
			var builder = new StringBuilder();
			builder.AppendFormat("p2repl://{1}?scheme={2}|{3}", (_trader._redLine ? " " : null), _stream.Name, Path.Combine(_basesPath, "forts", _stream.SchemeFileName), _stream.SchemeName);

			if (_trader._redLine)
				builder.AppendFormat("&scheme2={1};{0};{2}"
					, ResourceStrings.GetString(-1381760184)
					, Path.Combine(_basesPath, "forts", "tn_params.ini")
					, _stream.SchemeName);

			return builder.ToString();
		}

		/// <summary>
		/// Builds the open string for the listener. For SnapshotOnline with no replstate, lifenum
		/// 7, table A (saved, revision 120) and table B (not saved), the result is
		/// snapshot+online:clear_deleted_lifenum=7:A=120:B=0. Online mode returns only online.
		/// </summary>
		private string GetReplicationScheme()
		{
			var builder = new StringBuilder();
			builder.AppendFormat("{0}"
				, _stream.Mode == StreamMode.SnapshotOnline ? "snapshot+online" 
				: _stream.Mode.ToString().ToLower());

			if (_stream.Mode == StreamMode.Online)
				return builder.ToString();

			// Per-table revisions are used until a replstate has been received, and again after a
			// lifenum change clears it.
			if (string.IsNullOrWhiteSpace(_replState))
			{
				builder.AppendFormat(":clear_deleted_lifenum={0}", _lifeNum);

				foreach (var scheme in _schemesByName.Values.Distinct())
					builder.AppendFormat(":{0}={1}", scheme.TableName, scheme.SaveRevisions ? scheme.Revision : 0L);
			}
			else
			{
				builder.AppendFormat(":P2REPL_REPLSTATE={0}", _replState);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Overwrites &lt;basesPath&gt;/revisions/&lt;stream&gt;.rev with the lifenum and the
		/// revision of each saving table. It creates the folder if needed.
		/// </summary>
		private void SaveRevisions()
		{
			if (!_touched) return;

			var revisionsDir = Path.Combine(_basesPath, "revisions");
			var fileName = Path.Combine(revisionsDir, _stream.Name + ".rev");

			if (!Directory.Exists(revisionsDir))
				Directory.CreateDirectory(revisionsDir);

			using (var stream = new StreamWriter(fileName, false))
			{
				var serializer = new XmlSerializer(typeof(StreamRevisions));

				// Distinct keeps an aliased scheme from being written twice.
				var tableNames = _schemesByName.Values.Distinct().Where(x => x.SaveRevisions);

				serializer.Serialize(stream, new StreamRevisions
				{
					LifeNum = (int)_lifeNum,
					Revisions = tableNames.Select(x => new TableRevision(x.TableName, x.Revision)).ToList()
				});
			}
		}

		/// <summary>
		/// A missing file leaves lifenum 0 and the revisions as they are. A table whose stored
		/// revision is 0 keeps its current value. Duplicate table names in the file make
		/// ToDictionary throw.
		/// </summary>
		private void LoadRevisions()
		{
			if (!_touched) return;

			var revisionsDir = Path.Combine(_basesPath, "revisions"); 
			var fileName = Path.Combine(revisionsDir, _stream.Name + ".rev");

			if (!File.Exists(fileName)) return;

			using (var stream = new StreamReader(fileName, false))
			{
				var serializer = new XmlSerializer(typeof(StreamRevisions));
				var revisions = (StreamRevisions)serializer.Deserialize(stream);

				_lifeNum = (uint)revisions.LifeNum;

				var tableNames = _schemesByName.Values.Where(x => x.SaveRevisions);
				var tableRevisions = revisions.Revisions.ToDictionary(x => x.Name, x => x.Revision);

				foreach (var scheme in tableNames)
				{
					var tableRevision = tableRevisions.TryGetValue(scheme.TableName);
					if (tableRevision != 0)
						scheme.Revision = tableRevision;
				}
			}
		}

		/// <summary>
		/// Called from ProcessConnection on every Active pass. A Closed listener is reopened at
		/// most once per RetryInterval, timed by _lastStateChanged. A listener in Error is closed,
		/// so a later poll sees Closed and reopens it.
		/// </summary>
		public void Poll()
		{
			try
			{
				var actualState = _dataListener.State;
				if (actualState == ru.micexrts.cgate.State.Closed)
				{
					if (DateTime.Now - _lastStateChanged > _trader.RetryInterval())
					{
						_lastStateChanged = DateTime.Now;
						SetState(StreamState.Closed);

						_trader.LogInfo("Openning listener '{0}' with '{1}'", _stream.Name, GetReplicationScheme());
						_dataListener.Open(GetReplicationScheme());
					} 
				}
				else if (actualState == ru.micexrts.cgate.State.Error)
				{
					SetState(StreamState.Error);
					_dataListener.Close();
				}
			}
			catch (CGateException exc)
			{
				// Throttles reporting. Repeated failures inside one RetryInterval raise OnError
				// only once.
				if (DateTime.Now - _lastError > _trader.RetryInterval())
				{
					_lastError = DateTime.Now;

					_trader.OnError(new Exception(
						$"[{_stream.Name}] Listener error: ({exc.ErrCode}) {exc.Message}", exc));
				}
			}
		}

		/// <summary>
		/// Closes only an Active listener, then always disposes it. Stop calls this after the
		/// worker thread has ended.
		/// </summary>
		public void CloseListener()
		{
			if (_dataListener.State == ru.micexrts.cgate.State.Active)
				_dataListener.Close();

			_dataListener.Dispose();
		}

		/// <summary>
		/// Returns 0 for handled messages and for general exceptions, which are only reported. A
		/// CGateException returns its error code to the library.
		/// </summary>
		private int DataHandler(Connection conn, ru.micexrts.cgate.Listener listener, ru.micexrts.cgate.message.Message msg)
		{
			try
			{
				switch (msg.Type)
				{
					case MessageType.MsgOpen:
						SetState(StreamState.Opened);
						_trader.LogInfo("Listener '{0}' opened with state {1}.", _stream.Name, State);
						break;
					case MessageType.MsgClose:
						SetState(StreamState.Closed);
						_trader.LogInfo("Listener '{0}' closed with state {1}.", _stream.Name, State);
						break;
					case MessageType.MsgStreamData:
						var message = (StreamDataMessage)msg;
						// Data for tables that are not in this stream's schemes is ignored.
						var schemeForMessage = _schemesByName.TryGetValue(message.MsgName);

						if (schemeForMessage != null)
						{
							_trader.OnMessageReceived(new Message(schemeForMessage, message));
							// The revision is recorded after the message has been passed on. If a
							// handler throws, the catch below reports it and the revision stays
							// where it was.
							schemeForMessage.Revision = message.Rev;
						}
						break;
					case MessageType.MsgP2ReplOnline:
						SetState(StreamState.Online);
						break;
					case MessageType.MsgTnBegin:
						// Transaction begin and commit go to every distinct scheme of the stream,
						// not only to tables that got data.
						_schemesByName.Values.Distinct().ForEach(scheme => _trader.OnSchemeBegun(scheme));
						break;
					case MessageType.MsgTnCommit:
						_schemesByName.Values.Distinct().ForEach(scheme => _trader.OnSchemeCommitted(scheme));
						break;
					case MessageType.MsgP2ReplClearDeleted:
						var revision = ((P2ReplClearDeletedMessage)msg).TableRev;

						_trader.LogInfo("Listener '{0}' clear deleted data {1}.", _stream.Name, revision);

						_schemesByName.Values.Distinct().ForEach(scheme => _trader.OnSchemeCleared(scheme, revision));
						break;
					case MessageType.MsgP2ReplReplState:
						// Trailing NUL characters are removed before the string is stored and
						// later sent back in GetReplicationScheme.
						_replState = ((P2ReplStateMessage)msg).ReplState.TrimEnd(new[] { '\0' });
						_trader.LogInfo("Listener '{0}' processed replstate '{1}'.", _stream.Name, _replState);

						// Each replstate is saved to disk, so a restart can resume from it.
						SaveRevisions();
						break;
					case MessageType.MsgP2ReplLifeNum:
						var lifeNum = ((P2ReplLifeNumMessage)msg).LifeNumber;
						_trader.LogInfo("Listener '{0}' receive lifenum {1}.", _stream.Name, lifeNum);

						// A new lifenum makes the old revisions invalid, so all revisions reset to
						// 0 and the replstate is cleared. Example: saved 7, received 8, so the
						// next open sends clear_deleted_lifenum=8 with every table at 0.
						if (_lifeNum != lifeNum)
						{
							_lifeNum = lifeNum;
							_schemesByName.Values.ForEach(scheme => scheme.Revision = 0);
							_replState = string.Empty;

							SaveRevisions();
						}
						break;
				}
				return 0;
			}
			catch (CGateException exc)
			{
				_trader.OnError(new Exception(
					$"[{_stream.Name}] Listener data handler error: ({exc.ErrCode}) {exc.Message}", exc));
				return (int)exc.ErrCode;
			}
			catch (Exception exc)
			{
				_trader.OnError(new InvalidOperationException(
					$"[{_stream.Name}] Listener data handler error.", exc));
				return 0;
			}
		}

		public override string ToString()
		{
			return _stream.Name;
		}

		#endregion
	}

	#endregion

	#region Fields

	private List<StreamListener> _listeners;
	private Connection _connection;
	private string _name;
	/// <summary>
	/// Set in Initialize when the first scheme's stream has GroupId 5 and more than one scheme is
	/// given. Listeners read it when they build their URLs and key table.
	/// </summary>
	private bool _redLine;
	/// <summary>
	/// Controls how often reopens happen and errors are reported, both here and in every listener.
	/// Default 3 seconds.
	/// </summary>
	private TimeSpan _retryInterval = TimeSpan.FromSeconds(3);
	private CancellationTokenSource _cancellation;
	private Thread _thread;
	private ru.micexrts.cgate.State _state;
	/// <summary>
	/// Last time WaitAfterError raised a handler, shared across all connection errors.
	/// </summary>
	private DateTime _lastError;
	/// <summary>
	/// True only while every listener is Online. Changed through SetIsReady.
	/// </summary>
	private bool _isReady;

	private Action<Scheme> _schemeBegun;
	private Action<Message> _messageReceived;
	private Action<Scheme, long> _schemeCleared;
	private Action<Scheme> _schemeCommitted;
	private Action<Exception> _error;
	private Action<Exception> _openFailed;
	private Action<ru.micexrts.cgate.State> _stateChanged;
	private Action _isReadyChanged;

	#endregion

	#region Constructors

	public PlazaStreamClient(ILoggerSource parent)
		: base(parent)
	{
	}

	#endregion

	#region Methods

	public TimeSpan RetryInterval()
	{
		return _retryInterval;
	}

	public void SetRetryInterval(TimeSpan retryInterval)
	{
		_retryInterval = retryInterval;
	}

	public ru.micexrts.cgate.State State()
	{
		return _state;
	}

	private void SetState(ru.micexrts.cgate.State newState)
	{
		if (_state == newState) return;

		_state = newState;

		_stateChanged.SafeInvoke(_state);
	}

	public bool IsReady()
	{
		return _isReady;
	}

	public void SetIsReady(bool isReady)
	{
		if (_isReady == isReady) return;

		_isReady = isReady;

		_isReadyChanged.SafeInvoke();
	}

	public void AddSchemeBegun(Action<Scheme> handler)
	{
		_schemeBegun += handler;
	}

	public void RemoveSchemeBegun(Action<Scheme> handler)
	{
		_schemeBegun -= handler;
	}

	public void AddMessageReceived(Action<Message> handler)
	{
		_messageReceived += handler;
	}

	public void RemoveMessageReceived(Action<Message> handler)
	{
		_messageReceived -= handler;
	}

	public void AddSchemeCleared(Action<Scheme, long> handler)
	{
		_schemeCleared += handler;
	}

	public void RemoveSchemeCleared(Action<Scheme, long> handler)
	{
		_schemeCleared -= handler;
	}

	public void AddSchemeCommitted(Action<Scheme> handler)
	{
		_schemeCommitted += handler;
	}

	public void RemoveSchemeCommitted(Action<Scheme> handler)
	{
		_schemeCommitted -= handler;
	}

	public void AddError(Action<Exception> handler)
	{
		_error += handler;
	}

	public void RemoveError(Action<Exception> handler)
	{
		_error -= handler;
	}

	public void AddOpenFailed(Action<Exception> handler)
	{
		_openFailed += handler;
	}

	public void RemoveOpenFailed(Action<Exception> handler)
	{
		_openFailed -= handler;
	}

	public void AddStateChanged(Action<ru.micexrts.cgate.State> handler)
	{
		_stateChanged += handler;
	}

	public void RemoveStateChanged(Action<ru.micexrts.cgate.State> handler)
	{
		_stateChanged -= handler;
	}

	public void AddIsReadyChanged(Action handler)
	{
		_isReadyChanged += handler;
	}

	public void RemoveIsReadyChanged(Action handler)
	{
		_isReadyChanged -= handler;
	}

	/// <summary>
	/// Must run before Start. It needs at least one scheme, because allSchemes[0] is read. It
	/// builds the connection string from the address, the name and any extra parameters, and
	/// creates one listener per distinct Stream.
	/// </summary>
	public void Initialize(string basesPath, string address, string name, bool isLocal, string extraParameters, IEnumerable<Scheme> schemes)
	{
		_name = name;

		var connectionString = string.Format(ResourceStrings.GetString(-1381760802)
			, isLocal ? ResourceStrings.GetString(-1381760796) : ResourceStrings.GetString(-1381760776)
			, address
			, _name);

		if (!string.IsNullOrWhiteSpace(extraParameters))
			connectionString += string.Format(ResourceStrings.GetString(-1381761002), extraParameters);

		this.LogInfo(ResourceStrings.GetString(-1381761016), connectionString);

		_connection = new Connection(connectionString);

		var allSchemes = schemes as Scheme[] ?? schemes.ToArray();
		_redLine = allSchemes[0].Stream.GroupId == 5 && allSchemes.Length > 1;

		// FutOrderBook schemes get no listener, and their data is not received through this
		// client.
		_listeners = allSchemes
			.Where(s => s.Stream != Stream.FutOrderBook)
			.GroupBy(s => s.Stream)
			.Select(group =>
			{
				var listener = new StreamListener(basesPath, this, group.Key, group);
				listener.AddStateChanged(OnListenerStateChanged);
				return listener;
			})
			.ToList();
	}

	/// <summary>
	/// Throws if a thread is already running.
	/// </summary>
	public void Start()
	{
		if (_thread != null)
			throw new InvalidOperationException(ResourceStrings.GetString(-1381760989));

		_thread = new Thread(ProcessConnection)
		{
			IsBackground = true,
			Name = _name
		};

		// Created before the thread starts, so ProcessConnection always reads a live token.
		_cancellation = new CancellationTokenSource();
		_thread.Start();

		this.LogInfo(ResourceStrings.GetString(-1381759090));
	}

	/// <summary>
	/// Joins the thread before closing the listeners, so nothing polls them while they are
	/// disposed. The listener list is then emptied.
	/// </summary>
	public void Stop()
	{
		if (_thread == null) return;

		_cancellation.Cancel();
		_thread.Join();
		_thread = null;

		foreach (var listener in _listeners)
			listener.CloseListener();

		_listeners.Clear();

		if (_connection.State == ru.micexrts.cgate.State.Active)
			_connection.Close();

		_connection.Dispose();
	}

	/// <summary>
	/// Loops until cancelled. Error closes the connection so the next pass sees Closed and reopens
	/// it. Opening is processed with timeout 0. Active is processed with 15, and then each listener
	/// is polled.
	/// </summary>
	private void ProcessConnection()
	{
		var token = _cancellation.Token;

		while (!token.IsCancellationRequested)
		{
			try
			{
				SetState(_connection.State);

				switch (State())
				{
					case ru.micexrts.cgate.State.Error:
						_connection.Close();
						break;
					case ru.micexrts.cgate.State.Closed:
						try
						{
							_connection.Open(string.Empty);
						}
						catch (CGateException exc)
						{
							WaitAfterError(token, new Exception(
								string.Format(ResourceStrings.GetString(-1381759064), _name, exc.ErrCode, exc.Message), exc), _openFailed);
						}
						break;
					case ru.micexrts.cgate.State.Opening:
						var openResult = _connection.Process(0);

						// A timeout while opening is reported, throttled, and followed by a wait.
						// Other failures are reported on every pass.
						if (openResult == ErrorCode.TimeOut)
						{
							WaitAfterError(token, new Exception(
								string.Format(ResourceStrings.GetString(-1381759199), _name, CGate.GetErrorDesc(openResult))), _error);
						}
						else if (openResult != ErrorCode.Ok)
						{
							_error.SafeInvoke(new Exception(
								string.Format(ResourceStrings.GetString(-1381759348), _name, CGate.GetErrorDesc(openResult))));
						}
						break;
					case ru.micexrts.cgate.State.Active:
						var processResult = _connection.Process(15);

						if (processResult != ErrorCode.Ok && processResult != ErrorCode.TimeOut)
						{
							_error.SafeInvoke(new Exception(
								string.Format(ResourceStrings.GetString(-1381759463), _name, CGate.GetErrorDesc(processResult))));
						}

						foreach (var listener in _listeners)
							listener.Poll();
						break;
				}
			}
			catch (CGateException exc)
			{
				WaitAfterError(token, new Exception(
					string.Format(ResourceStrings.GetString(-1381759380), _name, exc.ErrCode, exc.Message), exc), _error);
			}
			catch (Exception exc)
			{
				_error.SafeInvoke(new InvalidOperationException(
					string.Format(ResourceStrings.GetString(-1381759725), _name), exc));
			}
		}

		// Subscribers see Closed after cancellation, whatever the connection state was.
		SetState(ru.micexrts.cgate.State.Closed);
	}

	/// <summary>
	/// Raises the handler at most once per RetryInterval, then always waits one interval. The wait
	/// ends early when Stop cancels the token.
	/// </summary>
	private void WaitAfterError(CancellationToken token, Exception error, Action<Exception> handler)
	{
		if (DateTime.Now - _lastError > RetryInterval())
		{
			_lastError = DateTime.Now;
			handler.SafeInvoke(error);
		}

		token.WaitHandle.WaitOne(RetryInterval());
	}

	/// <summary>
	/// Recomputes readiness on every listener change. With two listeners, one Online and one
	/// Opened, IsReady becomes false. An empty list gives true.
	/// </summary>
	private void OnListenerStateChanged(StreamListener listener, StreamState state)
	{
		this.LogInfo(ResourceStrings.GetString(-1381759678), listener, state);

		SetIsReady(_listeners.All(l => l.State == StreamState.Online));
	}

	/// <summary>
	/// The On… methods let nested listeners raise the private delegates.
	/// </summary>
	private void OnSchemeBegun(Scheme scheme)
	{
		_schemeBegun.SafeInvoke(scheme);
	}

	private void OnMessageReceived(Message message)
	{
		_messageReceived.SafeInvoke(message);
	}

	private void OnSchemeCleared(Scheme scheme, long revision)
	{
		_schemeCleared.SafeInvoke(scheme, revision);
	}

	private void OnSchemeCommitted(Scheme scheme)
	{
		_schemeCommitted.SafeInvoke(scheme);
	}

	private void OnError(Exception error)
	{
		_error.SafeInvoke(error);
	}

	public override string ToString()
	{
		return string.Format(ResourceStrings.GetString(-1381759627), _name);
	}

	#endregion
}
