// Stand-in for the WPF Toolkit's System.Windows.Controls.Input.Toolkit (not served): AutoCompleteBox as an editable combo box that raises TextChanged.
namespace System.Windows.Controls
{
	public class AutoCompleteBox : ComboBox
	{
		public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

		public event RoutedEventHandler TextChanged { add => AddHandler(TextChangedEvent, value); remove => RemoveHandler(TextChangedEvent, value); }

		public AutoCompleteBox()
		{
			IsEditable = true;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == TextProperty)
				RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
		}
	}
}
