namespace OBVENO.Strategies.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager GetResourceManager() {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OBVENO.Strategies.Properties.Resources", typeof(Resources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
        
        /// <summary>
        ///   Returns the culture used for all resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo GetCulture() {
            return resourceCulture;
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static void SetCulture(global::System.Globalization.CultureInfo value) {
            resourceCulture = value;
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop settings.
        /// </summary>
        internal static string GetLocalizedString1() {
            return GetResourceManager().GetString("StopProfitSettings", resourceCulture);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Take profit.
        /// </summary>
        internal static string GetLocalizedString2() {
            return GetResourceManager().GetString("ProfitTarget", resourceCulture);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop loss.
        /// </summary>
        internal static string GetLocalizedString3() {
            return GetResourceManager().GetString("StopLoss", resourceCulture);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strategies.
        /// </summary>
        internal static string GetLocalizedString4() {
            return GetResourceManager().GetString("Strategies", resourceCulture);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to -- Version 1.5 -- less errors in proccess..
        /// </summary>
        internal static string GetLocalizedString5() {
            return GetResourceManager().GetString("Build_Version_1_5_less_errors_in_proccess_", resourceCulture);
        }
        
        internal static string GetLocalizedString6() {
            return GetResourceManager().GetString("LocalizedString6", resourceCulture);
        }
        
        internal static string GetLocalizedString7() {
            return GetResourceManager().GetString("LocalizedString7", resourceCulture);
        }
        
        internal static string GetLocalizedString8() {
            return GetResourceManager().GetString("LocalizedString8", resourceCulture);
        }
        
        internal static string GetLocalizedString9() {
            return GetResourceManager().GetString("LocalizedString9", resourceCulture);
        }
    }
}
