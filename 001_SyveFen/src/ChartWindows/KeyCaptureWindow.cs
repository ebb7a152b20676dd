/*
 * Records a key combination for one named action and stores it in the screener view model's key
 * configuration. Each new KeyDown appends the key to a list and to a display string, then raises
 * PropertyChanged so the binding to PressedKeys refreshes. The first KeyUp turns the list into a
 * KeyChord and resets any stored chord that matches it. It then updates or adds the chord under
 * the action name and closes the window. The static IsOpen flag is set on construction and cleared
 * when the window closes.
 */
namespace ChartWindows
{
	using System;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Markup;

	public sealed class KeyCaptureWindow : OBVENO.View.StyledWindow, INotifyPropertyChanged, IComponentConnector
	{
		private readonly string actionName;

		/// <summary>
		/// Counts accepted presses; it only decides whether a separator goes before the next key
		/// name.
		/// </summary>
		private int pressedCount;

		private string pressedKeys;

		/// <summary>
		/// Keys in press order. The chord takes this list by reference, and KeyUp then replaces the
		/// field with a new list, so the stored chord keeps its own.
		/// </summary>
		private List<Key> keys = new List<Key>();

		/// <summary>
		/// The last accepted key. A repeat of it, such as a held key firing again, is ignored.
		/// </summary>
		private Key lastKey;

		private bool contentLoaded;

		private static bool isOpen;

		public KeyCaptureWindow(string actionName)
		{
			this.actionName = actionName;
			this.InitializeComponent();
			KeyCaptureWindow.IsOpen = true;
			// Binding to PressedKeys in the markup resolves against this window.
			base.DataContext = this;
			this.Closing += new CancelEventHandler(this.Window_Closing);
		}

		public static bool IsOpen
		{
			get
			{
				return KeyCaptureWindow.isOpen;
			}
			private set
			{
				KeyCaptureWindow.isOpen = value;
			}
		}

		public string PressedKeys
		{
			get
			{
				return this.pressedKeys;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			Key key = e.Key;
			// Only the same key twice in a row is skipped; A, B, A records three keys.
			if(this.lastKey == key)
			{
				return;
			}
			this.pressedCount++;
			string text = key.ToString();
			// A key name that contains either looked-up text is replaced by exactly that text
			// before display.
			if(text.Contains(ResourceStrings.LookupString(-1879490593)))
			{
				text = ResourceStrings.LookupString(-1879490593);
			}
			if(text.Contains(ResourceStrings.LookupString(-1879490621)))
			{
				text = ResourceStrings.LookupString(-1879490621);
			}
			// The separator goes before every key but the first; the third press appends separator
			// plus name.
			this.pressedKeys = this.pressedKeys + ((this.pressedCount > 1) ? ResourceStrings.LookupString(-1879490616) : string.Empty) + text;
			this.OnPropertyChanged(ResourceStrings.LookupString(-1879490626));
			this.keys.Add(key);
			this.lastKey = key;
		}

		[MethodId]
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
			if(propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void Window_Closing(object sender, EventArgs e)
		{
			KeyCaptureWindow.IsOpen = false;
		}

		private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			KeyChord chord = new KeyChord
			{
				Keys = this.keys
			};
			KeyChord existing = null;
			// Compares by GetHashCode2 across all entries without stopping, so when several match,
			// the last one is reset.
			foreach(KeyValuePair<string, KeyChord> current in TimeAndSales.Windows.ScreenerWindow.ViewModel.KeysConfigs)
			{
				if(KeyChord.GetHashCode2(current.Value) == KeyChord.GetHashCode2(chord))
				{
					existing = current.Value;
				}
			}
			if(existing != null)
			{
				existing.Reset();
			}
			// An action that already has a chord is updated; any other action is added.
			if(TimeAndSales.Windows.ScreenerWindow.ViewModel.KeysConfigs.ContainsKey(this.actionName))
			{
				TimeAndSales.Windows.ScreenerWindow.ViewModel.UpdateKey(this.actionName, chord);
			}
			else
			{
				TimeAndSales.Windows.ScreenerWindow.ViewModel.AddKey(this.actionName, chord);
			}
			this.keys = new List<Key>();
			base.Close();
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if(this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879490644), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			// Id 1 is the window itself. Closed is also routed to Window_Closing, so IsOpen is
			// cleared on both Closing and Closed.
			if(connectionId == 1)
			{
				((KeyCaptureWindow)target).KeyDown += new KeyEventHandler(this.Window_KeyDown);
				((KeyCaptureWindow)target).KeyUp += new KeyEventHandler(this.Window_KeyUp);
				((KeyCaptureWindow)target).Closed += new EventHandler(this.Window_Closing);
				return;
			}
			this.contentLoaded = true;
		}
	}
}
