/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {
    /// <summary>
    /// Created on the first call and reused by later calls.
    /// </summary>
    private static global::System.Resources.ResourceManager _resMgr;
    /// <summary>
    /// Culture passed to every lookup; it stays unset until SetResourceCulture is called.
    /// </summary>
    private static global::System.Globalization.CultureInfo _resCulture;

    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(_resMgr, null)) {
            // The name is the manifest resource base name inside this assembly.
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OBVENO.QuikConnector.QuikConnector.Resources", typeof(Resources2).Assembly);
            _resMgr = temp;
        }
        return _resMgr;
    }

    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return _resCulture;
    }

    /// <summary>
    /// Changes the culture used by later lookups, not by earlier ones.
    /// </summary>
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        _resCulture = value;
    }

    /// <summary>
    ///   Finds a localized resource of type System.Byte[].
    /// </summary>
    internal static byte[] GetResourceBytes() {
        // GetObject returns null when the entry is missing, which the cast passes through; a
        // non-byte-array entry makes the cast throw.
        object obj = GetResourceManager().GetObject("QuikInterop", _resCulture);
        return ((byte[])(obj));
    }
}
