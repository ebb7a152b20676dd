/*
 * Connects the chart control to saved settings, user input and its drawing objects. LoadSnapshot
 * and LoadTemplate read stored text, rewrite parts of it, deserialize it and push the values into
 * the chart; GetTemplate returns a template without applying it. Mouse and key overrides pass each
 * event to _keysWorker before the base handler. GetCursor picks a cursor from what lies under the
 * pointer. The copy, paste and delete methods share DrawingObjects, copiedObjects,
 * copiedInstrument and the _tempDrawingObjects snapshot, so a copy must come before PasteObjects.
 */
namespace SyveFen.Chartingg.ChartControl
{
	using SyveFen.DrawingObjects;
	using SyveFen.Indicators.other;
	using OBVENO.Common;
	using AllPriceInterval = OBVENO.Types.AllPriceInterval;
	using OBVENO.Common.Logging;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	public partial class ChartBox : PictureBox, INotifyPropertyChanged
	{
		public void LoadSnapshot(string filename)
		{
			try
			{
				string json = SettingsStorage.Load(filename, StringTable.Get(-1745238275));
				// Six text replacements are applied in order before deserializing; LoadTemplate
				// repeats the last five of them.
				json = json.Replace(StringTable.Get(-1745238387), StringTable.Get(-1745238356));
				json = json.Replace(StringTable.Get(-1745238456), StringTable.Get(-1745238438));
				json = json.Replace(StringTable.Get(-1745238419), StringTable.Get(-1745238401));
				json = json.Replace(StringTable.Get(-1745238513), StringTable.Get(-1745238527));
				json = json.Replace(StringTable.Get(-1745238482), StringTable.Get(-1745238496));
				json = json.Replace(StringTable.Get(-1745238076), StringTable.Get(-1745238058));

				ChartWindowSetting setting = JSONHelper.Deserialize<ChartWindowSetting>(json);
				// Any exception skips the remaining assignments, so properties set before the
				// failure keep their new values.
				SecondsBarsValue = setting.SecondsBarsPeriod;
				ШиринаБаров = setting.Width;
				MinuteInterval = setting.MinuteInterval;
				ChartType = setting.ChartType;
				TickPeriod = setting.TickPeriod;
				RangePeriod = setting.RangePeriod;
				DaysToLoad = setting.DaysToLoad;
				VolumePeriod = setting.VolumePeriod;
				CustomMinuteInterval = setting.CustomMinutesInterval;
				DeltaPeriod = setting.DeltaPeriod;
				OrderFlowFilter = setting.OrderFlowFilter;
				CumulativeTradesFilter = setting.CumulativeTradesFilter;
				MaxCumulativeTradesFilter = setting.MaxCumulativeTradesFilter;
				ReversalBarsProveValue = setting.ReversalBarsProveValue;
				ReversalBarsValue = setting.ReversalBarsValue;
				DrawingObjects = setting.DrawingObjectses;
				OpenOffset = setting.OpenOffset;
				TickTrend = setting.TickTrend;
				TickReversal = setting.TickReversal;
				// Reload is called only after every property above has been assigned.
				Reload(false, setting.template);
			}
			catch
			{
			}
		}

		public ChartTemplate GetTemplate(string filename)
		{
			// The default instance is returned if loading throws, and null from the deserializer
			// is also replaced, so callers never receive null.
			ChartTemplate template = new ChartTemplate();
			try
			{
				string json = SettingsStorage.Load(filename, StringTable.Get(-1745238291));
				template = JSONHelper.Deserialize<ChartTemplate>(json) ?? new ChartTemplate();
			}
			catch
			{
			}
			return template;
		}

		public void LoadTemplate(string filename)
		{
			try
			{
				// Panels are removed before the file is read, so they are already gone if the load
				// later fails.
				DeletePanels();
				string json = SettingsStorage.Load(filename, StringTable.Get(-1745238291));
				json = json.Replace(StringTable.Get(-1745238456), StringTable.Get(-1745238438));
				json = json.Replace(StringTable.Get(-1745238419), StringTable.Get(-1745238401));
				json = json.Replace(StringTable.Get(-1745238513), StringTable.Get(-1745238527));
				json = json.Replace(StringTable.Get(-1745238482), StringTable.Get(-1745238496));
				json = json.Replace(StringTable.Get(-1745238076), StringTable.Get(-1745238058));

				ChartTemplate template = JSONHelper.Deserialize<ChartTemplate>(json) ?? new ChartTemplate();
				ApplyTemplate(template);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Unlike the other input handlers here, this one has no try block, so exceptions from
			// _keysWorker reach the caller.
			_keysWorker.OnMouseDown(e);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				// _keysWorker runs first; if it throws, base.OnMouseUp is skipped and the MouseUp
				// event is not raised. The other wrapped handlers follow the same pattern.
				_keysWorker.OnMouseUp(e);
				base.OnMouseUp(e);
			}
			catch
			{
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			try
			{
				_keysWorker.OnMouseEnter(e);
				base.OnMouseEnter(e);
			}
			catch
			{
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			try
			{
				_keysWorker.KeyDownn(e);
				base.OnKeyDown(e);
			}
			catch
			{
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			try
			{
				_keysWorker.KeyUpp(e);
				base.OnKeyUp(e);
			}
			catch
			{
			}
		}

		public Cursor GetCursor(MouseEventArgs e)
		{
			CursorQuery query = new CursorQuery();
			query.MouseArgs = e;

			Cursor cursor = Cursors.Arrow;
			IPanel panel = GetPanelByY(query.MouseArgs.Y);
			// Priority order: trading objects, then drawing objects, then the two historical
			// lines, then a panel's top edge, then its close box, then the painting mode.
			DrawingObject drawingObject = TradingObjects.FirstOrDefault(query.HasCursor)
				?? DrawingObjects.FirstOrDefault(query.HasAnyCursor);

			if (drawingObject != null)
			{
				cursor = drawingObject.GetCursor(query.MouseArgs);
			}
			else if (FirstHistoricalLine.Visible && FirstHistoricalLine.GetCursor(query.MouseArgs) != null)
			{
				cursor = FirstHistoricalLine.GetCursor(query.MouseArgs);
			}
			else if (SecondHistoricalLine.Visible && SecondHistoricalLine.GetCursor(query.MouseArgs) != null)
			{
				cursor = SecondHistoricalLine.GetCursor(query.MouseArgs);
			}
			else if (panel != null && Math.Abs(query.MouseArgs.Y - panel.Point.Y) < 5)
			{
				cursor = Cursors.HSplit;
			}
			else if (panel != null && panel.CloseRectangle.Width != 0)
			{
				Rectangle close = panel.CloseRectangle;
				if (query.MouseArgs.X >= close.X && query.MouseArgs.X <= close.X + close.Width
					&& query.MouseArgs.Y >= close.Y && query.MouseArgs.Y <= close.Y + close.Height)
				{
					cursor = Cursors.Hand;
				}
			}
			else
			{
				cursor = PaintingMode == OBVENO.Types.PaintingMode.Pointer ? Cursors.Default : Cursors.Cross;
			}

			// These checks come after the chain and can override its result. With
			// ОбластьОтрисовкиКластеров.Width = 800, the hot zone is x 770 to 790 and y 5 to 25.
			if (НомерПоследнейСвечки != Candles.Count - 1 || OffsetX != DefaultoffsetX)
			{
				if (query.MouseArgs.X >= ОбластьОтрисовкиКластеров.Width - 30 && query.MouseArgs.X <= ОбластьОтрисовкиКластеров.Width - 10
					&& query.MouseArgs.Y >= 5 && query.MouseArgs.Y <= 25)
				{
					cursor = Cursors.Hand;
				}
			}

			// Another override: the top-right square of side ВысотаТекстаНаОси, active only when
			// ИзменилиШиринуВРучную is set or ChartOffset differs from 30.
			if (ИзменилиШиринуВРучную || Settings.ChartOffset != 30)
			{
				if (query.MouseArgs.X > Width - ВысотаТекстаНаОси && query.MouseArgs.Y < ВысотаТекстаНаОси)
				{
					cursor = Cursors.Hand;
				}
			}

			return cursor;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			try
			{
				_keysWorker.OnMouseMove(e);
				base.OnMouseMove(e);
			}
			catch
			{
			}
		}

		public void CheckTransFormCandles()
		{
			try
			{
				// The threshold is 20: width 25 switches Candles to Clusters, width 20 switches
				// Clusters back. At most one branch fires, because after the first the second's
				// condition is false. OnChangeChartType is raised only on an actual switch.
				if (ШиринаБаров > 20 && BarsType == BarsType.Candles && Settings.AutoTransFormCandles)
				{
					BarsType = BarsType.Clusters;
					OnChangeChartType.SafeInvoke(BarsType);
				}

				if (ШиринаБаров <= 20 && BarsType == BarsType.Clusters && Settings.AutoTransFormCandles)
				{
					BarsType = BarsType.Candles;
					OnChangeChartType.SafeInvoke(BarsType);
				}
			}
			catch
			{
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			try
			{
				_keysWorker.OnMouseClick(e);
				base.OnMouseClick(e);
			}
			catch
			{
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			try
			{
				_keysWorker.OnMouseDoubleClick(e);
				base.OnMouseDoubleClick(e);
			}
			catch
			{
			}
		}

		public int GetXByBar(int bar, bool isStartOfBar)
		{
			// bar counts back from НомерПоследнейСвечки, so bar 0 maps to that candle.
			int x = GetXbyBar(НомерПоследнейСвечки - bar);
			// Positions not strictly between 0 and ПравыйВерхнийУгол.X return -1.
			if (x > 0 && x < ПравыйВерхнийУгол.X)
			{
				if (!isStartOfBar)
				{
					// Middle of the bar: for x = 100 and ШиринаБаров = 10 the result is 106.
					return Convert.ToInt32(Math.Round(Convert.ToDouble(x + 1 + ШиринаБаров / 2), 0));
				}
				return x;
			}
			return -1;
		}

		public int GetXByBarMatchExact(int bar, bool isStartOfBar)
		{
			// Same mapping as GetXByBar but without the visible-range check; the start position is
			// shifted left by half of РасстояниеМеждуБарами, so a spacing of 4 gives x - 2.
			int x = GetXbyBar(НомерПоследнейСвечки - bar);
			if (!isStartOfBar)
			{
				return Convert.ToInt32(Math.Round(Convert.ToDouble(x + 1 + ШиринаБаров / 2), 0));
			}
			return x - РасстояниеМеждуБарами / 2;
		}

		public void OnHistDiapasonChanged()
		{
			try
			{
				if (LinkedWindowsMode == OBVENO.Types.LinkedWindowsMode.Diapason)
				{
					// -1 in either position means the range is not set, and nothing is reported.
					if (_historyDiapason.Firspos != -1 && _historyDiapason.Secondpos != -1)
					{
						DateTime from = Candles[_historyDiapason.Firspos].BeginTime;
						DateTime to = Candles[_historyDiapason.Secondpos].LastTime;

						// A zero-length range is widened. With Firspos = Secondpos = 10 and 50
						// candles, to becomes Candles[11].BeginTime; at the last candle, from
						// moves back to the previous candle's BeginTime instead.
						if (from == to)
						{
							if (_historyDiapason.Secondpos < Candles.Count - 1)
							{
								to = Candles[_historyDiapason.Secondpos + 1].BeginTime;
							}
							else if (_historyDiapason.Firspos > 0)
							{
								from = Candles[_historyDiapason.Firspos - 1].BeginTime;
							}
						}

						if (to < from)
						{
							DateTime temp = from;
							from = to;
							to = temp;
						}

						if (OnHistoryDiapasonChanged != null)
						{
							// The last argument is true when either end sits on the last candle.
							OnHistoryDiapasonChanged(from, to, _historyDiapason.Firspos == Candles.Count - 1 || _historyDiapason.Secondpos == Candles.Count - 1);
						}
					}
				}
				else if (OnHistoryDiapasonChanged != null)
				{
					// Outside Diapason mode, the reported range is the hour before the last
					// candle's BeginTime, with the last-candle flag true. An empty Candles list
					// throws here and the exception is discarded.
					OnHistoryDiapasonChanged(Candles[Candles.Count - 1].BeginTime.AddHours(-1d), Candles[Candles.Count - 1].BeginTime, true);
				}
			}
			catch
			{
			}
		}

		private void UpdateStateFromDate(DateTime time, int weight)
		{
			try
			{
				State = string.Format(StringTable.Get(-1745238040), time.ToString(StringTable.Get(-1745238030)));
				// Year 1 is the DateTime default value, so no date clears State.
				if (time.Year == 1)
				{
					State = string.Empty;
				}
				DrawNow(false);
			}
			catch
			{
			}
		}

		private void ApplyClusterSettings()
		{
			try
			{
				// Proportional histograms over all bars reset every clusterMin field to 0, then
				// rebuild the levels from each candle through UpdateMaxLevels.
				if (ClusterSettings.ProportionalHistogram && ClusterSettings.ProportionByAllBars)
				{
					clusterMinG = 0;
					clusterMinF = 0;
					clusterMinA = clusterMinB = clusterMinC = clusterMinD = clusterMinE = 0;
					for (int i = 0; i < Candles.Count; i++)
					{
						UpdateMaxLevels(Candles[i]);
					}
				}

				BackColor = OBVENO.Types.ColorHelper.ColorConverter(Settings.BackGround);
				// Both fonts share family, size and character set and differ only in style.
				regularFont = new Font(StringTable.Get(-1745239827), (float)ClusterSettings.FontSize, FontStyle.Regular, GraphicsUnit.Point, 204);
				boldFont = new Font(StringTable.Get(-1745239827), (float)ClusterSettings.FontSize, FontStyle.Bold, GraphicsUnit.Point, 204);
				DrawNow(false);
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			try
			{
				DrawNow(true);
				base.OnResize(e);
			}
			catch
			{
			}
		}

		public void CopySelectedObjects()
		{
			try
			{
				// The instrument is recorded so PasteObjects can refuse to paste into a different
				// instrument.
				copiedInstrument = Instrument;
				if (selectedObjectFilter == null)
				{
					// The filter delegate is created on first use and kept in a field for later
					// calls; the other cached delegates below work the same way.
					selectedObjectFilter = IsSelectedObject;
				}
				List<DrawingObject> objects = DrawingObjects.Where(selectedObjectFilter).ToList();
				// Only references are stored here; objects are cloned at paste time, so edits made
				// to the originals before pasting show up in the pasted copies.
				copiedObjects = objects.GetRange(0, objects.Count);
			}
			catch
			{
			}
		}

		public void CopyAllObjects()
		{
			try
			{
				copiedInstrument = Instrument;
				if (allObjectFilter == null)
				{
					allObjectFilter = HasNoOwner;
				}
				List<DrawingObject> objects = DrawingObjects.Where(allObjectFilter).ToList();
				copiedObjects = objects.GetRange(0, objects.Count);
			}
			catch
			{
			}
		}

		public void SelectAllObjects()
		{
			try
			{
				if (anyObjectFilter == null)
				{
					anyObjectFilter = IsSelected;
				}

				// If any object passes IsSelected, SelectObject runs on every object; otherwise
				// DeselectObject runs on every object.
				if (DrawingObjects.Any(anyObjectFilter))
				{
					if (selectObjectAction == null)
					{
						selectObjectAction = SelectObject;
					}
					DrawingObjects.ForEach(selectObjectAction);
				}
				else
				{
					if (deselectObjectAction == null)
					{
						deselectObjectAction = DeselectObject;
					}
					DrawingObjects.ForEach(deselectObjectAction);
				}
			}
			catch
			{
			}
		}

		public void PasteObjects()
		{
			try
			{
				// The snapshot is taken before the instrument check, so it is refreshed even when
				// nothing is pasted.
				SaveDrawingObjects();
				if (!ReferenceEquals(copiedInstrument, Instrument))
				{
					return;
				}

				foreach (DrawingObject drawingObject in copiedObjects)
				{
					// Each paste adds fresh clones, so pasting twice gives two sets. Each new
					// clone is recalculated against this chart right after it is added.
					DrawingObjects.Add(drawingObject.Clone());
					DrawingObjects[DrawingObjects.Count - 1].Recalculate(this);
				}
			}
			catch
			{
			}
		}

		public void DeleteAllObjects()
		{
			try
			{
				// The snapshot is taken before clearing, so _tempDrawingObjects keeps the
				// pre-delete objects.
				SaveDrawingObjects();
				DrawingObjects.Clear();
				DrawNow(true);
			}
			catch
			{
			}
		}

		public void DeleteSelectedObjects()
		{
			try
			{
				SaveDrawingObjects();
				if (removableObjectPredicate == null)
				{
					removableObjectPredicate = IsSelectedDrawing;
				}
				DrawingObjects.RemoveAll(removableObjectPredicate);
				DrawNow(true);
			}
			catch
			{
			}
		}

		public void SaveDrawingObjects()
		{
			try
			{
				// The snapshot is replaced rather than appended to, and it holds the results of
				// Clone() instead of the list's own references.
				_tempDrawingObjects.Clear();
				foreach (DrawingObject drawingObject in DrawingObjects)
				{
					_tempDrawingObjects.Add(drawingObject.Clone());
				}
			}
			catch
			{
			}
		}

		public void OnHistogramIntervalChanged()
		{
			try
			{
				// With no visible line, the histogram goes back to the default interval and
				// customCandle is left unchanged.
				if (!FirstHistoricalLine.Visible && !SecondHistoricalLine.Visible)
				{
					HistogramInterval = DefaultAllPriceInterval;
					return;
				}

				HistogramInterval = AllPriceInterval.Custom;
				customCandle = new Candle();

				// Swapping positions keeps First at or before Second. For positions 40 and 25,
				// candles 25 to 40 are aggregated.
				if (FirstHistoricalLine.Visible && SecondHistoricalLine.Visible && FirstHistoricalLine.Pos > SecondHistoricalLine.Pos)
				{
					int temp = SecondHistoricalLine.Pos;
					SecondHistoricalLine.Pos = FirstHistoricalLine.Pos;
					FirstHistoricalLine.Pos = temp;
				}

				int first = 0;
				int last = Candles.Count - 1;
				try
				{
					if (FirstHistoricalLine.Visible)
					{
						first = FirstHistoricalLine.Pos;
					}
					if (SecondHistoricalLine.Visible)
					{
						last = SecondHistoricalLine.Pos;
					}

					extendToLastCandle = false;
					// With only the first line visible, the range runs to the last candle and
					// extendToLastCandle is set. With only the second line visible, it runs from
					// candle 0.
					if (FirstHistoricalLine.Visible && !SecondHistoricalLine.Visible)
					{
						last = Candles.Count - 1;
						extendToLastCandle = true;
					}

					// If an index is out of range, the loop stops at that point, the exception is
					// logged, and customCandle keeps the candles already added.
					for (int i = first; i <= last; i++)
					{
						customCandle.AddCandle(Candles[i]);
					}
				}
				catch (Exception ex)
				{
					LoggerHelper.LogDebug(this, ex.Message);
				}
			}
			catch
			{
			}
		}

		private string GetPanelValueText(int y)
		{
			IPanel panel = GetPanelByY(y);
			if (panel != null)
			{
				return string.Format(panel.StringFormat, panel.GetValueByY(y));
			}
			// This fixed text is returned when no panel covers y.
			return StringTable.Get(-1745238121);
		}

		public IPanel GetPanelByY(int y)
		{
			PanelDigitsChecker checker = new PanelDigitsChecker();
			checker.Y = y;
			checker.Owner = this;

			// Lookups are serialized with any other code that locks Panels; the lock is released
			// when the method returns.
			lock (Panels)
			{
				return Panels.FirstOrDefault(checker.IsInPanelRange);
			}
		}
	}
}
