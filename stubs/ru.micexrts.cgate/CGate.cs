// Stand-in for the Plaza2 CGate .NET API (ru.micexrts.cgate): environment, connection, listener and publisher, served in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ru.micexrts.cgate.message;

namespace ru.micexrts.cgate
{
	public enum State { Closed, Error, Opening, Active }

	public enum ErrorCode { Ok = 0, TimeOut, IncorrectState }

	public enum MessageKeyType { KeyName }

	public enum PublishFlag { NeedReply = 1 }

	public class CGateException : Exception
	{
		public CGateException(ErrorCode code, string message) : base(message) { ErrCode = code; }
		public ErrorCode ErrCode { get; }
	}

	/// <summary>The environment. Between Open and Close it also keeps the stream rows fed to it (the stand-in's server side).</summary>
	public static class CGate
	{
		internal static bool IsOpen;
		internal static readonly Dictionary<string, List<StreamDataMessage>> Tables = new Dictionary<string, List<StreamDataMessage>>();

		public static void Open(string settings)
		{
			if (IsOpen) throw new CGateException(ErrorCode.IncorrectState, "Environment is already open");
			IsOpen = true;
		}

		public static void Close()
		{
			IsOpen = false;
			lock (Tables) Tables.Clear();
		}

		public static string GetErrorDesc(ErrorCode code) => code.ToString();
	}

	public abstract class CGateObject : IDisposable
	{
		public State State { get; protected set; }
		public virtual void Close() => State = State.Closed;
		public virtual void Dispose() { }
		protected void Need(bool ok, string what)
		{
			if (!ok) throw new CGateException(ErrorCode.IncorrectState, what);
		}
	}

	public class Connection : CGateObject
	{
		internal readonly List<Listener> Listeners = new List<Listener>();
		internal readonly AutoResetEvent Signal = new AutoResetEvent(false);

		public Connection(string settings) { }

		public void Open(string settings)
		{
			Need(CGate.IsOpen, "Environment is not open");
			Need(State == State.Closed, "Connection is not closed");
			State = State.Active;
		}

		/// <summary>Runs the handlers of this connection's listeners for what is waiting; TimeOut when nothing came within the wait.</summary>
		public ErrorCode Process(int timeout)
		{
			Need(State == State.Active, "Connection is not active");
			for (var pass = 0; pass < 2; pass++)
			{
				Listener[] listeners;
				lock (Listeners) listeners = Listeners.ToArray();
				var any = false;
				foreach (var l in listeners)
					any |= l.Pump();
				if (any) return ErrorCode.Ok;
				if (pass == 0 && !Signal.WaitOne(timeout)) return ErrorCode.TimeOut;
			}
			return ErrorCode.TimeOut;
		}
	}

	public delegate int MessageHandler(Connection conn, Listener listener, Message msg);

	/// <summary>A "p2repl://" listener gets the rows fed under its stream (the scheme file named in its settings); others get order replies.</summary>
	public class Listener : CGateObject
	{
		private readonly Connection _conn;
		private readonly ConcurrentQueue<Message> _queue = new ConcurrentQueue<Message>();
		private readonly Dictionary<string, long> _delivered = new Dictionary<string, long>();

		public Listener(Connection conn, string settings)
		{
			_conn = conn;
			Settings = settings;
			lock (conn.Listeners) conn.Listeners.Add(this);
			lock (Known) Known.Add(this);
		}

		public override void Dispose()
		{
			lock (_conn.Listeners) _conn.Listeners.Remove(this);
			lock (Known) Known.Remove(this);
		}

		public string Settings { get; }

		public event MessageHandler Handler;

		internal bool IsReplication => Settings.StartsWith("p2repl://", StringComparison.Ordinal);

		internal bool Serves(string stream) => IsReplication && Regex.IsMatch(Settings, @"(^|[\\/=|;])" + Regex.Escape(stream) + @"\.xml");

		/// <summary>Replays the stored rows newer than the revisions the parameters name ("tbl=rev" items or a replstate), then goes online.</summary>
		public void Open(string settings)
		{
			Need(_conn.State == State.Active, "Connection is not active");
			Need(State == State.Closed, "Listener is not closed");
			State = State.Active;
			Enqueue(new Message(MessageType.MsgOpen));
			if (!IsReplication) return;
			settings = settings ?? string.Empty;
			var revs = new Dictionary<string, long>();
			var rs = settings.IndexOf("P2REPL_REPLSTATE=", StringComparison.Ordinal);
			var items = rs >= 0 ? settings.Substring(rs + 17).Split(';').Select(i => i.Split(',')) : settings.Split(':').Select(i => i.Split('='));
			foreach (var kv in items.Where(kv => kv.Length == 2))
				if (long.TryParse(kv[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var rev)) revs[kv[0]] = rev;
			if (!settings.StartsWith("online", StringComparison.Ordinal))
				lock (CGate.Tables)
					foreach (var row in CGate.Tables.Where(t => Serves(t.Key)).SelectMany(t => t.Value))
						if (!revs.TryGetValue(row.MsgName, out var from) || row.Rev > from)
							Enqueue(row);
			Enqueue(new Message(MessageType.MsgP2ReplOnline));
		}

		/// <summary>A replication listener hands its replstate, then the close, to its handler at once.</summary>
		public override void Close()
		{
			Need(State != State.Closed, "Listener is closed");
			while (_queue.TryDequeue(out _)) { }
			if (IsReplication && State == State.Active)
				Handler?.Invoke(_conn, this, new P2ReplStateMessage(string.Join(";", _delivered.Select(d => d.Key + "," + d.Value))));
			State = State.Closed;
			Handler?.Invoke(_conn, this, new Message(MessageType.MsgClose));
		}

		/// <summary>Feeds rows and stream events to the server: rows are kept for later opens; everything goes to the open listeners of the stream.</summary>
		public static void Feed(string stream, params Message[] messages)
		{
			lock (CGate.Tables)
				foreach (var row in messages.OfType<StreamDataMessage>())
				{
					if (!CGate.Tables.TryGetValue(stream, out var rows)) CGate.Tables[stream] = rows = new List<StreamDataMessage>();
					rows.Add(row);
				}
			foreach (var l in All().Where(l => l.State == State.Active && l.Serves(stream)))
				foreach (var m in messages) l.Enqueue(m);
		}

		private static readonly List<Listener> Known = new List<Listener>();

		private static Listener[] All()
		{
			lock (Known) return Known.ToArray();
		}

		internal void Enqueue(Message message)
		{
			_queue.Enqueue(message);
			_conn.Signal.Set();
		}

		internal bool Pump()
		{
			var any = false;
			while (State == State.Active && _queue.TryDequeue(out var m))
			{
				any = true;
				if (m is StreamDataMessage row)
					_delivered[row.MsgName] = Math.Max(row.Rev, _delivered.TryGetValue(row.MsgName, out var r) ? r : 0);
				Handler?.Invoke(_conn, this, m);
			}
			return any;
		}
	}
}
