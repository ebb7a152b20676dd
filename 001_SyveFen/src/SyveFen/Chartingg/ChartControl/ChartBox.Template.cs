/*
 * Saves and restores a chart's visual state through ChartTemplate objects. GetTemplate copies
 * display properties and each panel's settings into a new template, unless a cached one is flagged
 * as usable. ApplyTemplate works the other way: it copies the properties back, rebuilds indicator
 * panels from the template's typed settings lists and its stored panels, and re-attaches drawing
 * objects to panels by index. It reloads the chart only when the scale settings changed.
 * LoadTemplate waits for the window handle, applies the stored chartTemplate and clears
 * isTemplateCached, so later GetTemplate calls rebuild from live state.
 */
using System;
using AllPriceInterval = OBVENO.Types.AllPriceInterval;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SyveFen.Indicators.IndicatorsParameters;
using SyveFen.Indicators.other;
using OBVENO.Indicators;
using OBVENO.Common.Logging;
using OBVENO.Indicators.Technical;

namespace SyveFen.Chartingg.ChartControl
{
	public partial class ChartBox : PictureBox, INotifyPropertyChanged
	{
		public ChartTemplate GetTemplate()
		{
			// The cached instance is returned only when the flag is set and the field is non-null;
			// otherwise a fresh template is built from current properties.
			if (isTemplateCached && chartTemplate != null)
			{
				return chartTemplate;
			}
			// Runs before any property or panel is read, so the snapshot is taken after
			// synchronisation.
			SynchronizePanelsAndObjects();
			try
			{
				var s = new ChartTemplate
					        {
						        histogramInterval = this.HistogramInterval,
						        typeHistogram = this.TypeHistogram,
						        ShowHistogram = this.ShowHistogram,
						        ShowingDigital = this.ShowingDigital,
						        ShowValueArea = this.ShowValueArea,
						        UseOpacility = this.UseOpacility,
						        AlwaysOnTop = _chartForm.OnTop,
						        ScaleByLowerValue = this.ScaleByLowerValue,
						        PaintingMode = this.PaintingMode,
						        ChartScale = this.ChartScale,
						        ShowTxtMouse = ShowTxtMouse,
						        ClusterVisualizationType = this.ClusterVisualizationType,
						        colorsettings = this.Settings,
						        clusterSettings = this.ClusterSettings,
						        ClusterWidth = this.ШиринаБаров,
						        BarsType = this.BarsType,
						        RowHeight = this.ВысотаСтрок,
						        VisibleCrossHair = this.hoverChanged,
						        ChangeHeightmanualy = this.ИзменилиШиринуВРучную,
						        TradingSettings = this.TradingSettings
					        };

				// A Custom histogram interval is never saved as such; it is stored as CurrentDay,
				// so applying the template later shows the current day.
				if (s.histogramInterval == AllPriceInterval.Custom)
				{
					s.histogramInterval = AllPriceInterval.CurrentDay;
				}


				// Panels is read under a lock on the list object itself, so only code taking the
				// same lock is kept out while settings are copied.
				lock (Panels)
				{
					foreach (var item in Panels)
						s.Panels.Add(item.GetSettings());
				}
				return s;
			}
			catch (Exception e)
			{
				// On failure the message is logged at debug level and an empty ChartTemplate is
				// returned rather than null.
				LoggerHelper.LogDebug(this, e.Message);
			}
			return new ChartTemplate();
		}

