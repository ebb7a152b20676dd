using System.Windows;
using System.Windows.Controls;

namespace OBVENO.View.WPFMessageBox.Controls
{
	/// <summary>
	/// A warning the user accepts (true) or declines (false); the caller remembers its key
	/// once accepted so it is not shown again.
	/// </summary>
	public class DontShowAgainWindow : StyledWindow
	{
		public DontShowAgainWindow(string key, string text)
		{
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			CanResize = CanMaximize = CanMinimize = false;
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
			var ok = new Button { Content = "OK", MinWidth = 75, IsDefault = true };
			ok.Click += (s, e) => DialogResult = true;
			var cancel = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(4, 0, 0, 0), IsCancel = true };
			buttons.Children.Add(ok);
			buttons.Children.Add(cancel);
			var body = new StackPanel { Margin = new Thickness(10), MaxWidth = 500 };
			body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
			body.Children.Add(buttons);
			Content = body;
		}
	}
}
