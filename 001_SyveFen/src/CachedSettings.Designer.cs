#pragma warning disable 1591

public sealed class CachedSettings : global::System.Configuration.ApplicationSettingsBase {
    
    private static CachedSettings defaultInstance = ((CachedSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new CachedSettings())));
    
    public static CachedSettings Default {
        get {
            return defaultInstance;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Binary)]
    public global::OBVENO.Common.Collections.ObservableDictionary<string, string> KeysDictionary {
        get {
            return ((global::OBVENO.Common.Collections.ObservableDictionary<string, string>)(this["KeysDictionary"]));
        }
        set {
            this["KeysDictionary"] = value;
        }
    }
}

#pragma warning restore 1591
