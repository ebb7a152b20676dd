/*
 * Loads a chart's candle history, picks the candle builder for the chart type, feeds it live ticks
 * and big trades, and tears those subscriptions down again. LoadCandles trims and optionally
 * regroups the history, calls CreateCandleCreator, and copies the contract, month, week and day
 * candles from the instrument. It then replays ticks newer than the last loaded candle, subscribes
 * to the live events and works out the lowest visible price. OnNewTicks and OnSpreadTicks push
 * each tick into CandleCreator and keep the view following the last price.
 * HideHistoricalLinesAndReset and ShutdownChart detach those handlers, and each method catches its
 * own exceptions, so a failure partway leaves state partly updated.
 */
#region Using declarations

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using Size = System.Drawing.Size;

#endregion

namespace SyveFen.Chartingg.ChartControl
{
	/// <summary>
	///   Диаграмма
	/// </summary>
	public partial class ChartBox : PictureBox, INotifyPropertyChanged
	{
		/// <summary>
		/// Deletes each panel and the drawing objects it owns under the Panels lock, then empties
		/// the list; an exception inside the loop skips Clear and is swallowed, so some panels may
		/// stay listed.
		/// </summary>
		private void DeletePanels()
		{
			try
			{
				lock (Panels)
				{
					foreach (IPanel panel in Panels)
					{
						panel.Delete();
						// Objects are matched to the panel by reference, so objects without an
						// owner or owned by other panels stay.
						DrawingObjects.RemoveAll(obj => obj.Owner == panel);
					}
					Panels.Clear();
				}
			}
			catch { }
		}

		/// <summary>
		/// Unsubscribes from instrument, crosshair, mouse wheel and feed events, then stops the
		/// worker thread and deinitialises the spread; each stage has its own try, so a failure in
		/// one does not skip the later ones.
		/// </summary>
		private void ShutdownChart()
		{
			try
			{
				if (Instrument != null)
				{
					Instrument.OnNewTick -= OnNewTicks;
					Instrument.OnNewBigTrades -= OnNewBigTrades;
					Instrument.OnUpdateBigTrade -= OnBigTradeUpdated;
				}
				SyveFen.ChartBoxKeysAndMouseWorker.OnGlobalCrosshairMove -= UpdateHoverState;
				MouseWheel -= OnMouseWheel;
				if (instrumentFeed != null)
				{
					instrumentFeed.RemoveCandlesHandler(LoadCandles);
					instrumentFeed.RemoveIntermediateHandler(UpdateStateFromDate);
				}
			}
			catch (Exception e)
			{
				this.LogDebug(e.Message);
			}
			try
			{
				workerThread.Abort();
			}
			catch { }
			try
			{
				if (_spread != null)
				{
					_spread.Deinit();
					_spread.OnSpreadTicks -= OnSpreadTicks;
				}
			}
			catch (Exception) { }
		}

		#region Synchronize panels and objects

		/// <summary>
		/// Метод для синхронизация индикатор панели и привязанные к ним объекты. Используется при медлениых действий (изменение профиля к примеру.)
		/// </summary>
		public void SynchronizePanelsAndObjects()
		{
			// For every drawing object whose owner is still in Panels, marks it as in a panel and
			// stores the owner's index; objects whose owner is gone keep their previous PanelID.
			try
			{
				foreach (DrawingObject obj in DrawingObjects)
				{
					if (obj.Owner != null)
					{
						var panel = Panels.FirstOrDefault(p => p == obj.Owner);

						if (panel != null)
						{
							int panelId = Panels.IndexOf(panel);

							obj.IsObjectInPanel = true;
							obj.PanelID = panelId;
						}
					}
				}
			}
			catch { }
		}
		#endregion

		/// <summary>
		/// Hides both historical lines, deletes panels, detaches the candle and instrument
		/// handlers, and zeroes the seven cluster maxima so UpdateMaxLevels starts again from the
		/// next data.
		/// </summary>
		private void HideHistoricalLinesAndReset()
		{
			const bool b = false;
			try
			{
				FirstHistoricalLine.Visible = b;
				SecondHistoricalLine.Visible = b;
				DeletePanels();
				try
				{
					if (CandleCreator != null)
					{
						CandleCreator.RemoveCandleUpdatingHandler(OnNewCandle);
					}
					if (Instrument != null)
					{
						Instrument.OnNewTick -= OnNewTicks;
						Instrument.OnNewBigTrades -= OnNewBigTrades;
						Instrument.OnUpdateBigTrade -= OnBigTradeUpdated;
					}
				}
				catch (Exception e)
				{
					this.LogDebug(e.Message);
				}
				clusterMinA = clusterMinB = clusterMinC = clusterMinD = clusterMinE = clusterMinF = clusterMinG = 0;
			}
			catch { }
		}

