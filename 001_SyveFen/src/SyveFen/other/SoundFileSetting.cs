/*
 * Binds one application event name to a sound file and an on/off flag, serialized as a data
 * contract and change-notified for the UI. Setting Path also derives SoundFileName, the file name
 * without folder or extension. SoundFileName is not a data member, so it is rebuilt from Path
 * whenever the path is assigned, including when the serializer sets Path during deserialization.
 */
namespace SyveFen.other
{
    using Properties;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.CompilerServices;

    [DataContract]
    public class SoundFileSetting : INotifyPropertyChanged
    {
        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Methods
        public SoundFileSetting()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Any exception thrown by a handler is swallowed, so a failing subscriber cannot break
            // a property assignment, although the handlers after it in the invocation list are
            // then not called.
            try
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch 
            {
            }
        }

        // Properties
        [DataMember]
        public bool Enabled
        {
            get
            {
                return this._enabled;
            }
            set
            {
                this._enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        [DataMember]
        public string Event
        {
            get
            {
                return this._event;
            }
            set
            {
                this._event = value;
                this.OnPropertyChanged("Event");
            }
        }

        [DataMember]
        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                this._path = value;
                this.OnPropertyChanged("Path");
                try
                {
                    // Example: a path of Sounds\alert.wav gives alert, and a null path gives null;
                    // if the call throws, the catch keeps the previous name, and the notification
                    // below still fires.
                    this.SoundFileName = System.IO.Path.GetFileNameWithoutExtension(this._path);
                }
                catch 
                {
                }
                this.OnPropertyChanged("SoundFileName");
            }
        }

        public string SoundFileName
        {
            get
            {
                return this._soundFileName;
            }
            set
            {
                // Assigning this property raises no notification itself; the Path setter raises
                // one after it derives the name.
                this._soundFileName = value;
            }
        }

        // Fields
        private bool _enabled;
        /// <summary>
        /// These empty-string initializers apply to objects built with new; DataContractSerializer
        /// creates instances without running constructors or initializers, so members missing from
        /// the serialized data stay null.
        /// </summary>
        private string _event = string.Empty;
        private string _path = string.Empty;
        private string _soundFileName;
    }
}
