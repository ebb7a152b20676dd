/*
 * Implements a WPF window whose chrome comes from its control template: OnApplyTemplate looks up
 * named parts and wires title-bar dragging, double-click maximize, minimize, maximize/restore,
 * topmost and close buttons, and eight edge and corner resize strips. Resizing is handed to
 * Windows by sending a system size command to the window handle captured in OnSourceInitialized.
 * Load and Save round-trip position, size, state, topmost and an optional subclass settings object
 * stored as JSON with its assembly-qualified type name. A saved maximized state is deferred
 * through a flag and applied only after the native window and any saved placement exist.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using OBVENO.Common;

namespace OBVENO.View
{
	/// <summary>
	/// OnApplyTemplate looks these parts up by name and null-checks each one, so a missing part
	/// leaves its feature unwired instead of throwing.
	/// </summary>
	[TemplatePart(Name = "PART_MAXIMIZE_RESTORE", Type = typeof(Button))]
	[TemplatePart(Name = "PART_LEFTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_RIGHTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_TOPRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_TOPMOST", Type = typeof(Button))]
	[TemplatePart(Name = "PART_CLOSE", Type = typeof(Button))]
	[TemplatePart(Name = "PART_TITLEBAR", Type = typeof(Border))]
	[TemplatePart(Name = "PART_TOPLEFTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_TOPRIGHTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_BOTTOMLEFTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_ICON", Type = typeof(Image))]
	[TemplatePart(Name = "PART_BOTTOMRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_BOTTOMRIGHTRESIZE", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_MINIMIZE", Type = typeof(Button))]
	public class StyledWindow : Window
	{
		/// <summary>
		/// Show-command values for the WINDOWPLACEMENT showCmd field, used by OnSourceInitialized
		/// to turn a saved minimized placement into a normal one.
		/// </summary>
		protected const Int32 SW_SHOWNORMAL = 1;
		protected const Int32 SW_SHOWMINIMIZED = 2;
		/// <summary>
		/// AdditionalContent and the brush, border, title, topmost-button and icon properties have
		/// no change callback and are not read by the code here.
		/// </summary>
		public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(Object), typeof(StyledWindow), new UIPropertyMetadata((PropertyChangedCallback)null));
		/// <summary>
		/// Changing CanMaximize or CanMinimize re-evaluates button visibility through
		/// TryHideButtons, and CanMaximize also gates MaximizeRestore.
		/// </summary>
		public static readonly DependencyProperty CanMaximizeProperty = DependencyProperty.Register("CanMaximize", typeof(Boolean), typeof(StyledWindow), new FrameworkPropertyMetadata(true, OnCanMaximizePropertyChangedCallback));
		public static readonly DependencyProperty CanMinimizeProperty = DependencyProperty.Register("CanMinimize", typeof(Boolean), typeof(StyledWindow), new FrameworkPropertyMetadata(true, OnCanMinimizePropertyChangedCallback));
		/// <summary>
		/// CanResize gates edge resizing, the resize cursors and MaximizeRestore, so false also
		/// blocks maximizing by double-click or button.
		/// </summary>
		public static readonly DependencyProperty CanResizeProperty = DependencyProperty.Register("CanResize", typeof(Boolean), typeof(StyledWindow), new FrameworkPropertyMetadata(true));
		public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(Boolean), typeof(StyledWindow), new FrameworkPropertyMetadata(true));
		public static readonly DependencyProperty OuterBorderBrushProperty = DependencyProperty.Register("OuterBorderBrush", typeof(Brush), typeof(StyledWindow), new UIPropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty ShowOuterBorderProperty = DependencyProperty.Register("ShowOuterBorder", typeof(Boolean), typeof(StyledWindow), new UIPropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty IsOuterBorderActiveProperty = DependencyProperty.Register("IsOuterBorderActive", typeof(Boolean), typeof(StyledWindow), new UIPropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty TitleBackgroundProperty = DependencyProperty.Register("TitleBackground", typeof(Brush), typeof(StyledWindow), new UIPropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty ShowTopmostProperty = DependencyProperty.Register("ShowTopmost", typeof(Boolean), typeof(StyledWindow), new UIPropertyMetadata(false));
		public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register("IconGeometry", typeof(Geometry), typeof(StyledWindow), new UIPropertyMetadata((PropertyChangedCallback)null));
		/// <summary>
		/// Native source of this window, set in OnSourceInitialized; ResizeWindow sends its size
		/// command to this handle.
		/// </summary>
		private HwndSource _source;
		private Border _titleBar;
		/// <summary>
		/// Kept so TryHideButtons can change their visibility after the template is applied; null
		/// when the template lacks these buttons.
		/// </summary>
		private Button _minimizeBtn;
		private Button _maximizeBtn;
		/// <summary>
		/// Set when a left press starts on the title bar of a maximized window; the next title-bar
		/// move restores and repositions the window, and a button release clears it.
		/// </summary>
		private bool _needDrag = false;
		/// <summary>
		/// Set by Load for a saved maximized state and consumed once by OnSourceInitialized, after
		/// any saved placement has been applied.
		/// </summary>
		private bool _needMaximize = false;

		/// <summary>
		/// Becomes true in OnClosed; nothing here resets it.
		/// </summary>
		public bool IsDisposed { get; set; }

		public Object AdditionalContent
		{
			get { return GetValue(AdditionalContentProperty); }
			set { SetValue(AdditionalContentProperty, value); }
		}

		static void OnCanMaximizePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			((StyledWindow)sender).TryHideButtons();
		}
		public Boolean CanMaximize
		{
			get { return (Boolean)this.GetValue(CanMaximizeProperty); }
			set { this.SetValue(CanMaximizeProperty, value); }
		}

		static void OnCanMinimizePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			((StyledWindow)sender).TryHideButtons();
		}
		public Boolean CanMinimize
		{
			get { return (Boolean)this.GetValue(CanMinimizeProperty); }
			set { this.SetValue(CanMinimizeProperty, value); }
		}

		public Boolean CanResize
		{
			get { return (Boolean)this.GetValue(CanResizeProperty); }
			set { this.SetValue(CanResizeProperty, value); }
		}
		public Boolean ShowTitle
		{
			get { return (Boolean)this.GetValue(ShowTitleProperty); }
			set { this.SetValue(ShowTitleProperty, value); }
		}

		public Brush OuterBorderBrush
		{
			get { return (Brush)GetValue(OuterBorderBrushProperty); }
			set { SetValue(OuterBorderBrushProperty, value); }
		}

		public Boolean ShowOuterBorder
		{
			get { return (Boolean)GetValue(ShowOuterBorderProperty); }
			set { SetValue(ShowOuterBorderProperty, value); }
		}

		public Boolean IsOuterBorderActive
		{
			get { return (Boolean)GetValue(IsOuterBorderActiveProperty); }
			set { SetValue(IsOuterBorderActiveProperty, value); }
		}

		public Brush TitleBackground
		{
			get { return (Brush)GetValue(TitleBackgroundProperty); }
			set { SetValue(TitleBackgroundProperty, value); }
		}

		public Boolean ShowTopmost
		{
			get { return (Boolean)GetValue(ShowTopmostProperty); }
			set { SetValue(ShowTopmostProperty, value); }
		}

		public Geometry IconGeometry
		{
			get { return (Geometry)GetValue(IconGeometryProperty); }
			set { SetValue(IconGeometryProperty, value); }
		}

		/// <summary>
		/// Native placement supplied by Load; when non-null, OnSourceInitialized applies it, and
		/// Top, Left, Width and Height are not set from settings.
		/// </summary>
		protected WindowPlacementPosition WindowPosition { get; set; }

		static StyledWindow()
		{
			// Points the default style key at this type, so the theme style for StyledWindow and
			// its template with the named parts are used.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(StyledWindow), new FrameworkPropertyMetadata(typeof(StyledWindow)));
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			_source = (HwndSource)PresentationSource.FromVisual(this);
			base.OnSourceInitialized(e);

			if (WindowPosition != null)
			{
				var placement = WindowPosition.Placement;
				// Win32 requires length to hold the structure size before SetWindowPlacement
				// accepts it; flags are cleared so no stored flag carries over.
				placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				placement.flags = 0;
				// A saved minimized command (2) becomes normal (1), so a restored window never
				// opens minimized; other commands pass through unchanged.
				placement.showCmd = (placement.showCmd == StyledWindow.SW_SHOWMINIMIZED ? StyledWindow.SW_SHOWNORMAL : placement.showCmd);
				IntPtr hwnd = new WindowInteropHelper(this).Handle;
				SetWindowPlacement(hwnd, ref placement);
			}

			// Maximizing only after the placement is applied means the window is maximized over
			// its saved normal position rather than before the handle exists.
			if (_needMaximize)
			{
				_needMaximize = false;
				this.WindowState = WindowState.Maximized;
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			// With no left button held, every move resets the cursor; this preview runs before a
			// resize strip's own MouseMove, which sets the resize cursor again while the pointer
			// is over a strip.
			if (Mouse.LeftButton != MouseButtonState.Pressed)
				ChangeCursor(SizeAction.Undefined);

			base.OnPreviewMouseMove(e);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Title-bar press starts a drag or toggles maximize, release clears a pending drag,
			// and move performs the deferred restore-and-drag.
			_titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;

			if (_titleBar != null)
			{
				_titleBar.MouseLeftButtonDown += this.Part_Titlebar_MouseLeftButtonDown;
				_titleBar.MouseLeftButtonUp += this.Part_TitleBar_MouseLeftButtonUp;
				_titleBar.MouseMove += this.Part_TitleBar_MouseMove;
			}

			// Only a Viewbox found under this name gets the double-click close handler.
			if (this.GetTemplateChild("PART_ICON") is Viewbox element)
				element.MouseDown += Icon_MouseDown;

			// Minimize and maximize buttons are kept so their visibility can follow CanMinimize
			// and CanMaximize; topmost and close only need click handlers.
			_minimizeBtn = SetButtonHandler("PART_MINIMIZE", Part_Minimize_Click);
			_maximizeBtn = SetButtonHandler("PART_MAXIMIZE_RESTORE", Part_Maximize_Restore_Click);
			SetButtonHandler("PART_TOPMOST", Part_Topmost_Click);
			SetButtonHandler("PART_CLOSE", Part_Close_Click);
			SetResizeHandler("PART_LEFTRESIZE", SizeAction.Left);
			SetResizeHandler("PART_RIGHTRESIZE", SizeAction.Right);
			SetResizeHandler("PART_TOPRESIZE", SizeAction.Top);
			SetResizeHandler("PART_BOTTOMRESIZE", SizeAction.Bottom);
			SetResizeHandler("PART_TOPLEFTRESIZE", SizeAction.TopLeft);
			SetResizeHandler("PART_TOPRIGHTRESIZE", SizeAction.TopRight);
			SetResizeHandler("PART_BOTTOMLEFTRESIZE", SizeAction.BottomLeft);
			SetResizeHandler("PART_BOTTOMRIGHTRESIZE", SizeAction.BottomRight);

			// Each move recomputes MaxHeight for the screen the window is now on.
			LocationChanged += MainWindowLocationChanged;

			// Runs here because property callbacks that fired before the template existed found no
			// buttons to change.
			TryHideButtons();
		}

		protected override void OnClosed(EventArgs e)
		{
			IsDisposed = true;
			base.OnClosed(e);
		}		

		/// <summary>
		/// Must run before the native window is created, because the placement and the deferred
		/// maximize are only consumed in OnSourceInitialized.
		/// </summary>
		public void Load(StyledWindowSettings settings)
		{
			WindowStartupLocation = WindowStartupLocation.Manual;
			if (settings.WindowPosition != null)
				WindowPosition = settings.WindowPosition;
			else
			{
				Top = settings.Top;
				Left = settings.Left;
				Width = settings.Width;
				Height = settings.Height;
			}

			// Maximized is deferred: the window opens normal and _needMaximize makes
			// OnSourceInitialized maximize it. Minimized opens as normal, and any other state is
			// applied directly.
			if (settings.WindowState == WindowState.Maximized)
			{
				_needMaximize = true;
				WindowState = WindowState.Normal;
			}
			else
				WindowState = settings.WindowState == WindowState.Minimized ? WindowState.Normal : settings.WindowState;
			Topmost = settings.Topmost;

			// Subclass settings are optional; both the JSON text and the type name must be
			// present, otherwise loading ends here.
			if (string.IsNullOrWhiteSpace(settings.Settings) || string.IsNullOrWhiteSpace(settings.SettingsType))
				return;

			// With throwOnError false, an assembly-qualified name written by Save that cannot be
			// resolved gives null, which is turned into an InvalidOperationException.
			var settingsType = Type.GetType(settings.SettingsType, false);
			if (settingsType == null)
				throw new InvalidOperationException($"Settings type {settings.SettingsType} not found.");
			var windowSettings = JSONHelper.Deserialize<IStyledWindowSettings>(settings.Settings, settingsType); 

			if (windowSettings != null)
				LoadSettings(windowSettings);
		}

		/// <summary>
		/// Override point for a derived window's own settings; Load calls it only with a non-null
		/// object deserialized to the saved SettingsType.
		/// </summary>
		protected virtual void LoadSettings(IStyledWindowSettings settings)
		{
		}

		public StyledWindowSettings Save()
		{
			// Any non-normal state, minimized included, saves RestoreBounds, so a maximized window
			// that restores to 800x600 at (100,50) stores those numbers, not the full-screen size.
			var maximized = WindowState != WindowState.Normal;
			// WindowType is the string form of the runtime type's GUID; WindowState is stored as
			// is, and Load maps it back.
			var result = new StyledWindowSettings
			{
				WindowType = GetType().GUID.ToString(),
				Top = maximized ? RestoreBounds.Top : Top,
				Left = maximized ? RestoreBounds.Left : Left,
				Width = maximized ? RestoreBounds.Width : Width,
				Height = maximized ? RestoreBounds.Height : Height,
				WindowState = WindowState,
				Topmost = Topmost
			};

			// A null result leaves Settings and SettingsType unset, which Load treats as no
			// subclass settings.
			var settings = SaveSettings();
			if (settings == null)
				return result;
			var type = settings.GetType();
			// The assembly-qualified name lets Type.GetType in Load resolve the same type again.
			result.SettingsType = type.AssemblyQualifiedName;
			result.Settings = JSONHelper.Serialize(settings, type);

			return result;
		}

		/// <summary>
		/// Override to return a derived window's own settings; returning null saves none.
		/// </summary>
		protected virtual IStyledWindowSettings SaveSettings()
		{
			return null;
		}

		/// <summary>
		/// On the primary screen MaxHeight is capped to the working-area height, which leaves out
		/// the area Windows reserves for the taskbar; on any other screen the cap is removed.
		/// </summary>
		private void MainWindowLocationChanged(object sender, EventArgs e)
		{
			var source = PresentationSource.FromVisual(this);
			// Before the window has a presentation source there is no DPI transform to read, so
			// nothing changes.
			if (source == null || source.CompositionTarget == null)
			{
				return;
			}

			// M22 is the vertical device-pixel scale, and dividing by it converts the working-area
			// height from pixels to device-independent units; 1040 pixels at 1.25 gives 832.
			var m22 = source.CompositionTarget.TransformToDevice.M22;
			var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
			MaxHeight = screen.Primary ? screen.WorkingArea.Height / m22 : double.PositiveInfinity;
		}

		/// <summary>
		/// Returns the button so the caller can keep it; null when the part is absent or is not a
		/// Button.
		/// </summary>
		private Button SetButtonHandler(string name, RoutedEventHandler handler)
		{
			Button button = this.GetTemplateChild(name) as Button;
			if (button != null)
				button.Click += handler;
			return button;
		}

		private void SetResizeHandler(string name, SizeAction action)
		{
			UIElement resizePart = this.GetTemplateChild(name) as UIElement;
			if (resizePart != null)
			{
				// The lambdas capture the action, so one helper wires all eight strips.
				resizePart.MouseDown += (s, a) => ResizeWindow(a, action);
				resizePart.MouseMove += (s, a) => ChangeCursor(action);
				resizePart.MouseLeave += this.BorderMouseLeave;
			}
		}

		/// <summary>
		/// Only a left press on a normal-state window with CanResize true starts a resize;
		/// maximized or minimized windows ignore the strips.
		/// </summary>
		private void ResizeWindow(MouseButtonEventArgs args, SizeAction action)
		{
			if (args.ChangedButton != MouseButton.Left)
				return;

			if (this.WindowState != WindowState.Normal)
				return;

			if (!this.CanResize)
				return;

			// 274 is WM_SYSCOMMAND and 61440 is SC_SIZE; adding the SizeAction value selects the
			// edge, so Left sends 61441 and BottomRight 61448, and Windows runs the resize loop
			// itself.
			SendMessage(_source.Handle, 274u, new IntPtr((int)(61440 + action)), IntPtr.Zero);
		}

		/// <summary>
		/// With CanResize false every request gives the arrow; Undefined, sent from
		/// OnPreviewMouseMove, also gives the arrow, and opposite corners share a diagonal cursor.
		/// </summary>
		private void ChangeCursor(SizeAction action)
		{
			if (!this.CanResize)
			{
				Cursor = Cursors.Arrow;
				return;
			}

			switch (action)
			{
			case SizeAction.Left:
				Cursor = Cursors.SizeWE;
				break;
			case SizeAction.Right:
				Cursor = Cursors.SizeWE;
				break;
			case SizeAction.Top:
				Cursor = Cursors.SizeNS;
				break;
			case SizeAction.TopLeft:
				Cursor = Cursors.SizeNWSE;
				break;
			case SizeAction.TopRight:
				Cursor = Cursors.SizeNESW;
				break;
			case SizeAction.Bottom:
				Cursor = Cursors.SizeNS;
				break;
			case SizeAction.BottomLeft:
				Cursor = Cursors.SizeNESW;
				break;
			case SizeAction.BottomRight:
				Cursor = Cursors.SizeNWSE;
				break;
			default:
				Cursor = Cursors.Arrow;
				break;
			}
		}

		/// <summary>
		/// Leaving a strip resets the arrow only when resizing is enabled; otherwise ChangeCursor
		/// has already kept the arrow.
		/// </summary>
		private void BorderMouseLeave(object sender, MouseEventArgs e)
		{
			if (!this.CanResize)
				return;

			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Toggles between normal and maximized, and a minimized window goes to normal; does
		/// nothing unless both CanResize and CanMaximize are true.
		/// </summary>
		private void MaximizeRestore()
		{
			if (!this.CanResize || !CanMaximize)
				return;

			// Refreshes MaxHeight for the current screen first, since that cap also limits the
			// maximized height.
			MainWindowLocationChanged(null, null);

			this.WindowState = this.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
		}

		private void TryHideButtons()
		{
			// Both buttons hide together only when neither maximize nor minimize is allowed, and
			// if either is allowed both stay visible; the null checks cover calls before the
			// template is applied.
			var visibility = !CanMaximize && !CanMinimize ? Visibility.Collapsed : Visibility.Visible;
			if (_minimizeBtn != null)
				_minimizeBtn.Visibility = visibility;
			if (_maximizeBtn != null)
				_maximizeBtn.Visibility = visibility;
		}

		#region Handlers

		/// <summary>
		/// A single press drags, and on a maximized window it also sets _needDrag so the first move
		/// restores the window under the cursor; a double click toggles maximize.
		/// </summary>
		private void Part_Titlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			switch (e.ClickCount)
			{
				case 1:
					if (e.ButtonState == MouseButtonState.Pressed)
					{
						if (WindowState == WindowState.Maximized)
							_needDrag = true;
						DragMove();
					}
				break;
				case 2:
					MaximizeRestore();
				break;
			}
		}

		/// <summary>
		/// Clears a pending restore-drag when the press ends without a move.
		/// </summary>
		private void Part_TitleBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_needDrag = false;
		}

		private void Part_TitleBar_MouseMove(object sender, MouseEventArgs e)
		{
			if (_needDrag)
			{
				_needDrag = false;

				// Centers the restored width on the cursor and clamps it into the working area: a
				// cursor at 1900 with width 800 on a 1920-wide screen gives 1500, clamped to 1120,
				// and a cursor at 100 gives -300, clamped to 0.
				var position = this.PointToScreen(e.GetPosition(this));
				var left = position.X - RestoreBounds.Width / 2;
				var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
				if (left + RestoreBounds.Width > screen.WorkingArea.X + screen.WorkingArea.Width)
					left = (screen.WorkingArea.X + screen.WorkingArea.Width) - RestoreBounds.Width;
				if (left < screen.WorkingArea.X)
					left = screen.WorkingArea.X;

				// Restores first, then places the window at the computed left with Top 0, and
				// continues the drag only if the button is still held.
				MaximizeRestore();
				Left = left;
				Top = 0;

				if (e.LeftButton == MouseButtonState.Pressed)
					DragMove();
			}
		}

		private void Part_Close_Click(object sender, RoutedEventArgs e)
		{
			// Any exception from Close is swallowed, so the button click never propagates a close
			// failure.
			try
			{
				Close();
			}
			catch { }
		}

		private void Part_Maximize_Restore_Click(object sender, RoutedEventArgs e)
		{
			MaximizeRestore();
		}

		private void Part_Minimize_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Only a left double-click on the icon closes the window; single clicks and other buttons
		/// do nothing.
		/// </summary>
		private void Icon_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;

			switch (e.ClickCount)
			{
				case 2:
					Close();
					break;
			}
		}
		private void Part_Topmost_Click(object sender, RoutedEventArgs e)
		{
			// Flips Topmost, and Save records whatever value is current.
			Topmost = !Topmost;
		}
		#endregion

		/// <summary>
		/// ResizeWindow adds the values 1 to 8 to SC_SIZE, so each value selects the edge Windows
		/// resizes and the numbering must not change; Undefined only resets the cursor.
		/// </summary>
		private enum SizeAction
		{
			Undefined,
			Left = 1,
			Right = 2,
			Top = 3,
			TopLeft = 4,
			TopRight = 5,
			Bottom = 6,
			BottomLeft = 7,
			BottomRight = 8,
		}

		/// <summary>
		/// Used by ResizeWindow to send the system size command to the window synchronously.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Applies the saved WINDOWPLACEMENT in OnSourceInitialized; GetWindowPlacement below is
		/// exposed to derived windows alongside it.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
		protected static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

		[DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
		protected static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
	}
}
