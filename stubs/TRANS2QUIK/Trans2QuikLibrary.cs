// Stand-in for TRANS2QUIK.DLL (QUIK's transaction library): the calls 010/011 make, answering from what was sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Trans2Quik
{
	/// <summary>
	/// LoadLibrary/GetProcAddress/FreeLibrary take the OS loader's place: any existing file loads, and the
	/// exports are the methods below, under the library's export names, or, for a caller asking by other
	/// names, by the delegate type it asks for (010's QuikDllWrapper: one delegate type per export).
	/// Connect reaches only a terminal folder listed in Terminals (value: the terminal is logged on to
	/// its server). Callbacks come in order from one thread, a little after the call that caused them.
	/// Orders rest until cancelled or moved; replies carry the order number or the reason of a refusal.
	/// </summary>
	public static class Trans2QuikLibrary
	{
		const int Success = 0, TerminalNotFound = 2, AlreadyConnected = 4, WrongSyntax = 5, QuikNotConnected = 6,
			DllNotConnected = 7, QuikConnected = 8, DllConnected = 10, DllDisconnected = 11;

		static readonly Dictionary<string, string> Exports = new Dictionary<string, string>
		{
			["_TRANS2QUIK_CONNECT@16"] = nameof(Connect), ["_TRANS2QUIK_DISCONNECT@12"] = nameof(Disconnect),
			["_TRANS2QUIK_IS_DLL_CONNECTED@12"] = nameof(IsDllConnected), ["_TRANS2QUIK_IS_QUIK_CONNECTED@12"] = nameof(IsQuikConnected),
			["_TRANS2QUIK_SET_CONNECTION_STATUS_CALLBACK@16"] = nameof(SetConnectionStatusCallback),
			["_TRANS2QUIK_SET_TRANSACTIONS_REPLY_CALLBACK@16"] = nameof(SetTransactionsReplyCallback),
			["_TRANS2QUIK_SEND_ASYNC_TRANSACTION@16"] = nameof(SendAsyncTransaction),
		};

		/// <summary>Terminal folders running here, each with whether it is logged on to its server.</summary>
		public static readonly ConcurrentDictionary<string, bool> Terminals = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, string> ByDelegate = new Dictionary<string, string>
		{
			["StringStatusFunc"] = nameof(Connect), ["SimpleQueryFunc"] = nameof(Disconnect), ["StatusQueryFunc"] = nameof(IsDllConnected),
			["QueryFunc"] = nameof(IsQuikConnected), ["StringQueryFunc"] = nameof(SendAsyncTransaction),
			["StateHandlerFunc"] = nameof(SetConnectionStatusCallback), ["DataHandlerFunc"] = nameof(SetTransactionsReplyCallback),
		};

		static readonly object Sync = new object();
		static readonly Dictionary<decimal, bool> Orders = new Dictionary<decimal, bool>(); // number, is stop order
		static readonly BlockingCollection<Action> Outgoing = new BlockingCollection<Action>();
		static Delegate _statusCallback, _replyCallback;
		static string _terminal;
		static decimal _lastNumber = 100000;
		static int _handles;

		static Trans2QuikLibrary()
		{
			new Thread(() => { foreach (var a in Outgoing.GetConsumingEnumerable()) try { a(); } catch { } }) { IsBackground = true, Name = "TRANS2QUIK stand-in" }.Start();
		}

		public static IntPtr LoadLibrary(string fileName) => File.Exists(fileName) ? new IntPtr(Interlocked.Increment(ref _handles)) : IntPtr.Zero;

		public static int FreeLibrary(IntPtr module) => module == IntPtr.Zero ? 0 : 1;

		public static MethodInfo GetProcAddress(IntPtr module, string name, Type type = null) =>
			module != IntPtr.Zero && (Exports.TryGetValue(name, out var method) || type != null && ByDelegate.TryGetValue(type.Name, out method)) ? typeof(Trans2QuikLibrary).GetMethod(method) : null;

		public static int SetConnectionStatusCallback(Delegate callback, ref long extendedError, StringBuilder message, uint messageSize)
		{
			lock (Sync) _statusCallback = callback;
			return Success;
		}

		public static int SetTransactionsReplyCallback(Delegate callback, ref long extendedError, StringBuilder message, uint messageSize)
		{
			lock (Sync) _replyCallback = callback;
			return Success;
		}

		public static int Connect(string path, ref long extendedError, StringBuilder message, uint messageSize)
		{
			lock (Sync)
			{
				if (_terminal != null)
					return Fail(message, AlreadyConnected, "Already connected to " + _terminal);
				if (path == null || !Terminals.TryGetValue(path.TrimEnd('/', '\\'), out var online))
					return Fail(message, TerminalNotFound, "No terminal running in " + path);
				_terminal = path.TrimEnd('/', '\\');
				Status(DllConnected);
				if (online)
					Status(QuikConnected);
				return Success;
			}
		}

		public static int Disconnect(ref long extendedError, StringBuilder message, uint messageSize)
		{
			lock (Sync)
			{
				if (_terminal == null)
					return DllNotConnected;
				_terminal = null;
				Status(DllDisconnected);
				return Success;
			}
		}

		public static int IsDllConnected(ref long extendedError, StringBuilder message, uint messageSize) => _terminal != null ? DllConnected : DllNotConnected;

		public static int IsQuikConnected(ref long extendedError, StringBuilder message, uint messageSize)
		{
			var terminal = _terminal;
			return terminal == null ? DllNotConnected : Terminals.TryGetValue(terminal, out var online) && online ? QuikConnected : QuikNotConnected;
		}

		/// <summary>Checks the string's syntax; the server's answer comes through the reply callback.</summary>
		public static int SendAsyncTransaction(string transaction, ref long extendedError, StringBuilder message, uint messageSize)
		{
			lock (Sync)
			{
				var code = IsQuikConnected(ref extendedError, message, messageSize);
				if (code != QuikConnected)
					return code;
				var f = (transaction ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
					.ToDictionary(p => p[0].Trim().ToUpperInvariant(), p => p.Length > 1 ? p[1].Trim() : "");
				if (!f.TryGetValue("TRANS_ID", out var id) || !uint.TryParse(id, out var transId) || !f.TryGetValue("ACTION", out var action))
					return Fail(message, WrongSyntax, "TRANS_ID and ACTION are required");

				decimal number = 0;
				string refusal = null;
				switch (action)
				{
					case "NEW_ORDER":
					case "NEW_STOP_ORDER":
						var stop = action == "NEW_STOP_ORDER";
						refusal = new[] { "SECCODE", "CLASSCODE" }.Where(k => string.IsNullOrEmpty(Get(f, k))).Select(k => k + " is not set").FirstOrDefault()
							?? (Get(f, "OPERATION") != "B" && Get(f, "OPERATION") != "S" ? "OPERATION must be B or S"
							: !(Num(f, "QUANTITY") > 0) ? "QUANTITY must be positive"
							: Get(f, "TYPE") != "M" && !(Num(f, "PRICE") > 0) ? "PRICE must be positive"
							: stop && !(Num(f, "STOPPRICE") > 0) ? "STOPPRICE must be positive" : null);
						if (refusal == null)
							Orders[number = ++_lastNumber] = stop;
						break;
					case "KILL_ORDER":
					case "KILL_STOP_ORDER":
						var key = Num(f, action == "KILL_ORDER" ? "ORDER_KEY" : "STOP_ORDER_KEY") ?? 0;
						if (Orders.TryGetValue(key, out var isStop) && isStop == (action == "KILL_STOP_ORDER") && Orders.Remove(key))
							number = key;
						else
							refusal = "Order " + key + " not found";
						break;
					case "MOVE_ORDERS":
						var first = Num(f, "FIRST_ORDER_NUMBER") ?? 0;
						if (Orders.TryGetValue(first, out isStop) && !isStop && Num(f, "FIRST_ORDER_PRICE") > 0 && Orders.Remove(first))
							Orders[number = ++_lastNumber] = false;
						else
							refusal = "Order " + first + " not found or price not set";
						break;
					default:
						return Fail(message, WrongSyntax, "Unknown ACTION " + action);
				}
				// reply codes: 3 executed, 4 not executed
				var reply = _replyCallback;
				if (reply != null)
					Outgoing.Add(() => reply.DynamicInvoke(Success, 0, refusal == null ? 3 : 4, transId, (double)number,
						refusal ?? (action + " done, order " + number.ToString(CultureInfo.InvariantCulture))));
				return Success;
			}
		}

		static string Get(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) ? v : null;

		static decimal? Num(Dictionary<string, string> f, string key) =>
			decimal.TryParse(Get(f, key), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : (decimal?)null;

		static void Status(int code)
		{
			var callback = _statusCallback;
			if (callback != null)
				Outgoing.Add(() => callback.DynamicInvoke(code, 0, ""));
		}

		static int Fail(StringBuilder message, int code, string text)
		{
			message?.Append(text);
			return code;
		}
	}
}
