/*
 * Turns keyboard and mouse input on a ChartBox into changes to its view state. That state covers
 * horizontal scroll (НомерПоследнейСвечки, OffsetX, additionalX), bar width (ШиринаБаров),
 * vertical scale and position (ВысотаСтрок, НижняяЦена, additionalY), panel heights and the
 * histogram range in _historyDiapason. Mouse handlers first offer each event to trading objects
 * (larger Size first), then drawing objects, then the two historical lines, and stop at the first
 * one that handles it. Key state from KeyDownn changes what the wheel does. OnMouseDown records
 * the anchors and selection that OnMouseMove turns into drag deltas until OnMouseUp clears them.
 * OnMouseMove also computes the hovered candle and price that later presses and clicks read.
 */
using OBVENO.Common.Logging;

using SyveFen.Chartingg.ChartControl;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;


using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Cursors = System.Windows.Input.Cursors;

namespace SyveFen
{
	/// <summary>
	/// Holds no chart data of its own: every handler reads and writes fields of the ChartBox passed
	/// to the constructor.
	/// </summary>
	public class ChartBoxKeysAndMouseWorker
	{
		readonly ChartBox chartBox;

		/// <summary>
		/// Last key-down event. KeyUpp and OnMouseEnter clear it, and OnMouseWheell checks its
		/// Shift flag.
		/// </summary>
		public KeyEventArgs _pressedKey;
		/// <summary>
		/// Set by KeyDownn while Control is held. It switches the wheel from scrolling to changing
		/// bar width.
		/// </summary>
		public bool _ctrlPressed = false;
		public bool CtrlPressed => _ctrlPressed;
		/// <summary>
		/// Anchor for stepwise bar-width changes while dragging the bottom axis. It is moved only
		/// when a step is applied.
		/// </summary>
		Point _firstMove;
		/// <summary>
		/// Previous pointer position, so each OnMouseMove works with the delta since the last move,
		/// not since the press.
		/// </summary>
		Point _lastMove;
		/// <summary>
		/// Set only by a middle-button press, to _pressedCrossHair. While it is non-null,
		/// OnMouseMove updates the crosshair measurement instead of panning or scaling.
		/// </summary>
		private Object selectedObject;
		/// <summary>
		/// Anchor for panel resizing and right-axis scaling. It moves only when a change is
		/// applied, so small movements add up until they are large enough to act on.
		/// </summary>
		private Point ZeroLocation;
		/// <summary>
		/// Static, so subscribers get crosshair moves from every ChartBox instance. It is raised
		/// only in Daily painting mode.
		/// </summary>
		public static event Action<Instrument, SpreadInstrument, int, DateTime, ChartBox> OnGlobalCrosshairMove;

		public ChartBoxKeysAndMouseWorker(ChartBox box)
		{
			chartBox = box;
		}

		/// <summary>
		/// Clears both modifier states whichever key was released, so letting go of any key ends
		/// the Shift and Ctrl wheel modes.
		/// </summary>
		public void KeyUpp(KeyEventArgs e)
		{
			_pressedKey = null;
			_ctrlPressed = false;
		}

		/// <summary>
		/// Marks every key as handled and stores it for the wheel handler before looking at the
		/// specific key.
		/// </summary>
		public void KeyDownn(KeyEventArgs e)
		{
			e.Handled = true;
			_pressedKey = e;


			if (e.Control)
			{
					_ctrlPressed = true;
			}
			// Escape clears both selection flags and sets both positions to -1. The next
			// histogram-mode click in OnMouseClick then starts again with the first bar.
			if (e.KeyCode == Keys.Escape)
			{	
				 chartBox._historyDiapason.FirstBarSelected = false;
				 chartBox._historyDiapason.SecondBarSelected = false;
				 chartBox._historyDiapason.Firspos = -1;
                chartBox._historyDiapason.Secondpos = -1;

			}
			// Arrow keys act only in Histogram linked mode. They shift both ends by one bar, then
			// clamp each end on its own to 0..Count-1. Example: Count 100, Firspos 98, Secondpos
			// 99, Right gives 99 and 100, and Secondpos is clamped back to 99, so the range
			// narrows at the edge instead of sliding.
			if ((e.KeyCode == Keys.Right || e.KeyCode == Keys.Left ) && chartBox.LinkedWindowsMode== OBVENO.Types.LinkedWindowsMode.Histogram)  
			{
			   
				if (e.KeyCode == Keys.Right)
            {
                    chartBox._historyDiapason.Firspos += 1;
                    chartBox._historyDiapason.Secondpos += 1;
                }
                else
                {
                    chartBox._historyDiapason.Firspos -= 1;
                    chartBox._historyDiapason.Secondpos -= 1;
                }
                if (chartBox._historyDiapason.Firspos >= Candles.Count)
                {
                    chartBox._historyDiapason.Firspos = Candles.Count - 1;
                }
                if (chartBox._historyDiapason.Secondpos >= Candles.Count)
                {
                    chartBox._historyDiapason.Secondpos = Candles.Count - 1;
                }
                if (chartBox._historyDiapason.Firspos < 0)
                {
                    chartBox._historyDiapason.Firspos = 0;
                }
                if (chartBox._historyDiapason.Secondpos < 0)
                {
                    chartBox._historyDiapason.Secondpos = 0;
                }

                // The owner is told of the new range before the forced redraw.
                chartBox.OnHistDiapasonChanged();

                chartBox.DrawNow(true);
            }
		}
        /// <summary>
        /// Starts each pointer entry with no modifier held. If fast order entry was on, it is
        /// switched off together with SetTradingState(false).
        /// </summary>
        public void OnMouseEnter(EventArgs e) {

			_ctrlPressed = false;
			_pressedKey = null;

			if (chartBox.FastOrderEntryEnabled) {
				chartBox.FastOrderEntryEnabled = false;
				chartBox.SetTradingState(false);
			}
		}

