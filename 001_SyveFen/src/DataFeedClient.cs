/*
 * Keeps one TCP session to a data server and turns its binary stream into updates of the shared
 * instrument list in AppSession. Connect sends a UTF-8 handshake. A background thread then reads
 * the one-byte login status and stays in ReceiveLoop, which sends each message by its leading type
 * byte to a Process method that reads exactly that message's fields. Outgoing frames are byte
 * arrays written under a lock on the writer. Subscriptions wait in a queue while another is
 * pending, and history series are requested one after another as each final block arrives. Read or
 * write failures queue Reconnect, which reopens the socket, resends time requests for subscribed
 * instruments and resumes both queues.
 */
using SyveFen;
using OBVENO.Common;
using OBVENO.Common.Collections;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Types;
using ChartWindows;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Instances keep per-connection state, but ServerProtocolVersion, LastLatency, LastMessageTime and
/// the sequence counter are static, so all instances share them.
/// </summary>
internal sealed class DataFeedClient : BaseLoggerSource
{
	/// <summary>
	/// Registers OnShutdown with the main window, draws sessionSeed, runs InitializeClient and
	/// stores the address; no socket is opened until Connect or ConnectToAddress.
	/// </summary>
	internal DataFeedClient(IPAddress ip)
	{
		ChartWindows.MainWindow.AddShutdownHandler(new Action(this.OnShutdown));
		// Random.Next(60, 170) excludes the upper bound, so sessionSeed lies between 60 and 169;
		// seeding with the current millisecond allows at most 1000 distinct sequences.
		Random random = new Random(DateTime.Now.Millisecond);
		this.sessionSeed = random.Next(60, 170);
		this.InitializeClient();
		this.serverAddress = ip;
	}

