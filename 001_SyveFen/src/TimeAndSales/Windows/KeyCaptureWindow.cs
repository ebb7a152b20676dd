/*
 * Records a key combination for one named command. Each new KeyDown appends the key to a list and
 * to a display string bound through DataContext. The first KeyUp builds a HotKeyBinding from the
 * collected keys and calls dni on any stored binding that dnh matches. It then stores the new
 * binding with hrm or hrl and closes the window. A static IsOpen flag is set in the constructor
 * and cleared on Closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace TimeAndSales.Windows {
    public sealed partial class KeyCaptureWindow : Window, INotifyPropertyChanged {

		private readonly string CommandName;
		private int pressCount;
		private string pressedKeys;
		private Key prevKey;

		private List<Key> keys = new List<Key>();

		public KeyCaptureWindow(string commandName)
		{
			CommandName = commandName;
			InitializeComponent();
			IsOpen = true;
			DataContext = this;
		}

		private static bool _isOpen;

		public static bool IsOpen
		{
			get { return _isOpen; }
			private set { _isOpen = value; }
		}

		public string PressedKeys
		{
			get { return pressedKeys; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			Key key = e.Key;
			// Skips a key equal to the previous one, such as auto-repeat while it is held. Only
			// back-to-back repeats are dropped, so A, B, A records A twice.
			if (prevKey == key)
				return;

			pressCount++;
			string keyName = key.ToString();
			if (keyName.Contains(StringTable.aba(-1745257262)))
				keyName = StringTable.aba(-1745257262);
			if (keyName.Contains(StringTable.aba(-1745257242)))
				keyName = StringTable.aba(-1745257242);

			// The separator goes before every key after the first. The field starts null, and
			// concatenation treats null as empty.
			pressedKeys = pressedKeys + (pressCount > 1 ? StringTable.aba(-1745249747) : string.Empty) + keyName;
			OnPropertyChanged(StringTable.aba(-1745257221));
			keys.Add(key);
			prevKey = key;
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			HotKeyBinding binding = new HotKeyBinding();
			binding.Keys = keys;
			HotKeyBinding existing = null;

			// The loop never breaks, so if several bindings match, the last one found is the one
			// dni is called on.
			foreach (KeyValuePair<string, HotKeyBinding> pair in ScreenerWindow.ViewModel.KeysConfigs)
			{
				if (HotKeyBinding.dnh(pair.Value) == HotKeyBinding.dnh(binding))
					existing = pair.Value;
			}

			if (existing != null)
				existing.dni();

			if (ScreenerWindow.ViewModel.KeysConfigs.ContainsKey(CommandName))
				ScreenerWindow.ViewModel.hrm(CommandName, binding);
			else
				ScreenerWindow.ViewModel.hrl(CommandName, binding);

			// Assigns a fresh list instead of clearing the one handed to binding.Keys.
			keys = new List<Key>();
			Close();
		}

		private void OnClosed(object sender, EventArgs e)
		{
			IsOpen = false;
		}
	}
}