		/// <summary>
		/// Ignored while the middle-button crosshair is held. Otherwise there are three modes:
		/// Shift scales rows, Ctrl changes bar width, and no modifier scrolls. MinOffset is at
		/// least 500 and caps the blank space that OffsetX may add to the right of the last candle.
		/// </summary>
		public void OnMouseWheell(int delta)
		{
			try
			{
				if (chartBox._pressedCrossHair.Pressed == true)
				{
					return;
				}

				int MinOffset = Math.Max(500, chartBox.DefaultoffsetX);

				if (_pressedKey != null)
				{
					if (_pressedKey.Shift)
					{
						// Until rows have been scaled by hand, Shift+wheel moves
						// Settings.ChartOffset by 10 per notch instead, lowering it when delta is
						// positive.
						if (chartBox.ИзменилиШиринуВРучную == false)
						{

							chartBox.Settings.ChartOffset = chartBox.Settings.ChartOffset - (10 * ((delta > 0) ? 1 : -1));
							chartBox.DrawNow(true);
							return;
						}

						// The step is a tenth of ВысотаСтрок, but never less than 0.1.
						double nshift = chartBox.ВысотаСтрок / 10;
						if (nshift < 0.1)
						{
							nshift = 0.1;
						}
						int direction = (delta > 0) ? 1 : -1;

						// count is half the change in how many rows fit in the cluster area
						// height, rounded by Convert.ToInt32. Moving НижняяЦена by it keeps the
						// middle of the view roughly in place. Example: height 400, ВысотаСтрок
						// 10, nshift 1, wheel up: (40 - 36.36) / 2 = 1.82, which rounds to 2.
						var count = Convert.ToInt32((chartBox.ОбластьОтрисовкиКластеров.Height / chartBox.ВысотаСтрок - chartBox.ОбластьОтрисовкиКластеров.Height / (chartBox.ВысотаСтрок + nshift)) / 2);
						if (direction == -1)
						{
							count = Convert.ToInt32((chartBox.ОбластьОтрисовкиКластеров.Height / (chartBox.ВысотаСтрок - nshift) - chartBox.ОбластьОтрисовкиКластеров.Height / chartBox.ВысотаСтрок) / 2);
						}



						// Shrinking is applied only if ВысотаСтрок stays at least 0.1, while
						// growing is always applied. Setting ИзменилиШиринуВРучную makes later
						// Shift+wheel keep scaling rows and enables vertical drag panning in
						// OnMouseMove.
						if (chartBox.ВысотаСтрок - nshift >= 0.1 || direction == 1)
						{
							chartBox.ВысотаСтрок = chartBox.ВысотаСтрок + nshift * direction;
							chartBox.ИзменилиШиринуВРучную = true;
							chartBox.НижняяЦена = chartBox.НижняяЦена + count * direction;
						}

						chartBox.DrawNow(true);
						return;
					}
				}

				if (_ctrlPressed)
				{
					// The step is a sixth of the current width, at least 1, so zooming speeds up
					// as bars get wider. Example: width 12 gives a step of 2, so the width becomes
					// 14 or 10. The width never drops below 1.
					int maxBarWidth = Convert.ToInt32(chartBox.ШиринаБаров / 6);
					if (maxBarWidth == 0)
					{
						maxBarWidth = 1;
					}

					if (delta > 0)
					{
						chartBox.ШиринаБаров += maxBarWidth;
					}
					else
					{
						chartBox.ШиринаБаров -= maxBarWidth;
					}

					if ((chartBox.ШиринаБаров) < 1)
					{
						chartBox.ШиринаБаров = 1;
					}

					chartBox.CheckTransFormCandles();
				}
				else
				{
					// The step is a tenth of the visible bar count, at least 1. Wheel up moves the
					// last visible candle forward. Any overshoot past the final candle becomes
					// right-side blank space at ШиринаБаров pixels per bar, capped at MinOffset.
					// Example: Count 100, index 98, step 5 gives 103, so 4 bars go into OffsetX.
					var div = Math.Max((int)(chartBox.КоличествоБаров / 10.0), 1);
					if (delta > 0)
					{
						chartBox.НомерПоследнейСвечки = chartBox.НомерПоследнейСвечки + div;
						if (chartBox.НомерПоследнейСвечки > Candles.Count - 1)
						{
							int nan = chartBox.НомерПоследнейСвечки - Candles.Count + 1;
							chartBox.OffsetX = chartBox.OffsetX + nan * chartBox.ШиринаБаров;
							if (chartBox.OffsetX > MinOffset)
							{
								chartBox.OffsetX = MinOffset;
							}
							chartBox.НомерПоследнейСвечки = Candles.Count - 1;
						}
					}
					else
					{
						// Wheel down first uses up the blank space down to a floor of 20 px. Only
						// when OffsetX is already at or below 20 does it move the last visible
						// candle back.
						if (chartBox.OffsetX > 20)
						{
							chartBox.OffsetX  = chartBox.OffsetX - div * chartBox.ШиринаБаров;
							if (chartBox.OffsetX < 20)
							{
								chartBox.OffsetX = 20;
							}
						}
						else
						{
							chartBox.НомерПоследнейСвечки = chartBox.НомерПоследнейСвечки - div;
						}
						
					}

					// Final clamp to the candle range, after the blank-space handling above.
					if (chartBox.НомерПоследнейСвечки < 0)
					{
						chartBox.НомерПоследнейСвечки = 0;
					}

					if (chartBox.НомерПоследнейСвечки > (Candles.Count - 1))
					{
						chartBox.НомерПоследнейСвечки = Candles.Count - 1;
					}
                    
					// Keeps the form's scrollbar in step with the new last visible candle.
					chartBox._chartForm.UpdateValueScroll(chartBox.НомерПоследнейСвечки);
				}

				chartBox.DrawNow(true);
			}
			catch (Exception ex)
			{
				// Any exception only logs its message at debug level. The redraw inside the try is
				// then skipped.
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		/// <summary>
		/// Any() stops at the first object that claims the press, trying trading objects in
		/// descending Size and then drawing objects in list order. A claimed press returns before
		/// the drag anchors below are reset.
		/// </summary>
		public void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				if (chartBox.TradingObjects.OrderByDescending(t => t.Size).Any(t => t.ProcessMouseDown(e)))
				{
					return;
				}

				if (chartBox.DrawingObjects.Any(t => t.ProcessMouseDown(e)))
				{
					return;
				}
				
				// Resets the selection and all three anchors to the press point, so drag deltas in
				// OnMouseMove start from here.
				selectedObject = null;
				_firstMove = e.Location;
				_lastMove = e.Location;
				ZeroLocation = e.Location;

				// Middle button starts a crosshair measurement. Both ends are set to the price and
				// bar that the last OnMouseMove computed.
				if (e.Button == MouseButtons.Middle)
				{
					selectedObject = chartBox._pressedCrossHair;
					chartBox._pressedCrossHair.Pressed = true;
					chartBox._pressedCrossHair.FirstPrice = chartBox._pressedCrossHair.SecondPrice = chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
					chartBox._pressedCrossHair.FirstBar = chartBox._pressedCrossHair.SecondBar = chartBox.НомерВыделенногоМышьюТрейда;
				}

				// Region checks run in order and later matches override earlier ones. The order is
				// chart area, right axis or bottom axis, then a panel border within 5 px of the
				// panel's top Y, then the first and then the second visible historical line, so
				// the last match wins.
				if (e.Button == MouseButtons.Left)
				{
					
					if (e.X < chartBox.ОбластьОтрисовкиКластеров.Width && e.Y < chartBox.Height - chartBox.ВысотаНижнейОси)
					{
						chartBox._selectedObject = SelectedObject.Chart;
					}
					else if (e.X > chartBox.ОбластьОтрисовкиКластеров.Width)
					{
						chartBox._selectedObject = SelectedObject.RightAxis;
					}
					else if (e.Y > chartBox.Height - chartBox.ВысотаНижнейОси)
					{
						chartBox._selectedObject = SelectedObject.BottomAxis;
					}

					IPanel panel = chartBox.GetPanelByY(e.Y);
					if (panel != null)
					{
						if (Math.Abs(e.Y - panel.Point.Y) < 5)
						{
							chartBox._selectedPanel = panel;
							chartBox._selectedObject = SelectedObject.Panel;
						}
					}

					if (chartBox.FirstHistoricalLine.Visible && chartBox.FirstHistoricalLine.ProcessMouseDown(e))
					{
						chartBox._selectedObject = SelectedObject.FirstHLine;
					}

					if (chartBox.SecondHistoricalLine.Visible && chartBox.SecondHistoricalLine.ProcessMouseDown(e))
					{
						chartBox._selectedObject = SelectedObject.SecondHLine;
					}
				}
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this,ex.Message);
			}
		}

