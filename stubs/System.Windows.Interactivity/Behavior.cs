// Stand-in for System.Windows.Interactivity (not served): a behaviour attached to one element.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject element) { AssociatedObject = (T)element; OnAttached(); }

        public void Detach() { OnDetaching(); AssociatedObject = null; }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }
}
