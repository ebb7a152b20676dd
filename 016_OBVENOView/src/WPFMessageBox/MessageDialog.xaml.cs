/*
 * Shows a modal, topmost message window and returns the user's answer. ShowMessageBox creates a
 * new dialog and lets the caller configure it through aInit. It plays a system sound chosen by the
 * icon, sets a MessageDialogViewModel as the data context, and then blocks in ShowDialog. When it
 * returns, the method reads the view model's Result. Once the window handle exists,
 * OnSourceInitialized removes the title bar icon, may right-align the text and adjusts the title
 * bar buttons. Closing the window runs the view model's closed command, and Escape runs its escape
 * command.
 */
using System.Windows;
using System.Windows.Interop;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Media;

namespace OBVENO.View.WPFMessageBox
{
	public sealed class MessageDialog : Window, System.Windows.Markup.IComponentConnector
	{
		public MessageDialog()
		{
			InitializeComponent();
		}

		public static MessageBoxResult ShowMessageBox(Action<Window> aInit, string aMessageBoxText,
			string aCaption, MessageBoxButton aButtons, MessageBoxImage aIcon, MessageBoxResult aDefaultResult,
			MessageBoxOptions aOptions)
		{
			// These two options throw NotImplementedException before any window is created or any
			// sound plays.
			if ((aOptions & MessageBoxOptions.DefaultDesktopOnly) == MessageBoxOptions.DefaultDesktopOnly)
			{
				throw new NotImplementedException();
			}

			if ((aOptions & MessageBoxOptions.ServiceNotification) == MessageBoxOptions.ServiceNotification)
			{
				throw new NotImplementedException();
			}

			current = new MessageDialog();
			// aInit runs before the view model exists, so the window it receives has no
			// DataContext yet.
			aInit(current);
			PlaySound(aIcon);
			current.Topmost = true;
			current.viewModel = new MessageDialogViewModel(current, aCaption, aMessageBoxText, aButtons, aIcon, aDefaultResult, aOptions);
			current.DataContext = current.viewModel;
			current.ShowDialog();
			// ShowDialog returns only after the window has closed, so OnClosed has already run the
			// closed command when Result is read.
			return current.viewModel.Result;
		}

		private static void PlaySound(MessageBoxImage aIcon)
		{
			switch (aIcon)
			{
				case MessageBoxImage.Hand:
					SystemSounds.Hand.Play();
					break;
				case MessageBoxImage.Question:
					SystemSounds.Question.Play();
					break;
				case MessageBoxImage.Exclamation:
					SystemSounds.Exclamation.Play();
					break;
				case MessageBoxImage.Asterisk:
					SystemSounds.Asterisk.Play();
					break;
				default:
					SystemSounds.Beep.Play();
					break;
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			MessageDialogWindowStyle.RemoveTitleBarIcon(this);
			// The test is for equality, so text is right-aligned only when RightAlign is the only
			// option flag set.
			if (viewModel.GetOptions() == MessageBoxOptions.RightAlign)
			{
				MessageDialogWindowStyle.AlignTextRight(this);
			}

			var titleBarButtons = new MessageDialogTitleBarButtons(this);
			// The close button is disabled only for YesNo; every other button set keeps it
			// enabled.
			if (viewModel.GetButtons() == MessageBoxButton.YesNo)
			{
				titleBarButtons.DisableCloseButton(true);
			}

			titleBarButtons.HideMinimizeMaximizeBoxes(true);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			viewModel.GetClosedCommand().Execute(null);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}

			contentLoaded = true;
			var resourceLocator = new System.Uri(ResourceStrings.aba(-1745259942), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			var i = connectionId;
			if (i == 1)
			{
				((MessageDialog)target).KeyDown += delegate(object o, KeyEventArgs args)
				{
					if (args.Key == Key.Escape)
					{
						viewModel.GetEscapeCommand().Execute(null);
					}
				};
			}
			else
			{
				contentLoaded = true;
			}
		}

		/// <summary>
		/// ThreadStatic gives each thread its own current dialog, so dialogs shown on different UI
		/// threads do not overwrite each other's reference.
		/// </summary>
		[ThreadStatic] private static MessageDialog
			current;

		private MessageDialogViewModel viewModel;

		private bool contentLoaded;
	}
}
