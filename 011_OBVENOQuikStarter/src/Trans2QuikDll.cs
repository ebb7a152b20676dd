using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.QuikConnector;
using OBVENO.QuikStarter.Properties;

namespace OBVENO.QuikStarter
{
	/// <summary>
	/// Loads the bridge library at run time, binds its exports by name and turns its connection
	/// callbacks into StateChanged events.
	/// </summary>
	internal sealed class Trans2QuikDll
	{
		#region Enumerations

		/// <summary>
		/// Values are cast directly from the library's integer results, so each member's position
		/// must match its code. Success is 0, QuikConnected 8, DllConnected 10 and DllDisconnected
		/// 11.
		/// </summary>
		private enum Trans2QuikResult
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

		#endregion

		private IntPtr _dllHandle;
		private ConnectHandler _connectHandler;
		private DisconnectHandler _disconnectHandler;
		private IsDllConnectedHandler _isDllConnectedHandler;
		private IsQuikConnectedHandler _isQuikConnectedHandler;
		private SetConnectionStatusCallbackHandler _setConnectionStatusCallback;

		/// <summary>
		/// Kept in a field so the delegate handed to native code stays reachable. If it were
		/// collected, the library would call a dead pointer.
		/// </summary>
		private ConnectionStatusCallback _connectionStatusHandler;

		[DllImport("kernel32", SetLastError = true)]
		private static extern IntPtr LoadLibrary(string fileName);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern int FreeLibrary(IntPtr handle);

		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		private static extern IntPtr GetProcAddress(IntPtr handle, string procedureName);

		public event Action<Trans2QuikState, Exception> StateChanged;

		public string QuikDirectory { get; set; }
		public string DllName { get; set; }

		/// <summary>
		/// Only DllConnected counts as connected. Any other result, a thrown error or an unloaded
		/// library reads as false.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (_dllHandle == IntPtr.Zero || _isDllConnectedHandler == null)
					return false;

