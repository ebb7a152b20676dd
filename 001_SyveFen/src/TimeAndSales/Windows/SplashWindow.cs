/*
 * Turns closing the splash into an animated close that the mouse can hold back. The first ordinary
 * close request is cancelled and starts a storyboard resource instead. Either that storyboard
 * completing or the close button sets closeConfirmed, which lets the next Closing go through.
 * Hovering pauses the animation; if it has not started yet, pauseRequested makes it start paused,
 * and leaving the window resumes it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace TimeAndSales.Windows
{
	public sealed class SplashWindow : Window, IComponentConnector
	{
		private Storyboard closeStoryboard;

		private bool closeConfirmed;

		/// <summary>
		/// Records a hover that happened before closeStoryboard existed. Closing reads it right
		/// after it begins the animation.
		/// </summary>
		private bool pauseRequested;

		internal SplashWindow RootWindow;

		internal System.Windows.Shapes.Path LogoPath;

		private bool _contentLoaded;

		public SplashWindow()
		{
			InitializeComponent();
		}

		private void Window_MouseLeave(object sender, RoutedEventArgs e)
		{
			try
			{
				pauseRequested = false;
				// The null check covers a mouse leave before any close attempt, when no storyboard
				// has been looked up yet.
				if (closeStoryboard != null)
				{
					closeStoryboard.Resume();
				}
			}
			catch
			{
			}
		}

		private void Window_MouseEnter(object sender, RoutedEventArgs e)
		{
			try
			{
				if (closeStoryboard != null)
				{
					closeStoryboard.Pause();
				}
				else
				{
					pauseRequested = true;
				}
			}
			catch
			{
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				closeConfirmed = true;
				Close();
			}
			catch
			{
			}
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocater = new Uri(ResourceStrings.aba(-1745257356), UriKind.Relative);
			Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					RootWindow = (SplashWindow)target;
					RootWindow.MouseEnter += new MouseEventHandler(Window_MouseEnter);
					RootWindow.MouseLeave += new MouseEventHandler(Window_MouseLeave);
					RootWindow.Closing += new CancelEventHandler((object o, CancelEventArgs e) =>
					{
						try
						{
							if (!closeConfirmed)
							{
								// If the resource is missing, closeStoryboard stays null but the
								// close is still cancelled. The window then stays open until
								// closeConfirmed is set somewhere else.
								closeStoryboard = TryFindResource(ResourceStrings.aba(-1745257368)) as Storyboard;
								if (closeStoryboard != null)
								{
									closeStoryboard.Begin();
									if (pauseRequested)
									{
										closeStoryboard.Pause();
									}
								}
								e.Cancel = true;
							}
						}
						catch
						{
						}
					});
					return;
				case 2:
					((Storyboard)target).Completed += new EventHandler((object o, EventArgs e) =>
					{
						closeConfirmed = true;
						Close();
					});
					return;
				case 3:
					((TextBlock)target).MouseUp += new MouseButtonEventHandler((object o, MouseButtonEventArgs e) =>
					{
						try
						{
							// The DataContext must be an ActionViewModel; otherwise the cast
							// throws and the click does nothing.
							ActionViewModel viewModel = (ActionViewModel)DataContext;
							viewModel.GetClickAction().Invoke();
						}
						catch
						{
						}
					});
					return;
				case 4:
					((Button)target).Click += new RoutedEventHandler(CloseButton_Click);
					return;
				case 5:
					LogoPath = (System.Windows.Shapes.Path)target;
					return;
			}
			_contentLoaded = true;
		}
	}
}