	/// <summary>
	/// Adds a handler without a lock: it builds the combined delegate from the value it read and
	/// retries if another thread replaced the field in between, so concurrent subscribers are not
	/// lost. Every Subscribe and Unsubscribe method here uses the same loop.
	/// </summary>
	public void SubscribeOrderResult(Action<CQGRequestParam, CQGResult> handler)
	{
		Action<CQGRequestParam, CQGResult> action = this.orderResultHandler;
		Action<CQGRequestParam, CQGResult> action2;
		do
		{
			action2 = action;
			Action<CQGRequestParam, CQGResult> value = (Action<CQGRequestParam, CQGResult>)Delegate.Combine(action2, handler);
			// CompareExchange returns the field's value from before the swap; if that differs from
			// the snapshot, the loop starts again with the newer value.
			action = Interlocked.CompareExchange<Action<CQGRequestParam, CQGResult>>(ref this.orderResultHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Delegate.Remove takes out the last occurrence of the handler; removing one that was never
	/// added leaves the field unchanged, and removing the only handler sets the field to null.
	/// </summary>
	public void UnsubscribeOrderResult(Action<CQGRequestParam, CQGResult> handler)
	{
		Action<CQGRequestParam, CQGResult> action = this.orderResultHandler;
		Action<CQGRequestParam, CQGResult> action2;
		do
		{
			action2 = action;
			Action<CQGRequestParam, CQGResult> value = (Action<CQGRequestParam, CQGResult>)Delegate.Remove(action2, handler);
			action = Interlocked.CompareExchange<Action<CQGRequestParam, CQGResult>>(ref this.orderResultHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Handlers receive each batch built by ProcessInstruments, after the batch has been added to
	/// AppSession.Instruments.
	/// </summary>
	public void SubscribeInstrumentsUpdated(Action<List<Instrument2>> handler)
	{
		Action<List<Instrument2>> action = this.instrumentsUpdatedHandler;
		Action<List<Instrument2>> action2;
		do
		{
			action2 = action;
			Action<List<Instrument2>> value = (Action<List<Instrument2>>)Delegate.Combine(action2, handler);
			action = Interlocked.CompareExchange<Action<List<Instrument2>>>(ref this.instrumentsUpdatedHandler, value, action2);
		}
		while (action != action2);
	}

	public void UnsubscribeInstrumentsUpdated(Action<List<Instrument2>> handler)
	{
		Action<List<Instrument2>> action = this.instrumentsUpdatedHandler;
		Action<List<Instrument2>> action2;
		do
		{
			action2 = action;
			Action<List<Instrument2>> value = (Action<List<Instrument2>>)Delegate.Remove(action2, handler);
			action = Interlocked.CompareExchange<Action<List<Instrument2>>>(ref this.instrumentsUpdatedHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Handlers receive the results raised by the login, receive, disconnect and reconnect paths,
	/// such as Connected, Disconnected and LoginFailed.
	/// </summary>
	public void SubscribeConnectionResult(Action<ConnectionResult> handler)
	{
		Action<ConnectionResult> action = this.connectionResultHandler;
		Action<ConnectionResult> action2;
		do
		{
			action2 = action;
			Action<ConnectionResult> value = (Action<ConnectionResult>)Delegate.Combine(action2, handler);
			action = Interlocked.CompareExchange<Action<ConnectionResult>>(ref this.connectionResultHandler, value, action2);
		}
		while (action != action2);
	}

	public void UnsubscribeConnectionResult(Action<ConnectionResult> handler)
	{
		Action<ConnectionResult> action = this.connectionResultHandler;
		Action<ConnectionResult> action2;
		do
		{
			action2 = action;
			Action<ConnectionResult> value = (Action<ConnectionResult>)Delegate.Remove(action2, handler);
			action = Interlocked.CompareExchange<Action<ConnectionResult>>(ref this.connectionResultHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Handlers receive history progress text from ApplyHistory, and an empty string when a
	/// session's history is complete.
	/// </summary>
	public void SubscribeLogMessage(Action<string> handler)
	{
		Action<string> action = this.logMessageHandler;
		Action<string> action2;
		do
		{
			action2 = action;
			Action<string> value = (Action<string>)Delegate.Combine(action2, handler);
			action = Interlocked.CompareExchange<Action<string>>(ref this.logMessageHandler, value, action2);
		}
		while (action != action2);
	}

	public void UnsubscribeLogMessage(Action<string> handler)
	{
		Action<string> action = this.logMessageHandler;
		Action<string> action2;
		do
		{
			action2 = action;
			Action<string> value = (Action<string>)Delegate.Remove(action2, handler);
			action = Interlocked.CompareExchange<Action<string>>(ref this.logMessageHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// The flag is a plain field read and written without a lock; Send polls it, and Reconnect uses
	/// it to decide whether to report Disconnected.
	/// </summary>
	public bool IsConnected()
	{
		return this.connected;
	}

	public void SetConnected(bool value)
	{
		this.connected = value;
	}

	/// <summary>
	/// The counter is static and guarded by its own lock, so all instances share one sequence; the
	/// first call returns 1.
	/// </summary>
	public static int NextSequence()
	{
		lock (DataFeedClient.sequenceLock)
		{
			DataFeedClient.sequence++;
			return DataFeedClient.sequence;
		}
	}

	// The bodies of OnShutdown, SolveChallenge and InitializeClient ran in the obfuscator's VM (ResourceLoader), not rebuilt.
	private void OnShutdown()
	{
	}

	/// <summary>
	/// Builds the credential string, then opens the socket and does the handshake on the calling
	/// thread, so network failures from OpenConnection reach the caller. Only the login reply is
	/// read on the new thread, which is a background thread and does not keep the process alive.
	/// </summary>
	public void Connect(string login, string password)
	{
		this.credentials = ResourceStrings.LookupString(-1879484464) + login + ResourceStrings.LookupString(-1879463052) + password;
		// Clearing the flag lets Reconnect dial again after an earlier Disconnect.
		this.disconnectRequested = false;
		this.OpenConnection(false);
		Thread thread = new Thread(new ThreadStart(this.ReceiveLoginResponse));
		thread.IsBackground = true;
		this.readThread = thread;
		this.readThread.Start();
	}

	/// <summary>
	/// Sends the handshake for both first connects and reconnects; the flag only picks the mode
	/// string. Each call replaces tcpClient, writer and reader without closing the old ones;
	/// Reconnect closes them before calling this.
	/// </summary>
	private void OpenConnection(bool reconnect)
	{
		object[] array = new object[4];
		array[0] = this.credentials;
		string format = ResourceStrings.LookupString(-1879459235);
		string mode;
		if (reconnect)
		{
			mode = ResourceStrings.LookupString(-1879445454);
		}
		else
		{
			mode = ResourceStrings.LookupString(-1879445470);
		}
		array[1] = mode;
		double num = AppSession.GetRefreshInterval();
		// InvariantCulture keeps a '.' decimal separator, so 0.5 is sent as "0.5" on every locale.
		array[2] = num.ToString(CultureInfo.InvariantCulture);
		array[3] = this.clientInfo;
		string value = string.Format(format, array);
		this.tcpClient = new TcpClient();
		// TcpClient.Connect blocks, and throws SocketException when port 6114 on the server cannot
		// be reached.
		this.tcpClient.Connect(this.serverAddress, 6114);
		this.writer = new BinaryWriter(this.tcpClient.GetStream());
		this.reader = new BinaryReader(this.tcpClient.GetStream());
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		// The frame is a 4-byte little-endian length written by BinaryWriter.Write(int), followed
		// by the UTF-8 bytes, so a 20-byte handshake goes out as 24 bytes.
		this.writer.Write(bytes.Count<byte>());
		this.writer.Write(bytes);
		this.writer.Flush();
		// The server answers with an 8-byte double. Later reads branch on it: above 1.2 a
		// challenge follows, above 1.3 instruments carry an exchange code, above 1.5 login carries
		// favorites, and above 1.6 candles are read with the extra flag. Start and stop update
		// messages are sent from 1.2 on.
		DataFeedClient.ServerProtocolVersion = this.reader.ReadDouble();
		bool flag = DataFeedClient.ServerProtocolVersion > 1.2;
		if (flag)
		{
			// At exactly 1.2 this step is skipped; at 1.3 the 16 challenge bytes are read and the
			// bytes returned by SolveChallenge are written back without a length prefix.
			byte[] challenge = this.reader.ReadBytes(16);
			byte[] answer = DataFeedClient.SolveChallenge(challenge);
			this.writer.Write(answer);
		}
	}

	private static byte[] SolveChallenge(byte[] challenge)
	{
		throw new NotSupportedException();
	}

	private void InitializeClient()
	{
	}

	/// <summary>
	/// Sets disconnectRequested first, so a Reconnect queued by the ending read thread stops before
	/// reopening the socket. Any exception is logged at debug level and skips the remaining steps,
	/// including the Disconnected notification.
	/// </summary>
	public void Disconnect()
	{
		try
		{
			this.disconnectRequested = true;
			this.readThread.Abort();
			this.writer.Close();
			this.reader.Close();
			this.tcpClient.Close();
			// Disconnected is raised only when the client was connected, so a second Disconnect
			// call stays silent.
			bool flag = !this.IsConnected();
			if (!flag)
			{
				this.SetConnected(false);
				Action<ConnectionResult> action = this.connectionResultHandler;
				bool flag2 = action != null;
				if (flag2)
				{
					action(ConnectionResult.Disconnected);
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// IPAddress.Parse throws FormatException for bad text before any state changes. The reconnect
	/// runs on the thread pool with force set, so it proceeds even when the client is already
	/// disconnected.
	/// </summary>
	public void ConnectToAddress(string address)
	{
		this.serverAddress = IPAddress.Parse(address);
		this.disconnectRequested = false;
		ThreadPool.QueueUserWorkItem(delegate(object state)
		{
			this.Reconnect(true);
		});
	}

	/// <summary>
	/// Runs on the thread started by Connect. Status 2 means success, 11 a duplicated demo session,
	/// 1 a failed login and 3 an outdated program. For 2 and 11 this thread goes on into
	/// ReceiveLoop; any other value marks the client disconnected and ends the thread.
	/// </summary>
	private void ReceiveLoginResponse()
	{
		try
		{
			byte b = this.reader.ReadByte();
			bool flag = b == 2;
			if (flag)
			{
				// On success the payload follows in this order: permission byte, trading byte,
				// feed type byte, 4-byte server time and, above protocol 1.5, a long favorites
				// string.
				AppSession.SetAccountPermission((AccountPermission)this.reader.ReadByte());
				byte b2 = this.reader.ReadByte();
				// Only 1 turns trading on; any other value leaves the earlier setting in place.
				bool flag2 = b2 == 1;
				if (flag2)
				{
					AppSession.SetTradingEnabled(true);
				}
				b2 = this.reader.ReadByte();
				// Feed type values 0, 1 and 2 map to client, server and both; any other value
				// keeps the current type.
				bool flag3 = b2 == 0;
				if (flag3)
				{
					AppSession.SetDataFeedType(DataFeedType.ClientDataFeed);
				}
				bool flag4 = b2 == 1;
				if (flag4)
				{
					AppSession.SetDataFeedType(DataFeedType.OurFeedFromServer);
				}
				bool flag5 = b2 == 2;
				if (flag5)
				{
					AppSession.SetDataFeedType(DataFeedType.Both);
				}
				int serverTime = this.reader.ReadInt32();
				// Latency is the converted local time minus the server's value in the same unit:
				// with a local value of 1000 and 998 from the server, LastLatency becomes 2.
				int value = TimeHelper.ConvertTime(DateTime.Now) - serverTime;
				bool flag6 = DataFeedClient.ServerProtocolVersion > 1.5;
				if (flag6)
				{
					string text = this.ReadLongString();
					// Empty and whitespace-only entries are dropped, so "ES,,NQ" yields ES and NQ;
					// entries are not trimmed.
					AppSession.favoriteSymbols = text.Split(new char[] { ',' }).Where(DataFeedClient.IsNotBlank).ToList<string>();
				}
				// Latency and the connected state are set only after the optional favorites read,
				// so a failure there leaves both unchanged.
				DataFeedClient.LastLatency = value;
				this.SetConnected(true);
				OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.Connected);
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879453885), new object[0]);
			}
			else
			{
				bool flag7 = b == 11;
				if (flag7)
				{
					AppSession.SetDataFeedType(DataFeedType.ClientDataFeed);
					// A duplicated demo session still counts as connected, but with the default
					// permission, trading off and the client feed type.
					AppSession.SetAccountPermission(default(AccountPermission));
					AppSession.SetTradingEnabled(false);
					this.SetConnected(true);
					OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.DublicatedDemo);
					LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484865), new object[0]);
				}
				else
				{
					bool flag8 = b == 1;
					if (flag8)
					{
						OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.LoginFailed);
						LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484887), new object[0]);
					}
					bool flag9 = b == 3;
					if (flag9)
					{
						OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.ProgramIsOutdated);
						LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484922), new object[0]);
					}
					// A failed or outdated login ends the thread here without queuing a reconnect.
					this.SetConnected(false);
					return;
				}
			}
			this.ReceiveLoop();
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			// Reconnect is queued unforced, so it returns at once unless the client was already
			// marked connected.
			this.ScheduleReconnect();
		}
	}

	/// <summary>
	/// Reads messages until an exception, holding the reader lock for each whole message so the
	/// type byte and its payload are read together. Each Process method must read exactly its
	/// message's bytes, since the stream has no framing beyond the type byte. Codes not listed read
	/// nothing more.
	/// </summary>
	private void ReceiveLoop()
	{
		try
		{
			for (;;)
			{
				lock (this.reader)
				{
					byte messageType = this.reader.ReadByte();
					DateTime now;
					// After message 15 the timestamp stays at default for every later message.
					bool flag = this.serverClosed;
					if (flag)
					{
						now = default(DateTime);
					}
					else
					{
						now = DateTime.Now;
					}
					DataFeedClient.LastMessageTime = now;
					switch (messageType)
					{
					case 3:
						this.ProcessInstruments();
						break;
					case 4:
						this.ProcessTicks();
						break;
					case 5:
						this.ProcessSubscriptionComplete();
						break;
					case 6:
						this.ProcessCandleUpdate();
						break;
					case 9:
						this.ProcessBlackBox();
						break;
					case 10:
						this.ProcessMarketDepth();
						break;
					case 11:
						// Codes 11 and 13 set a flag and then throw; the catch queues Reconnect,
						// which sees the flag, reports SecondConnection or Kicked and stops
						// without dialing again.
						this.MarkDuplicateSession();
						throw new Exception();
					case 13:
						this.MarkKicked();
						throw new Exception();
					case 15:
						// Message 15 sets serverClosed, which makes the Reconnect retry loop
						// return instead of dialing again.
						DataFeedClient.LastMessageTime = default(DateTime);
						this.MarkServerClosed();
						break;
					case 18:
						this.ProcessAccountInfo();
						break;
					case 19:
						this.ProcessHistory();
						break;
					case 20:
						this.ProcessSettings();
						break;
					case 22:
						this.ProcessRequestResponse();
						break;
					case 23:
						this.ProcessExchanges();
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Any failure, including a closed socket, is logged as an error and queues Reconnect.
			LoggerHelper.LogError(this, ex.Message, ex);
			this.ScheduleReconnect();
		}
	}

	/// <summary>
	/// Reads a JSON exchange list, saves exchanges whose code is not yet cached and fills Exchange
	/// on instruments that lack it. It then sets ExchangeInfo on every instrument from this
	/// message's list only; an instrument whose code is not in the list gets null and is logged.
	/// </summary>
	private void ProcessExchanges()
	{
		string json = this.ReadLongString();
		List<Exchange> list = JSONHelper.Deserialize<List<Exchange>>(json);
		foreach (Exchange current in list)
		{
			bool flag = AppSession.GetDataCache().TryGetExchange(current.ExchangeCode) != null;
			if (!flag)
			{
				// Existing cache entries are kept; only unknown codes are saved.
				AppSession.GetDataCache().Save(current.Clone(), false);
			}
		}
		foreach (Instrument2 instrument in AppSession.Instruments.Where((Instrument2 e) => e.Exchange == null))
		{
			instrument.Exchange = AppSession.GetDataCache().TryGetInstrumentExchange(instrument.Class, instrument.GetExchangeCode());
		}
		foreach (Instrument2 instrument2 in AppSession.Instruments)
		{
			// Copying the loop variable into target gives each lambda the instrument of its own
			// iteration.
			Instrument2 target = instrument2;
			target.ExchangeInfo = list.FirstOrDefault((Exchange e) => e.ExchangeCode == target.GetExchangeCode());
		}
		foreach (Instrument2 instrument3 in AppSession.Instruments.Where(DataFeedClient.HasNoExchangeInfo))
		{
			LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879483908), new object[]
			{
				instrument3.Name
			});
		}
	}

	/// <summary>
	/// Matches a JSON reply to a request registered by SendRequest. The text is parsed once as a
	/// base response to get the id, and again as the full response for its Result. Ids with no
	/// pending request are ignored, and a matched id is removed, so a repeated reply is not
	/// delivered twice.
	/// </summary>
	private void ProcessRequestResponse()
	{
		string json = this.ReadLongString();
		JsonBaseResponse jsonBaseResponse = JSONHelper.Deserialize<JsonBaseResponse>(json);
		bool flag = this.pendingRequests.ContainsKey(jsonBaseResponse.id);
		if (flag)
		{
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483954), new object[]
			{
				jsonBaseResponse.id
			});
			CQGRequestParam parameters = this.pendingRequests[jsonBaseResponse.id];
			this.pendingRequests.Remove(jsonBaseResponse.id);
			CQGResponse cqgresponse = JSONHelper.Deserialize<CQGResponse>(json);
			OBVENO.Common.Extensions.SafeInvoke<CQGRequestParam, CQGResult>(this.orderResultHandler, parameters, cqgresponse.Result);
		}
	}

	private void MarkServerClosed()
	{
		this.serverClosed = true;
	}

	/// <summary>
	/// The flag also makes Send stop waiting for a connection, and makes Reconnect report
	/// SecondConnection.
	/// </summary>
	private void MarkDuplicateSession()
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483992), new object[0]);
		this.HasDuplicateSession = true;
	}

	/// <summary>
	/// Reconnect sees IsKicked and reports Kicked instead of reopening the socket.
	/// </summary>
	private void MarkKicked()
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484019), new object[0]);
		this.IsKicked = true;
	}

