/*
 * Keeps the per-event sound choices for trading and connection events, saves and restores them as
 * JSON in settings storage, and plays the matching wave file when an event method is called. Load
 * must run first: it subscribes to the feed client, reads the stored settings or builds a default
 * list, and fills the static SoundEvents lookup that PlaySound reads. Each public event method
 * passes a name to PlaySound. PlaySound stays silent while the static enabled flag is off, holds
 * back one sound until all order states have arrived, and otherwise plays the configured path. The
 * held-back sound is replayed from the feed client's callback.
 */
namespace SyveFen.other
{
	/// <summary>
	/// Only Settings and Enabled carry DataMember, so they make up the whole stored form; the
	/// lookup and the deferred sound stay in memory only.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class SoundsSettings : System.ComponentModel.INotifyPropertyChanged
	{
		private System.Collections.ObjectModel.ObservableCollection<SoundFileSetting> _settings = new System.Collections.ObjectModel.ObservableCollection<SoundFileSetting>();

		/// <summary>
		/// Инициализация новой пустой инстанции
		/// для сериализации
		/// </summary>
		public SoundsSettings()
		{
		}

		[System.Runtime.Serialization.DataMemberAttribute]
		public System.Collections.ObjectModel.ObservableCollection<SoundFileSetting> Settings
		{
			get => _settings;
			// Assigning a new collection raises no change notice and does not rebuild SoundEvents,
			// so PlaySound keeps using the old entries until UpdateSoundEvents runs again in Load.
			set =>
							_settings = value;
		}

		[System.Runtime.Serialization.DataMemberAttribute]
		public bool Enabled
		{
			// Reads and writes the static flag, so one value is shared by every instance, and it
			// is the value PlaySound checks.
			get => _enabled;
			set
			{
				_enabled = value;
				this.OnPropertyChanged(ResourceStrings.LookupString(-1879457888));
			}
		}

		public static void Load()
		{
			// The subscription is made before storage is read, so the callback is in place
			// whichever branch below sets the settings.
			AppSession.GetFeedClient().SubscribeReceivingAllOrdersStatesChanged(new System.Action<bool>(SoundsSettings.TradingCore_OnReceivingAllOrdersStatesChanged));

			try
			{
				string text = SettingsStorage.Load(ResourceStrings.LookupString(-1879502927), string.Empty);
				// An empty stored value means nothing was saved. A null result from deserializing
				// falls through to the defaults, as an exception does.
				if (text != string.Empty)
				{
					AppSession.SoundsSettings = OBVENO.Common.JSONHelper.Deserialize<SoundsSettings>(text);
					if (AppSession.SoundsSettings != null)
					{
						SoundsSettings.UpdateSoundEvents();
						return;
					}
				}
			}
			catch
			{
			}

			System.Collections.Generic.Dictionary<string, string> defaultSounds = new System.Collections.Generic.Dictionary<string, string>
			{

				{
					ResourceStrings.LookupString(-1879502935),

					ResourceStrings.LookupString(-1879502961)
				},

				{
					ResourceStrings.LookupString(-1879503004),

					ResourceStrings.LookupString(-1879503035)
				},

				{
					ResourceStrings.LookupString(-1879503059),

					ResourceStrings.LookupString(-1879503099)
				},

				{
					ResourceStrings.LookupString(-1879503134),

					ResourceStrings.LookupString(-1879503161)
				},

				{
					ResourceStrings.LookupString(-1879503199),

					ResourceStrings.LookupString(-1879503202)
				},

				{
					ResourceStrings.LookupString(-1879503239),

					ResourceStrings.LookupString(-1879503274)
				},

				{
					ResourceStrings.LookupString(-1879503311),

					ResourceStrings.LookupString(-1879503319)
				},

				{
					ResourceStrings.LookupString(-1879502347),

					ResourceStrings.LookupString(-1879502368)
				},

				{
					ResourceStrings.LookupString(-1879502391),

					ResourceStrings.LookupString(-1879502428)
				},

				{
					ResourceStrings.LookupString(-1879502450),

					ResourceStrings.LookupString(-1879502471)
				}
			};

			// The defaults map each event name to a sound path, and every default is enabled. The
			// keys match the names passed to PlaySound by the methods below.
			// Settings are replaced wholesale, so any partial data read above is dropped.
			AppSession.SoundsSettings = new SoundsSettings();
			foreach (System.Collections.Generic.KeyValuePair<string, string> keyValuePair in defaultSounds)
			{
				AppSession.SoundsSettings.Settings.Add(new SoundFileSetting()
				{
					Enabled = true, 
					Event = keyValuePair.Key, 
					Path = keyValuePair.Value
				});
			}
			// The lookup is rebuilt here so that PlaySound sees the default entries.
			SoundsSettings.UpdateSoundEvents();
		}
		private static void TradingCore_OnReceivingAllOrdersStatesChanged(bool obj)
		{
			// Only the most recent deferred name is kept, because PlaySound overwrites it: if
			// Disconnect and then Connect fire before order states arrive, only the Connect sound
			// plays. A false argument leaves the pending name in place.
			if (obj && !string.IsNullOrWhiteSpace(SoundsSettings.SoundToPlay))
			{
				SoundsSettings.PlaySound(SoundsSettings.SoundToPlay);
				// If PlaySound still finds order states missing, it stores the name again, and
				// this line then wipes it.
				SoundsSettings.SoundToPlay = string.Empty;
			}
		}
		public void Save()
		{
			try
			{
				// Serializes the shared AppSession instance rather than this one, under the same
				// storage key that Load reads; any failure is swallowed.
				string text = OBVENO.Common.JSONHelper.Serialize<SoundsSettings>(AppSession.SoundsSettings);
				SettingsStorage.Save(ResourceStrings.LookupString(-1879502927), string.Empty, text);
			}
			catch
			{
			}
		}

		private static void UpdateSoundEvents()
		{
			try
			{
				// Keys are event names. A duplicate or null name throws, the catch ends the loop,
				// and the lookup keeps only the entries added before it: for example, events A, B,
				// A leave just A and B.
				SoundsSettings.SoundEvents.Clear();
				foreach (SoundFileSetting soundFileSetting in AppSession.SoundsSettings.Settings)
				{
					SoundsSettings.SoundEvents.Add(soundFileSetting.Event, soundFileSetting);
				}
			}
			catch
			{
			}
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			try
			{
				// A throwing handler is swallowed, and any handlers after it in the invocation
				// list are skipped.
				this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Проиграть звук разрыва соединения
		/// </summary>
		public static void Disconnect()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879503004));
		}

