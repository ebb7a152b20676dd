/*
 * Applies a saved chart template to this window's chart, so the chart takes on the template's
 * trading settings, display parameters, colors, cluster settings and indicator panels.
 * ApplyTemplate copies the scalar settings first and hands the template to DispatchTemplateUpdate
 * for the window's controls. It then flattens the template's many indicator-settings collections
 * into one ordered list and builds a panel for each entry. After that it rebuilds the saved
 * panels, reattaches drawing objects and reloads the chart when the scale settings changed. Any
 * exception is logged and swallowed, so a failure partway leaves the chart partly updated.
 */
namespace ChartWindows
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Markup;
	using SyveFen;
	using SyveFen.DrawingObjects;
	using SyveFen.Indicators.IndicatorsParameters;
	using SyveFen.Indicators.other;
	using OBVENO.Common.Logging;
	using OBVENO.Indicators;
	using OBVENO.Indicators.Technical;
	using OBVENO.View;

	public sealed partial class ChartWindow :
	  StyledWindow,
	  ILayoutItem,
	  ILoggerSource,
	  IInstrumentObserver,
	  IChartWindow,
	  INotifyPropertyChanged,
	  IComponentConnector
	{
		/// <summary>
		/// Copies the template onto Chart.Parameters and Chart.Data, then builds panels in a fixed
		/// order: flattened indicator settings first, then chartTemplates.Panels, then
		/// drawing-object owners and renumbering. Exceptions at any step end the whole method
		/// through the outer catch.
		/// </summary>
		public void ApplyTemplate(ChartTemplate chartTemplates)
		{
			try
			{
				// Setting Trading Manager
				this.Chart.TradingManager.TradingSettings = chartTemplates.TradingSettings;

				// Ratio parameters
				bool flag = this.Chart.Parameters.ScaleByLowerValue != chartTemplates.ScaleByLowerValue || this.Chart.Parameters.ChartScale != chartTemplates.ChartScale;
				// Each template property is copied to the parameter named on the left, and these
				// pairings are what the chart reads. Names on the two sides do not match, so check
				// the pairing here before renaming either side.
				this.Chart.Parameters.maxCandles = chartTemplates.colorsettings.PriceOffset;
				this.Chart.Parameters.ScaleByLowerValue = chartTemplates.ScaleByLowerValue;
				this.Chart.Parameters.ChartScale = chartTemplates.ChartScale;
				this.Chart.Parameters.clusterVisualization = chartTemplates.ClusterVisualizationType;
				this.Chart.Parameters.showLabels = chartTemplates.ChangeHeightmanualy;
				this.Chart.Parameters.clusterType = chartTemplates.typeHistogram;
				this.Chart.Parameters.showBigTrades = chartTemplates.ShowHistogram;
				this.Chart.Parameters.showDelta = chartTemplates.UseOpacility;
				this.Chart.Parameters.showImbalance = chartTemplates.ShowTxtMouse;
				this.Chart.Parameters.paintingMode = chartTemplates.PaintingMode;
				this.Chart.Parameters.barsType = chartTemplates.BarsType;

				// Cluster and Text parameters
				this.Chart.Parameters.candleCount = chartTemplates.ClusterWidth;
				this.Chart.Parameters.ВысотаСтрок = chartTemplates.RowHeight;
				// Called after the row height and cluster width are set and before the panels are
				// rebuilt. This method does not wait on any result from it.
				this.DispatchTemplateUpdate(chartTemplates);

				// Heatmap and Historgram settings
				this.Chart.Data.UpdatePriceInterval(chartTemplates.histogramInterval);
				this.Chart.Parameters.clusterType = chartTemplates.typeHistogram;
				this.Chart.Parameters.showBigTrades = chartTemplates.ShowHistogram;
				this.Chart.Parameters.showVolume = chartTemplates.ShowingDigital;

				this.Chart.Parameters.showCluster = chartTemplates.ShowValueArea;
				this.Chart.Parameters.showGrid = chartTemplates.ShowPoc;
				this.Chart.Parameters.showDelta = chartTemplates.UseOpacility;
				this.Chart.Parameters.showImbalance = chartTemplates.ShowTxtMouse;
				this.Chart.Parameters.autoFit = chartTemplates.VisibleCrossHair;
				// Assigns the template's color settings object itself, so the RedrawInterval
				// adjustment below applies to that object.
				this.Chart.Parameters.Settings = chartTemplates.colorsettings;

				// A stored redraw interval of exactly 60 is replaced with 100, and any other value
				// is kept as is.
				if (this.Chart.Parameters.Settings.RedrawInterval == 60)
					this.Chart.Parameters.Settings.RedrawInterval = 100;

				this.Chart.Parameters.ClusterSettings = chartTemplates.clusterSettings;

				// The order of the AddRange calls below is the order in which panels are added to
				// the chart. A null collection makes AddRange throw, which skips everything after
				// it.
				var baseIndicatorSettings = new List<BaseIndicatorSettings>();

				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.Indicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.MarketDivergences);


				// DOM settings join the list only when ShowDOM is set. Otherwise domSettings is
				// ignored.
				if (chartTemplates.ShowDOM)
					baseIndicatorSettings.Add((BaseIndicatorSettings)chartTemplates.domSettings);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.hLines);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.ExternalCharts);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.MultiMarketPowers);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.PeriodicalHistograms);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.OrderFlowIndicatorSettingses);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.DailyChanges);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.SpreadVolumeIndicatorSettingses);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.MarketSpreaders);

				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.MarketStopSettingses);

				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.volumeIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.BBands);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.ATRs);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.agressiveTrades);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.deltaIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.BidAsks);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.sessiondeltaIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.OpenInterests);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.bigtradesSettings);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.SpeedTapeIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.TickCounterIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.DOMPowerIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.EMAIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.VWAPs);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.HighLow);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.SMAIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.Ranges);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.LinRegIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.RSIIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.RTIndicators);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.ClusterSearches);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.DynamicLevels);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.MarketPowerSettings);
				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.MarketInterests);

				baseIndicatorSettings.AddRange((IEnumerable<BaseIndicatorSettings>)chartTemplates.ClusterStatistics);

				// Shared counter that names the ATR and RSI panels. The first such panel is named
				// "1" and the next "2", whichever of the two types comes first.
				int num = 0;
				foreach (BaseIndicatorSettings baseIndicatorSettings1 in baseIndicatorSettings)
				{
					// Each settings entry gets its own freshly created data provider.
					IndicatorDataProvider dataProvider = this.Chart.Data.CreateDataProvider(null);

					// Exact type comparison, so a subclass of SMASettings does not match here and
					// falls through to the generic branch at the end.
					if (baseIndicatorSettings1.GetType() == typeof(SMASettings))
					{
						SMASettings smaset = (SMASettings)baseIndicatorSettings1;

						// The filter delegate is created on first use and kept in a field, so
						// later SMA entries reuse it.
						if (isOscillatorFilter == null)
							isOscillatorFilter = new Func<IndicatorTypeInfo, bool>(IsSmaIndicator);
						IndicatorTypeInfo itype = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault<IndicatorTypeInfo>(isOscillatorFilter);
						// If the feed client's registry has no matching indicator type, this
						// settings entry is skipped without a panel or a log entry.
						if (itype != null)
						{
							IndicatorPanel panel = new IndicatorPanel(ResourceStrings.LookupString(-1879445608));
							panel.Height = smaset.Height;
							SMA indicator = (SMA)itype.CreateIndicator();
							indicator.Period = smaset.Period;
							// The first data series is cast to ValueDataSeries, and any other
							// series type throws and aborts the whole template.
							ValueDataSeries dataSeries2 = (ValueDataSeries)indicator.DataSeries[0];
							dataSeries2.Color = smaset.lineColor;
							dataSeries2.Width = smaset.Width;
							dataSeries2.LineDashStyle = smaset.Style.To();
							indicator.DataProvider = dataProvider;
							panel.AddIndicator(indicator);
							this.Chart.Data.AddPanel(panel);
						}

					}
					else if (baseIndicatorSettings1.GetType() == typeof(EMASettings))
					{
						EMASettings emaset = (EMASettings)baseIndicatorSettings1;

						// Same lazy caching of the filter delegate as for SMA, here for EMA.
						if (emaTypeFilter == null)
							emaTypeFilter = new Func<IndicatorTypeInfo, bool>(IsEmaIndicator);
						IndicatorTypeInfo itype = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault<IndicatorTypeInfo>(emaTypeFilter);
						if (itype != null)
						{
							IndicatorPanel panel = new IndicatorPanel(ResourceStrings.LookupString(-1879445608))
							{
								Height = (emaset.Height)
							};

							EMA indicator = (EMA)itype.CreateIndicator();
							indicator.Period = emaset.Period;
							ValueDataSeries dataSeries2 = (ValueDataSeries)indicator.DataSeries[0];
							dataSeries2.Color = emaset.lineColor;
							dataSeries2.Width = emaset.Width;
							dataSeries2.LineDashStyle = emaset.Style.To();
							indicator.DataProvider = dataProvider;
							panel.AddIndicator(indicator);
							this.Chart.Data.AddPanel(panel);
						}
					}
					else if (baseIndicatorSettings1.GetType() == typeof(LinRegSettings))
					{
						LinRegSettings lrset = (LinRegSettings)baseIndicatorSettings1;
						// No cached delegate here. The lambda matches the registry entry whose
						// Type is exactly LinearReg.
						IndicatorTypeInfo itype = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault<IndicatorTypeInfo>((Func<IndicatorTypeInfo, bool>)(ind => ind.Type == typeof(LinearReg)));
						if (itype != null)
						{
							IndicatorPanel panel = new IndicatorPanel(ResourceStrings.LookupString(-1879445608))
							{
								Height = (lrset.Height)
							};

							LinearReg indicator = (LinearReg)itype.CreateIndicator();
							indicator.Period = lrset.Period;
							ValueDataSeries dataSeries2 = (ValueDataSeries)indicator.DataSeries[0];
							dataSeries2.Color = lrset.lineColor;
							dataSeries2.Width = lrset.Width;
							dataSeries2.LineDashStyle = lrset.Style.To();
							indicator.DataProvider = dataProvider;
							panel.AddIndicator(indicator);
							this.Chart.Data.AddPanel(panel);
						}
					}

					else if (baseIndicatorSettings1.GetType() == typeof(BBandsSetting))
					{
						BBandsSetting bbset = (BBandsSetting)baseIndicatorSettings1;
						IndicatorTypeInfo itype = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault<IndicatorTypeInfo>((Func<IndicatorTypeInfo, bool>)(ind => ind.Type == typeof(BollingerBands)));
						if (itype != null)
						{
							IndicatorPanel panel = new IndicatorPanel(ResourceStrings.LookupString(-1879445608))
							{
								Height = (bbset.Height)
							};

							BollingerBands indicator = (BollingerBands)itype.CreateIndicator();
							indicator.Period = bbset.Period;
							// StDev is converted to decimal through double before it becomes the
							// band width.
							indicator.Width = (Decimal)(double)bbset.StDev;

							ValueDataSeries seriesMain = (ValueDataSeries)indicator.DataSeries[0];
							seriesMain.Color = bbset.lineColor;
							seriesMain.Width = bbset.width;
							seriesMain.LineDashStyle = bbset.Style.To();

							// The upper and lower bands both take devColor, while the main line
							// takes lineColor. All three share bbset.width and the dash style.
							ValueDataSeries seriesUpper = (ValueDataSeries)indicator.DataSeries[1];
							seriesUpper.Color = bbset.devColor;
							seriesUpper.Width = bbset.width;
							seriesUpper.LineDashStyle = bbset.Style.To();

							ValueDataSeries seriesLower = (ValueDataSeries)indicator.DataSeries[2];
							seriesLower.Color = bbset.devColor;
							seriesLower.Width = bbset.width;
							seriesLower.LineDashStyle = bbset.Style.To();

							// The fourth series is hidden regardless of the template.
							RangeDataSeries rds = (RangeDataSeries)indicator.DataSeries[3];
							rds.Visible = false;

							indicator.DataProvider = dataProvider;
							panel.AddIndicator(indicator);
							this.Chart.Data.AddPanel(panel);
						}
					}
					else if (baseIndicatorSettings1.GetType() == typeof(ATRSettings))
					{
						ATRSettings atrSettings = (ATRSettings)baseIndicatorSettings1;
						// Same lazy caching of the filter delegate as for SMA, here for ATR.
						if (atrTypeFilter == null)
							atrTypeFilter = new Func<IndicatorTypeInfo, bool>(IsAtrIndicator);
						IndicatorTypeInfo itype = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault<IndicatorTypeInfo>(atrTypeFilter);
						if (itype != null)
						{
							++num;
							// The counter value is registered in the provider's panel list and
							// also used as the IndicatorPanel name, so both carry the same name.
							dataProvider.Panels.Add(num.ToString());
							IndicatorPanel panel = new IndicatorPanel(num.ToString())
							{
								Height = (atrSettings.Height)
							};
							
							ATR indicator = (ATR)itype.CreateIndicator();
							indicator.Period = atrSettings.Period;
							ValueDataSeries dataSeries2 = (ValueDataSeries)indicator.DataSeries[0];
							dataSeries2.Color = atrSettings.lineColor;
							dataSeries2.Width = atrSettings.Width;
							indicator.DataProvider = dataProvider;
							panel.AddIndicator(indicator);
							this.Chart.Data.AddPanel(panel);
						}
					}
					else if (baseIndicatorSettings1.GetType() == typeof(RSISettings))
					{
						RSISettings rsiSettings = (RSISettings)baseIndicatorSettings1;
						IndicatorTypeInfo itype = AppSession.GetFeedClient().Indicators.Types.FirstOrDefault<IndicatorTypeInfo>((Func<IndicatorTypeInfo, bool>)(ind => ind.Type == typeof(RSI)));
						if (itype != null)
						{
							// RSI shares the counter with ATR, so an ATR followed by an RSI gives
							// panels "1" and "2".
							++num;
							dataProvider.Panels.Add(num.ToString());
							IndicatorPanel panel = new IndicatorPanel(num.ToString())
							{
								Height = (rsiSettings.Height)
							};
							RSI indicator = (RSI)itype.CreateIndicator();
							indicator.Period = rsiSettings.Period;
							ValueDataSeries dataSeries2 = (ValueDataSeries)indicator.DataSeries[0];
							dataSeries2.Color = rsiSettings.lineColor;
							dataSeries2.Width = rsiSettings.Width;
							indicator.DataProvider = dataProvider;
							panel.AddIndicator(indicator);
							this.Chart.Data.AddPanel(panel);
						}
					}
					else if (baseIndicatorSettings1.IsAvailableForChartBox(this.Chart))
					{
						Panel panel = baseIndicatorSettings1.GetPanel(this.Chart);
						panel.Indicator.Init();
						this.Chart.Data.AddPanel(panel);
					}
				}

				// Tracks the largest panel name among new-style panels that parses as an integer.
				int maxOfControls = 0;
				// other Panels
				{
					foreach (PanelSettings panelSetting in chartTemplates.Panels)
					{
						// Panels not marked new are rebuilt from their stored OldSettings through
						// the same availability check as the generic branch above.
						if (!panelSetting.IsNew)
						{
							
							BaseIndicatorSettings oldSettings = panelSetting.OldSettings;
							if (oldSettings != null && oldSettings.IsAvailableForChartBox(this.Chart))
							{
								Panel panel1 = oldSettings.GetPanel(this.Chart);
								panel1.Indicator.Init();
								this.Chart.Data.AddPanel(panel1);
							}
						}
						else
						{
							List<Indicator> indicatorList = new List<Indicator>();
							string empty = string.Empty;
							bool flagloader = false;
							// Each serialized indicator is loaded with its own data provider.
							foreach (string serializedIndicator in panelSetting.SerializedIndicators)
							{
								IndicatorDataProvider dataProvider = this.Chart.Data.CreateDataProvider(null);
								Indicator indicator = AppSession.GetFeedClient().Indicators.Load(serializedIndicator, (IDataProvider)dataProvider);
								// When online and a loaded indicator's name equals the looked-up
								// resource string, loading stops and the whole panel is skipped.
								// Indicators already loaded for that panel are dropped.
								if (!AppSession.IsOffline() && indicator.Name == ResourceStrings.LookupString(-1879457378))
								{
									flagloader = true;
									break;
								}
								// A panel name is added to the provider only if it is not already
								// there.
								lock (dataProvider.Panels)
								{
									if (!dataProvider.Panels.Contains(indicator.Panel))
										dataProvider.Panels.Add(indicator.Panel);
								}
								// The panel ends up named after the last loaded indicator's Panel
								// value. With no serialized indicators the name stays as
								// initialized above.
								empty = indicator.Panel;
								indicatorList.Add(indicator);
							}
							if (!flagloader)
							{
								try
								{
									// A name such as "3" raises maxOfControls to 3 if it is
									// larger. A non-numeric name makes the conversion throw, the
									// exception is ignored here, and the panel is still created.
									int num1 = Convert.ToInt32(empty);
									if (num1 > maxOfControls)
										maxOfControls = num1;
								}
								catch (Exception)
								{
								}

								IndicatorPanel panel = new IndicatorPanel(empty)
								{
									Height = (panelSetting.Height)
								};

								foreach (Indicator indicator in indicatorList)
									panel.AddIndicator(indicator);
								this.Chart.Data.AddPanel(panel);
							}
						}
					}

				
					// Each drawing object placed in a panel is reattached by using PanelID as an
					// index into the panels as just built. Objects whose ID falls outside 0 to
					// Count-1 keep their current owner. This runs before RenumberPanels.
					foreach (DrawingObject drawingObject in this.Chart.Data.DrawingObjects)
					{
						if (drawingObject.IsObjectInPanel && drawingObject.PanelID < this.Chart.Data.Panels.Count && drawingObject.PanelID >= 0)
							drawingObject.Owner = this.Chart.Data.Panels[drawingObject.PanelID];
					}
					
					this.Chart.Data.RenumberPanels();
					
					// Clusters are recalculated only when the histogram is both proportional and
					// proportioned by all bars.
					if (this.Chart.Parameters.ClusterSettings.ProportionalHistogram && this.Chart.Parameters.ClusterSettings.ProportionByAllBars)
						this.Chart.Data.RecalculateAllClusters();

					// The reload happens only when ScaleByLowerValue or ChartScale changed, as
					// captured at the start.
					if (flag)
						this.LoadChart(true, null);

					// Read after any reload, so the label step is set to the visible row count at
					// that point.
					this.Chart.Parameters.labelStep = this.Chart.Coordinates.GetVisibleRowCount();

					// KeysWorker can be null, in which case no scrolling happens.
					if (this.Chart.KeysWorker != null)
						this.Chart.KeysWorker.ScrollTobeginingOfChart(true);
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is logged, at debug level. The exception does not
				// propagate, so callers cannot tell that the template was only partly applied.
				LoggerHelper.LogDebug((ILoggerSource)this, ex.Message);
			}
		}

	
		/// <summary>
		/// Builds a TemplateApplier that holds the template and this window, then hands its
		/// ApplyTemplateToControls method to GuiAsync together with the window's Dispatcher. The
		/// applier is created anew on each call.
		/// </summary>
		private void DispatchTemplateUpdate(ChartTemplate chartState)
		{
			TemplateApplier applier = new TemplateApplier();
			applier.Template = chartState;
			applier.Owner = this;
			OBVENO.Common.Extensions.GuiAsync(base.Dispatcher, new Action(applier.ApplyTemplateToControls));
		}
	}
}
