// Stand-in for System.Windows.Interactivity (not served): a behaviour attached to one element.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; }

        protected virtual void OnAttached() { }
    }
}
