/*
 * Balloon content for a Hardcodet TaskbarIcon that shows a caption and a text held in two
 * dependency properties. The constructor registers a closing handler that marks the balloon as
 * closing. After that, hovering over it no longer resets the icon's close timer. The close button
 * asks the parent icon to close the balloon, and the hosting popup is shut once the fade-out
 * animation completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Hardcodet.Wpf.TaskbarNotification;

namespace ChartWindows
{
  public sealed partial class BalloonNotification : System.Windows.Controls.UserControl
  {
	public static readonly System.Windows.DependencyProperty BalloonCaptionProperty = System.Windows.DependencyProperty.Register("BalloonCaption", typeof(string), typeof(ChartWindows.BalloonNotification), new System.Windows.FrameworkPropertyMetadata(string.Empty));
	public static readonly System.Windows.DependencyProperty BalloonTextProperty = System.Windows.DependencyProperty.Register("BalloonText", typeof(string), typeof(ChartWindows.BalloonNotification), new System.Windows.FrameworkPropertyMetadata(string.Empty));
	/// <summary>
	/// Set once the balloon starts closing and never cleared, so later mouse-enter events leave the
	/// close timer alone.
	/// </summary>
	private bool isClosing;

	public BalloonNotification()
	{
	  InitializeComponent();
	  TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
	}

	public string BalloonText {
	  get {
		return (string)GetValue(BalloonTextProperty);
	  } set {
		SetValue(BalloonTextProperty, value);
	  }
	}

	public string BalloonCaption {
	  get {
		return (string)GetValue(BalloonCaptionProperty);
	  } set {
		SetValue(BalloonCaptionProperty, value);
	  }
	}

	private void OnBalloonClosing(object sender, System.Windows.RoutedEventArgs e)
	{
	  e.Handled = true;
	  isClosing = true;
	}

	private void BalloonGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
	{
	  if (isClosing) {
		return;
	  }

	  // GetParentTaskbarIcon finds the icon that owns this balloon, and resetting its timer keeps
	  // the balloon open while the pointer is over it.
	  TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
	  taskbarIcon.ResetBalloonCloseTimer();
	}

	private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
	  taskbarIcon.CloseBalloon();
	}

	private void OnFadeOutCompleted(object sender, System.EventArgs args)
	{
	  // Parent is cast straight to Popup, so this control must be the popup's direct child, and
	  // closing that popup removes the balloon.
	  var popup = (System.Windows.Controls.Primitives.Popup)Parent;
	  popup.IsOpen = false;
	}
  }
}
