/*
 * Keeps a Windows Forms control in a separate window that sits over a WPF target element. The
 * constructor hosts the control, makes the target's window the owner and subscribes to target
 * layout and owner move, resize and visibility events. Each layout, move or resize event snaps the
 * window onto the target's screen rectangle, and showing or hiding follows the owner. Closing
 * removes every handler.
 */
using System.Windows;
using System.Windows.Forms;

namespace OBVENO.View
{
	public partial class WindowsFormsHostOverlay : Window
	{
		private readonly FrameworkElement _target;
		public WindowsFormsHostOverlay(FrameworkElement target, Control child)
		{
			InitializeComponent();
			wfh.Child = child;
			_target = target;
			_target.LayoutUpdated += PositionAndResize;
			Owner = Window.GetWindow(_target);
			if (Owner != null)
			{
				Owner.LocationChanged += PositionAndResize;
				Owner.SizeChanged += PositionAndResize;
				Owner.IsVisibleChanged += Owner_IsVisibleChanged;

				if (Owner.IsVisible)
				{
					Show();
				}
			}

			// Places the window once at construction, without waiting for the first layout or
			// owner event.
			PositionAndResize(null, null);
		}

		protected override void OnClosed(System.EventArgs e)
		{
			base.OnClosed(e);
			if (Owner != null)
			{
				Owner.LocationChanged -= PositionAndResize;
				Owner.SizeChanged -= PositionAndResize;
				Owner.IsVisibleChanged -= Owner_IsVisibleChanged;
			}
			_target.LayoutUpdated -= PositionAndResize;
		}

		private void Owner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Owner.IsVisible)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		private void PositionAndResize(object sender, System.EventArgs e)
		{
			var src = PresentationSource.FromVisual(_target);
			if (src == null || src.CompositionTarget == null)
			{
				return;
			}
			var pos = _target.PointToScreen(new Point());
			// PointToScreen gives device pixels but Left and Top use device-independent units, so
			// dividing by the scale converts them, e.g. 960 / 1.5 = 640.
			var m11 = src.CompositionTarget.TransformToDevice.M11;
			var m22 = src.CompositionTarget.TransformToDevice.M22;
			Left = pos.X / m11;
			Top = pos.Y / m22;
			this.Height = _target.ActualHeight;
			this.Width = _target.ActualWidth;
		}
	}
}
