/*
 * Holds the application's hot-key table as one static dictionary from string names to KeyChord
 * values, shared by every instance and by the static LoadKeys and SaveKeys calls. LoadKeys fills
 * it from stored settings or the built-in JSON, SaveKeys writes it back as JSON, and the instance
 * methods edit it and raise a change for KeysConfigs so bound views refresh. SetKeyCommand opens a
 * KeyCaptureWindow for one entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using OBVENO.Common;
using SyveFen.Properties;
using Strings = SyveFen.Properties.Resources;
using OBVENO.Common.Collections;

namespace ChartWindows
{
	public sealed class HotKeysViewModel : INotifyPropertyChanged
	{
		private ICommand delKeyCommand;
		/// <summary>
		/// Static, so replacing it in LoadKeys or RestoreDefaultKeys swaps the table for all
		/// instances; after those calls it is a plain Dictionary rather than the
		/// ObservableDictionary it starts as.
		/// </summary>
		private static IDictionary<string, KeyChord> hotKeys = new ObservableDictionary<string, KeyChord>();
		private ICommand setKeyCommand;
		private KeyCaptureWindow setKeyWindow;

		public HotKeysViewModel()
		{
			CategoryList = new List<string>();
			var keys = CategoryList;
			keys.AddRange(new List<string>
			{
				$"{Strings.Bars}",Strings.InfoPanel,Strings.AbsorptionDetector
			});
		}

		public List<string> CategoryList { get ; set; }
		public static IDictionary<string, KeyChord> HotKeys
		{
			get
			{
				return hotKeys;
			}
		}

		public IDictionary<string, KeyChord> KeysConfigs
		{
			get
			{
				return hotKeys;
			}
			set
			{
				hotKeys = value;
				OnPropertyChanged("KeysConfigs");
			}
		}

		public ICommand DelKeyCommand
		{
			get
			{               
				// Created on first read and cached, so bindings get the same command each time;
				// removing a key that is not present just returns false.
				return delKeyCommand ?? (delKeyCommand = new DelegateCommand<string>(param =>
				{
					HotKeysViewModel.hotKeys.Remove(param);
					OnPropertyChanged("KeysConfigs");
				}));
			}
		}

		public ICommand SetKeyCommand
		{
			get
			{
				return setKeyCommand ?? (setKeyCommand = new DelegateCommand<string>(param =>
				{
					// Only one capture window at a time: if one is already open it is focused
					// instead; ShowDialog blocks until the new window closes.
					if (!KeyCaptureWindow.IsOpen)
					{
						setKeyWindow = new KeyCaptureWindow(param);
						setKeyWindow.ShowDialog();
					}
					else
						setKeyWindow.Focus();
				}));
			}
		}

		#region Implementation of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propName)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged == null)
				return;
			propertyChanged((object)this, new PropertyChangedEventArgs(propName));
		}

		#endregion

		public static void LoadKeys()
		{
			hotKeys = new Dictionary<string, KeyChord>();
			try
			{
				string keyconf = SettingsStorage.Load("KeysConfigurations", string.Empty);
				// The stored text is used only when it contains this marker; otherwise the
				// built-in Resources.Keys JSON replaces it.
				if (!keyconf.Contains("ResetToDefaultSettings"))
					keyconf = Resources.Keys;
				hotKeys = OBVENO.Common.JSONHelper.Deserialize<Dictionary<string, KeyChord>>(keyconf);
			}
			catch { }

			if (hotKeys == null)
				hotKeys = new Dictionary<string, KeyChord>();
		}
		public static void SaveKeys()
		{
			try
			{
				string str = OBVENO.Common.JSONHelper.Serialize(hotKeys);
				SettingsStorage.Save("KeysConfigurations", string.Empty, str);
			}
			catch { }
		}

		public void ClearKeys()
		{
			HotKeysViewModel.hotKeys.Clear();
			OnPropertyChanged("KeysConfigs");
		}

		public void RestoreDefaultKeys()
		{
			try
			{
				string keyconf = Resources.Keys;
				Dictionary<string, KeyChord> dictionary = OBVENO.Common.JSONHelper.Deserialize<Dictionary<string, KeyChord>>(keyconf);
				hotKeys = dictionary;
				OnPropertyChanged("KeysConfigs");
			}
			catch { }
		}

		public void AddKey(string key, KeyChord item)
		{
			// Add throws on a key that already exists; UpdateKey inserts or overwrites instead.
			HotKeysViewModel.hotKeys.Add(key, item);
			OnPropertyChanged("KeysConfigs");
		}

		public void UpdateKey(string key, KeyChord item)
		{
			HotKeysViewModel.hotKeys[key] = item;
			OnPropertyChanged("KeysConfigs");
		}
	}
}