		// метод инициализирует график
		private void LoadCandles(List<Candle> candles, int uTimeZone)
		{
			try
			{
				// Example: limit 1000, 1200 candles and _candlesRemoveOffset 50 give rem = 250, so
				// the 250 oldest are dropped and 950 remain; a limit of 0 turns trimming off.
				if (candles.Count > Settings.MaxCandlesCount && Settings.MaxCandlesCount != 0) // ограничим количество свечек, если достигнут лимит
				{
					int rem = candles.Count - Settings.MaxCandlesCount + _candlesRemoveOffset;
					candles.RemoveRange(0, rem);
				}

				// Daily candles are regrouped by the date of BeginTime shifted by TimeZone hours.
				// A candle whose shifted date matches the last kept candle's is merged into it and
				// sets its Close. Example: with TimeZone 3, a kept candle at 22:00 shifts to 01:00
				// next day; one at 23:00 shifts to 02:00, the same date, so it is merged.
				if (ChartType == ChartPeriod.TimeFrame && MinuteInterval == TF.Day && TimeZone != 0) // перестроим дневные свечки в соответствии с часовым поясом
				{
					var res = new List<Candle>();

					foreach (Candle candle in candles)
					{
						if (res.Count == 0)
						{
							res.Add(candle);
							continue;
						}

						DateTime now = res[res.Count - 1].BeginTime;

						DateTime tt2H = now.AddHours(TimeZone);
						DateTime d2H = tt2H.Date;

						DateTime t = candle.BeginTime;

						var tisek = t.AddHours(TimeZone);
						var dd2h = tisek.Date;

						if (d2H != dd2h)
						{
							res.Add(candle);
						}
						else
						{
							res[res.Count - 1].AddCandle(candle);
							res[res.Count - 1].Close = candle.Close;
						}
					}

					candles = res.GetRange(0, res.Count);
				}

				_chartForm.EnableMenus();

				// Maxima are taken before the Historical filter below, so candles later dropped
				// for having zero ticks still count toward them.
				foreach (Candle candle in candles) UpdateMaxLevels(candle);

				Candles.Clear();
				if (Historical) candles.RemoveAll(c => c.Ticks == 0);  // если исторические данные то уберём старые данные из свечек
				CreateCandleCreator();

				if (chartTemplate != null)
				{
					ScaleByLowerValue = chartTemplate.ScaleByLowerValue;
					ChartScale = chartTemplate.ChartScale;
				}
				// For a single instrument the period candles are copies of the instrument's
				// aggregates; current and last day are read together under
				// Instrument.currdaylocker.
				if (!IsSpread)
				{
					contractCandle = new Candle();
					contractCandle.InsertCandle(Instrument.Contract);
					currentMonthCandle = new Candle();
					currentMonthCandle.InsertCandle(Instrument.CurrMonth);
					currentWeekCandle = new Candle();
					currentWeekCandle.InsertCandle(Instrument.CurrWeek);
					lock (Instrument.currdaylocker)
					{
						currentDayCandle = new Candle();
						currentDayCandle.InsertCandle(Instrument.CurrDay);
						lastDayCandle = new Candle();
						lastDayCandle.InsertCandle(Instrument.LastDay);
					}
					lastWeekCandle = new Candle();
					lastWeekCandle.InsertCandle(Instrument.LastWeek);
					lastMonthCandle = new Candle();
					lastMonthCandle.InsertCandle(Instrument.LastMonth);

					// Scaling the period candles keeps their prices in the same units as the
					// scaled ticks that OnNewTicks adds to them.
					if (ChartScale != 1)
					{
						contractCandle = contractCandle.ScaleIt(ChartScale, ScaleByLowerValue);
						currentMonthCandle = currentMonthCandle.ScaleIt(ChartScale, ScaleByLowerValue);
						currentWeekCandle = currentWeekCandle.ScaleIt(ChartScale, ScaleByLowerValue);
						currentDayCandle = currentDayCandle.ScaleIt(ChartScale, ScaleByLowerValue);
						lastDayCandle = lastDayCandle.ScaleIt(ChartScale, ScaleByLowerValue);
						lastWeekCandle = lastWeekCandle.ScaleIt(ChartScale, ScaleByLowerValue);
						lastMonthCandle = lastMonthCandle.ScaleIt(ChartScale, ScaleByLowerValue);
					}
					Step = Instrument.TickSize * ChartScale;

					CandleCreator.AddCandles(candles); // добавим в форматирователь свечек
					Candles = CandleCreator.RawCandles;
					CandleCreator.AddCandleUpdatingHandler(OnNewCandle); // добавим событие появления новой свечки

					// When the builder drops a candle, НомерПоследнейСвечки is decremented only if
					// it is within the last five candles, so a chart held at the end stays there
					// while one scrolled back keeps its value.
					CandleCreator.AddCandleRemovingHandler((c) =>
																 {
																	 if (НомерПоследнейСвечки > Candles.Count() - 5)
																		 НомерПоследнейСвечки--;
																	 try
																	 {
																		 _chartForm.UpdateMaxScroll((Candles.Count() - 1), (НомерПоследнейСвечки > Candles.Count() - 5));
																	 }
																	 catch { }
																	 DrawNow(false);
																 });

					// если офлайн то будем отрисовывать из истории
					if (!Historical)
					{
						// Ticks after the last loaded candle's LastTime are replayed through
						// OnNewTicks before subscribing, so the gap between history and the live
						// stream is filled.
						if (candles.Count != 0)
						{
							var cn = Instrument.GetTicks(candles[candles.Count - 1].LastTime);

							OnNewTicks(cn); // обработаем новые сделки
						}
						Instrument.OnNewTick += OnNewTicks; // добавим событие приёма новых сделок
						Instrument.OnNewBigTrades += OnNewBigTrades;
						Instrument.OnUpdateBigTrade += OnBigTradeUpdated;
					}
				}
				else
				{
					CandleCreator.AddCandles(candles); // добавим в форматирователь свечек
					Candles = CandleCreator.RawCandles;

					// если офлайн то будем отрисовывать из истории

					if (!Historical && candles.Count != 0)
					{
						// For a spread, the replay is collected through a temporary handler around
						// ДобавитьТиков, which is detached before the ticks are processed.
						var ticks = new List<Tick>();

						Action<List<Tick>> fh = ticks.AddRange;
						_spread.OnSpreadTicks += fh;
						_spread.ДобавитьТиков(candles[candles.Count - 1].LastTime);
						_spread.OnSpreadTicks -= fh;


						OnSpreadTicks(ticks); // обработаем новые сделки
					}

					// The live subscription is made even when history is empty or Historical is
					// set, unlike the single-instrument branch.
					_spread.OnSpreadTicks += OnSpreadTicks; // добавим событие приёма новых сделок

					CandleCreator.AddCandleUpdatingHandler(OnNewCandle); // добавим событие появления новой свечки
				}

				if (Candles.Count != 0)
				{
					_lastPrice = Candles[Candles.Count - 1].Close; // save last price
					_priceString = GetPriceString(_lastPrice);

					НомерПоследнейСвечки = Candles.Count - 1;

					LoadTemplate(); // выставим значения сохранённого темплейта

					// Only visible bottom panels that are not overlaid on price take height, and
					// only for cluster bars or panels showing digits.
					int bottomPanelsHeight = 0;
					lock (Panels)
						foreach (IPanel panel in Panels)
							if (!panel.OverlayOnPrice && panel.IsVisibleAtBottomPanels)
								if (BarsType == BarsType.Clusters || panel.ShowDigits)
									bottomPanelsHeight += panel.Height;

					// The cluster area excludes the axis width, the lower axis and the bottom
					// panels, and is never shorter than 30.
					ОбластьОтрисовкиКластеров = new Rectangle(new Point(0, 0),
															   new Size(Width - _axisWidth, Math.Max(Height - ВысотаНижнейОси - bottomPanelsHeight, 30)));

					// Количество is how many price rows fit in that area.
					var Количество = Convert.ToInt32(ОбластьОтрисовкиКластеров.Height / ВысотаСтрок); // количество необходимых отображения цен

					var q = GetBarByX(); // посчитаем какое количество свечек будем отображать

					// посчитаем какой нижний уровень цен отображать
					int h = 0, l = 0;

					// Scans the last q candles, or all of them if fewer, for the highest High and
					// lowest Low; l of 0 is treated as not yet set.
					for (int i = Candles.Count - 1; i > Candles.Count - 1 - q; i--)
					{
						if (i < 0) break;

						if (Candles[i].High > h) h = Candles[i].High;
						if (Candles[i].Low < l || l == 0) l = Candles[i].Low;
					}

					// If the visible range fits, it is centred. Example: Количество 100, h 1050, l
					// 1000 gives u = 25 and НижняяЦена 975.
					if (h != 0 && l != 0 && (h - l) < Количество)
					{
						var u = (Количество - h + l) / 2;
						НижняяЦена = l - u;
					}
					else if (h != 0 && (h - _lastPrice) < Количество)
					{
						// Range too tall but the high is near the last price: the high becomes the
						// top row.
						НижняяЦена = h - Количество;
					}
					else if (l != 0 && (_lastPrice - l) < Количество)
					{
						// Otherwise, when the low is near the last price, the low becomes the
						// bottom row.
						НижняяЦена = l;
					}
					else
					{
						// Failing all of these, the last price is centred vertically.
						НижняяЦена = (_lastPrice - Количество / 2);
					}

				}
				else
				{
					State = SyveFen.Properties.Resources.NoData;
				}

				isReloadPending = true;

				_chartForm.RefreshMyTrades();

				// Drawing objects are recalculated against the newly loaded candles.
				foreach (DrawingObject drawingObject in DrawingObjects)
				{
					drawingObject.Recalculate(this);
				}
				_chartForm.UpdateMaxScroll((Candles.Count() - 1), true);
				_chartForm.SetFocus();
				DrawNow(false);
			}
			catch { }
		}

