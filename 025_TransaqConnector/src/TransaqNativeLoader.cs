/*
 * Extracts a native library that matches the connection type and process bitness from embedded
 * bytes into a directory, loads it with LoadLibrary and binds its exports to managed delegates by
 * name. The constructor runs these steps in a fixed order: write the file, load it, resolve every
 * export, register the log callback, then call Initialize with a log path. Any non-null result
 * from Initialize becomes an exception. A JSON file in the same directory stores, per connection
 * type, the timestamp of the last extraction, and the library is rewritten when that timestamp is
 * older than the built-in one. Strings cross the boundary as zero-terminated UTF-8, and each
 * string the library returns is copied and then freed through its FreeMemory export.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using OBVENO.Common;
using OBVENO.Common.Logging;

using TransaqConnector;

/// <summary>
/// Holds the module handle and the bound delegates for one loaded library, and passes each native
/// callback text on to the subscribers added with AddLogListener.
/// </summary>
sealed class TransaqNativeLoader : BaseLoggerSource
{
    #region Static and constructors

    /// <summary>
    /// Fixed timestamp of the embedded library bytes; it is compared with the stored per-type date,
    /// and a newer stamp forces the file to be rewritten.
    /// </summary>
    private static readonly DateTime DltFastDateTime = new DateTime(2016, 04, 08).ToUniversalTime();

    /// <summary>
    /// Win32 loader calls used to map the extracted file and look up its exports by name.
    /// </summary>
    [DllImport("kernel32")]
    static extern IntPtr LoadLibrary(string lpFileName);
    [DllImport("kernel32.dll")]
    static extern int FreeLibrary(IntPtr hLibModule);
    [DllImport("kernel32.dll")]
    static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

    /// <summary>
    /// Shared UTF-8 encoding used for every string passed to the library or read from it.
    /// </summary>
    private static readonly UTF8Encoding Enc = new UTF8Encoding();

    /// <summary>
    /// Persisted record of the last extraction timestamp for each connection type, serialized as
    /// JSON next to the library files.
    /// </summary>
    [DataContract]
    private sealed class TxmlInfo
    {
        public TxmlInfo()
        {
            // All three dates start at the minimum value, so any real stamp is newer and the first
            // run writes the file.
            var initial = DateTime.MinValue.ToUniversalTime();
            Demo = initial;
            Real = Hft = initial;
        }

        [DataMember]
        public DateTime Real { get; set; }
        [DataMember]
        public DateTime Hft { get; set; }
        [DataMember]
        public DateTime Demo { get; set; }

        /// <summary>
        /// Set bigger date to flag and return true if update realy done.
        /// </summary>
        public bool TryUpdateDate(TransaqConnectionType type, DateTime date)
        {
            // Only a strictly later date wins: if Real already equals the built-in stamp, passing
            // that same stamp returns false and changes nothing. A type outside the three cases
            // falls through and returns true without storing anything.
            switch (type)
            {
                case TransaqConnectionType.Real:
                    if (Real >= date) return false;
                    Real = date;
                    break;
                case TransaqConnectionType.HFT:
                    if (Hft >= date) return false;
                    Hft = date;
                    break;
                case TransaqConnectionType.Demo:
                    if (Demo >= date) return false;
                    Demo = date;
                    break;
            }
            return true;
        }
    }

    /// <summary>
    /// Picks the file name and embedded bytes for the connection type, choosing the 64-bit or
    /// 32-bit variant from the current process; any other type throws.
    /// </summary>
    private static Tuple<string, byte[]> GetDltDataAndFileNameMarker(TransaqConnectionType type)
    {
        switch (type)
        {
            case TransaqConnectionType.Demo:
                return Environment.Is64BitProcess ? Tuple.Create(StringDecoder.LookupString(52151270), ResourceBytes.GetBlob6()) : Tuple.Create(StringDecoder.LookupString(52151256), ResourceBytes.GetBlob4());
            case TransaqConnectionType.Real:
                return Environment.Is64BitProcess ? Tuple.Create(StringDecoder.LookupString(52157482), ResourceBytes.GetBlob5()) : Tuple.Create(StringDecoder.LookupString(52157442), ResourceBytes.GetBlob3());
            case TransaqConnectionType.HFT:
                return Environment.Is64BitProcess ? Tuple.Create(StringDecoder.LookupString(52157507), ResourceBytes.GetBlob2()) : Tuple.Create(StringDecoder.LookupString(52157488), ResourceBytes.GetBlob1());
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Returns the full path of the library for the type, writing it only when it is missing or
    /// when the stored date for that type is older than the built-in stamp.
    /// </summary>
    private static string EnsureDltFileExists(string path, TransaqConnectionType type)
    {
        var tuple = GetDltDataAndFileNameMarker(type);
        var name = Path.Combine(path, tuple.Item1);

        var info = new TxmlInfo();
        var infoPath = Path.Combine(path, StringDecoder.LookupString(52157551));
        if (File.Exists(infoPath))
        {
            // If the file deserializes to null, the fresh record with minimum dates is kept, which
            // makes every type count as outdated.
            info = JSONHelper.Deserialize<TxmlInfo>(File.ReadAllText(infoPath)) ?? info;
        }

        // Short-circuit order matters: when the file is missing, TryUpdateDate is not called, so
        // the stored date for the type stays unchanged even though the bytes are rewritten and the
        // record is saved.
        if (File.Exists(name) && !info.TryUpdateDate(type, DltFastDateTime))
        {
            return name;
        }

        // Writes the library first and the record second, so an updated date is saved only after
        // the bytes are on disk.
        File.WriteAllBytes(name, tuple.Item2);
        File.WriteAllText(infoPath, JSONHelper.Serialize(info));

        return name;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Signatures of the native exports; strings go in as pointers to zero-terminated UTF-8, and
    /// returned pointers are copied and freed by ReadString.
    /// </summary>
    private delegate void LogCallback(IntPtr data);
    private delegate IntPtr ConnectDelegate(IntPtr logPath, int logLevel);
    private delegate IntPtr InitDelegate(int level);
    private delegate bool SetCallbackDelegate(LogCallback callback);
    private delegate IntPtr SendCommandDelegate(IntPtr data);
    private delegate IntPtr GetVersionDelegate();
    private delegate bool FreeResultDelegate(IntPtr data);
    #endregion

    #region Fields

    private readonly IntPtr _dll;

    /// <summary>
    /// Kept in a field so the delegate given to SetCallback stays reachable; if the garbage
    /// collector took it, the native side would call into a released thunk.
    /// </summary>
    private readonly LogCallback _callback;

    private readonly ConnectDelegate _initialize;
    private readonly GetVersionDelegate _uninitialize;
    private readonly FreeResultDelegate _freeMemory;
    private readonly InitDelegate _unsetLogLevel;
    private readonly SendCommandDelegate _sendCommand;
    private readonly SetCallbackDelegate _setCallback;

    /// <summary>
    /// Multicast list of subscribers; the add and remove methods replace it atomically, and it is
    /// read once per callback.
    /// </summary>
    private Action<string> _dataReceived;

    #endregion
    
    #region Constructor

    public TransaqNativeLoader(ILoggerSource parent, string path, int logLevel, TransaqConnectionType type) : base(parent)
    {
        try
        {
            var fileName = EnsureDltFileExists(path, type);

            LoggerHelper.LogInfo(this, StringDecoder.LookupString(52150980), fileName);

            // Exports are resolved right after loading, and GetDelegate throws if any one is
            // absent, which aborts construction.
            _dll = LoadLibrary(fileName);

            _initialize = GetDelegate<ConnectDelegate>("Initialize");
            _uninitialize = GetDelegate<GetVersionDelegate>("UnInitialize");
            _freeMemory = GetDelegate<FreeResultDelegate>("FreeMemory");
            _unsetLogLevel = GetDelegate<InitDelegate>("SetLogLevel");
            _sendCommand = GetDelegate<SendCommandDelegate>("SendCommand");
            _setCallback = GetDelegate<SetCallbackDelegate>("SetCallback");

            // Assigned to the field before it is registered, so the same instance is both passed
            // to native code and kept alive.
            _callback = DataReceived;
            _setCallback(_callback);

            var logDirPath = Path.Combine(path, StringDecoder.LookupString(52151127));

            if (!Directory.Exists(logDirPath))
            {
                Directory.CreateDirectory(logDirPath);
            }

            // A fixed suffix is appended to the directory path before it is passed to Initialize.
            logDirPath += StringDecoder.LookupString(52151149);

            var logPathPtr = ToUnmanagedString(logDirPath);

            var result = _initialize(logPathPtr, logLevel);

            // The buffer is freed right after the call returns, so the library cannot use this
            // pointer afterwards.
            Marshal.FreeHGlobal(logPathPtr);

            // A null result means success; any other pointer is an error text that is read, freed
            // and thrown.
            if (result == IntPtr.Zero)
            {
                return;
            }

            var error = ReadString(result);

            throw new InvalidOperationException(error);
        }
        catch (Exception ex)
        {
            // Every failure, including the error text from Initialize, is rethrown here with the
            // original exception kept as the inner one.
            throw new InvalidOperationException("Error loading library: ", ex);
        }
    }

    #endregion

    #region Public methods

    public void AddLogListener(Action<string> callback)
    {
        // Lock-free add: it repeats the combine until no other thread has replaced the list
        // between the read and the swap.
        var current = _dataReceived;
        Action<string> original;
        do
        {
            original = current;
            var combined = (Action<string>)Delegate.Combine(original, callback);
            current = Interlocked.CompareExchange(ref _dataReceived, combined, original);
        } while (current != original);
    }

    public void RemoveLogListener(Action<string> callback)
    {
        var current = _dataReceived;
        Action<string> original;
        do
        {
            original = current;
            // Removing a callback that was never added leaves the list unchanged, and the loop
            // still ends after one successful swap.
            var removed = (Action<string>)Delegate.Remove(original, callback);
            current = Interlocked.CompareExchange(ref _dataReceived, removed, original);
        } while (current != original);
    }

    /// <summary>
    /// Blocks on the native call; ReadString copies and frees the reply before the request buffer
    /// is released.
    /// </summary>
    public string SendCommand(string str)
    {
        var toSend = ToUnmanagedString(str);

        var recieved = _sendCommand(toSend);

        var answer = ReadString(recieved);

        Marshal.FreeHGlobal(toSend);

        return answer;
    }

    public void LogVersion()
    {
        // Calls the export bound from UnInitialize and logs the text it returns, if there is any.
        var res = _uninitialize();

        if (!res.Equals(IntPtr.Zero))
        {
            var r = ReadString(res);

            LoggerHelper.LogInfo(this, "{0}", r);
        }
        else
        {
            LoggerHelper.LogInfo(this, "Uninit ? {0}"); 
        }
    }

    #endregion

    #region Private methods

    private void DataReceived(IntPtr data)
    {
        // The text is copied and freed before any subscriber runs.
        var result = ReadString(data);

        _dataReceived.SafeInvoke(result);
    }

    private IntPtr ToUnmanagedString(string str)
    {
        // Appends a terminator before encoding, so "ab" becomes three bytes: two characters plus a
        // zero.
        var bytes = Enc.GetBytes(str + "\0");

        // Marshal.SizeOf of a byte is 1, so the size equals the byte count; an empty string still
        // yields one terminator byte, so bytes[0] always exists.
        var size = Marshal.SizeOf(bytes[0]) * bytes.Length;

        var ptr = Marshal.AllocHGlobal(size);

        Marshal.Copy(bytes, 0, ptr, bytes.Length);

        return ptr;
    }

    /// <summary>
    /// Scans for the zero terminator to find the byte length, then copies the raw bytes and decodes
    /// them as UTF-8; every non-null pointer passed here is released with FreeMemory, so it must
    /// not be read twice.
    /// </summary>
    private string ReadString(IntPtr data)
    {
        if (data == IntPtr.Zero)
            return string.Empty;

        var len = 0;
        // Counts bytes up to the terminator, so for multibyte UTF-8 this is the byte length and
        // not the character count.
        while (Marshal.ReadByte(data, len) != 0)
            len++;
        var bytes = new byte[len];

        Marshal.Copy(data, bytes, 0, len);
        _freeMemory(data);
        
        return Enc.GetString(bytes);
    }
    
    private T GetDelegate<T>(string name)
    {
        var nativeProc = GetProcAddress(_dll, name);

        if (nativeProc == IntPtr.Zero)
        {
            throw new InvalidOperationException($"Missing {name} function in dll");
        }

        // Casting through object lets the generic method return the specific delegate type that
        // Marshal builds for the export address.
        return (T)(object)Marshal.GetDelegateForFunctionPointer(nativeProc, typeof(T));
    }

    #endregion

    /// <summary>
    /// Fixed display name used wherever this source is printed.
    /// </summary>
    public override string ToString()
    {
        return "TXML Core";
    }
}
