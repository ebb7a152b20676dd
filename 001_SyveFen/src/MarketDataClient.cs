/*
 * Keeps a TCP link to a market-data server, sends it tick, history and bar requests, and hands
 * each reply to whoever asked for it. Requests wait in _messages in arrival order. ThreadFn sends
 * only the head of that list, and each reply handler removes its entry and queues ThreadFn again,
 * so requests go out one at a time. A receive loop on a pool thread reads a type byte and calls
 * the matching handler, and any exception leads to Reconnect. Connect retries until the handshake
 * succeeds, then starts that loop and resends the head request. Writes share the writer lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OBVENO.Types;
using OBVENO.Common;
using OBVENO.Common.Logging;
using ChartWindows;

public sealed class MarketDataClient : BaseLoggerSource
{
	/// <summary>
	/// Adds e without a lock: the combined delegate is stored only if the field still holds the
	/// value it was built from; otherwise the loop retries with the newer value.
	/// </summary>
	public void AddDataHandler(ObjectIndexHandler e)
	{
		ObjectIndexHandler handler = this.ObvenoCallBack;
		ObjectIndexHandler current;
		do
		{
			current = handler;
			ObjectIndexHandler value = (ObjectIndexHandler)Delegate.Combine(current, e);
			handler = Interlocked.CompareExchange(ref this.ObvenoCallBack, value, current);
		}
		while (handler != current);
	}

	/// <summary>
	/// Same compare-exchange retry loop as AddDataHandler, but with Delegate.Remove; removing a
	/// handler that is not in the chain leaves the chain unchanged.
	/// </summary>
	public void RemoveDataHandler(ObjectIndexHandler e)
	{
		ObjectIndexHandler handler = this.ObvenoCallBack;
		ObjectIndexHandler current;
		do
		{
			current = handler;
			ObjectIndexHandler value = (ObjectIndexHandler)Delegate.Remove(current, e);
			handler = Interlocked.CompareExchange(ref this.ObvenoCallBack, value, current);
		}
		while (handler != current);
	}

	/// <summary>
	/// Runs the parameterless Connect on a background thread, which does not keep the process
	/// alive. ServerAddress must already be set; until it is, each attempt throws and is retried
	/// every two seconds. The registered shutdown handler counts its calls in _onUpdate, and on
	/// every 300th call, if connected, it sends a single zero byte; the receive loop likewise skips
	/// zero bytes.
	/// </summary>
	public void Start()
	{
		this._patasClient = new Thread(new ThreadStart(this.Connect))
		{
			IsBackground = true
		};
		this._patasClient.Start();
		MainWindow.AddShutdownHandler(delegate
		{
			int num = this._onUpdate + 1;
			this._onUpdate = num;
			if (num != 300)
			{
				return;
			}
			this._onUpdate = 0;
			if (!this._isConnected)
			{
				return;
			}
			this.SendMessage(new List<byte>
			{
				0
			});
		});
	}

	/// <summary>
	/// Each message starts with a type byte, and the handler reads the rest of the payload from the
	/// same reader, so a handler that reads the wrong amount leaves the stream out of step. Unknown
	/// types are ignored without reading any payload. Any exception, including a closed stream or a
	/// reply with no matching request, ends the loop and triggers Reconnect.
	/// </summary>
	private void MessageReceived()
	{
		try
		{
			while (true)
			{
				byte b = this.reader.ReadByte();
				if (b == 0)
				{
					continue;
				}
				switch (b)
				{
				case 8:
					this.OnTicksLoaded();
					break;
				case 9:
					this.OnHistoryLoaded();
					break;
				case 10:
					this.OnTimeReplay();
					break;
				case 11:
					this.OnEmptyBarsLoaded();
					break;
				case 12:
					this.OnBarsLoaded();
					break;
				}
			}
		}
		catch (Exception exception)
		{
			LoggerHelper.LogError(this, string.Empty, exception);
			this.Reconnect();
		}
	}

	/// <summary>
	/// The reply holds the id, a bar count, the bars and a last-trade time in ticks. First throws
	/// if no queued request has this counter.
	/// </summary>
	private void OnBarsLoaded()
	{
		int id = this.reader.ReadInt32();
		TradeMarkerItem request;
		lock (this._messages)
		{
			request = (TradeMarkerItem)this._messages.First((CounterHolder a) => a.Counter == id);
			this._messages.Remove(request);
		}
		int num = this.reader.ReadInt32();
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879451032), new object[] { request.Counter, num });
		// The flag drops the first bar: list keeps every bar for the cache merge, and list2 keeps
		// all but the first. For example, 5 bars read gives list 5 bars and list2 4.
		bool flag = true;
		List<SerializedBar> list = new List<SerializedBar>();
		List<SerializedBar> list2 = new List<SerializedBar>();
		for (int i = 0; i < num; i++)
		{
			SerializedBar bar = new SerializedBar(this.reader);
			list.Add(bar);
			if (flag)
			{
				flag = false;
			}
			else
			{
				list2.Add(bar);
			}
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879451113), new object[] { request.Counter });
		DateTime lastTradeTime = new DateTime(this.reader.ReadInt64());
		lock (this._messages)
		{
			this._messages.Remove(request);
		}
		Tuple<List<SerializedBar>, DateTime> tuple = Tuple.Create(list2, lastTradeTime);
		// A request with a nonzero Kind is handled like a disabled one, so its bars skip the
		// cache.
		if (request.IsEnabled && request.Kind != 0)
		{
			request.IsEnabled = false;
		}
		// Without the cache, the source gets list2 and the server's last-trade time.
		if (!request.IsEnabled)
		{
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450117), new object[] { request.Counter });
			request.Source.RaiseChanged(tuple, request.Counter);
		}
		else
		{
			// IsHighlighted is set by SendBarsRequest when the window starts more than 15 days
			// past the cached range. If new bars arrived, the cache for the label is deleted
			// before the merge.
			if (request.IsHighlighted && list2.Count != 0)
			{
				AppSession.GetTradingSettings().DeleteCache(request.Label);
			}
			List<SerializedBar> barsData = AppSession.GetTradingSettings().MergeRecords(request.Label, list);
			// The merged set is cut to the requested window with inclusive bounds, and the
			// server's last-trade time is kept.
			List<SerializedBar> list3 = barsData.Where((SerializedBar a) => a.Time >= request.StartTime && a.Time <= request.EndTime).ToList<SerializedBar>();
			tuple = Tuple.Create(list3, tuple.Item2);
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450168), new object[] { request.Counter });
			request.Source.RaiseChanged(tuple, request.Counter);
		}
		// This hand-off is what moves the queue on to the next request.
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object a)
		{
			this.ThreadFn();
		}));
	}

	/// <summary>
	/// Apart from the id there is no payload. The source gets an empty list stamped with the local
	/// current time.
	/// </summary>
	private void OnEmptyBarsLoaded()
	{
		int id = this.reader.ReadInt32();
		TradeMarkerItem request;
		lock (this._messages)
		{
			request = (TradeMarkerItem)this._messages.First((CounterHolder a) => a.Counter == id);
			this._messages.Remove(request);
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450216), new object[] { request.Counter });
		Tuple<List<SerializedBar>, DateTime> tuple = new Tuple<List<SerializedBar>, DateTime>(new List<SerializedBar>(), DateTime.Now);
		request.Source.RaiseChanged(tuple, request.Counter);
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object a)
		{
			this.ThreadFn();
		}));
	}

	/// <summary>
	/// Reports a replay time for a pending bars request. The request is not removed and nothing is
	/// queued, so it stays pending until its bars arrive.
	/// </summary>
	private void OnTimeReplay()
	{
		int id = this.reader.ReadInt32();
		DateTime date = TimeHelper.ConvertTime(this.reader.ReadInt32());
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450281), new object[] { id, date });
		TradeMarkerItem request;
		lock (this._messages)
		{
			request = (TradeMarkerItem)this._messages.First((CounterHolder a) => a.Counter == id);
		}
		request.Instrument.RaiseDateChanged(date);
	}

	/// <summary>
	/// The reply holds the id, three ints passed on to OnDataReceived, a tick count and the ticks.
	/// The request stays in the list while the ticks are read and is removed only afterwards.
	/// </summary>
	private void OnTicksLoaded()
	{
		int id = this.reader.ReadInt32();
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450330), new object[] { id });
		TimeRangeSnapshot request;
		lock (this._messages)
		{
			request = (TimeRangeSnapshot)this._messages.First((CounterHolder a) => a.Counter == id);
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450393), new object[] { request });
		int num = this.reader.ReadInt32();
		int big = this.reader.ReadInt32();
		int num2 = this.reader.ReadInt32();
		List<Tick> list = new List<Tick>();
		Instrument2 instrument = request.Instrument;
		int num3 = 0;
		for (int i = 0; i < num2; i++)
		{
			num3++;
			Tick tick = new Tick(this.reader);
			// For instruments that support OI, the value sent in EcnId is moved to OI and EcnId is
			// reset to zero.
			if (instrument.SupportNumOI() && tick.ObvenoMarketData != null)
			{
				tick.OI = tick.ObvenoMarketData.EcnId;
				tick.ObvenoMarketData.EcnId = 0;
			}
			list.Add(tick);
			// A progress call reports the latest tick time every 1001 ticks, because num3 restarts
			// at zero each time. For example, 2500 ticks give calls after ticks 1001 and 2002.
			if (instrument != null && num3 > 1000)
			{
				instrument.OnDataReceivedPartial(tick.Time, id);
				num3 = 0;
			}
		}
		lock (this._messages)
		{
			this._messages.Remove(request);
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450410), new object[] { request.Counter });
		if (instrument != null)
		{
			instrument.OnDataReceived(list, id, num, big);
		}
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object a)
		{
			this.ThreadFn();
		}));
	}

	/// <summary>
	/// Same layout and loop as OnTicksLoaded, but for history requests and without the OI swap.
	/// </summary>
	private void OnHistoryLoaded()
	{
		int id = this.reader.ReadInt32();
		SessionRecord request;
		lock (this._messages)
		{
			request = (SessionRecord)this._messages.First((CounterHolder a) => a.Counter == id);
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450330), new object[] { request.Counter });
		int num = this.reader.ReadInt32();
		int big = this.reader.ReadInt32();
		int num2 = this.reader.ReadInt32();
		List<Tick> list = new List<Tick>();
		Instrument2 instrument = request.Key;
		int num3 = 0;
		for (int i = 0; i < num2; i++)
		{
			num3++;
			Tick tick = new Tick(this.reader);
			list.Add(tick);
			if (instrument != null && num3 > 1000)
			{
				instrument.OnDataReceivedPartial(tick.Time, request.Counter);
				num3 = 0;
			}
		}
		lock (this._messages)
		{
			this._messages.Remove(request);
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450436), new object[] { request.Counter });
		if (instrument != null)
		{
			instrument.OnDataReceived(list, request.Counter, num, big);
		}
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object a)
		{
			this.ThreadFn();
		}));
	}

	/// <summary>
	/// ThreadFn is queued only when the list was empty before this add; otherwise the handler of
	/// the pending reply sends the next request.
	/// </summary>
	public void EnqueueTickRequest(TimeRangeSnapshot message)
	{
		LoggerHelper.LogInfo(this, message.ToString(), new object[0]);
		bool flag;
		lock (this._messages)
		{
			flag = !CollectionChecks.HasItems(this._messages);
			this._messages.Add(message);
		}
		if (!flag)
		{
			return;
		}
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
		{
			this.ThreadFn();
		}));
	}

	public void EnqueueHistoryRequest(SessionRecord message)
	{
		LoggerHelper.LogInfo(this, message.ToString(), new object[0]);
		bool flag;
		lock (this._messages)
		{
			flag = !CollectionChecks.HasItems(this._messages);
			this._messages.Add(message);
		}
		if (!flag)
		{
			return;
		}
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
		{
			this.ThreadFn();
		}));
	}

	public void EnqueueBarsRequest(TradeMarkerItem message)
	{
		LoggerHelper.LogInfo(this, message.ToString(), new object[0]);
		bool flag;
		lock (this._messages)
		{
			flag = !CollectionChecks.HasItems(this._messages);
			this._messages.Add(message);
		}
		if (!flag)
		{
			return;
		}
		ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object _)
		{
			this.ThreadFn();
		}));
	}

	/// <summary>
	/// Sends the head request without removing it; the reply handler removes it later. While
	/// disconnected it returns, and Connect calls it once the link is up. On a send failure the
	/// request stays queued and is sent again after the reconnect.
	/// </summary>
	private void ThreadFn()
	{
		if (!this._isConnected)
		{
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450484), new object[0]);
			return;
		}
		CounterHolder message;
		lock (this._messages)
		{
			message = CollectionChecks.FirstOrDefaultOfList(this._messages);
		}
		if (message == null)
		{
			return;
		}
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450539), new object[0]);
		try
		{
			if (message is TimeRangeSnapshot)
			{
				this.SendTickRequest((TimeRangeSnapshot)message);
			}
			else if (message is SessionRecord)
			{
				this.SendHistoryRequest((SessionRecord)message);
			}
			else if (message is TradeMarkerItem)
			{
				this.SendBarsRequest((TradeMarkerItem)message);
			}
		}
		catch (Exception exception)
		{
			LoggerHelper.LogError(this, ResourceStrings.LookupString(-1879450550), new object[] { message.Counter, exception });
			this.Reconnect();
		}
	}

	/// <summary>
	/// Type 3 request. The field order must match what the server reads.
	/// </summary>
	private void SendTickRequest(TimeRangeSnapshot message)
	{
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450603), new object[] { message });
		lock (this.writer)
		{
			this.writer.Write((byte)3);
			this.writer.Write(message.Instrument.ProviderId);
			this.writer.Write(message.Counter);
			this.writer.Write(TimeHelper.ConvertTime(message.StartTime));
			this.writer.Write(TimeHelper.ConvertTime(message.EndTime));
			this.writer.Write(message.FirstBar);
			this.writer.Write(message.LastBar);
			this.writer.Flush();
		}
	}

	/// <summary>
	/// Type 4 request. Offset and Length are written as tick counts, and the instrument id goes
	/// last.
	/// </summary>
	private void SendHistoryRequest(SessionRecord message)
	{
		lock (this.writer)
		{
			this.writer.Write((byte)4);
			this.writer.Write(message.Key.ProviderId);
			this.writer.Write(message.Counter);
			this.writer.Write(TimeHelper.ConvertTime(message.StartTime));
			this.writer.Write(TimeHelper.ConvertTime(message.EndTime));
			this.writer.Write(message.Index);
			this.writer.Write(message.Offset.Ticks);
			this.writer.Write(message.Length.Ticks);
			this.writer.Write(message.Key.InstrumentId);
			this.writer.Flush();
		}
	}

	/// <summary>
	/// Reads the cached range for the label, either answers from the cache or narrows the window to
	/// the part not cached, and then sends a type 12 request.
	/// </summary>
	private void SendBarsRequest(TradeMarkerItem message)
	{
		DateTime newTimeStart = message.StartTime;
		DateTime newTimeEnd = message.EndTime;
		LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879450622), new object[] { message.Counter, message.Label });
		SessionRange range = AppSession.GetTradingSettings().ReadCacheInfo(message.Label);
		if (range.IsEnabled)
		{
			// When the whole window lies strictly inside the stored range, the reply is built
			// locally and nothing is sent. If the filter leaves no bars, DateTime.Now is the last time.
			if (this.IsDateInBounds(newTimeStart, range.StartTime, range.EndTime) && this.IsDateInBounds(newTimeEnd, range.StartTime, range.EndTime))
			{
				List<SerializedBar> bars = AppSession.GetTradingSettings().MergeRecords(message.Label, new List<SerializedBar>())
					.Where((SerializedBar a) => a.Time >= message.StartTime && a.Time <= message.EndTime)
					.ToList<SerializedBar>();
				Tuple<List<SerializedBar>, DateTime> data = new Tuple<List<SerializedBar>, DateTime>(bars, bars.Count != 0 ? bars[bars.Count - 1].Time : DateTime.Now);
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879449628), new object[] { message.Counter });
				lock (this._messages)
				{
					this._messages.Remove(message);
				}
				message.Source.RaiseChanged(data, message.Counter);
				ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object a)
				{
					this.ThreadFn();
				}));
				return;
			}
			// A start more than 15 days after the cached end marks the request, so OnBarsLoaded
			// clears the cache before merging.
			if (newTimeStart > range.EndTime.AddDays(15.0))
			{
				message.IsHighlighted = true;
			}
			// An end more than 15 days before the cached start disables the cache for this reply.
			if (newTimeEnd < range.StartTime.AddDays(-15.0))
			{
				message.IsEnabled = false;
			}
			// Only the first matching case applies. Example: the cache covers day 1 to day 10 and
			// the window is day 12 to day 20; the start lies within 15 days after the end, so it
			// becomes day 10 and only day 10 to day 20 is requested.
			if (this.IsDateInBounds(newTimeStart, range.EndTime, range.EndTime.AddDays(15.0)))
			{
				newTimeStart = range.EndTime;
			}
			else if (this.IsDateInBounds(newTimeEnd, range.StartTime.AddDays(-15.0), range.StartTime))
			{
				newTimeEnd = range.StartTime;
			}
			else if (this.IsDateInBounds(newTimeStart, range.StartTime, range.EndTime))
			{
				newTimeStart = range.EndTime;
			}
			else if (newTimeStart < range.StartTime && this.IsDateInBounds(newTimeEnd, range.StartTime, range.EndTime))
			{
				newTimeEnd = range.StartTime;
			}
		}
		lock (this.writer)
		{
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879449675), new object[]
			{
				message.Counter,
				newTimeStart,
				newTimeEnd
			});
			List<byte> list2 = new List<byte>();
			// The bars request is built as one buffer and written in a single call. The field
			// order and widths must match what the server parses: request type 12, counter,
			// the spread formula (int length, UTF-8), tick type, a one-byte point-value flag, index, start and end as Unix
			// timestamps, kind, suffix, offset, length and tick size.
			list2.Add(12);
			List<byte> list3 = list2;
			list3.AddRange(BitConverter.GetBytes(message.Counter));
			byte[] formula = System.Text.Encoding.UTF8.GetBytes(message.Instrument.NormalizedName);
			list3.AddRange(BitConverter.GetBytes(formula.Length));
			list3.AddRange(formula);
			list3.Add((byte)message.Instrument.Config.Type);
			list3.Add(message.Instrument.Config.IsCalculationByPointValue ? (byte)1 : (byte)0);
			list3.AddRange(BitConverter.GetBytes(message.Index));
			list3.AddRange(BitConverter.GetBytes(TimeHelper.ConvertToUnixTimestamp(newTimeStart)));
			list3.AddRange(BitConverter.GetBytes(TimeHelper.ConvertToUnixTimestamp(newTimeEnd)));
			list3.AddRange(BitConverter.GetBytes(message.Kind));
			list3.AddRange(BitConverter.GetBytes(message.Suffix));
			list3.AddRange(BitConverter.GetBytes(message.Offset));
			list3.AddRange(BitConverter.GetBytes(message.Length));
			list3.AddRange(BitConverter.GetBytes(message.Instrument.TickSize));
			this.writer.Write(list3.ToArray());
			this.writer.Flush();
		}
	}

	/// <summary>
	/// DoNotReconnect is set first, so a Reconnect caused by closing the streams does not open the
	/// link again. A failed Abort is ignored.
	/// </summary>
	public void Shutdown()
	{
		try
		{
			this.DoNotReconnect = true;
			this._patasClient.Abort();
		}
		catch
		{
		}
		try
		{
			this.writer.Close();
			this.reader.Close();
			this.client.Close();
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, ex.Message, new object[0]);
		}
	}

	/// <summary>
	/// Clears DoNotReconnect and connects through Reconnect on a pool thread.
	/// </summary>
	public void Connect(string address)
	{
		this.ServerAddress = IPAddress.Parse(address);
		this.DoNotReconnect = false;
		ThreadPool.QueueUserWorkItem(delegate(object e)
		{
			this.Reconnect();
		});
	}

	/// <summary>
	/// All the work runs on a pool thread. It marks the link down and, unless shut down, closes the
	/// old streams and connects again. Close errors are only logged at debug level.
	/// </summary>
	private void Reconnect()
	{
		ThreadPool.QueueUserWorkItem(delegate(object e)
		{
			this._isConnected = false;
			if (this.DoNotReconnect)
			{
				return;
			}
			LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879449786), new object[0]);
			try
			{
				this.writer.Close();
				this.reader.Close();
				this.client.Close();
			}
			catch (Exception exception)
			{
				LoggerHelper.LogDebug(this, exception.Message, new object[0]);
			}
			this.Connect();
		});
	}

	/// <summary>
	/// TryEnter lets only one caller run the retry loop; the others return at once. The handshake
	/// writes _clientId and reads the server's id, and failures retry every two seconds.
	/// </summary>
	private void Connect()
	{
		if (!Monitor.TryEnter(this._connectionLock))
		{
			return;
		}
		while (!this._isConnected)
		{
			try
			{
				this.client = new TcpClient();
				this.client.Connect(this.ServerAddress, 6121);
				this.writer = new BinaryWriter(this.client.GetStream());
				this.reader = new BinaryReader(this.client.GetStream());
				this.writer.Write(this._clientId);
				this._serverId = this.reader.ReadInt32();
				this._isConnected = true;
				LoggerHelper.LogInfo(this, ResourceStrings.LookupString(-1879449729), new object[0]);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message, new object[0]);
				Thread.Sleep(2000);
			}
		}
		// The receive loop starts only after the handshake, so it never reads the handshake reply.
		ThreadPool.QueueUserWorkItem(delegate(object e)
		{
			this.MessageReceived();
		});
		Monitor.Exit(this._connectionLock);
		// Sends any request that was queued while the link was down.
		this.ThreadFn();
	}

	public void RaiseDataReceived(object _object, int i)
	{
		// The field is copied, so a handler removed concurrently cannot turn it null between the
		// check and the call.
		ObjectIndexHandler handler = this.ObvenoCallBack;
		if (handler == null)
		{
			return;
		}
		handler(_object, i);
	}

	/// <summary>
	/// Both ends are strict, so a time equal to either bound counts as outside.
	/// </summary>
	private bool IsDateInBounds(DateTime time, DateTime date1, DateTime date2)
	{
		return time > date1 && time < date2;
	}

	/// <summary>
	/// A write error triggers Reconnect instead of reaching the caller.
	/// </summary>
	private void SendMessage(List<byte> message)
	{
		try
		{
			lock (this.writer)
			{
				this.writer.Write(message.ToArray());
				this.writer.Flush();
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogDebug(this, ex.Message, new object[0]);
			this.Reconnect();
		}
	}

	public override string ToString()
	{
		return ResourceStrings.LookupString(-1879449746);
	}

	private ObjectIndexHandler ObvenoCallBack;

	public IPAddress ServerAddress;

	private TcpClient client;

	/// <summary>
	/// Set only after the handshake and cleared by Reconnect; ThreadFn and the keep-alive byte send
	/// nothing while it is false.
	/// </summary>
	private bool _isConnected;

	private BinaryWriter writer;

	private BinaryReader reader;

	private Thread _patasClient;

	private bool DoNotReconnect;

	/// <summary>
	/// Call counter for the shutdown handler, reset at 300.
	/// </summary>
	private int _onUpdate;

	/// <summary>
	/// Pending requests in send order, shared by the enqueue methods, ThreadFn and the reply
	/// handlers; every access takes this list's lock.
	/// </summary>
	private readonly List<CounterHolder> _messages = new List<CounterHolder>();

	private int _clientId = 1;

	private int _serverId = 1;

	/// <summary>
	/// Held by Connect for the length of its retry loop.
	/// </summary>
	private object _connectionLock = new object();
}