		private void OnBigTradeUpdated(BigTrade bt)
		{
			try
			{
				CandleCreator.OnBigTradeUpdate(bt);
			}
			catch { return; }
		}

		// расчитаем значения
		private void UpdateMaxLevels(Candle candle)
		{

			// Keeps running maxima over time, volume, bid, ask, absolute negative and positive
			// delta, and ticks; they only grow until HideHistoricalLinesAndReset zeroes them.
			try
			{
				if (candle.MaxTimeLevel.Time > clusterMinG)
					clusterMinG = (int)candle.MaxTimeLevel.Time;

				if (candle.MaxVolLevel.Vol > clusterMinA)
					clusterMinA = candle.MaxVolLevel.Vol;

				if (candle.MaxBidLevel.Bid > clusterMinB)
					clusterMinB = candle.MaxBidLevel.Bid;

				if (candle.MaxAskLevel.Ask > clusterMinC)
					clusterMinC = candle.MaxAskLevel.Ask;

				if (Math.Abs(candle.MaxNegativeDeltaLevel.Delta) > clusterMinD)
					clusterMinD = Math.Abs(candle.MaxNegativeDeltaLevel.Delta);

				if (Math.Abs(candle.MaxPositiveDeltaLevel.Delta) > clusterMinE)
					clusterMinE = Math.Abs(candle.MaxPositiveDeltaLevel.Delta);

				if (candle.MaxTickLevel.Ticks > clusterMinF) clusterMinF = candle.MaxTickLevel.Ticks;
			}
			catch (Exception ex)
			{
				this.LogDebug(ex.Message);
			}

		}

