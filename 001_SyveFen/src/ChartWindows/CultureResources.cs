/*
 * Finds the UI cultures the application ships resources for and switches among them at run time.
 * The static constructor scans the folders beside the executable once. ApplyCulture then changes
 * the thread's UI culture, stores it in settings, retargets the resources, refreshes the
 * application's ObjectDataProvider so bound text re-reads, and raises the shared culture-changed
 * event that handlers join through the add and remove methods.
 */
namespace ChartWindows {
    using OBVENO.Common;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Data;
    
    
    public sealed class CultureResources {
        
        private static bool culturesLoaded;
        
        private static event System.Action cultureChanged;
        
        private static System.Collections.Generic.List<System.Globalization.CultureInfo> supportedCultures;
        
        private static System.Windows.Data.ObjectDataProvider dataProvider;
        
        static CultureResources() {
            culturesLoaded = false;
            supportedCultures = new System.Collections.Generic.List<System.Globalization.CultureInfo>();
            if ((culturesLoaded == false)) {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(string.Empty);
                foreach (string culFolder in System.IO.Directory.GetDirectories(System.Windows.Forms.Application.StartupPath)) {
                    try {
                        System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(culFolder);
                        // A folder name that is not a culture makes GetCultureInfo throw
                        // CultureNotFoundException, an ArgumentException caught below, so that
                        // folder is skipped.
                        ci = System.Globalization.CultureInfo.GetCultureInfo(folder.Name);
                        // The culture is kept only if its folder has a file matching the
                        // executable's name plus the looked-up suffix, used as a GetFiles search
                        // pattern.
                        if ((folder.GetFiles((System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + ResourceStrings.LookupString(-1879490720))).Length > 0)) {
                            supportedCultures.Add(ci);
                        }
                    }
                    catch (System.ArgumentException ) {
                    }
                }
                culturesLoaded = true;
            }
        }
        
        public static void AddCultureChangedHandler(System.Action handler) {
            System.Action current;
            System.Action comparand;
            System.Action combined;
            current = cultureChanged;
            // Lock-free subscribe: the combined delegate is published only if the field still
            // holds the snapshot. Otherwise CompareExchange returns the newer value and the loop
            // retries with it.
            do {
                comparand = current;
                combined = ((System.Action)(System.Delegate.Combine(comparand, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref cultureChanged, combined, comparand);
            }
            while ((current != comparand));
        }
        
        public static void RemoveCultureChangedHandler(System.Action handler) {
            System.Action current;
            System.Action comparand;
            System.Action reduced;
            current = cultureChanged;
            do {
                comparand = current;
                // Same retry loop. Delegate.Remove drops the last occurrence, and a handler never
                // added leaves the list unchanged.
                reduced = ((System.Action)(System.Delegate.Remove(comparand, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref cultureChanged, reduced, comparand);
            }
            while ((current != comparand));
        }
        
        /// <summary>
        ///   Returns the supported languages.
        /// </summary>
        public static System.Collections.Generic.List<System.Globalization.CultureInfo> SupportedCultures {
            get {
                // Returns the shared list itself, not a copy.
                return supportedCultures;
            }
        }
        
        public SyveFen.Properties.Resources CreateResources() {
            return new SyveFen.Properties.Resources();
        }
        
        public static System.Windows.Data.ObjectDataProvider GetDataProvider() {
            // Looked up on first use and cached; FindResource throws if the key is missing.
            System.Windows.Data.ObjectDataProvider local = dataProvider;
            if ((local == null)) {
                local = ((System.Windows.Data.ObjectDataProvider)(System.Windows.Application.Current.FindResource(ResourceStrings.LookupString(-1879490725))));
                dataProvider = local;
            }
            return local;
        }
        
        /// <summary>
        /// Resources are retargeted before the provider refreshes, so bindings read the new
        /// culture, and handlers run last. Only the calling thread's UI culture changes.
        /// </summary>
        public static void ApplyCulture(System.Globalization.CultureInfo ci) {
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            SyveFen.Properties.Settings.Default.UserCulture = ci;
            SyveFen.Properties.Resources.ChangeCulture(ci);
            GetDataProvider().Refresh();
            cultureChanged.SafeInvoke();
        }
        
        /// <summary>
        /// Reset the culture info to default
        /// </summary>
        public static void ApplyDefaultCulture() {
            ApplyCulture(SyveFen.Properties.Settings.Default.DefaultCulture);
        }
    }
}