		/// <summary>
		/// Проиграть звук восстановления 
		/// соединения с отдельным коннектором
		/// </summary>
		public static void ConnectorConnected()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879503059));
		}

		/// <summary>
		/// Проиграть звук разрыва 
		/// соединения с отдельным
		/// коннектором
		/// </summary>
		public static void ConnectorDisconnected()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879503134));
		}

		/// <summary>
		/// Проиграть звук восстановления соединения
		/// </summary>
		public static void Connect()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879502935));
		}

		/// <summary>
		/// Проиграть звук исполнения заявки
		/// </summary>
		public static void OrderFill()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879503239));
		}

		/// <summary>
		/// Проиграть звук простановки заявки
		/// </summary>
		public static void OrderPlaced()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879503199));
		}

		/// <summary>
		/// Проиграть звук исполнения стоп заявки
		/// </summary>
		public static void StopOrderFill()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879503311));
		}

		/// <summary>
		/// Проиграть звук модификации
		/// заявки
		/// </summary>
		public static void OrderModifyed()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879502391));
		}

		/// <summary>
		/// Проиграть звук отмены заявки
		/// </summary>
		public static void OrderCanceled()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879502347));
		}

		/// <summary>
		/// Проиграть звук отмены заявки
		/// которая была отклонена биржей
		/// </summary>
		public static void OrderRejected()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879502450));
		}

		/// <summary>
		/// Проиграть звук исключения 
		/// модификации заявки
		/// </summary>
		public static void OrderModifyError()
		{
			SoundsSettings.PlaySound(ResourceStrings.LookupString(-1879502497));
		}

		/// <summary>
		/// Проиграть событие
		/// </summary>
		/// <param name="eventName">событие</param>
		private static void PlaySound(string eventName)
		{
			try
			{
				// While disabled, the sound is dropped rather than deferred.
				if (!SoundsSettings._enabled)
				{
					return;
				}
				// Until all order states are received, the name is stored for
				// TradingCore_OnReceivingAllOrdersStatesChanged to replay, and it replaces any
				// earlier one.
				if (!AppSession.GetFeedClient().IsAllOrdersStatesReceived())
				{
					SoundsSettings.SoundToPlay = eventName;
					return;
				}
				// A name with no entry in the lookup throws KeyNotFoundException, which the catch
				// below logs instead of playing anything.
				SoundFileSetting soundSetting = SoundsSettings.SoundEvents[eventName];
				if (soundSetting.Enabled && soundSetting.Path != string.Empty)
				{
					// SoundPlayer.Play loads and plays the file on another thread, so playback
					// does not block the caller.
					System.Media.SoundPlayer sound = new System.Media.SoundPlayer();
					sound.SoundLocation = soundSetting.Path;
					sound.Play();
				}
			}
			catch (System.Exception ex)
			{
				OBVENO.Common.Logging.LoggerHelper.LogError(string.Empty, ResourceStrings.LookupString(-1879503845), ex);
			}
		}
		/// <summary>
		/// Filled only by UpdateSoundEvents, from the current Settings collection.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, SoundFileSetting> SoundEvents = new System.Collections.Generic.Dictionary<string, SoundFileSetting>();
		private static bool _enabled = true;
		/// <summary>
		/// Holds at most one pending event name; an empty string means nothing is waiting.
		/// </summary>
		private static string SoundToPlay = string.Empty;
	}
}