		// Вызывается при поступлении крупных заявок.

		private void OnNewBigTrades(List<BigTrade> bts)
		{
			try
			{
				foreach (BigTrade big in bts)
				{
					CandleCreator.OnBigTrade(big);
				}
			}
			catch { }
		}

		// Вызывается при инициализации нового графика, метод выбирает способ формирования свечек.

		private void CreateCandleCreator()
		{
			// The price step is tick size times ChartScale; for example, a tick of 0.25 at scale 4
			// gives 1. A chart type with no branch below leaves CandleCreator as it was, and that
			// creator is the one renamed at the end.
			try
			{
				decimal Шаг = 1;

				if (IsSpread) Шаг = (decimal)_spread.TickSize * ChartScale;
				else Шаг = (decimal)Instrument.TickSize * ChartScale;

				if (ChartType == ChartPeriod.TimeFrame)
				{
					if (MinuteInterval != TF.Custom)
						CandleCreator = new TimeFrameCandleCreator(MinuteInterval, Шаг, null);
					else
						CandleCreator = new MinuteCandleBuilder(CustomMinuteInterval, Шаг, null);
				}
				else if (ChartType == ChartPeriod.Tick)
					CandleCreator = new TickCountCandleBuilder(TickPeriod, Шаг, null);
				else if (ChartType == ChartPeriod.RangeX)
					CandleCreator = new TickCandleBuilder(RangePeriod, Шаг, null);
				else if (ChartType == ChartPeriod.RangeXV)
					CandleCreator = new PriceStepCandleBuilder(RangePeriod, Шаг, null);
				else if (ChartType == ChartPeriod.RangeUS)
					CandleCreator = new CandleAggregator(OpenOffset, TickTrend, TickReversal, Шаг, null);
				else if (ChartType == ChartPeriod.Range)
					CandleCreator = new RangeBarBuilder(RangePeriod, Шаг, null);
				else if (ChartType == ChartPeriod.RangeZ)
					CandleCreator = new PointAndFigureCandleBuilder(RangePeriod, Шаг, null);
				else if (ChartType == ChartPeriod.Volume)
					CandleCreator = new VolumeCandleBuilder(VolumePeriod, Шаг, null);
				else if (ChartType == ChartPeriod.Delta)
					CandleCreator = new TickRangeCandleBuilder(DeltaPeriod, Шаг, null);
				else if (ChartType == ChartPeriod.Seconds)
					CandleCreator = new SecondsCandleCreator(SecondsBarsValue, Шаг, null);
				else if (ChartType == ChartPeriod.ReversalX)
					CandleCreator = new RenkoCandleBuilder(ReversalBarsValue, ReversalBarsProveValue, Шаг, null);
				else if (ChartType == ChartPeriod.OrderFlow)
					CandleCreator = new TickCandleBuilder2(OrderFlowFilter, Шаг);
				else if (ChartType == ChartPeriod.CumulativeTrades)
					CandleCreator = new BigTradeCandleBuilder(CumulativeTradesFilter, MaxCumulativeTradesFilter, Шаг);

				CandleCreator.Name = !IsSpread ? Instrument.Name : _spread.Name;
			}
			catch { }
		}