		/// <summary>
		/// Unlike the press, the release is not short-circuited. It clears the crosshair and drag
		/// selection, then passes the release to every trading object, every drawing object and
		/// both historical lines.
		/// </summary>
		public void OnMouseUp(MouseEventArgs e)
		{
			try
			{
				chartBox._pressedCrossHair.Pressed = false;
	

				selectedObject = null;
				chartBox._selectedObject = SelectedObject.None;
				chartBox._selectedPanel = null;

				chartBox.TradingObjects.ForEach(x => x.ProcessMouseUp(e));
				var flag = false;
				chartBox.DrawingObjects.ForEach(x => flag = x.ProcessMouseUp(e));
				chartBox.FirstHistoricalLine.ProcessMouseUp(e);
				chartBox.SecondHistoricalLine.ProcessMouseUp(e);

			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		/// <summary>
		/// Converts pointer X into a candle index. The distance from the right edge, less OffsetX,
		/// plus the drag remainder additionalX, is divided by one bar slot. Example: right X 1000,
		/// e.X 880, OffsetX 20, additionalX 0, width 9, gap 1 gives (1000-880-20) / 10 = 10, so Н
		/// is 9 and y is НомерПоследнейСвечки - 9.
		/// </summary>
		public void OnMouseMove(MouseEventArgs e)
		{
			try
			{
				chartBox.IsMouseLeave = false;

				double xx1 = (chartBox.ПравыйВерхнийУгол.X - e.X - chartBox.OffsetX + chartBox.additionalX) / ((double)chartBox.ШиринаБаров + chartBox.РасстояниеМеждуБарами);
				var Н = Convert.ToInt32(Math.Ceiling(xx1)) - 1;

				if (xx1 < 0)
				{
					if (xx1 > -1)
					{
						Н = -1;
					}
				}

				int y = chartBox.НомерПоследнейСвечки - Н;

				// CurrentCandle keeps the unclamped index. НомерВыделенногоМышьюТрейда is clamped
				// below to a valid Candles index.
				chartBox.CurrentCandle = y;
                
				Cursor mCursor = chartBox.GetCursor(e);
				if (chartBox.Cursor != mCursor)
					chartBox.Cursor = mCursor;

				chartBox.НомерВыделенногоМышьюТрейда = y;
    
				if (chartBox.НомерВыделенногоМышьюТрейда < 0)
				{
					chartBox.НомерВыделенногоМышьюТрейда = 0;
				}

				if (chartBox.НомерВыделенногоМышьюТрейда >= Candles.Count())
				{
					chartBox.НомерВыделенногоМышьюТрейда = Candles.Count() - 1;
				}

				chartBox._номерСтолбцагдебыламышь = chartBox.НомерВыделенногоМышьюТрейда;
				chartBox.LastMousePosition = e.Location;

				// Price under the pointer: whole rows counted up from the bottom of the cluster
				// area, shifted by the vertical drag remainder and floored at 0. Example: height
				// 400, Y 350, additionalY 0, ВысотаСтрок 10 gives 5 rows, so the price is
				// НижняяЦена + 5.
				int ticks = (int)((chartBox.ОбластьОтрисовкиКластеров.Height - e.Y + chartBox.additionalY) / chartBox.ВысотаСтрок);
				if (ticks < 0)
				{
					ticks = 0;
				}
				chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь = chartBox.НижняяЦена + ticks;

				 
				if (chartBox.PaintingMode == OBVENO.Types.PaintingMode.Daily && OnGlobalCrosshairMove != null)
				{
					// The broadcast price is the hovered row value multiplied by ChartScale,
					// together with the start time of the clamped hovered candle.
					OnGlobalCrosshairMove(chartBox.Instrument, chartBox._spread ,chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь * chartBox.ChartScale, Candles[chartBox.НомерВыделенногоМышьюТрейда].BeginTime, chartBox);
				}

				
				// Trading objects other than OrderPlacer get the move, larger Size first. The
				// first that handles it hides OrderPlacer and resets every other trading object's
				// Size to 1, then the view is redrawn and the handler returns.
				bool flag = false;
				foreach(var obj in chartBox.TradingObjects.OrderByDescending(x=>x.Size).Where(x=>x.GetType() != typeof(OrderPlacer))) {
					if(obj.ProcessMouseMove(e)){
						flag = true;
						chartBox.OrderPlacer.Visible = false;
						chartBox.TradingObjects.Where(x=>x != obj).ToList().ForEach(x=>x.Size = 1);
						break;
					}
				}

				if (flag)
				{
					chartBox.DrawOnMouseMove();
					return;
				}

				// OrderPlacer is shown again, and gets the move, only when no other trading object
				// claimed it.
				chartBox.OrderPlacer.Visible = true;
				if (chartBox.OrderPlacer.ProcessMouseMove(e))
				{
					chartBox.DrawOnMouseMove();
					return;
				}

				if (chartBox.DrawingObjects.Any(obj => obj.ProcessMouseMove(e)))
				{
					chartBox.DrawOnMouseMove();
					return;
				}

				// Crosshair drag: Volume and Ask minus Bid are summed over the inclusive bar range
				// between the two ends, in either order, skipping indexes outside Candles.
				// Example: bars 5 and 3 sum candles 3, 4 and 5.
				if (selectedObject != null)
				{

					if (selectedObject.GetType() == typeof(PressedCrossHair))
					{
						chartBox._pressedCrossHair.SecondBar = chartBox.НомерВыделенногоМышьюТрейда;
						chartBox._pressedCrossHair.SecondPrice = chartBox.ТекущаяЦенаНаКоторуюНаведенаМышь;
						int volume = 0;
						int delta = 0;
						for (int i = Math.Min(chartBox._pressedCrossHair.FirstBar, chartBox._pressedCrossHair.SecondBar); i <= Math.Max(chartBox._pressedCrossHair.FirstBar, chartBox._pressedCrossHair.SecondBar); ++i)
						{
							if (i >= 0 && i < Candles.Count)
							{
								volume += Candles[i].Volume;
								delta += Candles[i].Ask - Candles[i].Bid;
							}
						}
						
						chartBox._pressedCrossHair.Volume = volume;
						chartBox._pressedCrossHair.Delta = delta;
					}
				}
				else
				{

					// A tenth of the bar width, at least 1. It is the step used for bottom-axis
					// dragging when bars are 20 px wide or less.
					var maxBarWidth = Convert.ToInt32(chartBox.ШиринаБаров / 10);
					if (maxBarWidth == 0)
					{
						maxBarWidth = 1;
					}

					// Dragging a panel border up grows the panel, since ZeroLocation.Y minus e.Y
					// is positive. The height is clamped to between 30 px and 80% of the box
					// height. Growing is allowed only while the cluster area is taller than 40 px,
					// while shrinking (moving down) is always allowed.
					if(chartBox._selectedPanel != null && chartBox._selectedObject == SelectedObject.Panel)
					{
						if (chartBox._selectedPanel.ShowDigits && 
							(chartBox.ОбластьОтрисовкиКластеров.Height > 40 || ZeroLocation.Y < e.Y))
						{
							chartBox._selectedPanel.Height += (ZeroLocation.Y - e.Y);
							if (chartBox._selectedPanel.Height < 30)
							{
								chartBox._selectedPanel.Height = 30;
							}
							if (chartBox._selectedPanel.Height > chartBox.Height * 0.8)
							{
								chartBox._selectedPanel.Height = (int)(chartBox.Height * 0.8);
							}
							ZeroLocation = new Point(e.X, e.Y);
						}
					}
					else if (y >= 0 && y < this.Candles.Count && e.X < chartBox.ОбластьОтрисовкиКластеров.Width)
					{
						if ((chartBox.FirstHistoricalLine.Visible && chartBox.FirstHistoricalLine.ProcessMouseMove(e)) ||
							(chartBox.SecondHistoricalLine.Visible && chartBox.SecondHistoricalLine.ProcessMouseMove(e)))
						{
							chartBox.OnHistogramIntervalChanged();
							chartBox.DrawOnMouseMove();
							return;
						}
					}

					
				
					if (selectedObject == null)
					{

                        int dx = e.X - _lastMove.X;

                        var dy = e.Y - _lastMove.Y;

                        int MinOffset = Math.Max(500, chartBox.DefaultoffsetX);

						// Chart-area pan: horizontal movement builds up in additionalX, and dn
						// counts whole bar slots of ШиринаБаров + 1 px. Once OffsetX has reached
						// MinOffset, leftward movement is dropped and additionalX is kept from
						// going negative.
						if (chartBox._selectedObject == SelectedObject.Chart)
						{

							int dx2 = e.X - _lastMove.X;
							if (dx2 < 0 && chartBox.OffsetX >= MinOffset)
							{
								dx2 = 0;
							}
							chartBox.additionalX += dx2;

							if (chartBox.OffsetX >= MinOffset)
                            {
                                if(chartBox.additionalX < 0)
                                    chartBox.additionalX = 0; 
							}

							int dn = chartBox.additionalX / (chartBox.ШиринаБаров + 1);

							// This branch runs only with OffsetX at exactly 20 and bars wider than
							// 19 px. Example: width 30, additionalX 25 gives dn 0, so additionalX
							// becomes 25 - 31 = -6 and the last visible index drops by one.
							if (dn == 0 && chartBox.additionalX >= 20 && chartBox.OffsetX == 20) {
                                //ждем пока мышь не будет сдвинута на полный размер бара
                                //вычитаем накопленный остаток
                                chartBox.additionalX = chartBox.additionalX - chartBox.ШиринаБаров - 1;

                                //включаем последнюю свечу в диапазон
                                chartBox.НомерПоследнейСвечки--;

                                if (chartBox.НомерПоследнейСвечки < 0)
                                {
                                    chartBox.НомерПоследнейСвечки = 0;
                                }

                                if (chartBox.НомерПоследнейСвечки > Candles.Count - 1)
                                {
                                    int bar = chartBox.НомерПоследнейСвечки - Candles.Count + 1;
                                    chartBox.OffsetX = chartBox.OffsetX + bar * chartBox.ШиринаБаров;
                                    if (chartBox.OffsetX > MinOffset)
                                    {
                                        chartBox.OffsetX = MinOffset;
                                    }
                                    chartBox.НомерПоследнейСвечки = Candles.Count - 1;
                                }

                                chartBox._chartForm.UpdateValueScroll(chartBox.НомерПоследнейСвечки);
                            }

                            // Right drag first uses up blank space down to 20 px, otherwise it
                            // moves the last visible candle back by dn. The remainder stays in
                            // additionalX. Example: width 9, additionalX 23 gives dn 2 and leaves
                            // 3.
                            if (dn > 0)//сдвинули на ширину одного и более баров
                            {
                                chartBox.additionalX = chartBox.additionalX - dn * (chartBox.ШиринаБаров + 1);
                                if (chartBox.OffsetX > 20)
                                {
                                    chartBox.OffsetX = chartBox.OffsetX - dn * chartBox.ШиринаБаров;
                                    if (chartBox.OffsetX < 20)
                                    {
                                        chartBox.OffsetX = 20;
                                    }
                                }
                                else
                                {
                                    chartBox.НомерПоследнейСвечки = chartBox.НомерПоследнейСвечки - dn;
                                }


                                if (chartBox.НомерПоследнейСвечки < 0)
                                {
                                    chartBox.НомерПоследнейСвечки = 0;
                                }

                                if (chartBox.НомерПоследнейСвечки > Candles.Count - 1)
                                {
                                    int bar = chartBox.НомерПоследнейСвечки - Candles.Count + 1;
                                    chartBox.OffsetX = chartBox.OffsetX + bar * chartBox.ШиринаБаров;
                                    if (chartBox.OffsetX > MinOffset)
                                    {
                                        chartBox.OffsetX = MinOffset;
                                    }
                                    chartBox.НомерПоследнейСвечки = Candles.Count - 1;
                                }

                                chartBox._chartForm.UpdateValueScroll(chartBox.НомерПоследнейСвечки);
                            }

                            // Integer division truncates toward zero, so this runs only once
                            // additionalX reaches at least one full slot to the left. Overshoot
                            // past the final candle becomes blank space, as in the wheel handler.
                            if (dn < 0)//сдвинули на ширину одного и более баров но левее
                            {
                                dn = -dn;
                                chartBox.additionalX = chartBox.additionalX + dn * (chartBox.ШиринаБаров + 1);
                                chartBox.НомерПоследнейСвечки = chartBox.НомерПоследнейСвечки + dn;

                                if (chartBox.НомерПоследнейСвечки < 0)
                                {
                                    chartBox.НомерПоследнейСвечки = 0;
                                }

                                if (chartBox.НомерПоследнейСвечки > Candles.Count - 1)
                                {
                                    int bar = chartBox.НомерПоследнейСвечки - Candles.Count + 1;
                                    chartBox.OffsetX = chartBox.OffsetX + bar * chartBox.ШиринаБаров;
                                    if (chartBox.OffsetX > MinOffset)
                                    {
                                        chartBox.OffsetX = MinOffset;
                                    }
                                    chartBox.НомерПоследнейСвечки = Candles.Count - 1;
                                }

                                chartBox._chartForm.UpdateValueScroll(chartBox.НомерПоследнейСвечки);
                            }

                        }

						// Bottom-axis drag. Above 20 px, the width changes by the raw pixel delta,
						// so dragging right narrows the bars. At 20 px or less, it changes by one
						// maxBarWidth step only after the pointer has moved more than a step away
						// from _firstMove. Example: width 10, step 1, pointer 2 px left of the
						// anchor gives 11.
						if (chartBox._selectedObject == SelectedObject.BottomAxis)
						{
							if (chartBox.ШиринаБаров > 20)
							{
								chartBox.ШиринаБаров = chartBox.ШиринаБаров - dx;
								if (chartBox.ШиринаБаров < 1)
								{
									chartBox.ШиринаБаров = 1;
								}
							}
							else
							{
								if (e.X + maxBarWidth < _firstMove.X)
								{
									chartBox.ШиринаБаров = chartBox.ШиринаБаров + maxBarWidth;
									_firstMove = e.Location;
								}
								if (e.X - maxBarWidth > _firstMove.X)
								{
									chartBox.ШиринаБаров = chartBox.ШиринаБаров - maxBarWidth;
									if (chartBox.ШиринаБаров < 1)
									{
										chartBox.ШиринаБаров = 1;
									}
									_firstMove = e.Location;
								}
							}
						}

						// Updated after both the pan and axis handling, so the next move's dx and
						// dy are relative to this one.
						_lastMove = e.Location;

						double shift = chartBox.ВысотаСтрок / 10;
						if (shift < 0.1)
						{
							shift = 0.1;
						}
						if (shift < 0.05)
						{
							shift = 0.05;
						}

						// Vertical pan in the chart area works only after rows were scaled by
						// hand. The Y movement builds up in additionalY, and whole rows move
						// НижняяЦена up when dragging down. Example: ВысотаСтрок 10, additionalY
						// 25 gives 2 rows, so НижняяЦена + 2 and a remainder of 5.
						if (e.X < chartBox.ОбластьОтрисовкиКластеров.Width && ((int)chartBox._selectedObject == 0) && chartBox.ИзменилиШиринуВРучную)
						{
							chartBox.additionalY += dy;
							int pTicks = (int)(chartBox.additionalY / chartBox.ВысотаСтрок);
							if (pTicks != 0)
							{
								chartBox.НижняяЦена = chartBox.НижняяЦена + pTicks;
								chartBox.additionalY = chartBox.additionalY - ((int)(pTicks * chartBox.ВысотаСтрок));
							}
						}
						else if ((e.Y < chartBox.ОбластьОтрисовкиКластеров.Height && (chartBox._selectedObject == SelectedObject.RightAxis)))
						{

							// Right-axis drag spreads the pixels moved up since ZeroLocation
							// across _количествоЦен rows. The change is applied only when half the
							// change in the visible row count is at least one whole row. Example:
							// height 400, ВысотаСтрок 10, 40 rows, drag up 40 px gives 11 and
							// 36.36 rows, so the shift is -1 and НижняяЦена rises by 1.
							shift = ZeroLocation.Y - e.Y;
							double upВысотаСтрок = chartBox.ОбластьОтрисовкиКластеров.Height / chartBox.ВысотаСтрок;
							double nextВысотаСтрок = (chartBox.ВысотаСтрок * chartBox._количествоЦен + shift) / chartBox._количествоЦен;
							double nextCount = chartBox.ОбластьОтрисовкиКластеров.Height / nextВысотаСтрок;

							var вертикальнеСмещениеСтрок = (int)((nextCount - upВысотаСтрок) / 2d);
							if (вертикальнеСмещениеСтрок != 0)
							{
								chartBox.ВысотаСтрок = nextВысотаСтрок;
								ZeroLocation = e.Location;
								chartBox.ИзменилиШиринуВРучную = true;

								chartBox.НижняяЦена = chartBox.НижняяЦена - вертикальнеСмещениеСтрок;
							}
						}
					}

					// After any drag, CheckTransFormCandles runs and the row height is floored at
					// 0.1, which covers the right-axis scaling above.
					chartBox.CheckTransFormCandles();

					if (chartBox.ВысотаСтрок < 0.1)
					{
						chartBox.ВысотаСтрок = 0.1;
					}
				}

				chartBox.DrawOnMouseMove();
			}
			catch (Exception ex)
			{
				LoggerHelper.LogDebug(this, ex.Message);
			}
		}

		/// <summary>
		/// Takes focus, then sorts both object lists by ascending Size. TradingObjects is refilled
		/// in place under its lock, so the same list instance is kept, while DrawingObjects is
		/// replaced with a new list.
		/// </summary>
		public void OnMouseClick(MouseEventArgs e)
		{
			chartBox._chartForm.SetFocus();

			chartBox.DrawingObjects = chartBox.DrawingObjects.OrderBy(x => x.Size).ToList();
			lock (chartBox.TradingObjects)
			{
				var sortedTrading = chartBox.TradingObjects.OrderBy(x => x.Size).ToList();
				chartBox.TradingObjects.Clear();
				chartBox.TradingObjects.AddRange(sortedTrading);
			}

			// Dispatch order: trading objects except OrderPlacer, largest first, then OrderPlacer,
			// then drawing objects, then the left-button areas below.
			foreach (var obj in chartBox.TradingObjects.OrderByDescending(x => x.Size).Where(x=>x.GetType() != typeof(OrderPlacer)))
			{
				if (obj.ProcessMouseClick(e))
				{
					return;
				}
			}

            if (chartBox.OrderPlacer.ProcessMouseClick(e))
            {
                return;
            }

			if (chartBox.DrawingObjects.Any(obj => obj.ProcessMouseClick(e)))
			{
				return;
			}

			if (e.Button == MouseButtons.Left)
			{
				//panels
				var panel = chartBox.GetPanelByY(e.Y);
				if (panel != null)
				{
					// A zero-width close rectangle means the panel has no close button. Both
					// bounds of the hit test are inclusive.
					Rectangle cr = panel.CloseRectangle;
					if (cr.Width != 0)
					{
						if (e.X >= panel.CloseRectangle.X && e.X <= panel.CloseRectangle.X + panel.CloseRectangle.Width)
						{
							if (e.Y >= panel.CloseRectangle.Y && e.Y <= (panel.CloseRectangle.Y + panel.CloseRectangle.Height))
							{
								chartBox.RemovePanel(panel);
							}
						}
					}
				}

				//Scroll to 
				if ((e.X >= chartBox.ОбластьОтрисовкиКластеров.Width - 30 && e.X <= chartBox.ОбластьОтрисовкиКластеров.Width - 10) && (e.Y >= 5 && e.Y <= 25))
				{
					// A 20 by 20 px spot near the top right of the cluster area, X from width-30
					// to width-10 and Y from 5 to 25, jumps to the last candle without forcing a
					// recenter.
					ScrollTobeginingOfChart(false);
					return;
				}

                //optimize size
                if (e.X > chartBox.Width - 15 && e.Y < 15)
				{
					// Top-right 15 px corner of the box. The first click clears the hand-scaled
					// flag, so Shift+wheel goes back to adjusting ChartOffset and vertical drag
					// panning stops. A click while the flag is already clear resets ChartOffset to
					// 30.
					if (chartBox.ИзменилиШиринуВРучную)
					{
						chartBox.ИзменилиШиринуВРучную = false;
						return;
					}

					if (chartBox.Settings.ChartOffset != 30)
					{
						chartBox.Settings.ChartOffset = 30;
					}
					return;
				}
                if (chartBox.FirstHistoricalLine.Visible && chartBox.FirstHistoricalLine.ProcessMouseClick(e))
                {
                    return;
                }

				if (chartBox.SecondHistoricalLine.Visible && chartBox.SecondHistoricalLine.ProcessMouseClick(e))
				{
					return;
				}


                // Histogram mode: the hovered index is clamped. The first click sets Firspos and
                // the second sets Secondpos and reports the new range. Later clicks do nothing
                // until Escape clears the selection.
                if (chartBox.LinkedWindowsMode == OBVENO.Types.LinkedWindowsMode.Histogram)
				{
                    

                    if (chartBox.НомерВыделенногоМышьюТрейда < 0)
					{
						chartBox.НомерВыделенногоМышьюТрейда = 0;
					}

					if (chartBox.НомерВыделенногоМышьюТрейда >= Candles.Count)
					{
						chartBox.НомерВыделенногоМышьюТрейда = Candles.Count - 1;
					}

					if (chartBox._historyDiapason.FirstBarSelected == false)
					{
						chartBox._historyDiapason.FirstBarSelected = true;
                        chartBox._historyDiapason.Firspos = chartBox.НомерВыделенногоМышьюТрейда;
                    }

					else if (chartBox._historyDiapason.SecondBarSelected == false)
					{
						chartBox._historyDiapason.SecondBarSelected = true; 
                        chartBox._historyDiapason.Secondpos = chartBox.НомерВыделенногоМышьюТрейда;

                        //если нужно создать гистограмму
                        if (chartBox._historyDiapason.Firspos != -1 && chartBox._historyDiapason.Secondpos != -1) {
                            chartBox.OnHistDiapasonChanged();
						}
                    }

				}
			}
            
            // Reached only when no object or area above returned first.
            if (e.Button == MouseButtons.Right)
            {
                chartBox._chartForm.ShowContextMenu(e.X, e.Y);
            }
		}

		/// <summary>
		/// Moves the view so the last candle is the rightmost visible one, and resets the blank
		/// space and drag remainder. НижняяЦена is recentred on _lastPrice when forced, or when
		/// _lastPrice lies outside НижняяЦена to НижняяЦена + _количествоЦен. Example: 40 rows and
		/// last price 1000 give 980.
		/// </summary>
		public void ScrollTobeginingOfChart(bool ForceCenterChart)
		{
			chartBox.НомерПоследнейСвечки = Candles.Count - 1;
			chartBox._chartForm.UpdateValueScroll(chartBox.НомерПоследнейСвечки);
			chartBox.OffsetX = chartBox.DefaultoffsetX;
            chartBox.additionalX = 0;

			if (ForceCenterChart || (chartBox._lastPrice < chartBox.НижняяЦена || chartBox._lastPrice > chartBox.НижняяЦена + chartBox._количествоЦен))
			{
				chartBox.НижняяЦена = chartBox._lastPrice - (chartBox._количествоЦен / 2);
			}	
		}
		
		/// <summary>
		/// Unlike a single click, OrderPlacer is included with the trading objects here. Both
		/// historical lines get the double click whether or not they are visible.
		/// </summary>
		public void OnMouseDoubleClick(MouseEventArgs e)
		{
			foreach (var obj in chartBox.TradingObjects.OrderByDescending(x => x.Size))
			{
				if (obj.ProcessMouseDoubleClick(e))
				{
					return;
				}
			}

			if (chartBox.DrawingObjects.Any(obj => obj.ProcessMouseDoubleClick(e)))
			{
				return;
			}


			if (chartBox.FirstHistoricalLine.ProcessMouseDoubleClick(e))
			{
				return;
			}

			if (chartBox.SecondHistoricalLine.ProcessMouseDoubleClick(e))
			{
				return;
			}
		}

		/// <summary>
		/// Reads chartBox.Candles on every access, so each check sees the current list.
		/// </summary>
		private List<Candle> Candles
		{
			get { return chartBox.Candles; }
		}
	}
}
