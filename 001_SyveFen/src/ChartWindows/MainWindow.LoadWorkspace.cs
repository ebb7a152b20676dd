/*
 * Restores a saved workspace and drives the main window's startup and window-opening paths.
 * OnWindowLoaded sets up the title, statistics and server menu, then queues LoadWorkspace on the
 * thread pool. LoadWorkspace reads the stored workspace text, deserializes it, requests history
 * for every instrument its windows use, and waits until that history is loaded. Only then does it
 * hand the workspace to the UI thread to reopen the windows and switch layout. OpenChartWindow,
 * OpenSpreadChart and OpenTickWindow open single windows, and FindInstrument resolves the saved
 * instrument names they use against AppSession.Instruments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore.Statistics;
using OBVENO.Types;
using OBVENO.View;
using SyveFen;
using SyveFen.Alerts;
using SyveFen.TimeDiff;
using SyveFen.View;

namespace ChartWindows
{
    public sealed partial class MainWindow : StyledWindow, ILoggerSource, INotifyPropertyChanged
    {
        /// <summary>
        /// Blocks its calling thread until history has loaded, so it is meant to run off the UI
        /// thread; UI changes go through Dispatcher.GuiAsync. isAutoLading becomes CloseExisting on
        /// the restore context. Any exception, including a failed deserialize, is logged and the
        /// restore is abandoned.
        /// </summary>
        public void LoadWorkspace(string twsName, string twsUserName, bool isAutoLading)
		{
			WorkSpace ws;
			string twsfContent;
			List<string> layoutNames;
			// Collects each distinct instrument found across all saved windows; Contains keeps an
			// instrument used by several windows to one entry.
			List<Instrument2> updateInfo = new List<Instrument2>();
			try
            {
				LoggerHelper.LogInfo(this, "Try to import from OBVENO "+ twsName);
				twsfContent = SettingsStorage.Load(twsName, twsUserName);
				// An empty result from storage means no saved workspace, so nothing is loaded and
				// the current layouts stay as they are.
				if(twsfContent == string.Empty)
                {
					LoggerHelper.LogInfo(this, "Not find ");
					return;
				}
				// Each replacement rewrites a stored name to TimeAndSalesWorkSpace in the raw text
				// before deserializing. Order does not matter, because no new name contains an old
				// one.
				string oldStr, newStr;
				oldStr = "OBVENOTimeSalesImporter";
				newStr = "TimeAndSalesWorkSpace";
				twsfContent = twsfContent.Replace(oldStr, newStr);

				oldStr = "OBVENOSalesTapeSettingImporter";
				newStr = "TimeAndSalesWorkSpace";
				twsfContent = twsfContent.Replace(oldStr, newStr);

				oldStr = "OBVENOChartSettingsImporter";
				newStr = "TimeAndSalesWorkSpace";
				twsfContent = twsfContent.Replace(oldStr, newStr);

				oldStr = "ATASDOMSettingsImporter";
				newStr = "TimeAndSalesWorkSpace";
				twsfContent = twsfContent.Replace(oldStr, newStr);

				oldStr = "OBVENOTickSettingsImporter";
				newStr = "TimeAndSalesWorkSpace";
				twsfContent = twsfContent.Replace(oldStr, newStr);

				oldStr = ResourceStrings.LookupString(-1879457350);
				newStr = ResourceStrings.LookupString(-1879457364);
				twsfContent = twsfContent.Replace(oldStr, newStr);


				ws = JSONHelper.Deserialize<WorkSpace>(twsfContent);
				CurrentLayout = ws.LayoutName;

				// Starts from the workspace's own layout list, then adds any layout named by a
				// window but missing from it, keeping first-seen order without duplicates.
				layoutNames = new List<string>();
				layoutNames.AddRange(ws.Layouts);
				
				foreach (var chartWindowSetting in ws.charts)
				{
					// Chart windows pass their IsContinious flag, so a continuous chart may
					// resolve to a different instrument than the other window kinds, which always
					// pass false.
					var instrument = FindInstrument(chartWindowSetting.instrument, chartWindowSetting.IsContinious);
					if (instrument != null)
					{
						// An instrument that cannot be resolved is skipped for history, but its
						// window's layout name is still collected.
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}						
					if (!layoutNames.Contains(chartWindowSetting.LayoutName))
						layoutNames.Add(chartWindowSetting.LayoutName);
				}

				foreach (var tickWindowSetting in ws.tickCharts)
				{
					var instrument = FindInstrument(tickWindowSetting.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(tickWindowSetting.LayoutName))
						layoutNames.Add(tickWindowSetting.LayoutName);
				}
				foreach (var tapeWindowSetting in ws.tapes)
				{
					var instrument = FindInstrument(tapeWindowSetting.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(tapeWindowSetting.LayoutName))
						layoutNames.Add(tapeWindowSetting.LayoutName);
				}
				foreach (var spreadTapeWindowSetting in ws.sTapes)
				{
					var instrument = FindInstrument(spreadTapeWindowSetting.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(spreadTapeWindowSetting.LayoutName))
						layoutNames.Add(spreadTapeWindowSetting.LayoutName);
				}
				foreach (var allPriceWindowSetting in ws.aPrices)
				{
					var instrument = FindInstrument(allPriceWindowSetting.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(allPriceWindowSetting.LayoutName))
						layoutNames.Add(allPriceWindowSetting.LayoutName);
				}
				foreach (var domWindowSetting in ws.doms)
				{
					var instrument = FindInstrument(domWindowSetting.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(domWindowSetting.LayoutName))
						layoutNames.Add(domWindowSetting.LayoutName);
				}
				foreach (var limitTapeWindowSetting in ws.ltapes)
				{
					var instrument = FindInstrument(limitTapeWindowSetting.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(limitTapeWindowSetting.LayoutName))
						layoutNames.Add(limitTapeWindowSetting.LayoutName);
				}
				foreach (var dom in ws.TradingDOMs)
				{
					var instrument = FindInstrument(dom.instrument, false);
					if (instrument != null)
					{
						if (!updateInfo.Contains(instrument))
							updateInfo.Add(instrument);
					}
					if (!layoutNames.Contains(dom.LayoutName))
						layoutNames.Add(dom.LayoutName);
				}

				// News windows have no instrument, so they add only their layout name.
				foreach (var item in ws.NewsWindows)
				{ 
					if (!layoutNames.Contains(item.LayoutName))
						layoutNames.Add(item.LayoutName);
				}
				// The layout list is published before the history wait, so the menu of layouts
				// appears while downloads are still pending. It is refilled in place, so the lists
				// bound to it show the loaded layouts.
				Dispatcher.GuiAsync(() => { Layouts.Clear(); layoutNames.ForEach(Layouts.Add); });

				// Instruments that already have their history are left out, so they are neither
				// subscribed again nor waited on.
				var UpdateInfoFiltered = new List<Instrument2>();
				foreach (Instrument2 instrument in updateInfo)
				{
					if (!instrument.IsLoaded)
					{
						UpdateInfoFiltered.Add(instrument);
					}
				}
				foreach (var ins in UpdateInfoFiltered)
				{
					AppSession.GetSoundPlayer().SubscribeInstrument(ins.InstrumentId);
				}
				// Polls every 100 ms. With UpdateInfoFiltered empty, the first pass goes straight
				// to the restore after one sleep.
				do
				{
					Thread.Sleep(100);
					bool checkIfnotFinished = false;
					foreach (var ins in UpdateInfoFiltered)
						if (!ins.IsLoaded)
						{
							checkIfnotFinished = true;
							break;
						}
					if (checkIfnotFinished)
						continue;
					
					// Reached only after all pending histories have arrived, so every window the
					// layout opens finds its instrument's data ready. The restore is marshalled to
					// the UI thread because this method runs from the thread pool.
					// The restorer reopens the saved windows (LoadLayout would copy each of them again).
					var restorer = new LayoutRestorer { Context = new LoadContext { Owner = this, CloseExisting = isAutoLading }, Workspace = ws };
					Dispatcher.GuiAsync(() => { restorer.LoadWindowSettings(); SwitchLayout(ws.LayoutName); });
					break;
				}
				while (true);
			}
			catch (Exception ex)
            {
				LoggerHelper.LogError(this, "Import Workspace failed:", ex);
			}
        }
		/// <summary>
		/// Every close is inside one try with an empty catch, so a failure in one window stops the
		/// remaining closes and the alerts hide without any report. Windows in ConnectionProfiles
		/// are restored, not closed, before that list is cleared.
		/// </summary>
		void CloseAllWindows()
		{
			try
			{
				foreach (var window in ConnectorItems)
				{
					window.Close();
				}
				foreach (var window in ConnectionProfiles)
				{
					window.Restore();
				}
				ConnectionProfiles.Clear();
				foreach (var window in SecurityGroups)
				{
					window.Close();
				}
				SecurityGroups.Clear();
				foreach (var window in PanelLayouts)
				{
					window.Close();
				}
				PanelLayouts.Clear();
				foreach (var window in AllPriceWindows)
				{
					window.Close();
				}
				AllPriceWindows.Clear();
				foreach (var window in AccountItems)
				{
					window.Close();
				}
				// Iterates a snapshot from ToList rather than the live Rows collection.
				foreach (var window in Rows.ToList())
				{
					window.Close();
				}
				foreach (var window in OpenWindows)
				{
					window.Close();
				}
				AccountItems.Clear();

				AppSession.Alerts.Hide();
			}
			catch { }
		}
		/// <summary>
		/// A missing setting (empty string) leaves the current list, and a null list is replaced by
		/// an empty one, so the loop below can always run. Any exception is swallowed, which can
		/// leave time zones partly applied.
		/// </summary>
		public void LoadTimeZones()
        {
			string json = string.Empty;
			try
			{
				json = SettingsStorage.Load(ResourceStrings.LookupString(-1879459268), string.Empty);
				if (json != string.Empty)
                {
					TimeZoneItems = JSONHelper.Deserialize<List<TimeZoneItem>>(json);
				}
				json = SettingsStorage.Load(ResourceStrings.LookupString(-1879459298), string.Empty);
				if (json != string.Empty)
					SelectedTimeZones = JSONHelper.Deserialize<List<TimeZoneItem>>(json);
				if (TimeZoneItems == null)
					TimeZoneItems = new List<TimeZoneItem>();
				if (SelectedTimeZones == null)
					SelectedTimeZones = new List<TimeZoneItem>();

				// Each entry is an instrument class (Target, as the editor keys it) with its time
				// zone: every instrument of that class gets TimeZoneOffset set to it.
				foreach (var item in SelectedTimeZones)
				{
					// ClassFilter.MatchesClass chooses the instruments; each instrument it selects
					// gets TimeZoneOffset set to that entry's TimeZone.
					var qInstrumentSources = AppSession.Instruments.Where(new ClassFilter { TimeZone = item }.MatchesClass);
					foreach (var qInstrumentSource in qInstrumentSources)
						qInstrumentSource.TimeZoneOffset = item.TimeZone;

				}
			}
			catch (Exception)
			{ }
		}
		/// <summary>
		/// The dialog is shown only when every check passes: not auto-connect, permission not
		/// Limited, session ready, and no file of that name under the data path. ShowDialog blocks
		/// until the user closes it.
		/// </summary>
		void ShowLicenseIfNeeded()
        {
			if (AppSession.IsAutoConnect())
			{
				return;
			}
			if(AppSession.GetAccountPermission() == AccountPermission.Limited)
            {
				return;
            }
			if (!AppSession.IsReady())
			{
				return;
			}
			var fileLocation = System.IO.Path.Combine(SettingsStorage.GetDataPath(string.Empty), ResourceStrings.LookupString(-1879457015));
			if (System.IO.File.Exists(fileLocation))
			{
				return;
			}

			var frm = new LicenseDialog();
			frm.Owner = this;
			frm.ShowDialog();
		}
		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			Title = "SyveFen " + AppSession.GetRefreshInterval().ToString(ResourceStrings.LookupString(-1879444497), CultureInfo.InvariantCulture);
			if (AppSession.IsAutoConnect())
			{
				Title += ResourceStrings.LookupString(-1879458331) + SyveFen.Properties.Resources.GetEdition() + ResourceStrings.LookupString(-1879445121);
			}			

			ShowLicenseIfNeeded();

			// WaitInitialized blocks the UI thread until the data cache finishes starting.
			// Statistics for the last seven days are then loaded; if the cache did not initialize,
			// the error is logged and the log tab is disabled.
			if (SyveFen.Properties.Settings.Default.UseStatistics)
			{
				AppSession.GetDataCache().WaitInitialized();
				if (AppSession.GetDataCache().IsInitialized)
				{
					statisticsManager = new DbStatisticsManager( AppSession.GetDataCache());
					statisticsManager.Init();
					logView.SetStatisticsManager(statisticsManager);
					logView.LoadStatistics2(DateTime.Today.AddDays(-7), DateTime.MaxValue);
				}
				else
				{
					LoggerHelper.LogError(this, "Failed on StatisticsManager initialize.");
					logTab.IsEnabled = false;
				}
			}
			else
			{
				logTab.IsEnabled = false;
			}
			AppSession.GetFeedClient().Initialize();
			// Adds one menu item per server name except the one matching that resource value. The
			// dictionary key goes in Tag for the click handler.
			foreach (var tck in LoginWindow.ServerNames)
            {
				if (tck.Value != ResourceStrings.LookupString(-1879458388))
				{
					var tmpItm = new System.Windows.Controls.MenuItem();
					tmpItm.Header = tck.Value;
					tmpItm.Tag = tck.Key;
					var D = tmpItm;
					D.Click += OnLayoutMenuItemClick;
					disconnectMenuItem.Items.Add(D);
                }				
			}
			// The workspace load runs on the thread pool, because LoadWorkspace polls until
			// history arrives. It is skipped when ServerName is empty, and passes true so existing
			// windows are closed.
			ThreadPool.QueueUserWorkItem(state =>
			{
				if (ServerName != string.Empty)
					LoadWorkspace(ServerName + ResourceStrings.LookupString(-1879460797), ResourceStrings.LookupString(-1879460791), true);
			});
			if (!AppSession.isEnabled)
				soundsButton.Visibility = Visibility.Visible;
			LoadTimeZones();
		}

		/// <summary>
		/// View permission opens nothing. A setting with SpreadSettings goes to the spread path,
		/// which Demo accounts cannot use. When no instrument resolves, the call returns silently.
		/// </summary>
		public void OpenChartWindow(ChartWindowSetting chartSettings)
		{
			Instrument2 instrument;
			ChartWindow window;
			if (AppSession.GetAccountPermission() == AccountPermission.View)
				return;

			if (chartSettings.SpreadSettings != null)
			{
				if(AppSession.AccountType == SyveFen.AccountType.Demo)
                {
					return;
				}
				OpenSpreadChart(chartSettings);
				return;
			}

			instrument = FindInstrument(chartSettings.instrument,  chartSettings.IsContinious);
			if (instrument == null)
				return;

			Action completeAction = delegate
			{
				window = new ChartWindow(instrument, null, chartSettings, chartSettings.IsContinious);
				window.Show();
				window.HideMainMenu();
				window.RestoreWindowState();
				ConnectionProfiles.Add(window);
			};

			// When history is missing, the window is created later on the UI thread from the
			// GetDataFinished handler; SubscribeInstrument is what requests that data. A loaded
			// instrument opens the window at once on the calling thread.
			if (!instrument.IsLoaded)
			{
				instrument.GetDataFinished += () =>
				{
					Dispatcher.GuiAsync(completeAction);
				};

				AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
			}
			else
			{
				completeAction();
			}
		}

		void OpenSpreadChart(ChartWindowSetting chartSettings)
		{
			bool SpreadStructure;
			Action<bool, SpreadCalculator> SpreadValidateSyntaxCompleted;
			if (AppSession.GetAccountPermission() == AccountPermission.View)
				return;
			// A formula that fails IsValidNameStart opens nothing. Otherwise the calculator runs
			// and reports through the listener below.
			SpreadStructure = SpreadCalculator.IsValidNameStart(chartSettings.SpreadSettings.Formula);
			if (!SpreadStructure)
				return;
            {
				var Spread = new SpreadCalculator(chartSettings.SpreadSettings);
				SpreadValidateSyntaxCompleted = delegate (bool structureIsOk, SpreadCalculator structuresStack)
				{
					Action completeAction = delegate
					{
						ChartWindow window = new ChartWindow(null, structuresStack, chartSettings, false);
						window.Show();
						window.HideMainMenu();
						window.RestoreWindowState();
						ConnectionProfiles.Add(window);
					};
					// One callback is registered for each spread leg still missing history. The
					// calculator reports only once every leg is loaded, so a valid spread then opens
					// its window at once.
					foreach (var ins in structuresStack.GetInstruments())
					{
						if(ins.IsLoaded)
							continue;
						ins.GetDataFinished += () =>
						{
							Dispatcher.GuiAsync(completeAction);
						};
						AppSession.GetSoundPlayer().SubscribeInstrument(ins.InstrumentId);

					}
					if (structureIsOk && structuresStack.GetInstruments().All(ins => ins.IsLoaded))
						Dispatcher.GuiAsync(completeAction);
				};
				Spread.AddResultListener(SpreadValidateSyntaxCompleted);
				Spread.StartCalculation();
			}
		}
		/// <summary>
		/// Looks the instrument up by OriginalName only and opens the window without waiting for
		/// history, unlike OpenChartWindow.
		/// </summary>
		public void OpenTickWindow(TickWindowSetting tickChartSetting)
		{
			Instrument2 instrument;
			TickClusterWindow tickWindow1;
			instrument = AppSession.Instruments.FirstOrDefault(c => c.OriginalName == tickChartSetting.instrument);
			if (instrument == null)
				return;

			tickWindow1 = new TickClusterWindow(instrument, tickChartSetting);
			tickWindow1.Show();
			tickWindow1.InitializeChart();
			tickWindow1.UpdateChart();
			SecurityGroups.Add(tickWindow1);
		}

		/// <summary>
		/// Always requires a match on OriginalName first. When v is true it then searches again by
		/// Name with the same string, so for "X" it returns the instrument whose Name is "X", or
		/// null if none has that Name, even though one had OriginalName "X".
		/// </summary>
		public static Instrument2 FindInstrument(string instrumentName, bool v)
		{
			Instrument2 instrument;
			instrument = AppSession.Instruments.FirstOrDefault(c => c.OriginalName == instrumentName);

			if (instrument == null)
				return null;
			if (v)
				return AppSession.Instruments.FirstOrDefault(x => x.Name == instrumentName);
			return instrument;
		}

		/// <summary>
		/// Applies the saved position, size and topmost flag to the shared alerts window before
		/// showing it.
		/// </summary>
		void RestoreAlertsWindow(AlertWindowSettings alertWindowSetting)
		{
			AppSession.Alerts.Top = alertWindowSetting.Top;
			AppSession.Alerts.Width = alertWindowSetting.Width;
			AppSession.Alerts.Left = alertWindowSetting.Left;
			AppSession.Alerts.Height = alertWindowSetting.Height;
			AppSession.Alerts.Topmost = alertWindowSetting.TopMost;
			AppSession.Alerts.Show();
		}
	}
}