		// Обрабатываем новую свечку

		private void OnNewCandle(Candle newCandle)
		{
			try
			{
				// The index advances only when within the last five candles, so a chart near the
				// end follows new candles and one scrolled back stays put.
				if (НомерПоследнейСвечки > Candles.Count() - 5)
					НомерПоследнейСвечки++;

				try
				{
					_chartForm.UpdateMaxScroll((Candles.Count() - 1), (НомерПоследнейСвечки > Candles.Count() - 5));
				}
				catch { }
				DrawNow(false);
			}
			catch { }
		}

		// Обработка новых тиков

		private void OnSpreadTicks(List<Tick> ticks)
		{
			try
			{
				// counter is shared with OnNewTicks and grows by every batch received.
				counter = counter + ticks.Count;

				foreach (Tick tick in ticks) // обработаем каждый тик
				{
					if (CandleCreator != null) CandleCreator.AddTick(tick); // добавим в форматизатор свечек поступивший тик

					if (counter > 100 && tick.Time.Year > 2014 && tick.Time.Month > 4)
					{
						Step = Step * 2;
					}

					LastTickTime = tick.Time;
				}

				// Price following applies only while the last candle is the one shown at the end.
				if (НомерПоследнейСвечки == (Candles.Count - 1))
				{
					// With a manually set price range that contains the last price, НижняяЦена
					// shifts to keep the close offset rows from either edge. Example: ChartOffset
					// 40 and row height 10 give offset 5 here; with НижняяЦена 100, a close of 102
					// is below 105, so НижняяЦена becomes 97.
					if (ИзменилиШиринуВРучную && _lastPrice >= НижняяЦена && _lastPrice <= (НижняяЦена + _количествоЦен)) // если мы в ручную изменили количество цен (maximum, minimum) для отрисовки то не будем относительно цен следить за графиком
					{
						var offset = (int)(Settings.ChartOffset / ВысотаСтрок) + 1;

						if (Candles[Candles.Count - 1].Close < (НижняяЦена + offset))
							НижняяЦена = Candles[Candles.Count - 1].Close - offset;

						if (Candles[Candles.Count - 1].Close > ((НижняяЦена + _количествоЦен) - offset))
							НижняяЦена = Candles[Candles.Count - 1].Close - _количествоЦен + offset;
					}
				}

				_lastPrice = Candles[Candles.Count - 1].Close;

				if (ticks.Count != 0)
					_priceString = GetPriceString(ticks[ticks.Count - 1].Print.Price, _spread.TickSize);

				DrawNow(false);
			}
			catch { }
		}

