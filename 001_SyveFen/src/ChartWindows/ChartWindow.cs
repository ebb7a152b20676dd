/*
 * Builds a chart window that hosts a chart engine inside a WinForms box and forwards the box's
 * mouse, resize and cursor events to the chart's input worker. Draw requests from the chart are
 * queued and handled on a background thread. The constructor binds the instrument or live spread
 * source and wires trading, strategy and hot-key callbacks. When saved settings are given, it then
 * restores window geometry, chart parameters, drawing objects and linked tape, cluster and
 * spread-tape windows. The linked-window count drives whether the linked-mode selector is shown,
 * and the chart-trader flag is stored together with the chart's auto-scroll setting.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
namespace ChartWindows
{

	public sealed partial class ChartWindow : OBVENO.View.StyledWindow, ILayoutItem, OBVENO.Common.Logging.ILoggerSource, IInstrumentObserver, IChartWindow, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Every field is created before the try block, so the lists and menu items exist even when
		/// a later step throws. Steps inside the try run in order, so an exception at one step
		/// skips everything after it.
		/// </summary>
		public ChartWindow(Instrument2 instrument, SpreadCalculator spread, SyveFen.ChartWindowSetting settings, bool isContinuous)
		{
			Chart = new SyveFen.Chartingg.ChartCore();
			// An auto-reset handle releases one waiting thread per Set and then returns to
			// unsignaled, so several Set calls made before a wait collapse into a single wake-up.
			chartUpdateSignal = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
			pressedKeys = new System.Collections.Generic.List<System.Windows.Input.KeyEventArgs>();
			strategies = new System.Collections.Generic.List<OBVENO.Strategies.IStrategy>();
			settingsStore = new HotKeyHandler();
			templateName = string.Empty;
			instrumentLabel = string.Empty;
			statusText = string.Empty;
			openedWindows = new System.Collections.Generic.List<TickClusterWindow>();
			indicatorPanels = new System.Collections.Generic.List<TapeWindow>();
			spreadTapeWindows = new System.Collections.Generic.List<SpreadTapeWindow>();
			showGrid = true;
			showCrosshair = true;
			chartContextMenu = new System.Windows.Forms.ContextMenuStrip();
			addIndicatorMenu = new System.Windows.Forms.ToolStripMenuItem(ResourceStrings.LookupString(-1879443527));
			addIndicatorSeparator = new System.Windows.Forms.ToolStripSeparator();
			removeMenu = new System.Windows.Forms.ToolStripMenuItem();
			moveUpMenu = new System.Windows.Forms.ToolStripMenuItem();
			moveDownMenu = new System.Windows.Forms.ToolStripMenuItem();
			duplicateMenu = new System.Windows.Forms.ToolStripMenuItem();
			deleteMenu = new System.Windows.Forms.ToolStripMenuItem();
			renameMenu = new System.Windows.Forms.ToolStripMenuItem();
			exportMenu = new System.Windows.Forms.ToolStripMenuItem();
			importMenu = new System.Windows.Forms.ToolStripMenuItem();
			resetMenu = new System.Windows.Forms.ToolStripMenuItem();
			lockMenu = new System.Windows.Forms.ToolStripMenuItem();
			unlockMenu = new System.Windows.Forms.ToolStripMenuItem();
			minuteMenu = new System.Windows.Forms.ToolStripMenuItem();
			hideLegendMenu = new System.Windows.Forms.ToolStripMenuItem();
			zoomInMenu = new System.Windows.Forms.ToolStripMenuItem();
			zoomOutMenu = new System.Windows.Forms.ToolStripMenuItem();
			fitToScreenMenu = new System.Windows.Forms.ToolStripMenuItem();
			autoScaleMenu = new System.Windows.Forms.ToolStripMenuItem();
			logScaleMenu = new System.Windows.Forms.ToolStripMenuItem();
			gridMenu = new System.Windows.Forms.ToolStripMenuItem();
			volumeMenu = new System.Windows.Forms.ToolStripMenuItem();
			crosshairMenu = new System.Windows.Forms.ToolStripMenuItem();
			timeAxisMenu = new System.Windows.Forms.ToolStripMenuItem();
			priceAxisMenu = new System.Windows.Forms.ToolStripMenuItem();
			colorsMenu = new System.Windows.Forms.ToolStripMenuItem();
			backgroundColorMenu = new System.Windows.Forms.ToolStripMenuItem();
			gridColorMenu = new System.Windows.Forms.ToolStripMenuItem();
			candleColorMenu = new System.Windows.Forms.ToolStripMenuItem();
			textColorMenu = new System.Windows.Forms.ToolStripMenuItem();
			fontMenu = new System.Windows.Forms.ToolStripMenuItem();
			fontSizeMenu = new System.Windows.Forms.ToolStripMenuItem();
			lineWidthMenu = new System.Windows.Forms.ToolStripMenuItem();
			precisionMenu = new System.Windows.Forms.ToolStripMenuItem();
			timeframeMenu = new System.Windows.Forms.ToolStripMenuItem();
			historySeparator = new System.Windows.Forms.ToolStripSeparator();
			historyMenu = new System.Windows.Forms.ToolStripMenuItem();
			drawingSeparator = new System.Windows.Forms.ToolStripSeparator();
			templateSeparator = new System.Windows.Forms.ToolStripSeparator();
			undoMenu = new System.Windows.Forms.ToolStripMenuItem();
			redoMenu = new System.Windows.Forms.ToolStripMenuItem();
			clearDrawingsMenu = new System.Windows.Forms.ToolStripMenuItem();
			saveTemplateMenu = new System.Windows.Forms.ToolStripMenuItem();
			loadSeparator = new System.Windows.Forms.ToolStripSeparator();
			loadTemplateMenu = new System.Windows.Forms.ToolStripMenuItem();
			deleteTemplateMenu = new System.Windows.Forms.ToolStripMenuItem();
			selectedMenu = new System.Windows.Forms.ToolStripMenuItem();
			copyMenu = new System.Windows.Forms.ToolStripMenuItem();
			copySeparator = new System.Windows.Forms.ToolStripSeparator();
			pasteMenu = new System.Windows.Forms.ToolStripMenuItem();
			cutMenu = new System.Windows.Forms.ToolStripMenuItem();
			selectAllMenu = new System.Windows.Forms.ToolStripMenuItem();
			printMenu = new System.Windows.Forms.ToolStripMenuItem();
			helpSeparator = new System.Windows.Forms.ToolStripSeparator();
			helpMenu = new System.Windows.Forms.ToolStripMenuItem();
			aboutMenu = new System.Windows.Forms.ToolStripMenuItem();
			feedbackMenu = new System.Windows.Forms.ToolStripMenuItem();
			shortcutsMenu = new System.Windows.Forms.ToolStripMenuItem();
			tutorialMenu = new System.Windows.Forms.ToolStripMenuItem();
			buyOrderItem = new System.Windows.Forms.ToolStripMenuItem();
			licenseMenu = new System.Windows.Forms.ToolStripMenuItem();
			exitMenu = new System.Windows.Forms.ToolStripMenuItem();
			closeMenu = new System.Windows.Forms.ToolStripMenuItem();
			caption = string.Empty;
			// Holds the same ChartChangedArgs type that the chart's CallDraw event passes to
			// QueueChange.
			pendingChanges = new System.Collections.Generic.List<SyveFen.Chartingg.ChartControl.ChartChangedArgs>();
			// The default DateTime is DateTime.MinValue: year 1, zero ticks.
			lastAutoScaleTime = default(System.DateTime);
			try
			{
				// The window is its own data context before its markup loads, so bindings resolve
				// against its properties, such as IsMenuEnabled, which raises PropertyChanged.
				base.DataContext = (object)this;
				InitializeComponent();
				PropertyPanel.Visibility = System.Windows.Visibility.Collapsed;
				Chart.Owner = this;
				// The redraw box wraps the chart and becomes the hosted WinForms child. All the
				// mouse and resize handlers below attach to this box, so it must exist before they
				// are wired.
				chartRefresher = new ChartRedrawBox(Chart);
				legacyHost.Child = (System.Windows.Forms.Control)chartRefresher;
				TapeWindow linkedWindow;
				TickClusterWindow clusterWindow;
				TapeWindow tapeWindow;
				SpreadTapeWindow spreadTapeWindow;
				System.Type windowType;
				// The thread runs ProcessChanges. Because it is a background thread, it does not
				// keep the process alive once all foreground threads end. It is started before
				// CallDraw is routed to QueueChange.
				System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(ProcessChanges));
				thread.IsBackground = true;
				updateThread = thread;
				updateThread.Start();
				Chart.CallDraw += new System.Action<SyveFen.Chartingg.ChartControl.ChartChangedArgs>(QueueChange);
				Chart.KeysWorker.UpdateScrollValue += new System.Action<int>(ChangeMode);
				Chart.KeysWorker.UpdateCursor += new System.Action<System.Windows.Forms.Cursor>((System.Windows.Forms.Cursor cursor) =>
				{
					// Comparing first means the cursor is assigned only when the worker reports a
					// different one.
					if (chartRefresher.Cursor != cursor)
					{
						chartRefresher.Cursor = cursor;
					}
				});
				Chart.KeysWorker.CallContextMenu += new System.Action<int, int>(ShowContextMenu);
				Chart.KeysWorker.OpenIndicatorSettings += new System.Action<SyveFen.Indicators.other.IPanel>(OpenChartOptions);
				Chart.Data.AddLastCandleHandler(new System.Action<int, bool>(RefreshPanels));
				Chart.Parameters.AddBarsTypeHandler(new System.Action<SyveFen.BarsType>((SyveFen.BarsType barsType) =>
				{
					// Only the Clusters bars type shows the main menu; every other bars type
					// collapses it.
					MainMenu.Visibility = barsType == SyveFen.BarsType.Clusters
						? System.Windows.Visibility.Visible
						: System.Windows.Visibility.Collapsed;
				}));
				// The cast to object makes this a plain reference check. Any spread source hides
				// the zoom menu.
				if ((object)spread != null)
				{
					zoomMenu.Visibility = System.Windows.Visibility.Collapsed;
				}
				BuildMenus();
				Chart.TradingManager.ChangedSecurity += new System.Action<OBVENO.DataFeedsCore.Security>(OnSecurityChanged);
				Chart.TradingManager.ChangedPosition += new System.Action<OBVENO.DataFeedsCore.Position>(UpdatePositionDisplay);
				Chart.TradingManager.ChangedOCOState += new System.Action<bool>(SetHighlighted);
				ContentGrid.Visibility = System.Windows.Visibility.Collapsed;
				// Each strategy notification is ignored unless the strategy's portfolio and
				// security are the same objects this chart trades. For example, a strategy on the
				// same security but a different portfolio returns early. A match is handed to the
				// UI dispatcher through GuiAsync.
				AppSession.GetFeedClient().AddStrategyHandler(new System.Action<OBVENO.Strategies.IStrategy>((OBVENO.Strategies.IStrategy strategy) =>
				{
					PortfolioChangeContext context = new PortfolioChangeContext();
					context.Strategy = strategy;
					context.Owner = this;
					if ((object)context.Strategy.Portfolio != (object)Chart.TradingManager.SelectedPortfolio)
					{
						return;
					}
					if ((object)context.Strategy.Security != (object)Chart.TradingManager.Security)
					{
						return;
					}
					OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, new System.Action(context.EnsureStrategyItem));
				}));
				// This uses the same portfolio and security filters as the handler above. It also
				// skips the strategy that is already selected, so only a different strategy for
				// this chart's market triggers a list sync on the UI thread.
				AppSession.GetFeedClient().AddStrategyContextHandler(new System.Action<OBVENO.DataFeedsCore.Security, OBVENO.DataFeedsCore.Portfolio, OBVENO.Strategies.IStrategy>((OBVENO.DataFeedsCore.Security security, OBVENO.DataFeedsCore.Portfolio portfolio, OBVENO.Strategies.IStrategy strategy) =>
				{
					StrategyChangeContext context = new StrategyChangeContext();
					context.Strategy = strategy;
					context.Owner = this;
					if ((object)portfolio != (object)Chart.TradingManager.SelectedPortfolio)
					{
						return;
					}
					if ((object)security != (object)Chart.TradingManager.Security)
					{
						return;
					}
					if ((object)context.Strategy == (object)Chart.TradingManager.SelectedStrategy)
					{
						return;
					}
					OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, new System.Action(context.SyncStrategyList));
				}));
				Chart.KeysWorker.TradingFromChartStateChanged += new System.Action<bool>(RefreshAsync);
				settingsStore.AddHotKeyReleasedHandler(new System.Action<SyveFen.other.HotKeys>(OnHotKeyUp));
				settingsStore.AddHotKeyPressedHandler(new System.Action<SyveFen.other.HotKeys>(OnHotKeyPressed));
				settingsStore.AddAnyKeyReleasedHandler(new System.Action<SyveFen.other.HotKeys>(OnHotKeyDown));
				chartRefresher.Resize += new System.EventHandler((object sender, System.EventArgs args) =>
				{
					try
					{
						// The drawer gets the new pixel size first, then coordinates are
						// recomputed, and then a redraw tagged SizeChanged runs at once rather
						// than through the queue.
						Chart.Drawer.ChangeSize(chartRefresher.Width, chartRefresher.Height);
						Chart.UpdateCoordinates();
						Chart.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.SizeChanged);
					}
					catch
					{
					}
				});
				chartRefresher.MouseLeave += new System.EventHandler(OnChartBoxMouseLeave);
				chartRefresher.MouseEnter += new System.EventHandler((object sender, System.EventArgs args) =>
				{
					try
					{
						Chart.KeysWorker.OnMouseEnter(args);
						// Focus is taken only while this window is active, so hovering over an
						// inactive chart leaves keyboard focus where it is.
						if (base.IsActive)
						{
							chartRefresher.Focus();
						}
					}
					catch
					{
					}
				});
				chartRefresher.MouseDown += new System.Windows.Forms.MouseEventHandler((object sender, System.Windows.Forms.MouseEventArgs args) =>
				{
					Chart.KeysWorker.OnMouseDown(args);
				});
				chartRefresher.MouseUp += new System.Windows.Forms.MouseEventHandler((object sender, System.Windows.Forms.MouseEventArgs args) =>
				{
					Chart.KeysWorker.OnMouseUp(args);
				});
				chartRefresher.MouseMove += new System.Windows.Forms.MouseEventHandler((object sender, System.Windows.Forms.MouseEventArgs args) =>
				{
					Chart.KeysWorker.OnMouseMove(args);
				});
				chartRefresher.MouseClick += new System.Windows.Forms.MouseEventHandler(OnChartBoxMouseClick);
				chartRefresher.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(OnChartBoxMouseDoubleClick);
				chartRefresher.MouseWheel += new System.Windows.Forms.MouseEventHandler((object sender, System.Windows.Forms.MouseEventArgs args) =>
				{
					Chart.KeysWorker.OnMouseWheell(args.Delta);
				});
				// IsInitialized and LiveSource are set before Instrument, so that by the time the
				// instrument is assigned, IsSpread and the continuous mode already reflect this
				// chart.
				Chart.Data.IsInitialized = isContinuous;
				Chart.Data.LiveSource = spread;
				Chart.Data.Instrument = instrument;
				// The log names the live source when one is set, otherwise the instrument.
				OBVENO.Common.Logging.LoggerHelper.LogInfo((object)this, ResourceStrings.LookupString(-1879443561), new object[]{Chart.Data.HasLiveSource() ? Chart.Data.LiveSource.Name : instrument.Name});
				// Only one data path gets handlers. A spread chart listens to its live source's
				// prices, while a plain chart subscribes to the instrument's depth and security
				// updates.
				if (Chart.Data.HasLiveSource())
				{
					Chart.Data.LiveSource.AddPriceListener(new System.Action<int, int>((int first, int second) =>
					{
					}));
				}
				else
				{
					Chart.Data.Instrument.AddDepthHandler(new DepthEventsHandler(OnMarketDepthChanged));
					Chart.Data.Instrument.AddSecurityHandler(new System.Action<Instrument2, OBVENO.DataFeedsCore.Security, OBVENO.DataFeedsCore.IDataFeedConnector>(OnInstrumentUpdated));
				}
				UpdateCaption();
				// Called with Connected and an empty message, so the window starts in the
				// connected display state.
				OnConnectionStateChanged(TradingCore.TradingCoreConnectionState.Connected, string.Empty);
				// This is the default layout name. When settings are given, settings.LayoutName
				// replaces it further down.
				LayoutName = MainWindow.CurrentLayout;
				if (settings != null)
				{
					// The crosshair is switched off for spread charts only when settings are
					// supplied. With null settings it stays on.
					if (Chart.Data.HasLiveSource())
					{
						showCrosshair = false;
					}
					Chart.Parameters.ChartScale = settings.template.ChartScale;
					Chart.Parameters.ScaleByLowerValue = settings.template.ScaleByLowerValue;
					// Setting the chart-trader flag also sets autoScroll to the same value.
					SetChartTraderEnabled(settings.ChartTraderIsEnabled);
					if (GetChartTraderEnabled())
					{
						ContentGrid.Visibility = System.Windows.Visibility.Visible;
						if ((object)instrument != null)
						{
							// The instrument's listener count rises by one while the trading grid
							// is shown, for example from 2 to 3.
							instrument.SetListenerCount(instrument.GetListenerCount() + 1);
						}
					}
					templateName = settings.SelectedAccount;
					((Xceed.Wpf.Toolkit.Primitives.UpDownBase<System.Nullable<int>>)widthUpDown).Value = new System.Nullable<int>(settings.Volume);
					fontComboBox.SelectedIndex = settings.TIF;
					// This overrides the isContinuous argument applied earlier, after the
					// instrument has already been assigned.
					Chart.Data.IsInitialized = settings.IsContinious;
					LayoutName = settings.LayoutName;
					// Geometry comes from one of three sources. Non-WPF settings use location and
					// size and map WinForms Maximized or Minimized to the WPF state, leaving
					// Normal at the default. WPF settings use WindowPosition when present,
					// otherwise the separate state, position and size fields.
					if (!settings.IsWPFSetting)
					{
						base.Top = (double)settings.location.Y;
						base.Left = (double)settings.location.X;
						base.Width = (double)settings.size.Width;
						base.Height = (double)settings.size.Height;
						if (settings.State == System.Windows.Forms.FormWindowState.Maximized)
						{
							base.WindowState = System.Windows.WindowState.Maximized;
						}
						if (settings.State == System.Windows.Forms.FormWindowState.Minimized)
						{
							base.WindowState = System.Windows.WindowState.Minimized;
						}
					}
					else if ((object)settings.WindowPosition != null)
					{
						base.WindowPosition = settings.WindowPosition;
					}
					else
					{
						base.WindowState = settings.ChartWindowState;
						base.Left = settings.Left;
						base.Top = settings.Top;
						base.Width = settings.WindowWidth;
						base.Height = settings.WindowHeight;
					}
					Chart.Parameters.orderFlowBars = settings.OrderFlowFilter;
					Chart.Parameters.cumulativeFirst = settings.CumulativeTradesFilter;
					Chart.Parameters.cumulativeSecond = settings.MaxCumulativeTradesFilter;
					Chart.Parameters.candleCount = settings.Width;
					Chart.Parameters.timeFrame = settings.MinuteInterval;
					Chart.Parameters.chartPeriod = settings.ChartType;
					Chart.Parameters.tickPeriod = settings.TickPeriod;
					Chart.Parameters.rangePeriod = settings.RangePeriod;
					Chart.Parameters.timeFrameUnit = settings.DaysToLoad;
					// Only an end date after year 2001 makes the chart history-only. A default
					// DateTime, which is year 1, keeps it live.
					if (settings.EndDate.Year > 2001)
					{
						Chart.Data.IsHistoryOnly = true;
						if (settings.EndDate.Kind == System.DateTimeKind.Local)
						{
							// A Local date is relabelled as Utc with the same ticks, so the clock
							// time is unchanged and only its kind differs. This writes back into
							// the settings object. Utc and Unspecified dates pass through as they
							// are.
							settings.EndDate = new System.DateTime(settings.EndDate.Ticks, System.DateTimeKind.Utc);
						}
						Chart.Parameters.lastUpdate = settings.EndDate;
					}
					Chart.Parameters.secondsPeriod = settings.SecondsBarsPeriod;
					Chart.Parameters.volumePeriod = settings.VolumePeriod;
					Chart.Parameters.timeFrameMinutes = settings.CustomMinutesInterval;
					Chart.Parameters.deltaPeriod = settings.DeltaPeriod;
					Chart.Parameters.reversalSize = settings.ReversalBarsProveValue;
					Chart.Parameters.reversalCount = settings.ReversalBarsValue;
					Chart.Parameters.rangeUsBars = settings.OpenOffset;
					Chart.Parameters.reversalBoxes = settings.TickTrend;
					Chart.Parameters.reversalStep = settings.TickReversal;
					foreach (SyveFen.DrawingObjects.DrawingObject drawingObject in settings.DrawingObjectses)
					{
						// Each drawing object is bound to this chart before the list becomes the
						// chart's drawing collection.
						drawingObject.Init(Chart);
					}
					Chart.Data.DrawingObjects = settings.DrawingObjectses;
					ChartTemplate = settings.template;
					isDragging = settings.PanelsIsHidden;
					// isDragging takes PanelsIsHidden just before the scroll bar visibility is
					// refreshed.
					UpdateScrollBarVisibility();
					try
					{
						// Cluster, tape and spread-tape windows raise CountOpenedWindows before
						// they are created. A failure in any of these loops ends all the remaining
						// restores through the outer catch.
						foreach (SyveFen.TickWindowSetting tickSetting in settings.LinkedTickClusters)
						{
							CountOpenedWindows += 1;
							clusterWindow = new TickClusterWindow(instrument, tickSetting);
							clusterWindow.Show();
							clusterWindow.LinkToChart(this);
							openedWindows.Add(clusterWindow);
						}
						foreach (SyveFen.TapeWindowSetting tapeSetting in settings.LinkedTapes)
						{
							CountOpenedWindows += 1;
							tapeWindow = new TapeWindow();
							tapeWindow.LinkToChart(this, tapeSetting);
							((System.Windows.Window)tapeWindow).Show();
							indicatorPanels.Add(tapeWindow);
						}
						foreach (SyveFen.SpreadTapeWindowSettings spreadTapeSetting in settings.LinkedSpreadTapes)
						{
							CountOpenedWindows += 1;
							spreadTapeWindow = new SpreadTapeWindow(this, spreadTapeSetting);
							((System.Windows.Window)spreadTapeWindow).Show();
							spreadTapeWindows.Add(spreadTapeWindow);
						}
						foreach (OBVENO.View.StyledWindowSettings windowSettings in settings.LinkedWindows)
						{
							try
							{
								// With throwOnError false, an unknown type name returns null
								// rather than throwing. That null is turned into an exception that
								// the inner catch logs, and the loop moves on to the next entry.
								windowType = System.Type.GetType(windowSettings.WindowType, false);
								if (windowType == (System.Type)null)
								{
									throw new System.InvalidOperationException(string.Format(ResourceStrings.LookupString(-1879443569), (object)windowSettings.WindowType));
								}
								// The cast throws if the created type is not a TapeWindow. That
								// exception is caught and logged in the same way, and the window
								// is not counted.
								linkedWindow = (TapeWindow)System.Activator.CreateInstance(windowType);
								linkedWindow.ApplyDefaultLayout = false;
								// A generic window is linked with no tape settings and then loaded
								// from its own saved window settings. It is counted only after it
								// has shown successfully.
								linkedWindow.LinkToChart(this, (SyveFen.TapeWindowSetting)null);
								linkedWindow.Load(windowSettings);
								((System.Windows.Window)linkedWindow).Show();
								indicatorPanels.Add(linkedWindow);
								CountOpenedWindows += 1;
							}
							catch (System.Exception exception)
							{
								OBVENO.Common.Logging.LoggerHelper.LogError((object)this, string.Format(ResourceStrings.LookupString(-1879443602), (object)windowSettings.WindowType), exception);
							}
						}
					}
					catch
					{
					}
				}
				// Canvas settings are applied only when both the settings and their Canvas are
				// present.
				if (settings != null && settings.Canvas != null)
				{
					canvasHost.ApplySettings(settings.Canvas);
				}
			}
			catch
			{
			}
		}

		public SyveFen.ChartTemplate ChartTemplate
		{
			get
			{
				return editedTemplate;
			}
			set
			{
				editedTemplate = value;
			}
		}

		/// <summary>
		/// The count is kept in selectedIndex. Reaching zero, for example by decrementing from 1,
		/// hides the linked-mode selector and resets linkedWindowsMode to its enum default. Any
		/// nonzero value shows the selector.
		/// </summary>
		public int CountOpenedWindows
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				selectedIndex = value;
				if (selectedIndex == 0)
				{
					LinkedModeSelectorVisibility = false;
					Chart.Parameters.linkedWindowsMode = default(OBVENO.Types.LinkedWindowsMode);
					return;
				}
				LinkedModeSelectorVisibility = true;
			}
		}

		public bool IsMenuEnabled
		{
			get
			{
				return isInitialized;
			}
			set
			{
				isInitialized = value;
				// PropertyChanged fires on every assignment, even when the value is unchanged.
				OnPropertyChanged(ResourceStrings.LookupString(-1879443635));
			}
		}

		/// <summary>
		/// The chart-trader flag is read from isPaused.
		/// </summary>
		private bool GetChartTraderEnabled()
		{
			return isPaused;
		}

		/// <summary>
		/// Enabling or disabling the chart trader sets the chart's autoScroll to the same value.
		/// For example, passing false also turns auto-scroll off.
		/// </summary>
		private void SetChartTraderEnabled(bool enabled)
		{
			TimeAndSalesSettings parameters = Chart.Parameters;
			isPaused = enabled;
			parameters.autoScroll = enabled;
		}
	}
}
