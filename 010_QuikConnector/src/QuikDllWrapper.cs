/*
 * Loads a native library at run time and binds its exports to managed delegates by name, writing
 * the library out of embedded resource bytes first when the file is not next to the application.
 * Connect binds every export, registers two callbacks with the library and then opens the
 * connection. Disconnect, the status checks and QueryWithArgument run on the bound delegates.
 * Every native call goes through CheckResult, which supplies an error buffer and turns failure
 * codes into exceptions. The native connection-state and reply callbacks are translated into the
 * connectionStateChanged and dataReceived listener lists. ReleaseLibrary clears the bound
 * delegates and the handle, and the status checks and Disconnect test that handle before calling
 * anything.
 */
#region Usings

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.QuikConnector;

#endregion

internal sealed class QuikDllWrapper
{
	#region Import dll methods

	/// <summary>
	/// Win32 imports used to load the library, look up its exports by name and unload it; module
	/// handles are kept as nint, with zero meaning nothing is loaded.
	/// </summary>
	[DllImport("kernel32", EntryPoint = "LoadLibrary")]
	private static extern nint LoadLibrary(string fileName);

	[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
	private static extern int FreeLibrary(nint module);

	[DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
	private static extern nint GetProcAddress(nint module, string procName);

	#endregion Import dll methods

	#region CheckConnection and CheckQuikStatus

	/// <summary>
	/// Returns true only when the native status export answers DllConnected. It returns false when
	/// nothing is loaded, when the export is not bound, for any other code, or when CheckResult
	/// throws on a failure code.
	/// </summary>
	public bool IsDllConnected()
	{
		bool result;

		if (libraryHandle == IntPtr.Zero || isDllConnectedFunc == null)
			return false;

		try
		{
			ConnectionCheckFunc check = null;

			bool connected = CheckResult(check ??= new ConnectionCheckFunc(CallIsDllConnected)) == ResultCode.DllConnected;

			result = connected;
		}
		catch (Exception)
		{
			result = false;
		}

		return result;
	}

	/// <summary>
	/// Same shape as IsDllConnected, but it calls the other status export and expects
	/// QuikConnected.
	/// </summary>
	public bool IsQuikConnected()
	{
		bool result;

		if (libraryHandle == IntPtr.Zero || isQuikConnectedFunc == null)
			return false;

		try
		{
			ConnectionCheckFunc check = null;

			bool connected = CheckResult(check ??= new ConnectionCheckFunc(CallIsQuikConnected)) == ResultCode.QuikConnected;

			result = connected;
		}
		catch (Exception)
		{
			result = false;
		}

		return result;
	}

	#endregion CheckConnection and CheckQuikStatus

	#region Events

	/// <summary>
	/// Lock-free add: it reads the current list, builds the combined list and publishes it with
	/// CompareExchange only if the field still holds what was read. Otherwise it retries against
	/// the value another thread stored, so concurrent adds are never lost.
	/// </summary>
	public void AddConnectionStateListener(Action<Trans2QuikState, Exception> handler)
	{
		Action<Trans2QuikState, Exception> current = connectionStateChanged;
		Action<Trans2QuikState, Exception> previous;

		do
		{
			previous = current;
			Action<Trans2QuikState, Exception> combined = (Action<Trans2QuikState, Exception>)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref connectionStateChanged, combined, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Compare-and-swap removal; Delegate.Remove leaves the list unchanged when the handler is
	/// absent and yields null once the last handler is removed.
	/// </summary>
	public void RemoveConnectionStateListener(Action<Trans2QuikState, Exception> handler)
	{
		Action<Trans2QuikState, Exception> current = connectionStateChanged;
		Action<Trans2QuikState, Exception> previous;

		do
		{
			previous = current;
			Action<Trans2QuikState, Exception> combined = (Action<Trans2QuikState, Exception>)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref connectionStateChanged, combined, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Same compare-and-swap loop as the connection-state listeners, applied to the reply listener
	/// list.
	/// </summary>
	public void AddDataListener(Action<long, string> handler)
	{
		Action<long, string> current = dataReceived;
		Action<long, string> previous;

		do
		{
			previous = current;
			Action<long, string> combined = (Action<long, string>)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref dataReceived, combined, previous);
		}
		while (current != previous);
	}

	public void RemoveDataListener(Action<long, string> handler)
	{
		Action<long, string> current = dataReceived;
		Action<long, string> previous;

		do
		{
			previous = current;
			Action<long, string> combined = (Action<long, string>)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref dataReceived, combined, previous);
		}
		while (current != previous);
	}
	#endregion

	#region API

	/// <summary>
	/// The order of steps matters: load the library, bind all exports, create the callbacks,
	/// register both with the library, then call the connect export with terminalPath. Any failure
	/// (a missing export or a failure code) is logged, the library is released and listeners get
	/// Disconnected with the exception. Nothing is rethrown to the caller.
	/// </summary>
	public void Connect(string terminalPath, string dllName)
	{
		// The state object carries the path and this instance, so the connect export fits the
		// argument-less ConnectionCheckFunc shape that CheckResult expects.
		StringCallState state = new();
		state.argument = terminalPath;
		state.owner = this;
		LoggerHelper.LogInfo(this, ResourceStrings.km(427165328), state.argument, dllName);

		try
		{
			// The library is resolved against the application base directory; an existing file is
			// used as is and is only written when absent.
			string dllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dllName);

			if (!File.Exists(dllPath))
				File.WriteAllBytes(dllPath, Resources2.GetResourceBytes());

			libraryHandle = LoadLibrary(dllPath);
			// GetFunction throws when an export is missing, which lands in the catch below and
			// unloads the library.
			connectFunc = this.GetFunction<StringStatusFunc>(ResourceStrings.km(427165414));
			disconnectFunc = this.GetFunction<SimpleQueryFunc>(ResourceStrings.km(427165403));
			isDllConnectedFunc = this.GetFunction<StatusQueryFunc>(ResourceStrings.km(427165243));
			isQuikConnectedFunc = this.GetFunction<QueryFunc>(ResourceStrings.km(427165189));
			argumentQueryFunc = this.GetFunction<StringQueryFunc>(ResourceStrings.km(427165292));
			setConnectionCallbackFunc = this.GetFunction<StateHandlerFunc>(ResourceStrings.km(427165616));
			setDataCallbackFunc = this.GetFunction<DataHandlerFunc>(ResourceStrings.km(427165580));
			// The callback delegates are stored in fields so they stay reachable while native code
			// holds function pointers to them; a collected delegate called from native code would
			// crash the process.
			connectionCallback = new ConnectionStateCallback((eventCode, extendedErrorCode, text) =>
			{
				LoggerHelper.LogDebug(this, ResourceStrings.km(427165471), eventCode, extendedErrorCode, text);

				// Only the low 8 bits decide failure. For example, an extended code of 0x100 masks
				// to 0 and is treated as success, while 0x101 masks to 1 and reports Disconnected
				// with an exception.
				int errorCode = extendedErrorCode & 0xff;

				ResultCode code = (ResultCode)eventCode;

				if (errorCode != 0)
				{
					// A null text from the library falls back to a resource message so the
					// exception always has one.
					connectionStateChanged.SafeInvoke<Trans2QuikState, Exception>(Trans2QuikState.Disconnected, new Exception(text ?? ResourceStrings.km(427165521)));
					return;
				}

				ResultCode status = code;

				// Event codes other than DllConnected and DllDisconnected are logged above but not
				// forwarded to listeners.
				switch (status)
				{
					case ResultCode.DllConnected:
						connectionStateChanged.SafeInvoke<Trans2QuikState, Exception>(Trans2QuikState.Connected, null);
						break;

					case ResultCode.DllDisconnected:
						connectionStateChanged.SafeInvoke<Trans2QuikState, Exception>(Trans2QuikState.Disconnected, null);
						break;
				}
			});
			dataCallback = new DataCallback(OnDataReceived);

			// Both callbacks are registered before the connect call, so state changes raised while
			// connecting reach a handler that is already in place.
			ConnectionCheckFunc setConnectionCallback = null;
			CheckResult(setConnectionCallback ??= new ConnectionCheckFunc(CallSetConnectionCallback));

			ConnectionCheckFunc setDataCallback = null;
			CheckResult(setDataCallback ??= new ConnectionCheckFunc(CallSetDataCallback));

			ConnectionCheckFunc connect = null;
			CheckResult(connect ??= new ConnectionCheckFunc(state.InvokeWithStringArgument));
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, ResourceStrings.km(427165657), ex);
			ReleaseLibrary();
			// Unlike the callback paths, this uses a plain Invoke. Nothing is invoked
			// when no listener has been added.
			connectionStateChanged?.Invoke(Trans2QuikState.Disconnected, ex);
		}
	}

	/// <summary>
	/// This is a no-op when nothing is loaded. A failure code is reported to listeners instead of
	/// thrown, and the finally block releases the library whether or not disconnecting succeeded.
	/// </summary>
	public void Disconnect()
	{
		ConnectionCheckFunc disconnect = null;

		if (libraryHandle == IntPtr.Zero)
			return;

		LoggerHelper.LogDebug(this, ResourceStrings.km(427167973));

		try
		{
			CheckResult(disconnect ??= new ConnectionCheckFunc(CallDisconnect));
		}
		catch (Exception ex)
		{
			connectionStateChanged?.Invoke(Trans2QuikState.Disconnected, ex);
		}
		finally
		{
			ReleaseLibrary();
		}
	}

	/// <summary>
	/// Unlike the other calls, this checks no handle and catches nothing: CheckResult's exceptions
	/// reach the caller, and a non-failure result code is discarded.
	/// </summary>
	public void QueryWithArgument(string argument)
	{
		ParameterCallState state = new();
		state.argument = argument;
		state.owner = this;

		LoggerHelper.LogDebug(this, ResourceStrings.km(427165497), state.argument);
		CheckResult(new ConnectionCheckFunc(state.InvokeWithArgument));
	}

	/// <summary>
	/// On Success the text is forwarded only for reply codes 2, 4, 5, 6 and 10 to 13. Reply codes
	/// 0, 1 and all others send a null message; for example, reply 3 gives null and reply 4 gives
	/// the text. Any non-Success result always forwards the text. The transaction id is widened to
	/// long for listeners.
	/// </summary>
	private void OnDataReceived(int result, int extendedErrorCode, int replyCode, uint transactionId, double orderNumber, string text)
	{
		LoggerHelper.LogDebug(this, ResourceStrings.km(427164826), result, extendedErrorCode, replyCode, transactionId, orderNumber, text);

		string message = null;

		var code = (ResultCode)result;

		if (code == ResultCode.Success)
		{
			switch (replyCode)
			{
				case 2:
				case 4:
				case 5:
				case 6:
				case 10:
				case 11:
				case 12:
				case 13:
					message = text;
					break;

				case 0:
				case 1:
				default:
					break;
			}
		}
		else
			message = text;

		dataReceived.SafeInvoke((long)transactionId, message);
	}

	/// <summary>
	/// Clears the bound export delegates, then frees the module once. Resetting the handle to 0
	/// makes a repeated call skip FreeLibrary and makes the status checks return false.
	/// </summary>
	private void ReleaseLibrary()
	{
		connectFunc = null;
		disconnectFunc = null;
		isDllConnectedFunc = null;
		isQuikConnectedFunc = null;
		argumentQueryFunc = null;
		setConnectionCallbackFunc = null;
		setDataCallbackFunc = null;

		if (libraryHandle != 0)
			FreeLibrary(libraryHandle);
		libraryHandle = 0;
	}

	#endregion API

	#region Wrappers

	/// <summary>
	/// The native side writes up to 256 characters of error text into the buffer.
	/// Terminal-not-found, unsupported-version and already-connected codes raise
	/// InvalidOperationException with a resource message. The five general failure codes raise
	/// Exception whose text is the native message with the code and extended code appended by
	/// AppendFormat. Success, the status codes and any unlisted value are returned to the caller.
	/// </summary>
	private static ResultCode CheckResult(ConnectionCheckFunc func)
	{
		long extendedErrorCode = 0L;
		StringBuilder errorMessage = new(256);
		ResultCode result = (ResultCode)func(ref extendedErrorCode, errorMessage, 256);
		ResultCode code = result;

		switch (code)
		{
			case ResultCode.QuikTerminalNotFound: throw new InvalidOperationException(ResourceStrings.km(427164717));
			case ResultCode.DllVersionNotSupported: throw new InvalidOperationException(ResourceStrings.km(427164746));
			case ResultCode.DllAlreadyConnectedToQuik: throw new InvalidOperationException(ResourceStrings.km(427165143));
			case ResultCode.Failed:
			case ResultCode.WrongSyntax:
			case ResultCode.MemoryAllocationError:
			case ResultCode.WrongConnectionHandle:
			case ResultCode.WrongInputParams:
				throw new Exception(errorMessage.AppendFormat(ResourceStrings.km(427164942), result, extendedErrorCode).ToString());

			case ResultCode.QuikNotConnected:
			case ResultCode.DllNotConnected:
			case ResultCode.QuikConnected:
			case ResultCode.QuikDisconnected:
			case ResultCode.DllConnected:
			case ResultCode.DllDisconnected:
				return result;
			default:
				return result;
		}
	}

	/// <summary>
	/// A zero address means the export is missing and raises InvalidOperationException naming it.
	/// Otherwise the pointer is marshalled into a delegate of type T, which must therefore be a
	/// delegate type; the cast goes through object because T is unconstrained.
	/// </summary>
	private T GetFunction<T>(string name)
	{
		nint address = GetProcAddress(libraryHandle, name);

		if (address == 0)
			throw new InvalidOperationException(string.Format(ResourceStrings.km(427178677), name));

		return (T)(object)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
	}

	/// <summary>
	/// The Call* methods adapt bound export delegates to the ConnectionCheckFunc shape; the two
	/// registration wrappers pass the stored callback fields so the registered pointers come from
	/// delegates kept alive by this instance.
	/// </summary>
	private int CallIsDllConnected(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
	{
		return this.isDllConnectedFunc(ref extendedErrorCode, errorMessage, errorMessageSize);
	}

	private int CallIsQuikConnected(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
	{
		return this.isQuikConnectedFunc(ref extendedErrorCode, errorMessage, errorMessageSize);
	}

	private int CallSetConnectionCallback(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
	{
		return this.setConnectionCallbackFunc(this.connectionCallback, ref extendedErrorCode, errorMessage, errorMessageSize);
	}

	private int CallSetDataCallback(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
	{
		return this.setDataCallbackFunc(this.dataCallback, ref extendedErrorCode, errorMessage, errorMessageSize);
	}

	private int CallDisconnect(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
	{
		return this.disconnectFunc(ref extendedErrorCode, errorMessage, errorMessageSize);
	}

	#endregion Wrappers

	#region Fields

	/// <summary>
	/// Zero while nothing is loaded; set by Connect and reset by ReleaseLibrary.
	/// </summary>
	private nint libraryHandle;
	private StringStatusFunc connectFunc;
	private SimpleQueryFunc disconnectFunc;
	private StatusQueryFunc isDllConnectedFunc;
	private QueryFunc isQuikConnectedFunc;
	private StringQueryFunc argumentQueryFunc;
	private StateHandlerFunc setConnectionCallbackFunc;
	private DataHandlerFunc setDataCallbackFunc;
	/// <summary>
	/// Held here only to keep the registered callbacks reachable for as long as the library may
	/// call them.
	/// </summary>
	private ConnectionStateCallback connectionCallback;
	private DataCallback dataCallback;

	/// <summary>
	/// Listener lists are replaced atomically by the Add/Remove loops rather than mutated.
	/// </summary>
	private Action<Trans2QuikState, Exception> connectionStateChanged;
	private Action<long, string> dataReceived;

	#endregion Fields

	#region Internal types

	/// <summary>
	/// Native integers are cast straight to this enum, so members take their values from
	/// declaration order, from Success = 0 to WrongInputParams = 14 (DllConnected = 10). Reordering
	/// or inserting members changes how every native code is read.
	/// </summary>
	private enum ResultCode
	{
		Success,
		Failed,
		QuikTerminalNotFound,
		DllVersionNotSupported,
		DllAlreadyConnectedToQuik,
		WrongSyntax,
		QuikNotConnected,
		DllNotConnected,
		QuikConnected,
		QuikDisconnected,
		DllConnected,
		DllDisconnected,
		MemoryAllocationError,
		WrongConnectionHandle,
		WrongInputParams
	}

	/// <summary>
	/// Captures the owner and one argument so the one-argument query export can be called through
	/// ConnectionCheckFunc.
	/// </summary>
	private sealed class ParameterCallState
	{
		#region Methods

		#region Internal Methods

		public int InvokeWithArgument(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
		{
			return this.owner.argumentQueryFunc(this.argument, ref extendedErrorCode, errorMessage, errorMessageSize);
		}

		#endregion Internal methods

		public QuikDllWrapper owner;
		public string argument;
		#endregion Methods
	}

	/// <summary>
	/// Same capture as ParameterCallState, but it calls the connect export with the terminal path.
	/// </summary>
	private sealed class StringCallState
	{
		#region Methods

		#region Internal Methods

		public int InvokeWithStringArgument(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize)
		{
			return this.owner.connectFunc(this.argument, ref extendedErrorCode, errorMessage, errorMessageSize);
		}

		#endregion Internal methods

		public QuikDllWrapper owner;
		public string argument;
		#endregion Methods
	}

	/// <summary>
	/// Native signatures for the bound exports and callbacks; error buffers are marshalled as ANSI
	/// strings, reply text as LPStr and connection-state text as AnsiBStr.
	/// </summary>
	private delegate int StateHandlerFunc(ConnectionStateCallback callback, ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);

	private delegate void DataCallback(int result, int extendedErrorCode, int replyCode, uint transactionId, double orderNumber, [MarshalAs(UnmanagedType.LPStr)] string text);

	private delegate void ConnectionStateCallback(int eventCode, int extendedErrorCode, [MarshalAs(UnmanagedType.AnsiBStr)] string text);

	private delegate int DataHandlerFunc(DataCallback callback, ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);

	private delegate int QueryFunc(ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);

	private delegate int SimpleQueryFunc(ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);

	private delegate int StringQueryFunc(string argument, ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);

	private delegate int StatusQueryFunc(ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);

	/// <summary>
	/// Managed-only shape with no marshalling attributes, never bound to an export; in this class
	/// it serves solely as CheckResult's parameter type.
	/// </summary>
	private delegate int ConnectionCheckFunc(ref long extendedErrorCode, StringBuilder errorMessage, uint errorMessageSize);

	private delegate int StringStatusFunc(string argument, ref long extendedErrorCode, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorMessage, uint errorMessageSize);
	#endregion
}
