/*
 * Switches the application-wide WPF theme through an attached property: when an element's
 * CurrentThemeDictionary changes, the callback loads that URI as a ResourceDictionary, swaps it in
 * as the application's only merged dictionary, records the URI in CurrentTheme and raises
 * ThemeChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OBVENO.View.Themes
{
    public class ThemeSelector
    {
        public static string CurrentTheme;
        /// <summary>
        /// SetTheme never consults this list, so any URI set on the property can be applied.
        /// </summary>
        public static readonly IList<string> themes = new List<string>{
            "/GUI/Themes/Basic.xaml",
            "/GUI/Themes/Purple.xaml",
            "/GUI/Themes/QualaZa.xaml"
        };
        public static readonly DependencyProperty CurrentThemeDictionaryProperty = DependencyProperty.RegisterAttached(
           "CurrentThemeDictionary",
           typeof(Uri),
           typeof(ThemeSelector),
           new UIPropertyMetadata(null, (o, e) =>
           {
               // The property can sit on any DependencyObject, but only a FrameworkElement
               // triggers a theme switch.
               if (o is FrameworkElement)
               {
                   var targetElement = o as FrameworkElement;
                   var themeUri = GetCurrentThemeDictionary(o);
                   SetTheme(targetElement, themeUri);
               }
           }));
        public static IList<string> Themes { get { return themes; } }
        public static event EventHandler ThemeChanged;

        public static Uri GetCurrentThemeDictionary(DependencyObject obj)
        {
            return (Uri)obj.GetValue(CurrentThemeDictionaryProperty);
        }

        public static void SetCurrentThemeDictionary(DependencyObject obj, Uri value)
        {
            obj.SetValue(CurrentThemeDictionaryProperty, value);
        }

        private static void SetTheme(FrameworkElement element, Uri themeUri)
        {
            if (element == null)
                return;
            // Compares URI strings, so "/GUI/Themes/Purple.xaml" set twice loads once.
            if (CurrentTheme != themeUri.ToString())
            {
                // Loading precedes the clear, so a failing load leaves the current theme in place.
                var resDictionary = Application.LoadComponent(themeUri) as ResourceDictionary;
                // Clear existing merged resources
                Application.Current.Resources.MergedDictionaries.Clear();
                // Add in newly loaded Theme ResourceDictionary
                Application.Current.Resources.MergedDictionaries.Add(resDictionary);
                CurrentTheme = themeUri.ToString();
                OnThemeChanged(EventArgs.Empty);
            }
        }

        protected static void OnThemeChanged(EventArgs e)
        {
            // The local copy avoids a race with unsubscription; sender is null because the event
            // is static.
            var handler = ThemeChanged;
            if (handler != null)
                handler(null, e);
        }
    }
}