		public void ApplyTemplate(ChartTemplate template)
		{
			try
			{
				this.TradingSettings = template.TradingSettings;
				// Must be computed before the assignments below, after which both values always
				// match the template. For example, a current ChartScale differing from the
				// template's makes this true and triggers Reload(true, null) at the end.
				var refreshHealth = !(this.ChartScale == template.ChartScale && this.ScaleByLowerValue == template.ScaleByLowerValue);
				this.ScaleByLowerValue = template.ScaleByLowerValue;
				this.ChartScale = template.ChartScale;
				this.ClusterVisualizationType = template.ClusterVisualizationType;
				this.ИзменилиШиринуВРучную = template.ChangeHeightmanualy;
				this.TypeHistogram = template.typeHistogram;
				// The horizontal offset comes from the colour settings' PriceOffset, not from a
				// separate template field.
				this.OffsetX = template.colorsettings.PriceOffset;
				this.ShowHistogram = template.ShowHistogram;
				this.UseOpacility = template.UseOpacility;
				this.ShowTxtMouse = template.ShowTxtMouse;
				this.PaintingMode = template.PaintingMode;
				BarsType = template.BarsType;
				ШиринаБаров = template.ClusterWidth;
				ВысотаСтрок = template.RowHeight;
				// Scale, cursor and ScaleByLowerValue are set again through BeginInvoke, which
				// queues the delegate on the control's UI thread and needs a created handle;
				// LoadTemplate waits for that handle.
				Action s = delegate()
					{
						this.ChartScale = template.ChartScale;
						this.Cursor = Cursors.Arrow;
						this.ScaleByLowerValue = template.ScaleByLowerValue;
					};
				BeginInvoke(s);
				this.HistogramInterval = template.histogramInterval;
				this.TypeHistogram = template.typeHistogram;
				this.ShowHistogram = template.ShowHistogram;
				this.ShowingDigital = template.ShowingDigital;
				this.ShowValueArea = template.ShowValueArea;
				this.UseOpacility = template.UseOpacility;
				this.ShowTxtMouse = template.ShowTxtMouse;
				this.hoverChanged = template.VisibleCrossHair;
				Settings = template.colorsettings;
				// Only a RedrawInterval of exactly 60 is raised to 100; every other value is kept.
				if (Settings.RedrawInterval == 60)
				{
					Settings.RedrawInterval = 100;
				}
				ClusterSettings = template.clusterSettings;
				// After this, property changes on either settings object call
				// ApplyClusterSettings, so later edits reapply cluster settings.
				Settings.OnPropertyChanging += ApplyClusterSettings;
				ClusterSettings.OnPropertyChanging += ApplyClusterSettings;

				// Every typed settings collection is merged into one list in this fixed order.
				// Panels are added in this order, which decides their indices and therefore which
				// panel each drawing object's PanelID points to. DOM settings join only when
				// ShowDOM is set.
				var i = new List<BaseIndicatorSettings>();
				i.AddRange(template.Indicators);
				i.AddRange(template.MarketDivergences);
				if (template.ShowDOM)
					i.Add(template.domSettings);
				i.AddRange(template.hLines);
				i.AddRange(template.RetailsOI);
				i.AddRange(template.ExternalCharts);
				i.AddRange(template.MultiMarketPowers);
				i.AddRange(template.PeriodicalHistograms);
				i.AddRange(template.OrderFlowIndicatorSettingses);
				i.AddRange(template.DailyChanges);
				i.AddRange(template.SpreadVolumeIndicatorSettingses);
				i.AddRange(template.MarketSpreaders);
				i.AddRange(template.MarketStopSettingses);
				i.AddRange(template.volumeIndicators);
				i.AddRange(template.BBands);
				i.AddRange(template.ATRs);
				i.AddRange(template.deltaIndicators);
				i.AddRange(template.BidAsks);
				i.AddRange(template.sessiondeltaIndicators);
				i.AddRange(template.OpenInterests);
				i.AddRange(template.IcebergIndicators);
				i.AddRange(template.bigtradesSettings);
				i.AddRange(template.SpeedTapeIndicators);
				i.AddRange(template.TickCounterIndicators);
				i.AddRange(template.DOMPowerIndicators);
				i.AddRange(template.EMAIndicators);
				i.AddRange(template.VWAPs);
				i.AddRange(template.HighLow);
				i.AddRange(template.SMAIndicators);
				i.AddRange(template.Ranges);
				i.AddRange(template.LinRegIndicators);
				i.AddRange(template.RSIIndicators);
				i.AddRange(template.RTIndicators);
				i.AddRange(template.ClusterSearches);
				i.AddRange(template.DynamicLevels);
				i.AddRange(template.MarketPowerSettings);
				i.AddRange(template.MarketInterests);
				i.AddRange(template.ClusterStatistics);
				// Counts ATR and RSI panels created so far and names each one "1", "2" and so on.
				// SMA, EMA, LinReg and Bollinger panels all use the name "CustomPanel".
				int atrperiod = 0;
				foreach (var o in i)
				{
					// A new provider is built for each settings entry, so its Panels list holds at
					// most the one panel name added below.
					var dataProvider = new IndicatorDataProvider(CandleCreator, AppSession.GetFeedClient().Indicators, (decimal)Step, new MarketDataProvider(Instrument.Live), GetChartPeriod().ToString(), Instrument.Name, null, null);
					if (o.GetType() == typeof(SMASettings))
					{
						var a = (SMASettings)o;

						// If the feed client's indicator registry has no SMA type, the entry is
						// skipped without a panel.
						var type = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault(e => e.Type == typeof(SMA));
						if (type != null)
						{
							var p = new IndicatorPanel("CustomPanel") { Height = a.Height };
							var sma = (SMA)type.CreateIndicator();
							sma.Period = a.Period;

							var ds = (ValueDataSeries)sma.DataSeries[0];
							ds.Color = a.lineColor;
							ds.Width = a.Width;
							ds.LineDashStyle = a.Style.To();
							sma.DataProvider = dataProvider;
							p.AddIndicator(sma);
							AddPanel(p);
						}
					}
					else if (o.GetType() == typeof(EMASettings))
					{
						var a = (EMASettings)o;

						var type = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault(e => e.Type == typeof(EMA));
						if (type != null)
						{
							var p = new IndicatorPanel("CustomPanel") { Height = a.Height };
							var ema = (EMA)type.CreateIndicator();
							ema.Period = a.Period;

							var ds = (ValueDataSeries)ema.DataSeries[0];
							ds.Color = a.lineColor;
							ds.Width = a.Width;
							ds.LineDashStyle = a.Style.To();
							ema.DataProvider = dataProvider;
							p.AddIndicator(ema);
							AddPanel(p);
						}
					}
					else if (o.GetType() == typeof(LinRegSettings))
					{
						var a = (LinRegSettings)o;

						var type = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault(e => e.Type == typeof(LinearReg));
						if (type != null)
						{
							var p = new IndicatorPanel("CustomPanel") { Height = a.Height };
							var lr = (LinearReg)type.CreateIndicator();
							lr.Period = a.Period;

							var ds = (ValueDataSeries)lr.DataSeries[0];
							ds.Color = a.lineColor;
							ds.Width = a.Width;
							ds.LineDashStyle = a.Style.To();
							lr.DataProvider = dataProvider;
							p.AddIndicator(lr);
							AddPanel(p);
						}
					}
					else if (o.GetType() == typeof(BBandsSetting))
					{
						var a = (BBandsSetting)o;

						var type = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault(e => e.Type == typeof(BollingerBands));
						if (type != null)
						{
							var p = new IndicatorPanel("CustomPanel") { Height = a.Height };
							var bb = (BollingerBands)type.CreateIndicator();
							bb.Period = a.Period;
							// The settings' StDev is converted to decimal and used as the band
							// width.
							bb.Width = (decimal)a.StDev;

							// Series 0 takes lineColor, series 1 and 2 take devColor, and the
							// range series at index 3 is hidden.
							var ds = (ValueDataSeries)bb.DataSeries[0];
							ds.Color = a.lineColor;
							ds.Width = a.width;
							ds.LineDashStyle = a.Style.To();

							ds = (ValueDataSeries)bb.DataSeries[1];
							ds.Color = a.devColor;
							ds.Width = a.width;
							ds.LineDashStyle = a.Style.To();

							ds = (ValueDataSeries)bb.DataSeries[2];
							ds.Color = a.devColor;
							ds.Width = a.width;
							ds.LineDashStyle = a.Style.To();

							var r = (RangeDataSeries)bb.DataSeries[3];
							r.Visible = false;
							bb.DataProvider = dataProvider;
							p.AddIndicator(bb);
							AddPanel(p);
						}
					}
					else if (o.GetType() == typeof(ATRSettings))
					{
						var a = (ATRSettings)o;

						var type = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault(e => e.Type == typeof(ATR));
						if (type != null)
						{
							atrperiod++;
							// The panel name is registered with the provider before the panel with
							// the same name is created.
							dataProvider.Panels.Add(atrperiod.ToString());
							var p = new IndicatorPanel(atrperiod.ToString()) { Height = a.Height };
							var atr = (ATR)type.CreateIndicator();
							atr.Period = a.Period;

							var ds = (ValueDataSeries)atr.DataSeries[0];
							ds.Color = a.lineColor;
							ds.Width = a.Width;
							atr.DataProvider = dataProvider;
							p.AddIndicator(atr);
							AddPanel(p);
						}
					}
					else if (o.GetType() == typeof(RSISettings))
					{
						var a = (RSISettings)o;

						var type = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault(e => e.Type == typeof(RSI));
						if (type != null)
						{
							atrperiod++;
							dataProvider.Panels.Add(atrperiod.ToString());
							var p = new IndicatorPanel(atrperiod.ToString()) { Height = a.Height };
							var atr = (RSI)type.CreateIndicator();
							atr.Period = a.Period;

							var ds = (ValueDataSeries)atr.DataSeries[0];
							ds.Color = a.lineColor;
							ds.Width = a.Width;
							atr.DataProvider = dataProvider;
							p.AddIndicator(atr);
							AddPanel(p);
						}
					}
					else if (o.IsAvailableForChartBox(this))
					{
						var p = o.GetPanel(this);
						p.Indicator.Init();
						AddPanel(p);
					}
				}
				// New-style panels hold serialized indicators, each loaded through the registry
				// with its own provider. The panel is named after the last indicator's Panel:
				// indicators on "A" then "B" give a panel named "B", and an empty list gives
				// string.Empty.
				foreach (var item in template.Panels)
				{
					if (item.IsNew)
					{
						var indicators = new List<Indicator>();
						var maxpanel = string.Empty;
						foreach (var i1 in item.SerializedIndicators)
						{
							var dataProvider = new IndicatorDataProvider(CandleCreator, AppSession.GetFeedClient().Indicators, (decimal)Step, new MarketDataProvider(Instrument.Live), GetChartPeriod().ToString(), Instrument.Name, null, null);
							var ind = AppSession.GetFeedClient().Indicators.Load(i1, dataProvider);

							lock (dataProvider.Panels)
							{
								if (!dataProvider.Panels.Contains(ind.Panel))
								{
									dataProvider.Panels.Add(ind.Panel);
								}
							}
							maxpanel = ind.Panel;
							indicators.Add(ind);
						}
						var p = new IndicatorPanel(maxpanel) { Height = item.Height };
						foreach (var ind in indicators)
						{
							p.AddIndicator(ind);
						}
						AddPanel(p);
					}
					else
					{
						// Older-style panels are rebuilt from OldSettings the same way as typed
						// entries and are skipped when null or unavailable.
						var p = item.OldSettings;
						if (p != null && p.IsAvailableForChartBox(this))
						{
							var panel = p.GetPanel(this);
							panel.Indicator.Init();
							AddPanel(panel);
						}
					}
				}
				// Drawing objects are bound to panels by position. A PanelID outside 0..Count-1
				// leaves Owner unchanged, and IDs match the intended panel only if panels were
				// added in the same order as when saved.
				foreach (var v in DrawingObjects)
				{
					if (v.IsObjectInPanel && v.PanelID < Panels.Count && v.PanelID >= 0)
						v.Owner = Panels[v.PanelID];
				}
				// Runs after owners are reassigned, so the binding above uses the indices as they
				// were before renumbering.
				UpdatePanelsId();
				ApplyClusterSettings();
				if (refreshHealth == true)
					Reload(true, null);
				// The number of price rows is the drawing area height divided by row height; for
				// example, 600 and 15 give 40.
				_количествоЦен = Convert.ToInt32(ОбластьОтрисовкиКластеров.Height / ВысотаСтрок);
				// Scrolling back to the start happens only when a keys worker exists.
				if (_keysWorker != null)
				{
					_keysWorker.ScrollTobeginingOfChart(true);
				}

			}
			catch (Exception e)
			{
				LoggerHelper.LogDebug(this, e.Message);
			}
		}

		/// <summary>
		/// Passes the file name with a template-specific key to SettingsStorage.Delete; exceptions
		/// from the storage call do not reach the caller.
		/// </summary>
		public void DeleteTemplate(string filename)
		{
			try
			{
				var path = filename;
				var delt = "-=@!_Super_OBVENO_Templae_!@=-";
				SettingsStorage.Delete(path, delt);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same as DeleteTemplate but with a different key, which is the only thing that separates
		/// snapshot files from template files here.
		/// </summary>
		public void DeleteSnapshot(string filename)
		{
			try
			{
				var path = filename;
				var delt = "did_you_next_for_this_file";
				SettingsStorage.Delete(path, delt);
			}
			catch
			{
			}
		}


		public void LoadTemplate()
		{
			// Polls every 500 ms on the calling thread until the handle exists, because
			// ApplyTemplate's BeginInvoke needs it; the call blocks until then.
			while (!IsHandleCreated)
			{
				Thread.Sleep(500);
			}
			// When no template is stored, nothing is applied, but the cache flag is still cleared.
			if (chartTemplate != null)
				ApplyTemplate(chartTemplate);
			isTemplateCached = false;
		}
	}
}
