/*
 * Holds application-wide state in static fields behind getter/setter pairs: server endpoints,
 * credentials, licence and account flags, and shared service objects such as the feed client,
 * caches and alert window. Initialize must run first, because most of these objects stay null
 * until it creates them. After the synchronous setup, Initialize starts a background task. That
 * task checks a data file's MD5 to set the settings-loaded flag, opens the SQLite-backed cache and
 * replaces mainSettings with JSON read from it. Until that task finishes, GetDataCache returns
 * null and mainSettings holds its default instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore.Database;
using OBVENO.Types;
using SyveFen;
using SyveFen.other;
using ChartWindows;
using LinqToDB.DataProvider.SQLite;
using AccountType = SyveFen.AccountType;
using DataFeedType = SyveFen.DataFeedType;

public sealed class AppSession
{
	public static bool isEnabled = true;

	/// <summary>
	/// The initializer bypasses SetDataFeedType, so the feed client's closing flag is not touched
	/// for this default value.
	/// </summary>
	private static DataFeedType dataFeedType = DataFeedType.OurFeedFromServer;

	public static List<string> favoriteSymbols = new List<string>();

	/// <summary>
	/// Starts as a default instance; the background task in Initialize replaces the whole reference
	/// when the cache holds settings JSON, so holders of the old instance keep stale values.
	/// </summary>
	public static MainSettings mainSettings = new MainSettings();

	public static DataFeedType GetDataFeedType()
	{
		return AppSession.dataFeedType;
	}

	public static void SetDataFeedType(DataFeedType e)
	{
		AppSession.dataFeedType = e;
		// Any feed other than the client feed sets the closing flag on the feed client. GetFeedClient is null
		// until Initialize has run, so calling this earlier throws.
		if (AppSession.dataFeedType != DataFeedType.ClientDataFeed)
		{
			AppSession.GetFeedClient().SetClosingFlag(true);
		}
	}

	public static string GetServerUrl()
	{
		return AppSession.serverUrl;
	}

	public static void SetServerUrl(string e)
	{
		AppSession.serverUrl = e;
	}

	public static string GetBackupUrl()
	{
		return AppSession.backupUrl;
	}

	private static void SetBackupUrl(string e)
	{
		AppSession.backupUrl = e;
	}

	public static string Login
	{
		get
		{
			return AppSession.login;
		}
		set
		{
			AppSession.login = value;
		}
	}

	public static string Password
	{
		get
		{
			return AppSession.password;
		}
		set
		{
			AppSession.password = value;
		}
	}

	public static string GetLicenseKey()
	{
		return AppSession.licenseKey;
	}

	public static void SetLicenseKey(string e)
	{
		AppSession.licenseKey = e;
	}

	public static bool IsActivated()
	{
		return AppSession.activated;
	}

	public static void SetActivated(bool e)
	{
		AppSession.activated = e;
	}

	public static DateTime GetExpiryDate()
	{
		return AppSession.expiryDate;
	}

	public static void SetExpiryDate(DateTime e)
	{
		AppSession.expiryDate = e;
	}

	public static AccountType AccountType
	{
		get
		{
			return AppSession.accountType;
		}
		set
		{
			AppSession.accountType = value;
		}
	}

	public static AccountPermission GetAccountPermission()
	{
		return AppSession.accountPermission;
	}

	public static void SetAccountPermission(AccountPermission e)
	{
		AppSession.accountPermission = e;
	}

	public static bool IsTradingEnabled()
	{
		return AppSession.tradingEnabled;
	}

	public static void SetTradingEnabled(bool e)
	{
		AppSession.tradingEnabled = e;
	}

	public static bool IsAutoConnect()
	{
		return AppSession.autoConnect;
	}

	public static void SetAutoConnect(bool e)
	{
		AppSession.autoConnect = e;
	}

	public static double GetRefreshInterval()
	{
		return AppSession.refreshInterval;
	}

	private static void SetRefreshInterval(double e)
	{
		AppSession.refreshInterval = e;
	}

	public static bool IsSettingsLoaded()
	{
		return AppSession.settingsLoaded;
	}

	private static void SetSettingsLoaded(bool e)
	{
		AppSession.settingsLoaded = e;
	}

	/// <summary>
	/// Null until Initialize has created the TradingCore.
	/// </summary>
	public static TradingCore GetFeedClient()
	{
		return AppSession.feedClient;
	}

	private static void SetFeedClient(TradingCore e)
	{
		AppSession.feedClient = e;
	}

	public static AlertWindow Alerts
	{
		get
		{
			return AppSession.alerts;
		}
		private set
		{
			AppSession.alerts = value;
		}
	}

	public static TickCache GetTradingSettings()
	{
		return AppSession.tickCache;
	}

	private static void SetTradingSettings(TickCache e)
	{
		AppSession.tickCache = e;
	}

	public static CandleCache GetDisplaySettings()
	{
		return AppSession.candleCache;
	}

	private static void SetDisplaySettings(CandleCache e)
	{
		AppSession.candleCache = e;
	}

	public static List<Instrument2> Instruments
	{
		get
		{
			return AppSession.instruments;
		}
		private set
		{
			AppSession.instruments = value;
		}
	}

	/// <summary>
	/// Assigned only inside the background task started by Initialize, so it can still be null
	/// right after Initialize returns, or stay null if InitializeCache throws.
	/// </summary>
	public static Cache GetDataCache()
	{
		return AppSession.dataCache;
	}

	private static void SetDataCache(Cache e)
	{
		AppSession.dataCache = e;
	}

	public static NewsFeed GetMarketDataStore()
	{
		return AppSession.marketDataStore;
	}

	private static void SetMarketDataStore(NewsFeed e)
	{
		AppSession.marketDataStore = e;
	}

	public static bool IsOffline()
	{
		return AppSession.offline;
	}

	public static void SetOffline(bool e)
	{
		AppSession.offline = e;
	}

	public static SoundsSettings SoundsSettings
	{
		get
		{
			return AppSession.soundsSettings;
		}
		set
		{
			AppSession.soundsSettings = value;
		}
	}

	internal static DataFeedClient GetSoundPlayer()
	{
		return AppSession.soundPlayer;
	}

	internal static void SetSoundPlayer(DataFeedClient e)
	{
		AppSession.soundPlayer = e;
	}

	public static MarketDataClient GetChartSettings()
	{
		return AppSession.chartSettings;
	}

	public static void SetChartSettings(MarketDataClient e)
	{
		AppSession.chartSettings = e;
	}

	public static bool IsReady()
	{
		return AppSession.ready;
	}

	public static void SetReady(bool e)
	{
		AppSession.ready = e;
	}

	/// <summary>
	/// Needs a running WPF application, since it writes into Application.Current.Resources.
	/// </summary>
	public static void Initialize()
	{
		// Fills defaults first; the URLs come from resource strings, and every later getter relies
		// on these objects being non-null.
		AppSession.SetRefreshInterval(3.59);
		AppSession.AccountType = AccountType.Demo;
		AppSession.SetServerUrl(ResourceStrings.LookupString(-1879454552));
		AppSession.SetBackupUrl(ResourceStrings.LookupString(-1879454567));
		AppSession.SetTradingSettings(new TickCache());
		AppSession.SetDisplaySettings(new CandleCache());
		AppSession.Instruments = new List<Instrument2>();
		AppSession.SetFeedClient(new TradingCore());
		AppSession.Alerts = new AlertWindow();
		AppSession.SetMarketDataStore(new NewsFeed());
		Application.Current.Resources[ResourceStrings.LookupString(-1879454607)] = IconResources.IconGeometry;
		Logger.Init(LoggerType.WithSugarbase, ResourceStrings.LookupString(-1879455329), SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879454616)), null);
		SettingsStorage.EnsureDirectories();
		// Runs off the calling thread. The caller gets no completion signal, so code needing the
		// cache or loaded settings must not assume they are ready when Initialize returns.
		Task.Factory.StartNew(delegate
		{
			try
			{
				string value = Path.Combine(SettingsStorage.GetDataPath(ResourceStrings.LookupString(-1879454698)), ResourceStrings.LookupString(-1879454715));
				string value2;
				// When the file is missing, settingsLoaded keeps its default false. When the file
				// exists, it is set true only on an exact match with the lowercased stored value,
				// so the computed hash must also be lowercase to match.
				if (File.Exists(value))
				{
					value2 = AppSession.ComputeFileHash(value);
					if (value2 == ResourceStrings.LookupString(-1879453697).ToLower())
					{
						AppSession.SetSettingsLoaded(true);
					}
				}
				// Runs whatever the hash outcome; an exception here skips the settings load below
				// and leaves mainSettings at its default.
				AppSession.InitializeCache();
				string value3 = AppSession.GetDataCache().GetValue(ResourceStrings.LookupString(-1879453736));
				// A missing cache entry keeps the current mainSettings instead of resetting it.
				if (value3 != null)
				{
					AppSession.mainSettings = JSONHelper.Deserialize<MainSettings>(value3);
				}
			}
			catch (Exception ex)
			{
				// Any failure in the task is logged and swallowed, so it never reaches the caller
				// of Initialize.
				Logger.LogError(ResourceStrings.LookupString(-1879453771), ex);
			}
		});
	}

	/// <summary>
	/// Makes sure a usable SQLite cache file exists in the data folder, then opens it through the
	/// Microsoft SQLite provider and stores the resulting Cache.
	/// </summary>
	private static void InitializeCache()
	{
		string folder = SettingsStorage.GetDataPath();
		string path = Path.Combine(folder, ResourceStrings.LookupString(-1879454627));
		// A missing file, or one exactly 19456 bytes long, is overwritten with the embedded empty
		// database; a file of any other size is kept as is.
		if (!File.Exists(path) || new FileInfo(path).Length == 19456L)
		{
			File.WriteAllBytes(path, SyveFen.Properties.Resources.GetEmptyCacheDatabase());
		}
		if (path.StartsWith(ResourceStrings.LookupString(-1879454645)))
		{
			path = ResourceStrings.LookupString(-1879454645) + path;
		}
		// The connection string is a looked-up prefix followed by the file path.
		AppSession.SetDataCache(new Cache(SQLiteTools.GetDataProvider(SQLiteProvider.Microsoft, null, null, null), ResourceStrings.LookupString(-1879454670) + path));
		AppSession.GetDataCache().Init(false);
	}

	/// <summary>
	/// Reads the whole file into memory and returns its MD5 digest as text. A read failure
	/// propagates to the caller, while the finally block still disposes the hasher.
	/// </summary>
	private static string ComputeFileHash(string e)
	{
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		string result;
		try
		{
			byte[] array = md5.ComputeHash(File.ReadAllBytes(e));
			StringBuilder stringBuilder = new StringBuilder();
			byte[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				byte b = array2[i];
				// Appends one formatted piece per digest byte, so MD5's 16-byte digest always
				// gives 16 pieces, joined in byte order.
				stringBuilder.Append(b.ToString(ResourceStrings.LookupString(-1879454673)));
			}
			result = stringBuilder.ToString();
		}
		finally
		{
			((IDisposable)md5).Dispose();
		}
		return result;
	}

	private static string serverUrl;

	private static string backupUrl;

	private static string login;

	private static string password;

	private static string licenseKey;

	private static bool activated;

	private static DateTime expiryDate;

	private static AccountType accountType;

	private static AccountPermission accountPermission;

	private static bool tradingEnabled;

	private static bool autoConnect;

	private static double refreshInterval;

	private static bool settingsLoaded;

	private static TradingCore feedClient;

	private static AlertWindow alerts;

	private static TickCache tickCache;

	private static CandleCache candleCache;

	private static List<Instrument2> instruments;

	private static Cache dataCache;

	private static NewsFeed marketDataStore;

	private static bool offline;

	private static SoundsSettings soundsSettings;

	private static DataFeedClient soundPlayer;

	private static MarketDataClient chartSettings;

	private static bool ready;

	private static Action pendingAction;
}
