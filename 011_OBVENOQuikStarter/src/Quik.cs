/*
 * Finds or starts the program at QuikPath and drives its login dialog through Win32 window
 * messages. Connect reuses a running process whose main module path matches QuikPath, or starts
 * one and polls for about 30 seconds until the login window appears. Login reuses that window or
 * opens it through the first item of the main window's first menu. It then fills the two edit
 * controls found by dialog ID and confirms. Every window lookup filters top-level windows by the
 * owning process id, so Connect must have set the process before Login runs. _syncRoot serialises
 * all three public methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using OBVENO.Common;
using OBVENO.Common.Logging;
using ManagedWinapi.Windows;
using System.Diagnostics;
using System.IO;

namespace OBVENO.QuikStarter
{
	public sealed class Quik
	{
		private readonly object _syncRoot = new object();
		private Process _process;
		private string _quikPath;

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr GetMenu(IntPtr hWnd);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr GetSubMenu(IntPtr hMenu, Int32 nPos);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern UInt32 GetMenuItemID(IntPtr hMenu, Int32 nPos);

		[DllImport("User32.dll", SetLastError = true)]
		private static extern Int32 PostMessage(IntPtr hWnd, Int32 wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("User32.dll", SetLastError = true)]
		private static extern Int32 SendMessage(IntPtr hWnd, Int32 wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("User32.dll", EntryPoint = "SendMessage")]
		private static extern Int32 SendMessage(IntPtr hWnd, Int32 wMsg, Int32 wParam,
		                                        [MarshalAs(UnmanagedType.LPStr)] string lParam);

		[DllImport("User32.dll", SetLastError = true)]
		private static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, out Int32 lpdwProcessId);

		public string QuikPath
		{
			get { return _quikPath; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				_quikPath = value;
			}
		}

		/// <summary>
		/// Re-enumerated on each access and needs _process to be set, because its Id is read for
		/// each window.
		/// </summary>
		private IEnumerable<SystemWindow> AllWindows
		{
			get
			{
				return SystemWindow.FilterToplevelWindows(w =>
				                                          {
				                                          	Int32 pid;
				                                          	GetWindowThreadProcessId(w.HWnd, out pid);
				                                          	return pid == _process.Id;
				                                          });
			}
		}

		private SystemWindow MainWindow
		{
			// First throws if no window of the expected class or no MDIClient child exists;
			// callers use its Parent, which owns the menu bar.
			get { return AllWindows.First(w => w.ClassName.CompareInv("InfoClass")).AllChildWindows.First(w => w.ClassName.CompareInv("MDIClient")); }
		}

		private SystemWindow LoginWindow
		{
			get { return AllWindows.FirstOrDefault(w => w.Title.CompareInv("идентификация пользователя")); }
		}

		public bool IsConnected
		{
			get { return _process != null; }
		}

		public void Connect()
		{
			LoggerHelper.LogInfo(this, "Connect to Quik proc '{0}'.", QuikPath);

			lock (_syncRoot)
			{
				_process = GetQuikProcess(QuikPath);

				if (_process != null)
					return;

				if (!File.Exists(QuikPath))
					throw new FileNotFoundException("Quik not found.");

				_process = Process.Start(new ProcessStartInfo
				{
					FileName = QuikPath,
					UseShellExecute = true,
					WorkingDirectory = Path.GetDirectoryName(QuikPath) ?? Environment.CurrentDirectory
				});

				// Polls until the login window exists or about 30 seconds pass; a timeout is not
				// treated as an error.
				While(() => LoginWindow == null);

				if (_process != null)
					return;

				throw new InvalidOperationException("Failed to connect to Quik process.");
			}
		}

		public void Disconnect()
		{
			lock (_syncRoot)
			{
				// Only drops the reference; the started program keeps running, and the next
				// Connect finds it again by path.
				_process = null;
			}
		}

		public void Login(string login, string password)
		{
			if (login == null) throw new ArgumentNullException("login");
			if (password == null) throw new ArgumentNullException("password");

			SystemWindow window;
			lock (_syncRoot)
			{
				window = OpenLoginWindow();

				if (window == null)
					throw new InvalidOperationException("Failed to open login window.");

				// 0x000c is WM_SETTEXT, which puts the text into the edit control. 0x0111 is
				// WM_COMMAND, and wParam 1 is the dialog's OK command, sent after both fields are
				// filled.
				SendMessage(GetById(window, 10101).HWnd, 0x000c, 0, login);
				SendMessage(GetById(window, 10102).HWnd, 0x000c, 0, password);
				SendMessage(window.HWnd, 0x0111, new IntPtr(1), new IntPtr(0));
			}
		}

		private static Process GetQuikProcess(string path = null)
		{
			// The process name is the file name without extension, so "C:\Q\info.exe" looks for
			// processes named "info". A candidate is kept only if its main module path matches the
			// full path under CompareInv.
			var process = string.IsNullOrEmpty(path)
				              ? Process.GetProcessesByName(Path.GetFileNameWithoutExtension("info.exe")).FirstOrDefault()
				              : Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).FirstOrDefault(p => p.MainModule.FileName.CompareInv(path));
			return process;
		}

		/// <summary>
		/// With count 3000 the predicate is checked before each decrement, so there are at most
		/// 2999 sleeps of 10 ms, roughly 30 seconds.
		/// </summary>
		private static void While(Func<bool> predicate)
		{
			var count = 3000;

			while (predicate() && --count > 0)
			{
				Thread.Sleep(10);
			}
		}

		private static SystemWindow GetById(SystemWindow window, int id)
		{
			// Searches all descendant windows, not only direct children, and returns null when no
			// window has the given ID.
			return window.AllChildWindows.FirstOrDefault(w => w.DialogID == id);
		}

		private SystemWindow OpenLoginWindow()
		{
			var window = LoginWindow;

			if (window != null)
				return window;

			// The menu belongs to the MDIClient's parent frame. The first item of its first
			// submenu is posted as a WM_COMMAND, as if a user had chosen it.
			var hWnd = GetMenu(MainWindow.Parent.HWnd);
			var fMenuId = GetMenuItemID(GetSubMenu(hWnd, 0), 0);

			PostMessage(MainWindow.Parent.HWnd, 0x0111, new IntPtr(fMenuId), new IntPtr(0));

			// PostMessage does not wait for the dialog, hence the poll. window keeps the last
			// value found, which is null after a timeout, and Login turns that null into an
			// exception.
			While(() => ((window = LoginWindow) == null));

			return window;
		}
	}
}
