using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace OBVENO.View
{
	/// <summary>
	/// The message box window: text, an optional system icon and the buttons of a MessageBoxButton.
	/// </summary>
	public class StyledMessageBox : StyledWindow
	{
		private readonly MessageBoxResult _defaultResult;
		private readonly StackPanel _buttons;

		public MessageBoxResult Result { get; private set; }

		public StyledMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			Title = caption;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			CanResize = CanMaximize = CanMinimize = false;
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			var body = new DockPanel { Margin = new Thickness(10), MaxWidth = 600 };
			_buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
			DockPanel.SetDock(_buttons, Dock.Bottom);
			body.Children.Add(_buttons);
			var icon = GetIcon(image);
			if (icon != null)
			{
				var img = new Image { Source = icon.ToImageSource(), Width = 32, Height = 32, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Top };
				DockPanel.SetDock(img, Dock.Left);
				body.Children.Add(img);
			}
			body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center });
			Content = body;

			switch (button)
			{
				case MessageBoxButton.OKCancel:
					AddButton(MessageBoxResult.OK, true, false);
					AddButton(MessageBoxResult.Cancel, false, true);
					_defaultResult = MessageBoxResult.Cancel;
					break;
				case MessageBoxButton.YesNoCancel:
					AddButton(MessageBoxResult.Yes, true, false);
					AddButton(MessageBoxResult.No, false, false);
					AddButton(MessageBoxResult.Cancel, false, true);
					_defaultResult = MessageBoxResult.Cancel;
					break;
				case MessageBoxButton.YesNo:
					AddButton(MessageBoxResult.Yes, true, false);
					AddButton(MessageBoxResult.No, false, true);
					_defaultResult = MessageBoxResult.No;
					break;
				default:
					AddButton(MessageBoxResult.OK, true, true);
					_defaultResult = MessageBoxResult.OK;
					break;
			}
			// Closing with the title bar's close button gives the cancelling answer.
			Result = _defaultResult;
		}

		private void AddButton(MessageBoxResult result, bool isDefault, bool isCancel)
		{
			var b = new Button { Content = result.ToString(), MinWidth = 75, Margin = new Thickness(4, 0, 0, 0), IsDefault = isDefault, IsCancel = isCancel };
			b.Click += (s, e) => { Result = result; Close(); };
			_buttons.Children.Add(b);
		}

		private static Icon GetIcon(MessageBoxImage image)
		{
			switch (image)
			{
				case MessageBoxImage.Hand: return SystemIcons.Hand;
				case MessageBoxImage.Question: return SystemIcons.Question;
				case MessageBoxImage.Exclamation: return SystemIcons.Exclamation;
				case MessageBoxImage.Asterisk: return SystemIcons.Asterisk;
				default: return null;
			}
		}
	}
}
