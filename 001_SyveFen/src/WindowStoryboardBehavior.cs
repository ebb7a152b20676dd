/*
 * Plays a storyboard on the window before letting it close, and pauses the storyboard while focus
 * is inside the window and resumes it when focus leaves.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

internal sealed class WindowStoryboardBehavior : Behavior<Window>
{
    public static readonly DependencyProperty StoryboardProperty =
        DependencyProperty.Register("Storyboard", typeof(Storyboard), 
                typeof(WindowStoryboardBehavior), new PropertyMetadata(null));

    public Storyboard Storyboard
    {
        get { return (Storyboard)GetValue(StoryboardProperty); }
        set { SetValue(StoryboardProperty, value); }
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Closing += this.OnWindowClosing;
        AssociatedObject.GotFocus += ConFocus;
        AssociatedObject.LostFocus += LostFocus;
    }

    void LostFocus(object sender, RoutedEventArgs e)
    {
        if (Storyboard != null)
            Storyboard.Resume(AssociatedObject);
    }

    void ConFocus(object sender, RoutedEventArgs e)
    {
        if (Storyboard != null)
            Storyboard.Pause(AssociatedObject);
    }

    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (this.Storyboard == null)
            return;

        // The first close is cancelled, and the handler is removed so that the Close called once
        // the storyboard completes is not cancelled again.
        e.Cancel = true;
        AssociatedObject.Closing -= this.OnWindowClosing;
        this.Storyboard.Completed += (s, args) => AssociatedObject.Close();
        // Beginning as controllable is what lets the focus handlers pause and resume it on this
        // window.
        this.Storyboard.Begin(AssociatedObject, true);
    }
}
