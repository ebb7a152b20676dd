namespace SyveFen.Properties
{
    using System.Configuration;
    using System.Globalization;

    /// <summary>The program's user settings with their defaults.</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting, DefaultSettingValue("")]
        public CultureInfo UserCulture { get => (CultureInfo)this["UserCulture"]; set => this["UserCulture"] = value; }

        [ApplicationScopedSetting, DefaultSettingValue("en-US")]
        public CultureInfo DefaultCulture => (CultureInfo)this["DefaultCulture"];

        [UserScopedSetting, DefaultSettingValue("")]
        public string UserStyle { get => (string)this["UserStyle"]; set => this["UserStyle"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseCache { get => (bool)this["UseCache"]; set => this["UseCache"] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseStatistics { get => (bool)this["UseStatistics"]; set => this["UseStatistics"] = value; }

        /// <summary>SBE copy window's server (SbeTradingWindow).</summary>
        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string SbeAddress { get => (string)this["SbeAddress"]; set => this["SbeAddress"] = value; }
    }
}
