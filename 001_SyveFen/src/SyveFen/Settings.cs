using System;
using System.ComponentModel;

namespace SyveFen
{
    /// <summary>
    /// Base of the colour and cluster settings edited in a property grid: every change raises
    /// OnPropertyChanging so the window using them redraws; a settings kind can be saved as the
    /// default for new windows and read back.
    /// </summary>
    public abstract class Settings
    {
        public delegate void SettingChangingHandler();

        public event SettingChangingHandler OnPropertyChanging;

        /// <summary>Title of the settings window that edits this object.</summary>
        [Browsable(false)]
        public string Caption { get; set; }

        protected void OnChangeProperty() => OnPropertyChanging?.Invoke();

        public virtual void SetAsDefault()
        {
        }

        public virtual void ResetDefault()
        {
        }
    }
}
