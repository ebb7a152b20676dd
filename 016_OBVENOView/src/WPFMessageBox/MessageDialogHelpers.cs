using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace OBVENO.View.WPFMessageBox
{
	/// <summary>
	/// The message dialog's view model: the buttons and options the caller asked for and the answer given. Escape and a close
	/// without a button give the box's cancelling answer: Cancel where there is a Cancel button, OK for an OK box;
	/// a Yes/No box has none.
	/// </summary>
	internal sealed class MessageDialogViewModel
	{
		private readonly Window window;
		private readonly MessageBoxButton buttons;
		private readonly MessageBoxOptions options;
		private readonly ICommand escapeCommand;
		private readonly ICommand closedCommand;

		public MessageDialogViewModel(Window window, string caption, string text, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
		{
			this.window = window;
			this.buttons = buttons;
			this.options = options;
			escapeCommand = new Command(() =>
			{
				if (CancelResult() == MessageBoxResult.None)
					return;
				Result = CancelResult();
				this.window.Close();
			});
			closedCommand = new Command(() =>
			{
				if (Result == MessageBoxResult.None)
					Result = CancelResult();
			});
		}

		public MessageBoxResult Result { get; private set; }

		public MessageBoxButton GetButtons() => buttons;

		public MessageBoxOptions GetOptions() => options;

		/// <summary>Run on Escape.</summary>
		public ICommand GetEscapeCommand() => escapeCommand;

		/// <summary>Run when the dialog has closed.</summary>
		public ICommand GetClosedCommand() => closedCommand;

		private MessageBoxResult CancelResult()
		{
			switch (buttons)
			{
				case MessageBoxButton.OK:
					return MessageBoxResult.OK;
				case MessageBoxButton.OKCancel:
				case MessageBoxButton.YesNoCancel:
					return MessageBoxResult.Cancel;
				default:
					return MessageBoxResult.None;
			}
		}

		private sealed class Command : ICommand
		{
			private readonly Action action;

			public Command(Action action)
			{
				this.action = action;
			}

			public event EventHandler CanExecuteChanged { add { } remove { } }

			public bool CanExecute(object parameter) => true;

			public void Execute(object parameter) => action();
		}
	}

	/// <summary>Window looks of a message box: no icon in the title bar; right-aligned text.</summary>
	internal static class MessageDialogWindowStyle
	{
		private const int GWL_EXSTYLE = -20;
		private const int WS_EX_DLGMODALFRAME = 0x0001;
		private const int SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOZORDER = 0x0004, SWP_FRAMECHANGED = 0x0020;

		/// <summary>Takes the icon off the title bar (a modal dialog frame).</summary>
		public static void RemoveTitleBarIcon(Window window)
		{
			IntPtr hwnd = new WindowInteropHelper(window).Handle;
			SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
			SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
		}

		/// <summary>Aligns the window's text to the right.</summary>
		public static void AlignTextRight(Window window)
		{
			TextBlock.SetTextAlignment(window, TextAlignment.Right);
		}

		[DllImport("user32.dll")]
		internal static extern int GetWindowLong(IntPtr hwnd, int index);

		[DllImport("user32.dll")]
		internal static extern int SetWindowLong(IntPtr hwnd, int index, int value);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr after, int x, int y, int width, int height, uint flags);
	}

	/// <summary>The title bar buttons of a message box: its close button disabled, its minimize and maximize boxes hidden.</summary>
	internal sealed class MessageDialogTitleBarButtons
	{
		private const int GWL_STYLE = -16;
		private const int WS_MINIMIZEBOX = 0x20000, WS_MAXIMIZEBOX = 0x10000;
		private const uint SC_CLOSE = 0xF060, MF_BYCOMMAND = 0x0, MF_ENABLED = 0x0, MF_GRAYED = 0x1;

		private readonly IntPtr hwnd;

		public MessageDialogTitleBarButtons(Window window)
		{
			hwnd = new WindowInteropHelper(window).Handle;
		}

		/// <summary>Disables (or enables again) the close button and the system menu's Close.</summary>
		public void DisableCloseButton(bool disable)
		{
			EnableMenuItem(GetSystemMenu(hwnd, false), SC_CLOSE, MF_BYCOMMAND | (disable ? MF_GRAYED : MF_ENABLED));
		}

		/// <summary>Hides (or shows again) the minimize and maximize boxes.</summary>
		public void HideMinimizeMaximizeBoxes(bool hide)
		{
			int style = MessageDialogWindowStyle.GetWindowLong(hwnd, GWL_STYLE);
			MessageDialogWindowStyle.SetWindowLong(hwnd, GWL_STYLE, hide ? style & ~(WS_MINIMIZEBOX | WS_MAXIMIZEBOX) : style | WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
		}

		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hwnd, bool revert);

		[DllImport("user32.dll")]
		private static extern bool EnableMenuItem(IntPtr menu, uint item, uint enable);
	}
}