				try
				{
					return Invoke((ref long error, StringBuilder sb, uint size) => _isDllConnectedHandler(ref error, sb, size)) == Trans2QuikResult.DllConnected;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// True only when the library reports QuikConnected, meaning the terminal's link to the
		/// server is up. Errors read as false.
		/// </summary>
		public bool IsLoggedIn
		{
			get
			{
				if (_dllHandle == IntPtr.Zero || _isQuikConnectedHandler == null)
					return false;

				try
				{
					return Invoke((ref long error, StringBuilder sb, uint size) => _isQuikConnectedHandler(ref error, sb, size)) == Trans2QuikResult.QuikConnected;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public void Connect()
		{
			LoggerHelper.LogInfo(this, "Connect Trans2Quik to {0} with {1}.", QuikDirectory, DllName);

			try
			{
				// The library is written out of the embedded resource next to this executable, not
				// into the terminal directory. A file already there is kept as it is.
				var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DllName);

				if (!File.Exists(filePath))
					File.WriteAllBytes(filePath, Resources.TRANS2QUIK);

				// Подгружаем Trans2QUIK.dll
				_dllHandle = LoadLibrary(filePath);

				// Export names carry stdcall decoration, where @N is the size of the arguments in
				// bytes on 32-bit. Four 4-byte arguments give @16 and three give @12.
				_connectHandler = GetMethod<ConnectHandler>("_TRANS2QUIK_CONNECT@16");
				_disconnectHandler = GetMethod<DisconnectHandler>("_TRANS2QUIK_DISCONNECT@12");
				_isDllConnectedHandler = GetMethod<IsDllConnectedHandler>("_TRANS2QUIK_IS_DLL_CONNECTED@12");
				_isQuikConnectedHandler = GetMethod<IsQuikConnectedHandler>("_TRANS2QUIK_IS_QUIK_CONNECTED@12");
				_setConnectionStatusCallback = GetMethod<SetConnectionStatusCallbackHandler>("_TRANS2QUIK_SET_CONNECTION_STATUS_CALLBACK@16");

				// The callback is registered before connecting, so status changes raised while
				// connecting are delivered.
				_connectionStatusHandler = ConnectionStatus;

				Invoke((ref long error, StringBuilder sb, uint size) => _setConnectionStatusCallback(_connectionStatusHandler, ref error, sb, size));
				Invoke((ref long error, StringBuilder sb, uint size) => _connectHandler(QuikDirectory, ref error, sb, size));
			}
			catch (Exception e)
			{
				// A failed connect does not throw. The library is released, and the failure is
				// reported as Disconnected carrying the exception.
				LoggerHelper.LogError(this, "Connect Trans2Quik error.", e);

				Dispose();
				StateChanged(Trans2QuikState.Disconnected, e);
			}
		}

		public void Disconnect()
		{
			// Nothing to do if the library was never loaded or has already been released.
			if (_dllHandle == IntPtr.Zero)
				return;

			LoggerHelper.LogDebug(this, "Disconnecting...");

			try
			{
				Invoke((ref long error, StringBuilder sb, uint size) => _disconnectHandler(ref error, sb, size));
			}
			catch (Exception e)
			{
				StateChanged(Trans2QuikState.Disconnected, e);
			}
			finally
			{
				// The library is freed even when the disconnect call fails.
				Dispose();
			}
		}

		private void ConnectionStatus(int result, int errorCode, string message)
		{
			LoggerHelper.LogDebug(this, "OnConnectionStatus result:{0} errorCode:{1} message:{2}", result, errorCode, message);

			// Only the low byte of the extended code is mapped. For example, 0x0105 becomes 5,
			// WrongSyntax, and any nonzero low byte is reported as a lost link.
			var error = (Trans2QuikResult)(errorCode & 0xff);

			if (error != Trans2QuikResult.Success)
			{
				StateChanged.SafeInvoke(Trans2QuikState.Disconnected, new Exception(message ?? "Ошибка связи с терминалом Quik."));
				return;
			}

			// Three results raise events: QuikConnected as LoggedIn, DllConnected as Connected and
			// DllDisconnected as Disconnected. The rest are ignored.
			var status = (Trans2QuikResult)result;

			switch (status)
			{
				case Trans2QuikResult.QuikConnected:
					StateChanged.SafeInvoke(Trans2QuikState.LoggedIn, null);
					break;
				case Trans2QuikResult.DllConnected:
					StateChanged.SafeInvoke(Trans2QuikState.Connected, null);
					break;
				case Trans2QuikResult.DllDisconnected:
					StateChanged.SafeInvoke(Trans2QuikState.Disconnected, null);
					break;
			}
		}

		private void Dispose()
		{
			// Handlers are cleared together with the handle, so IsConnected and IsLoggedIn return
			// false instead of calling into an unloaded library.
			_connectHandler = null;
			_disconnectHandler = null;
			_isDllConnectedHandler = null;
			_isQuikConnectedHandler = null;
			_setConnectionStatusCallback = null;

			if (_dllHandle != IntPtr.Zero)
			{
				FreeLibrary(_dllHandle);
			}

			_dllHandle = IntPtr.Zero;
		}

		/// <summary>
		/// Every export gets the same 256-character buffer and its size for error text. Error
		/// results throw, while status results such as DllConnected or QuikNotConnected are
		/// returned for the caller to compare.
		/// </summary>
		private static Trans2QuikResult Invoke(InvokeHandler action)
		{
			long code = 0; // код ошибки
			var sb = new StringBuilder(256);

			var result = (Trans2QuikResult)action(ref code, sb, 256);

			switch (result)
			{
				case Trans2QuikResult.QuikTerminalNotFound:
					throw new InvalidOperationException("По указанному пути не найден запущенный Quik.");
				case Trans2QuikResult.DllVersionNotSupported:
					throw new InvalidOperationException("Версия Trans2Quik не поддерживается терминалом.");
				case Trans2QuikResult.DllAlreadyConnectedToQuik:
					throw new InvalidOperationException("Подключение к Quik было выполнено ранее.");
				case Trans2QuikResult.Failed:
				case Trans2QuikResult.WrongSyntax:
				case Trans2QuikResult.MemoryAllocationError:
				case Trans2QuikResult.WrongConnectionHandle:
				case Trans2QuikResult.WrongInputParams:
					// The library's own error text, if any, stays in front of the appended result
					// name and extended code.
					throw new Exception(sb.AppendFormat("Ошибка подключения к Quik {0}: {1}", result, code).ToString());
				default:
					return result;
			}
		}

		private T GetMethod<T>(string name)
		{
			var method = GetProcAddress(_dllHandle, name);

			// A missing export is an error, so a library lacking any of these functions fails the
			// whole connect.
			if (method == IntPtr.Zero)
				throw new InvalidOperationException(string.Format("Метод {0} не найден.", name));

			return (T)(object)Marshal.GetDelegateForFunctionPointer(method, typeof(T));
		}

		#region Delegates

		/// <summary>
		/// Common shape of the exports once their leading arguments are bound, so Invoke can handle
		/// the buffer and result in one place.
		/// </summary>
		private delegate int InvokeHandler(ref long error, StringBuilder sb, uint size);

		/// <summary>
		/// Метод подключения DLL к терминалу
		/// </summary>
		/// <param name="lpcstrConnectionParamsString">Путь к папке QUIK</param>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		/// <returns>Возвращаемые значения:0 - подключение прошло успешно, другие - ошибки.</returns>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int ConnectHandler([MarshalAs(UnmanagedType.LPStr)] string lpcstrConnectionParamsString,
		                                    [In, Out] ref long pnExtendedErrorCode,
		                                    [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод отключения DLL от терминала
		/// </summary>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int DisconnectHandler([In, Out] ref long pnExtendedErrorCode,
		                                       [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод получения статуса подключения DLL к терминалу
		/// </summary>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int IsDllConnectedHandler([In, Out] ref long pnExtendedErrorCode,
		                                           [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод получения статуса подключения DLL к серверу QUIK
		/// </summary>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int IsQuikConnectedHandler([In, Out] ref long pnExtendedErrorCode,
		                                            [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод получения информации о соединении DLL с терминалом и сервером QUIK
		/// </summary>
		/// <param name="pfConnectionStatusCallback">Функция обратного вызова, которая будет вызвана при изменении статуса соединения</param>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int SetConnectionStatusCallbackHandler([MarshalAs(UnmanagedType.FunctionPtr)] ConnectionStatusCallback pfConnectionStatusCallback,
		                                                        [In, Out] ref long pnExtendedErrorCode,
		                                                        [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод получения результата последней транзакции,посланной с помощью функции SendAsyncTransaction
		/// </summary>
		/// <param name="pfTransactionReplyCallback">Функция обратного вызова,которая будет вызывана при получении ответа сервера QUIK на транзакцию</param>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int SetTransactionsReplyHandler([MarshalAs(UnmanagedType.FunctionPtr)] TransactionReplyCallback pfTransactionReplyCallback,
		                                                 [In, Out] ref long pnExtendedErrorCode,
		                                                 [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод отсылки транзакции асинхронным способом
		/// </summary>
		/// <param name="lpstTransactionString">Строка транзакции</param>
		/// <param name="pnExtendedErrorCode">Код ошибки</param>
		/// <param name="lpstrErrorMessage">Если выполнение функции произошло с ошибкой, то в эту строку записывается текстовое описание ошибки</param>
		/// <param name="dwErrorMessageSize">Максимальное количество символов для записи в строку lpstrErrorMessage</param>
		[return: MarshalAs(UnmanagedType.I4)]
		private delegate int SendAsyncTransactionHandler([MarshalAs(UnmanagedType.LPStr)] string lpstTransactionString, [In, Out] ref long pnExtendedErrorCode,
		                                                 [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpstrErrorMessage, uint dwErrorMessageSize);

		/// <summary>
		/// Метод, вызываемый при изменении статуса соединения
		/// </summary>
		/// <param name="connectionEvent">Событие соединения</param>
		/// <param name="extendedErrorCode">Код ошибки</param>
		/// <param name="infoMessage">Описание ошибки</param>
		private delegate void ConnectionStatusCallback(int connectionEvent, int extendedErrorCode, [MarshalAs(UnmanagedType.AnsiBStr)] string infoMessage);

		/// <summary>
		/// Метод, вызываемый при получении ответа сервера QUIK на транзакцию
		/// </summary>
		/// <param name="transactionResult">Результат транзакции</param>
		/// <param name="transactionExtendedErrorCode">Код ошибки</param>
		/// <param name="transactionReplyCode">Код ошибки транзакции</param>
		/// <param name="transId">Id транзакции</param>
		/// <param name="orderNum">Номер заявки присвоенный сервером</param>
		/// <param name="transactionReplyMessage">Сообщение сервера</param>
		private delegate void TransactionReplyCallback(int transactionResult, int transactionExtendedErrorCode, int transactionReplyCode,
		                                               uint transId, double orderNum, [MarshalAs(UnmanagedType.LPStr)] string transactionReplyMessage);

		#endregion

	}
}
