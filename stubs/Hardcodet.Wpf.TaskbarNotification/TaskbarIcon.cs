// Stand-in for Hardcodet.Wpf.TaskbarNotification (not served): the tray icon element without a shell icon; balloons are shown as popups.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon { None, Info, Warning, Error }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent BalloonShowingEvent = EventManager.RegisterRoutedEvent("BalloonShowing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        public static readonly RoutedEvent BalloonClosingEvent = EventManager.RegisterRoutedEvent("BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
        private static readonly DependencyProperty ParentTaskbarIconProperty = DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon));
        private Popup balloon;

        public bool IsDisposed { get; private set; }

        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler) => (element as UIElement)?.AddHandler(BalloonClosingEvent, handler);

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element) => (TaskbarIcon)element.GetValue(ParentTaskbarIconProperty);

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            CloseBalloon();
            var text = new TextBlock { Text = title + Environment.NewLine + message };
            text.SetValue(ParentTaskbarIconProperty, this);
            balloon = new Popup { Child = text, Placement = PlacementMode.AbsolutePoint, StaysOpen = true, IsOpen = true };
            text.RaiseEvent(new RoutedEventArgs(BalloonShowingEvent));
        }

        public void ResetBalloonCloseTimer() { }

        public void CloseBalloon()
        {
            if (balloon == null) return;
            balloon.Child.RaiseEvent(new RoutedEventArgs(BalloonClosingEvent));
            balloon.IsOpen = false;
            balloon = null;
        }

        public void Dispose() { CloseBalloon(); IsDisposed = true; }
    }
}