		// Вызывается при поступлении нового тика с биржы инструмента.

		private void OnNewTicks(List<Tick> ticks)
		{
			try
			{
				counter = counter + ticks.Count;

				foreach (Tick newTick in ticks)
				{
					Tick tick = newTick;

					// The scaled tick feeds the builder and the period candles, while the counter
					// check reads the unscaled tick's time.
					if (ChartScale != 1) tick = newTick.ScaleIt(ChartScale, ScaleByLowerValue);

					if (CandleCreator != null) CandleCreator.AddTick(tick); // добавим в форматизатор свечек поступивший тик

					if (counter > 100 && newTick.Time.Year > 2014 && newTick.Time.Month > 4)
					{
						Step = Step * 2;
					}

					if (HistogramInterval == AllPriceInterval.Custom && extendToLastCandle)
					{
						customCandle.CalculateTick(tick);
					}
					// A LastTickTime in year 1, the default DateTime, means no tick has been seen
					// yet, so the first tick only records its time and updates no period candle.
					if (LastTickTime.Year != 1)
					{
						// On a day change, the current day becomes the last day and a new day
						// starts. Month and week roll over only inside a day change: a tick on the
						// 1st after one on the 31st rolls both day and month.
						if (tick.Time.Day != LastTickTime.Day)
						{
							lastDayCandle = new Candle();
							lastDayCandle.InsertCandle(currentDayCandle);
							currentDayCandle = new Candle();
							if (tick.Time.Month != LastTickTime.Month)
							{
								lastMonthCandle = new Candle();
								lastMonthCandle.InsertCandle(currentMonthCandle);
								currentMonthCandle = new Candle();
							}
							if (OBVENO.Types.TimeHelper.WeekNumber(tick.Time) != OBVENO.Types.TimeHelper.WeekNumber(LastTickTime))
							{
								lastWeekCandle = new Candle();
								lastWeekCandle.InsertCandle(currentWeekCandle);
								currentWeekCandle = new Candle();
							}
						}
						contractCandle.CalculateTick(tick);
						currentWeekCandle.CalculateTick(tick);
						currentMonthCandle.CalculateTick(tick);
						currentDayCandle.CalculateTick(tick);
					}

					LastTickTime = tick.Time;
				}

				_lastPrice = Candles[Candles.Count - 1].Close;
				_priceString = GetPriceString(_lastPrice, Step);

				if (НомерПоследнейСвечки == (Candles.Count - 1))
				{
					if (ИзменилиШиринуВРучную && _lastPrice >= НижняяЦена && _lastPrice <= (НижняяЦена + _количествоЦен)) // если мы в ручную изменили количество цен (maximum, minimum) для отрисовки то не будем относительно цен следить за графиком
					{
						// Unlike the spread handler, offset has no +1 here, so the same settings
						// keep the close one row closer to the edge.
						var offset = (int)(Settings.ChartOffset / ВысотаСтрок);

						if (Candles[Candles.Count - 1].Close < (НижняяЦена + offset))
							НижняяЦена = Candles[Candles.Count - 1].Close - offset;

						if (Candles[Candles.Count - 1].Close > ((НижняяЦена + _количествоЦен) - offset))
							НижняяЦена = Candles[Candles.Count - 1].Close - _количествоЦен + offset;
					}
				}

				// Updating maxima from the last candle lets live ticks raise the cluster maxima
				// between loads.
				UpdateMaxLevels(Candles[Candles.Count - 1]);

				DrawNow(false);
			}
			catch (Exception ex)
			{
				this.LogDebug(ex.Message);
			}
		}
	}
}