	/// <summary>
	/// The payload is a 4-byte time and a byte where 1 means Live; any other value leaves Demo.
	/// </summary>
	private void ProcessAccountInfo()
	{
		DateTime dateTime = TimeHelper.ConvertTime(this.reader.ReadInt32());
		AccountType accountType = AccountType.Demo;
		byte b = this.reader.ReadByte();
		bool flag = b == 1;
		if (flag)
		{
			accountType = AccountType.Live;
		}
		AppSession.SetExpiryDate(dateTime);
		AppSession.AccountType = accountType;
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484048), new object[]
		{
			accountType,
			dateTime
		});
	}

	/// <summary>
	/// The header is interval, instrument id and item count, 4 bytes each. Each item is a 4-byte
	/// time, an 8-byte level and a 1-byte type, so two items take 26 bytes after the 12-byte
	/// header. All items are read before the lookup, so the stream stays aligned when the
	/// instrument is unknown.
	/// </summary>
	private void ProcessBlackBox()
	{
		int interval = this.reader.ReadInt32();
		int instrumentId = this.reader.ReadInt32();
		int count = this.reader.ReadInt32();
		List<BlackBoxItem> list = new List<BlackBoxItem>();
		for (int j = 0; j < count; j++)
		{
			DateTime time = TimeHelper.ConvertTime(this.reader.ReadInt32());
			double level = this.reader.ReadDouble();
			byte type = this.reader.ReadByte();
			BlackBoxItem blackBoxItem = new BlackBoxItem();
			blackBoxItem.Time = time;
			blackBoxItem.Level = level;
			blackBoxItem.Type = type;
			list.Add(blackBoxItem);
		}
		try
		{
			Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentId);
			bool flag = instrument != null;
			if (flag)
			{
				instrument.AddBlackBoxItems(list, interval);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// All ticks are read first so the stream stays aligned. They are applied only when the
	/// instrument's source matches an enabled feed: a server instrument needs the server feed, any
	/// other instrument the client feed. Otherwise they are dropped.
	/// </summary>
	private void ProcessTicks()
	{
		int instrumentId = this.reader.ReadInt32();
		int count = this.reader.ReadInt32();
		List<Tick> list = new List<Tick>();
		for (int i = 0; i < count; i++)
		{
			list.Add(new Tick(this.reader));
		}
		try
		{
			Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentId);
			bool flag = instrument != null;
			if (flag)
			{
				bool flag2 = instrument.IsServerInstrument() && AppSession.GetFeedClient().IsServerFeedEnabled();
				if (flag2)
				{
					instrument.ApplyTicks(list);
				}
				else
				{
					bool flag3 = !instrument.IsServerInstrument() && AppSession.GetFeedClient().IsClientFeedEnabled();
					if (flag3)
					{
						instrument.ApplyTicks(list);
					}
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Same source-and-feed rule as ProcessTicks; an empty depth list or an unknown instrument is
	/// read and then dropped.
	/// </summary>
	private void ProcessMarketDepth()
	{
		int instrumentId = this.reader.ReadInt32();
		Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentId);
		int count = this.reader.ReadInt32();
		List<OBVENOMarketDepthEventArgs> list = new List<OBVENOMarketDepthEventArgs>();
		for (int i = 0; i < count; i++)
		{
			OBVENOMarketDepthEventArgs item = new OBVENOMarketDepthEventArgs(this.reader);
			list.Add(item);
		}
		try
		{
			bool flag = list.Count != 0 && instrument != null;
			if (flag)
			{
				bool flag2 = instrument.IsServerInstrument() && AppSession.GetFeedClient().IsServerFeedEnabled();
				if (flag2)
				{
					instrument.ApplyMarketDepth(list);
				}
				else
				{
					bool flag3 = !instrument.IsServerInstrument() && AppSession.GetFeedClient().IsClientFeedEnabled();
					if (flag3)
					{
						instrument.ApplyMarketDepth(list);
					}
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Ends one subscription and starts the next. The instrument is told its subscription completed
	/// at the sent time, the pending slot is freed when it holds this id, and the first queued id
	/// is subscribed. With an empty queue, interrupted history requests restart instead.
	/// </summary>
	private void ProcessSubscriptionComplete()
	{
		int instrumentId = this.reader.ReadInt32();
		Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentId);
		DateTime time = TimeHelper.ConvertTime(this.reader.ReadInt32());
		try
		{
			bool flag = instrument != null;
			if (flag)
			{
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484107), new object[]
				{
					instrument.Name
				});
				instrument.CompleteSubscription(time);
			}
		}
		catch (Exception exception)
		{
			LoggerHelper.LogError(this, string.Empty, exception);
		}
		lock (this.subscriptionQueue)
		{
			// If the id does not match the pending one, the slot stays taken, and
			// SubscribeInstrument below puts the dequeued id back at the end of the queue instead
			// of sending it.
			bool flag2 = this.pendingSubscription == instrumentId;
			if (flag2)
			{
				this.pendingSubscription = -1;
			}
			bool flag3 = CollectionChecks.HasItems<int>(this.subscriptionQueue);
			if (flag3)
			{
				int item = this.subscriptionQueue.First<int>();
				this.subscriptionQueue.Remove(item);
				// SubscribeInstrument may take subscriptionQueue again while this lock is held,
				// because Monitor locks are reentrant on the same thread.
				this.SubscribeInstrument(item);
			}
			else
			{
				this.RestartHistoryRequests();
			}
		}
	}

	/// <summary>
	/// The payload is a kind byte, a 4-byte period, a 4-byte instrument id and a candle read with
	/// the flag set above protocol 1.6; all three numbers are passed to UpdateCandle.
	/// </summary>
	private void ProcessCandleUpdate()
	{
		byte b = this.reader.ReadByte();
		int periodValue = this.reader.ReadInt32();
		int instrumentId = this.reader.ReadInt32();
		Candle candle = new Candle(this.reader, DataFeedClient.ServerProtocolVersion > 1.6);
		try
		{
			Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentId);
			bool flag = instrument != null;
			if (flag)
			{
				instrument.UpdateCandle(candle, periodValue, b);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
		}
	}

	public void SubscribeInstrumentAdded(Action<Instrument2> handler)
	{
		Action<Instrument2> action = this.instrumentAddedHandler;
		Action<Instrument2> action2;
		do
		{
			action2 = action;
			Action<Instrument2> value = (Action<Instrument2>)Delegate.Combine(action2, handler);
			action = Interlocked.CompareExchange<Action<Instrument2>>(ref this.instrumentAddedHandler, value, action2);
		}
		while (action != action2);
	}

	public void UnsubscribeInstrumentAdded(Action<Instrument2> handler)
	{
		Action<Instrument2> action = this.instrumentAddedHandler;
		Action<Instrument2> action2;
		do
		{
			action2 = action;
			Action<Instrument2> value = (Action<Instrument2>)Delegate.Remove(action2, handler);
			action = Interlocked.CompareExchange<Action<Instrument2>>(ref this.instrumentAddedHandler, value, action2);
		}
		while (action != action2);
	}

	/// <summary>
	/// Each record is read field by field in the server's order: symbol, name, flag byte, exchange,
	/// description, tick size, two ints, a double, class, symbol type and, above protocol 1.3, an
	/// exchange code. A record that fails to build is logged and skipped; its bytes are already
	/// read, so the next record stays aligned.
	/// </summary>
	private void ProcessInstruments()
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484130), new object[0]);
		List<Instrument2> list = new List<Instrument2>();
		int count = this.reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			string securityShortName = this.ReadShortString();
			string name = this.ReadShortString();
			byte b = this.reader.ReadByte();
			string exchange = this.ReadShortString();
			string description = this.ReadShortString();
			double priceStep = this.reader.ReadDouble();
			int num = this.reader.ReadInt32();
			int num2 = this.reader.ReadInt32();
			double num3 = this.reader.ReadDouble();
			string instrumentClass = this.ReadShortString();
			SymbolType symbolType = (SymbolType)this.reader.ReadInt32();
			// Servers at 1.3 or below send no exchange code, so a fixed resource string is used
			// instead.
			string text = (DataFeedClient.ServerProtocolVersion > 1.3) ? this.ReadShortString() : ResourceStrings.LookupString(-1879484163);
			try
			{
				// The constructor takes the second int, then the double, then the first int, not
				// in read order; a flag byte of 1 becomes true.
				Instrument2 instrument = new Instrument2(securityShortName, name, num2, num3, num, instrumentClass, DateTime.MinValue, b == 1);
				instrument.ExchangeName = exchange;
				instrument.Description = description;
				instrument.TickSize = priceStep;
				instrument.Type = symbolType;
				instrument.SetExchangeCode(text);
				instrument.Exchange = AppSession.GetDataCache().TryGetInstrumentExchange(securityShortName, text);
				// instrumentAddedHandler fires once per instrument, before the batch is added to
				// AppSession.Instruments; instrumentsUpdatedHandler fires once after that.
				OBVENO.Common.Extensions.SafeInvoke<Instrument2>(this.instrumentAddedHandler, instrument);
				list.Add(instrument);
			}
			catch (Exception exception)
			{
				LoggerHelper.LogError(this, string.Empty, exception);
			}
		}
		try
		{
			AppSession.Instruments.AddRange(list);
			OBVENO.Common.Extensions.SafeInvoke<List<Instrument2>>(this.instrumentsUpdatedHandler, list);
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484190), new object[]
			{
				list.Count
			});
		}
		catch (Exception exception2)
		{
			LoggerHelper.LogError(this, string.Empty, exception2);
		}
	}

	/// <summary>
	/// The whole message is one long string, passed to TimeSalesIndicator.LoadSettings.
	/// </summary>
	private void ProcessSettings()
	{
		TimeSalesIndicator.LoadSettings(this.ReadLongString());
	}

	/// <summary>
	/// The header is series id, instrument id, candle count and a final byte where 1 ends the
	/// series. A missing group or instrument is only logged; the candles are still read so the
	/// stream stays aligned, and ApplyHistory then drops them.
	/// </summary>
	private void ProcessHistory()
	{
		try
		{
			int seriesId = this.reader.ReadInt32();
			int instrumentKey = this.reader.ReadInt32();
			int count = this.reader.ReadInt32();
			bool final = this.reader.ReadByte() == 1;
			Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentKey);
			List<Candle> list = new List<Candle>();
			CandleGroup group = null;
			lock (this.pendingGroups)
			{
				// Groups are matched by their source period against the series id.
				group = this.pendingGroups.FirstOrDefault((CandleGroup e) => e.Source.period == seriesId);
			}
			bool flag = group == null;
			if (flag)
			{
				LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879484221), new object[]
				{
					seriesId
				});
			}
			bool flag2 = instrument == null;
			if (flag2)
			{
				LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879484248), new object[]
				{
					instrumentKey
				});
			}
			int progressCounter = 0;
			for (int i = 0; i < count; i++)
			{
				progressCounter++;
				Candle candle = new Candle(this.reader, DataFeedClient.ServerProtocolVersion > 1.6);
				// The counter rises before the test, so progress is reported on the 51st candle
				// and again 51 candles later: with 120 candles, reports come at indexes 50 and
				// 101.
				bool flag3 = progressCounter > 50;
				if (flag3)
				{
					bool flag4 = instrument != null;
					if (flag4)
					{
						instrument.ReportHistoryProgress(candle.BeginTime, seriesId);
					}
					progressCounter = 0;
				}
				list.Add(candle);
			}
			this.ApplyHistory(group, instrument, final, list);
			bool flag5 = final;
			if (flag5)
			{
				// Only a final block advances the queue, which makes series download one after
				// another.
				this.RequestNextHistory();
			}
		}
		catch (Exception exception)
		{
			LoggerHelper.LogError(this, string.Empty, exception);
		}
	}

	/// <summary>
	/// Marks the group as in progress, or on the final block clears it and drops it from
	/// pendingGroups, then gives the candles to the session that owns the group. When
	/// TryAppendCandles returns true, the session is removed and its collected candles go to the
	/// instrument; otherwise progress text goes to the log handlers.
	/// </summary>
	private void ApplyHistory(CandleGroup group, Instrument2 instrument, bool isFinal, List<Candle> candles)
	{
		try
		{
			bool flag = group == null;
			if (flag)
			{
				return;
			}
			// currentGroup lets RestartHistoryRequests clear and re-request a series cut off by a
			// reconnect.
			this.currentGroup = group;
			if (isFinal)
			{
				this.currentGroup = null;
				lock (this.pendingGroups)
				{
					this.pendingGroups.Remove(group);
				}
			}
			TradeSession session;
			lock (this.pendingSessions)
			{
				session = this.pendingSessions.FirstOrDefault((TradeSession s) => s.Series.Any((CandleGroup id) => id == group));
			}
			bool flag2 = session == null;
			if (flag2)
			{
				LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879484318), new object[]
				{
					group.Source.period
				});
				return;
			}
			bool flag3 = instrument == null;
			if (flag3)
			{
				return;
			}
			bool appended = session.TryAppendCandles(group, candles, isFinal, instrument);
			if (appended)
			{
				lock (this.pendingSessions)
				{
					this.pendingSessions.Remove(session);
				}
				// An empty string tells log handlers that the session is complete.
				OBVENO.Common.Extensions.SafeInvoke<string>(this.logMessageHandler, string.Empty);
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879484358), new object[]
				{
					session.period
				});
				instrument.ReportHistoryProgress(default(DateTime), session.period);
				instrument.SetHistoryCandles(session.CollectCandles(), session.period);
			}
			else
			{
				OBVENO.Common.Extensions.SafeInvoke<string>(this.logMessageHandler, string.Format(ResourceStrings.LookupString(-1879484405), session.candleCount, session.period, instrument.Name));
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879483449), ex);
		}
	}

	/// <summary>
	/// Long strings carry a 4-byte length prefix, so their size is not limited to a byte.
	/// </summary>
	private string ReadLongString()
	{
		int count = this.reader.ReadInt32();
		return Encoding.UTF8.GetString(this.reader.ReadBytes(count));
	}

	/// <summary>
	/// Short strings carry a 1-byte length, so they hold at most 255 UTF-8 bytes.
	/// </summary>
	private string ReadShortString()
	{
		byte count = this.reader.ReadByte();
		return Encoding.UTF8.GetString(this.reader.ReadBytes((int)count));
	}

	/// <summary>
	/// While another subscription is pending, the id is queued once and sent later from
	/// ProcessSubscriptionComplete. An id already in subscribedIds is not sent again. The message
	/// is type byte 1 followed by the 4-byte id, written straight to the writer without waiting for
	/// a connection.
	/// </summary>
	public void SubscribeInstrument(int instrumentId)
	{
		lock (this.subscriptionQueue)
		{
			bool flag = this.pendingSubscription != -1;
			if (flag)
			{
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483487), new object[]
				{
					instrumentId
				});
				bool flag2 = !this.subscriptionQueue.Contains(instrumentId);
				if (flag2)
				{
					this.subscriptionQueue.Add(instrumentId);
				}
				return;
			}
			this.pendingSubscription = instrumentId;
			lock (this.subscribedIds)
			{
				bool flag3 = this.subscribedIds.Contains(instrumentId);
				if (flag3)
				{
					// For an already subscribed id the slot is freed at once; the queue is not
					// advanced here.
					this.pendingSubscription = -1;
					return;
				}
				this.subscribedIds.Add(instrumentId);
			}
		}
		// The request is sent even when the id is not in AppSession.Instruments; BeginSubscription
		// runs only for a known instrument.
		lock (this.writer)
		{
			Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 e) => e.InstrumentId == instrumentId);
			bool flag4 = instrument != null;
			if (flag4)
			{
				instrument.BeginSubscription();
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483545), new object[]
				{
					instrument.Name
				});
			}
			this.writer.Write((byte)1);
			this.writer.Write(instrumentId);
			this.writer.Flush();
		}
	}

	/// <summary>
	/// Message 5 carries the id and the 8-byte DateTime.Ticks value, not the TimeHelper integer
	/// used elsewhere. Reconnect calls this while already holding the writer lock, which Monitor
	/// allows on the same thread.
	/// </summary>
	public void SendTimeRequest(int instrumentId, DateTime time)
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483579), new object[]
		{
			instrumentId,
			time
		});
		lock (this.writer)
		{
			this.writer.Write((byte)5);
			this.writer.Write(instrumentId);
			this.writer.Write(time.Ticks);
			this.writer.Flush();
		}
	}

	/// <summary>
	/// Locks on the instance itself; ids start at 1 and count per instance, unlike the static
	/// NextSequence.
	/// </summary>
	public int NextRequestId()
	{
		lock (this)
		{
			this.requestId++;
			return this.requestId;
		}
	}

	/// <summary>
	/// Below protocol 1.2 nothing is sent. The frame is 6 bytes: code 17, the id in BitConverter's
	/// machine byte order, and 1 or 0 for enable. Send waits for a connection first.
	/// </summary>
	public void SendStartUpdates(Instrument2 instrument, bool enable)
	{
		bool flag = !(DataFeedClient.ServerProtocolVersion >= 1.2);
		if (!flag)
		{
			List<byte> list = new List<byte>
			{
				17
			};
			list.AddRange(BitConverter.GetBytes(instrument.InstrumentId));
			list.Add((byte)(enable ? 1 : 0));
			this.Send(list.ToArray(), false);
		}
	}

	/// <summary>
	/// Same frame as SendStartUpdates, with code 18.
	/// </summary>
	public void SendStopUpdates(Instrument2 instrument, bool enable)
	{
		bool flag = !(DataFeedClient.ServerProtocolVersion >= 1.2);
		if (!flag)
		{
			List<byte> list = new List<byte>
			{
				18
			};
			list.AddRange(BitConverter.GetBytes(instrument.InstrumentId));
			list.Add((byte)(enable ? 1 : 0));
			this.Send(list.ToArray(), false);
		}
	}

	/// <summary>
	/// The id is stored in pendingRequests before sending, so ProcessRequestResponse can match a
	/// reply that arrives quickly. The frame is code 16 followed by the bytes of the serialized
	/// JSON.
	/// </summary>
	public void SendRequest(CQGRequestParam parameters)
	{
		int id = this.NextRequestId();
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483632), new object[]
		{
			id
		});
		this.pendingRequests.Add(id, parameters);
		CQGRequest cqgrequest = new CQGRequest();
		((JsonBaseRequest)cqgrequest).Method = ResourceStrings.LookupString(-1879483660);
		((JsonBaseRequest)cqgrequest).id = id;
		cqgrequest.Params = parameters;
		string str = JSONHelper.Serialize<CQGRequest>(cqgrequest);
		List<byte> list = new List<byte>
		{
			16
		};
		list.AddRange(OBVENO.Common.StringExtensions.ToByteArray(str));
		this.Send(list.ToArray(), false);
	}

	/// <summary>
	/// Copies the trade into a flat object with the login and a version string chosen by account
	/// permission, serializes it to JSON and sends it after code 15. Any exception, such as from a
	/// trade without portfolio or security, is swallowed, so the trade is then not sent.
	/// </summary>
	public void SendTrade(MyTrade trade, bool isOpening)
	{
		try
		{
			SimpleMyTrade simpleMyTrade = new SimpleMyTrade();
			simpleMyTrade.AccountID = trade.Portfolio.AccountID;
			simpleMyTrade.Id = trade.Id;
			simpleMyTrade.OrderDirection = trade.OrderDirection;
			simpleMyTrade.Price = trade.Price;
			simpleMyTrade.Security = trade.Security.Instrument;
			simpleMyTrade.Time = trade.Time;
			simpleMyTrade.Volume = trade.Volume;
			simpleMyTrade.FCMId = trade.Portfolio.FcmId;
			simpleMyTrade.IbId = trade.Portfolio.IbId;
			simpleMyTrade.OBVENOLogin = AppSession.Login;
			string atasversion;
			if (AppSession.GetAccountPermission() == AccountPermission.SystemProfiles)
			{
				atasversion = ResourceStrings.LookupString(-1879483665);
			}
			else
			{
				atasversion = ResourceStrings.LookupString(-1879482312);
			}
			simpleMyTrade.OBVENOVersion = atasversion;
			simpleMyTrade.Type = (isOpening ? ResourceStrings.LookupString(-1879456412) : ResourceStrings.LookupString(-1879456520));
			string value = JSONHelper.Serialize<SimpleMyTrade>(simpleMyTrade);
			List<byte> list = new List<byte>
			{
				15
			};
			list.AddRange(OBVENO.Common.StringExtensions.ToByteArray(value));
			this.Send(list.ToArray(), false);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// FillCacheGaps runs before the count of open groups. If no group is open, cached candles go
	/// straight to the instrument on a pool thread. Otherwise the open groups join pendingGroups
	/// and the session joins pendingSessions. A request is sent only when the queue was empty;
	/// otherwise the running chain reaches these groups after later final blocks.
	/// </summary>
	public void QueueHistoryRequest(TradeSession session)
	{
		try
		{
			AppSession.GetDisplaySettings().FillCacheGaps(session);
			bool flag = session.Series.Count((CandleGroup g) => !g.IsClosed) == 0;
			if (flag)
			{
				List<Candle> candles = session.CollectCandles();
				ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					try
					{
						session.instrument.ReportHistoryProgress(default(DateTime), session.period);
						session.instrument.SetHistoryCandles(candles, session.period);
					}
					catch (Exception exception)
					{
						LoggerHelper.LogError(this, string.Empty, exception);
					}
				});
				return;
			}
			bool wasEmpty;
			lock (this.pendingGroups)
			{
				wasEmpty = !CollectionChecks.HasItems<CandleGroup>(this.pendingGroups);
				this.pendingGroups.AddRange(session.Series.Where((CandleGroup g) => !g.IsClosed).ToList<CandleGroup>());
			}
			lock (this.pendingSessions)
			{
				this.pendingSessions.Add(session);
			}
			if (wasEmpty)
			{
				this.RequestNextHistory();
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
			// A failure here also queues Reconnect.
			this.ScheduleReconnect();
		}
	}

	/// <summary>
	/// Sends the head of pendingGroups without removing it; ApplyHistory removes it when its final
	/// block arrives. requestedGroups stops the same head from being sent twice until
	/// RestartHistoryRequests clears it.
	/// </summary>
	private void RequestNextHistory()
	{
		CandleGroup group;
		lock (this.pendingGroups)
		{
			group = CollectionChecks.FirstOrDefaultOfList<CandleGroup>(this.pendingGroups);
		}
		bool flag = group != null;
		if (flag)
		{
			lock (this.requestedGroups)
			{
				bool flag2 = this.requestedGroups.Contains(group);
				if (flag2)
				{
					return;
				}
				this.requestedGroups.Add(group);
			}
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483693), new object[]
			{
				group.Source.startTime,
				group.Source.endTime,
				group.Source.periodKind,
				group.Source.period
			});
			this.Send(group.Source.Serialize().ToArray(), false);
		}
	}

	/// <summary>
	/// The frame is 17 bytes: code 4, instrument id, period, and the two times as TimeHelper
	/// integers. It writes straight to the writer, so it does not wait for a connection and write
	/// errors reach the caller.
	/// </summary>
	public void SendHistoryRequest(int instrumentId, int period, DateTime from, DateTime to)
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483734), new object[]
		{
			from,
			to
		});
		lock (this.writer)
		{
			List<byte> list = new List<byte>();
			list.Add(4);
			list.AddRange(BitConverter.GetBytes(instrumentId));
			list.AddRange(BitConverter.GetBytes(period));
			list.AddRange(BitConverter.GetBytes(TimeHelper.ConvertTime(from)));
			list.AddRange(BitConverter.GetBytes(TimeHelper.ConvertTime(to)));
			this.writer.Write(list.ToArray());
			this.writer.Flush();
		}
	}

	/// <summary>
	/// Computes black-box items locally from the given series and adds them to the instrument;
	/// nothing is sent to the server.
	/// </summary>
	public void SendCandles(List<TimeStamped> items, int timeFrame, int instrumentId, int interval)
	{
		List<BlackBoxItem> datas = this.blackBoxSignals.CollectBlackBoxItemsVariant(items, timeFrame);
		Instrument2 instrument = AppSession.Instruments.FirstOrDefault((Instrument2 mx) => mx.InstrumentId == instrumentId);
		bool flag = instrument != null;
		if (flag)
		{
			instrument.AddBlackBoxItems(datas, interval);
		}
	}

	/// <summary>
	/// Unless forced, polls every 100 ms until connected or a duplicate session is flagged, so a
	/// call made during a reconnect blocks its thread. Write failures are logged and queue
	/// Reconnect instead of reaching the caller.
	/// </summary>
	private void Send(byte[] data, bool force)
	{
		if (!force)
		{
			while (!this.IsConnected() && !this.HasDuplicateSession)
			{
				Thread.Sleep(100);
			}
		}
		lock (this.writer)
		{
			try
			{
				this.writer.Write(data);
				this.writer.Flush();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
				this.ScheduleReconnect();
			}
		}
	}

	/// <summary>
	/// The frame is 10 bytes: code 19, the instrument id, four zero bytes and the interval as one
	/// byte.
	/// </summary>
	public void SendPriceInterval(Instrument2 instrument, AllPriceInterval interval)
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879483777), new object[]
		{
			interval
		});
		lock (this.writer)
		{
			List<byte> list = new List<byte>();
			list.Add(19);
			list.AddRange(BitConverter.GetBytes(instrument.InstrumentId));
			list.AddRange(BitConverter.GetBytes(0));
			list.Add((byte)interval);
			this.writer.Write(list.ToArray());
			this.writer.Flush();
		}
	}

	/// <summary>
	/// Queues an unforced Reconnect on a pool thread; it does nothing unless the client was marked
	/// connected.
	/// </summary>
	private void ScheduleReconnect()
	{
		ThreadPool.QueueUserWorkItem(new WaitCallback(this.ReconnectCallback));
	}

	/// <summary>
	/// Monitor.TryEnter does not wait, so while one thread holds reconnectLock, other attempts
	/// return at once; the holder keeps the lock through ReceiveLoop below. A requested disconnect,
	/// duplicate session or kick stops before dialing; otherwise the method retries every 2 seconds
	/// until a login succeeds.
	/// </summary>
	private void Reconnect(bool force)
	{
		bool flag = Monitor.TryEnter(this.reconnectLock);
		if (flag)
		{
			bool flag2 = !this.IsConnected() && !force;
			if (flag2)
			{
				Monitor.Exit(this.reconnectLock);
				return;
			}
			bool flag3 = this.IsConnected();
			if (flag3)
			{
				OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.Disconnected);
			}
			this.SetConnected(false);
			bool flag4 = this.disconnectRequested;
			if (flag4)
			{
				Monitor.Exit(this.reconnectLock);
				return;
			}
			try
			{
				// The old streams are closed before OpenConnection replaces them; errors from
				// objects already closed are only logged.
				this.writer.Close();
				this.reader.Close();
				this.tcpClient.Close();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			}
			bool flag5 = this.HasDuplicateSession;
			if (flag5)
			{
				OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.SecondConnection);
				Monitor.Exit(this.reconnectLock);
				return;
			}
			bool flag6 = this.IsKicked;
			if (flag6)
			{
				OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.Kicked);
				Monitor.Exit(this.reconnectLock);
				return;
			}
			while (!this.IsConnected())
			{
				bool flag7 = this.serverClosed;
				if (flag7)
				{
					return;
				}
				Thread.Sleep(2000);
				try
				{
					// Any failure in an attempt, from connecting to reading the status byte, is
					// swallowed, and the loop tries again after 2 seconds.
					this.OpenConnection(true);
					byte b = this.reader.ReadByte();
					bool flag8 = b == 2;
					if (flag8)
					{
						try
						{
							lock (this.writer)
							{
								foreach (Instrument2 instrument in AppSession.Instruments.Where((Instrument2 e) => e.IsSubscribed))
								{
									// For each subscribed instrument, the subscription state and
									// tick buffer are reset, and a time request carries the last
									// tick time to the server.
									instrument.ResetSubscription();
									instrument.TickBuffer.Reset();
									this.SendTimeRequest(instrument.InstrumentId, instrument.LastTickTime);
								}
							}
						}
						catch (Exception ex2)
						{
							LoggerHelper.LogDebug(this, ex2.Message, new object[0]);
						}
						// Connected must be set before SendStartUpdates, because Send waits for
						// IsConnected and would block this thread forever.
						this.SetConnected(true);
						OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.Connected);
						foreach (Instrument2 instrument2 in AppSession.Instruments.Where(DataFeedClient.IsSubscribedInstrument))
						{
							bool flag9 = instrument2.GetUpdateSubscriberCount() > 0;
							if (flag9)
							{
								this.SendStartUpdates(instrument2, true);
							}
						}
					}
					else
					{
						bool flag10 = b == 11;
						if (flag10)
						{
							this.SetConnected(true);
							OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.Connected);
						}
						else
						{
							bool flag11 = b == 1;
							if (flag11)
							{
								OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.LoginFailed);
								return;
							}
							// Status 3 reports ProgramIsOutdated but stays in the loop, so the
							// next attempt comes 2 seconds later.
							bool flag12 = b == 3;
							if (flag12)
							{
								OBVENO.Common.Extensions.SafeInvoke<ConnectionResult>(this.connectionResultHandler, ConnectionResult.ProgramIsOutdated);
							}
						}
					}
				}
				catch
				{
				}
			}
			// Queued subscriptions resume on a pool thread, since this thread goes on into
			// ReceiveLoop and stays there until the connection fails.
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				this.ResumeSubscriptions();
			});
			this.ReceiveLoop();
			Monitor.Exit(this.reconnectLock);
		}
	}

	/// <summary>
	/// Puts an interrupted pending id at the front of the queue, and removes queued ids from
	/// subscribedIds so SubscribeInstrument sends them again instead of skipping them. Then it
	/// frees the slot and starts the first queued id, or restarts history when the queue is empty.
	/// </summary>
	private void ResumeSubscriptions()
	{
		lock (this.subscriptionQueue)
		{
			bool flag = this.pendingSubscription != -1;
			if (flag)
			{
				bool flag2 = !this.subscriptionQueue.Contains(this.pendingSubscription);
				if (flag2)
				{
					this.subscriptionQueue.Insert(0, this.pendingSubscription);
				}
			}
			lock (this.subscribedIds)
			{
				foreach (int current in this.subscriptionQueue)
				{
					bool flag3 = this.subscribedIds.Contains(current);
					if (flag3)
					{
						this.subscribedIds.Remove(current);
					}
				}
			}
			this.pendingSubscription = -1;
			bool flag4 = CollectionChecks.HasItems<int>(this.subscriptionQueue);
			if (flag4)
			{
				int item = this.subscriptionQueue.First<int>();
				this.subscriptionQueue.Remove(item);
				this.SubscribeInstrument(item);
			}
			else
			{
				this.RestartHistoryRequests();
			}
		}
	}

	/// <summary>
	/// Clearing requestedGroups lets RequestNextHistory send the head group again; a request goes
	/// out only when a series was in progress, after its partial candles are discarded.
	/// </summary>
	private void RestartHistoryRequests()
	{
		lock (this.requestedGroups)
		{
			this.requestedGroups.Clear();
		}
		bool flag = this.currentGroup != null;
		if (flag)
		{
			this.currentGroup.CandleList.Clear();
			this.RequestNextHistory();
		}
	}

	public override string ToString()
	{
		return ResourceStrings.LookupString(-1879483798);
	}

	private static bool IsNotBlank(string value)
	{
		return !string.IsNullOrWhiteSpace(value);
	}

	private static bool HasNoExchangeInfo(Instrument2 instrument)
	{
		return instrument.ExchangeInfo == null;
	}

	private void ReconnectCallback(object state)
	{
		this.Reconnect(false);
	}

	private static bool IsSubscribedInstrument(Instrument2 instrument)
	{
		return instrument.IsSubscribed;
	}

	/// <summary>
	/// Stays 1 until a handshake replaces it; being static, it holds the value from the most recent
	/// handshake of any instance.
	/// </summary>
	public static double ServerProtocolVersion = 1d;

	private static readonly object sequenceLock = new object();

	private static int sequence = 0;

	private Action<CQGRequestParam, CQGResult> orderResultHandler;

	private Action<List<Instrument2>> instrumentsUpdatedHandler;

	private Action<ConnectionResult> connectionResultHandler;

	private Action<string> logMessageHandler;

	/// <summary>
	/// Maps request ids from SendRequest to their parameters until the matching reply arrives.
	/// </summary>
	private readonly SyncDictionary<int, CQGRequestParam> pendingRequests = new SyncDictionary<int, CQGRequestParam>();

	/// <summary>
	/// Instrument ids waiting to subscribe, in order; its lock also guards pendingSubscription.
	/// </summary>
	private readonly List<int> subscriptionQueue = new List<int>();

	/// <summary>
	/// Id of the subscription in flight, or -1 when there is none.
	/// </summary>
	private int pendingSubscription = -1;

	/// <summary>
	/// Ids already sent by SubscribeInstrument, guarded by their own lock, which is taken inside
	/// the subscriptionQueue lock.
	/// </summary>
	private readonly List<int> subscribedIds = new List<int>();

	private string clientInfo = string.Empty;

	public static int LastLatency;

	/// <summary>
	/// Time of the last received message, or default once the server has sent message 15.
	/// </summary>
	public static DateTime LastMessageTime;

	/// <summary>
	/// Set by message 11 and read without a lock by Send and Reconnect.
	/// </summary>
	public bool HasDuplicateSession;

	private bool connected;

	private int sessionSeed;

	private readonly BlackBoxSignals blackBoxSignals = new BlackBoxSignals();

	private string credentials = string.Empty;

	/// <summary>
	/// Set by Disconnect so Reconnect stops instead of dialing again; cleared by Connect and
	/// ConnectToAddress.
	/// </summary>
	private bool disconnectRequested;

	private IPAddress serverAddress;

	private TcpClient tcpClient;

	/// <summary>
	/// Also the lock object that keeps each outgoing frame whole.
	/// </summary>
	private BinaryWriter writer;

	/// <summary>
	/// Also the lock object that keeps each incoming message whole.
	/// </summary>
	private BinaryReader reader;

	private readonly object reconnectLock = new object();

	private Thread readThread;

	/// <summary>
	/// Set by message 15; once set, the Reconnect loop returns instead of retrying.
	/// </summary>
	private bool serverClosed;

	public bool IsKicked;

	/// <summary>
	/// Open history groups in request order; the head is the one being downloaded.
	/// </summary>
	private readonly List<CandleGroup> pendingGroups = new List<CandleGroup>();

	/// <summary>
	/// Sessions waiting for all their groups; each is removed once TryAppendCandles reports it
	/// complete.
	/// </summary>
	private readonly List<TradeSession> pendingSessions = new List<TradeSession>();

	/// <summary>
	/// Groups already sent, so RequestNextHistory does not send the head again.
	/// </summary>
	private List<CandleGroup> requestedGroups = new List<CandleGroup>();

	private Action<Instrument2> instrumentAddedHandler;

	/// <summary>
	/// Group whose history is being received, or null after its final block.
	/// </summary>
	private CandleGroup currentGroup;

	/// <summary>
	/// Last id returned by NextRequestId.
	/// </summary>
	private int requestId;
}
