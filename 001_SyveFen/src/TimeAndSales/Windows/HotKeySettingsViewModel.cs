/*
 * A view model for editing hot keys, all held in one static dictionary keyed by name. The static
 * HotKeys, every instance's KeysConfigs and the commands all share that dictionary. LoadHotKeys
 * and SaveHotKeys move it to and from settings storage as JSON. The instance methods change it and
 * raise PropertyChanged for "KeysConfigs" so bindings refresh. LoadHotKeys replaces the dictionary
 * object itself, so references taken before a load point at the old one.
 */
using SyveFen.ViewModel.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace TimeAndSales.Windows
{
    public sealed class HotKeySettingsViewModel : INotifyPropertyChanged
    {
        private ICommand _DelKeyCommand;
        private KeyCaptureWindow _keyBindingsWindow;
        private ICommand _SetKeyCommand;

        public HotKeySettingsViewModel()
        {
            CategoryList = new List<string>();
            // "Instrument" is also the marker LoadHotKeys looks for in stored JSON.
            CategoryList.AddRange(new List<string> { "Instrument", "Settings" });
        }

        #region other

        /// <summary>
        /// Starts as an ObservableDictionary, but every load replaces it with a plain Dictionary.
        /// </summary>
        private static System.Collections.Generic.IDictionary<string, HotKeyBinding> _keysConfigs = new ObservableDictionary<string,HotKeyBinding>();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means a handler removed after the null check is still not null
            // when invoked.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public List<string> CategoryList
        {
            get;
            set;
        }

        public static System.Collections.Generic.IDictionary<string, HotKeyBinding> HotKeys
        {
            get { return _keysConfigs; }
        }

        public System.Collections.Generic.IDictionary<string, HotKeyBinding> KeysConfigs
        {
            get { return _keysConfigs; }
            // Setting this replaces the shared static dictionary for HotKeys and for all
            // instances.
            set { _keysConfigs = value; OnPropertyChanged("KeysConfigs"); }
        }

        public ICommand DelKeyCommand
        {
            get
            {
                // Created once on first access; removing a name that is absent changes nothing but
                // still raises the notification.
                return _DelKeyCommand ?? (_DelKeyCommand = new DelegateCommand<string>(p =>
                    {
                        _keysConfigs.Remove(p);
                        OnPropertyChanged("KeysConfigs");
                    }));
            }
        }

        public ICommand SetKeyCommand
        {
            get
            {
                return _SetKeyCommand ?? (_SetKeyCommand = new DelegateCommand<string>(SetKeyMethod));
            }
        }

        private void SetKeyMethod(string p)
        {
            // Only one capture window is shown at a time; while it is open, a new request brings
            // the existing window to the front instead.
            if (!KeyCaptureWindow.IsOpen)
            {
                _keyBindingsWindow = new KeyCaptureWindow(p);
                _keyBindingsWindow.Show();
            }
            else
            {
                _keyBindingsWindow.Focus();
            }
        }

       
        #endregion

        public static void LoadHotKeys()
        {
            // Resetting first means a failed load leaves an empty dictionary rather than the
            // previous one.
            _keysConfigs = new Dictionary<string, HotKeyBinding>();
            try
            {
                String jsonObj = SettingsStorage.Load(gv.kfk, string.Empty);

                // Stored text without "Instrument" is replaced by the built-in default JSON.
                if (jsonObj.Contains("Instrument") == false)
                    jsonObj = SyveFen.Properties.Resources.jxr();

                _keysConfigs = OBVENO.Common.JSONHelper.Deserialize<System.Collections.Generic.Dictionary<string, HotKeyBinding>>(jsonObj);
            }
            catch
            { }
            // Covers both a swallowed deserialization exception and a null result from the
            // deserializer.
            if (_keysConfigs == null)
                _keysConfigs = new Dictionary<string, HotKeyBinding>();
        }
        public static void SaveHotKeys()
        {
            try
            {
                // Failures are swallowed, so the caller gets no sign that saving failed.
                String jsonObj = OBVENO.Common.JSONHelper.Serialize(_keysConfigs);
                SettingsStorage.Save(gv.kfk, string.Empty, jsonObj);
            }
            catch
            { }
        }

        public void ResetHotKeys()
        {
            _keysConfigs.Clear();
            OnPropertyChanged("KeysConfigs");
        }

        public void LoadDefaultHotKeys()
        {
            try
            {
                String jsonObj = SyveFen.Properties.Resources.jxr();
                // If deserializing throws, the current dictionary stays and no notification is
                // raised.
                _keysConfigs = OBVENO.Common.JSONHelper.Deserialize<Dictionary<String, HotKeyBinding>>(jsonObj);
                OnPropertyChanged("KeysConfigs");
            }
            catch
            { }
        }

        public void AddHotKey(String colName, HotKeyBinding hp)
        {
            // Dictionary.Add throws on a name that already exists; UpdateHotKey inserts or
            // overwrites instead.
            _keysConfigs.Add(colName, hp);
            OnPropertyChanged("KeysConfigs");
        }

        public void UpdateHotKey(String colName, HotKeyBinding hp)
        {
            _keysConfigs[colName] = hp;
            OnPropertyChanged("KeysConfigs");
        }
    }
}
