/*
 * Turns keyboard, wheel and mouse events of one chart into changes of the view parameters, layout
 * and data reached through the ChartCore given to the constructor, and reports the results through
 * events such as CallDraw, UpdateScrollValue and UpdateCursor. Mouse events are offered first to
 * trading objects, then to drawing objects and the start and end markers. Only when none of them
 * handles an event does the worker scroll, zoom, resize panels or move the crosshair itself.
 * OnMouseDown records a drag mode and reference points that OnMouseMove uses until OnMouseUp
 * clears them. OnMouseMove also keeps its last event so the wheel handler can replay it. The
 * crosshair position is shared between workers through a static event, which each instance joins
 * in its constructor and leaves in Unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.Types;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using ChartWindows;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace SyveFen.Chartingg
{
public class ChartBoxKeysAndMouseWorker
{
	/// <summary>
	/// Last key pressed; any key-up clears it. The wheel handler reads it to detect Shift.
	/// </summary>
	public KeyEventArgs PressedKey;
	public bool CtrlPressed;
	public IPanel MouseOverPanel;
	/// <summary>
	/// Drag mode chosen in OnMouseDown; OnMouseMove acts on it and OnMouseUp resets it to None.
	/// </summary>
	private SelectedObject StateOnMouseDown = SelectedObject.None;
	/// <summary>
	/// Despite its name, OnMouseMove overwrites this on every move, so deltas computed from it are
	/// relative to the previous mouse position, not to the press point.
	/// </summary>
	private Point StateOnMouseDownMouseMiddleDown;
	/// <summary>
	/// Reference point for panel-border and right-axis drags; it moves only when one of those drags
	/// applies a change, so small movements accumulate.
	/// </summary>
	private Point StateOnMouseDownMouseResizePanel;
	/// <summary>
	/// Reference point for step-wise candle width changes on the bottom axis.
	/// </summary>
	private Point StateOnMouseDownMouseRightDown;
	/// <summary>
	/// Only ever set to the crosshair, by a middle-button press, so OnMouseMove knows it is
	/// measuring a range.
	/// </summary>
	private object SelectedItem;
	/// <summary>
	/// Replayed by OnMouseWheell so the bar and price under the cursor are recomputed after the
	/// view changes.
	/// </summary>
	private MouseEventArgs lastMouseMove;
	private IPanel PressedPanel;
	/// <summary>
	/// Bar index under the cursor, clamped to the candle list; GlobalCrosshairMoved also writes it.
	/// </summary>
	public int НомерСтолбцагдебыламышь;
	private readonly ChartCore core;
	/// <summary>
	/// Column under the cursor, counted from the right edge of the candles; -1 means the cursor is
	/// to the right of them.
	/// </summary>
	public int НомерОтображенногоСтолбца;
	public bool IsMouseUnderCandles;
	/// <summary>
	/// Static, so every worker receives every other worker's crosshair moves while subscribed.
	/// </summary>
	public static event Action<Instrument2, SpreadCalculator, int, DateTime, ChartCore> OnGlobalCrosshairMove;

	public event Action<bool> TradingFromChartStateChanged;
	public event Action<Cursor> UpdateCursor;
	public event Action<int> UpdateScrollValue;
	public event Action<ChartControl.ChartChangedArgs> CallDraw;
	public event Action<int,int> CallContextMenu;
	public event Action<IPanel> OpenIndicatorSettings;

	public ChartBoxKeysAndMouseWorker(ChartCore core)
	{
		this.core = core;
		// The static event keeps a reference to this worker until Unsubscribe removes it.
		OnGlobalCrosshairMove += this.GlobalCrosshairMoved;
	}

	private TradingManager TradingManager
	{
		get
		{
			return this.core.TradingManager;
		}
	}
	private ChartLayout Coordinates
	{
		get
		{
			return this.core.Coordinates;
		}
	}
	private ChartDataManager Data
	{
		get
		{
			return this.core.Data;
		}
	}
	private TimeAndSalesSettings Parameters
	{
		get
		{
			return this.core.Parameters;
		}
	}
	private List<Candle> Candles
	{
		get
		{
			return this.Data.Candles;
		}
	}
	
    public void KeyUpp(KeyEventArgs e)
    {
        // Clears both fields whichever key was released, so a held Ctrl is forgotten as soon as
        // any key goes up.
        PressedKey = null;
        CtrlPressed = false;
    }

    public void KeyDownn(KeyEventArgs e)
    {
        try
        {
            // Marks every key as handled, including keys this method ignores.
            e.Handled = true;
            PressedKey = e;

            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                CtrlPressed = true;

            // Escape clears the histogram range selection; -1 in both ends is the empty state that
            // OnMouseClick fills again.
            if (e.Key == Key.Escape)
            {
                Data.VisibleRange.Firspos = -1;
                Data.VisibleRange.Secondpos = -1;
                CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.MousePositionChanged);
            }

            // In Histogram mode the arrows move both ends of the range by one candle, then clamp
            // each end to 0..Candles.Count-1. For example, Firspos 0 with Left pressed becomes -1
            // and is clamped back to 0.
            if (e.Key == Key.Right || e.Key == Key.Left)
            {
                if (Parameters.linkedWindowsMode == LinkedWindowsMode.Histogramm)
                {
                    if (e.Key == Key.Right)
                    {
                        Data.VisibleRange.Firspos++;
                        Data.VisibleRange.Secondpos++;
                    }
                    else
                    {
                        Data.VisibleRange.Firspos--;
                        Data.VisibleRange.Secondpos--;
                    }

                    if (Data.VisibleRange.Firspos >= Candles.Count)
                        Data.VisibleRange.Firspos = Candles.Count - 1;
                    if (Data.VisibleRange.Secondpos >= Candles.Count)
                        Data.VisibleRange.Secondpos = Candles.Count - 1;

                    if (Data.VisibleRange.Firspos < 0)
                        Data.VisibleRange.Firspos = 0;
                    if (Data.VisibleRange.Secondpos < 0)
                        Data.VisibleRange.Secondpos = 0;

                    Data.UpdateVisibleRange();
                    CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.Histogram);
                }
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogError(this, string.Empty, ex);
        }
    }

    public void OnMouseEnter(EventArgs e)
    {
        // Resets key state on entry so a modifier held when the pointer left the chart does not
        // carry over into wheel handling, and switches fast order entry off.
        CtrlPressed = false;
        PressedKey = null;

        if (TradingManager.FastOrderEntryEnabled)
        {
            TradingManager.FastOrderEntryEnabled = false;
            TradingFromChartStateChanged.SafeInvoke(false);
        }
    }

	public void OnMouseWheell(int delta)
	{
		try
		{
			// The wheel is ignored while the crosshair range is being dragged with the middle
			// button.
			if (Data.CrossHair.Pressed)
				return;

			// Limit on empty space to the right of the last candle, never below 500 pixels.
			var historyMaxOffsetX = Math.Max(500, Parameters.DefaultoffsetX);

			// With Shift held and no labels shown, the wheel moves ChartOffset by 10; wheel up
			// decreases it.
			if (PressedKey != null && (PressedKey.Key == Key.LeftShift || PressedKey.Key == Key.RightShift))
			{
				if (!Parameters.showLabels)
					Parameters.Settings.ChartOffset -= (10 * (delta > 0 ? 1 : -1));
				else
				{
					// With labels shown, the row height changes by a tenth of itself, never by
					// less than 0.1.
					var offsetY = Parameters.ВысотаСтрок/10.0;
					if (offsetY < 0.1)
						offsetY = 0.1;

					var dir = delta > 0 ? 1 : -1;
					// gridStep moves by half the change in visible row count so the view stays
					// centred. For example, height 400 and row height 10 with offsetY 1 gives (40
					// - 36.36)/2, which rounds to 2.
					var shift = Convert.ToInt32(
						(Coordinates.plotArea.Height/Parameters.ВысотаСтрок -
						 Coordinates.plotArea.Height/(Parameters.ВысотаСтрок + offsetY))/2.0);
					if (dir == -1)
						shift = Convert.ToInt32(
							(Coordinates.plotArea.Height/(Parameters.ВысотаСтрок - offsetY) -
							 Coordinates.plotArea.Height/Parameters.ВысотаСтрок)/2.0);

					// The row height is only decreased while the result stays at or above 0.1.
					if (Parameters.ВысотаСтрок - offsetY < 0.1 && dir != 1)
					{
					}
					else
					{
						Parameters.ВысотаСтрок = Parameters.ВысотаСтрок + offsetY*dir;

						Parameters.showLabels = true;
						Parameters.gridStep = Parameters.gridStep + shift*dir;
					}
				}
			}
			else
			{
				if (CtrlPressed)
				{
					// Ctrl+wheel changes candle width by about a sixth of itself, at least 1. For
					// example, width 30 gives 35 or 25, and width 4 gives 5 or 3.
					var scale = Convert.ToInt32(Parameters.candleCount/6);
					if (scale == 0)
						scale = 1;

					if (delta > 0)
						Parameters.candleCount += scale;
					else
						Parameters.candleCount -= scale;

					if (Parameters.candleCount <= 0)
						Parameters.candleCount = 1;

					Parameters.TryAutoTransform();
				}
				else
				{
					// Plain wheel scrolls by priceMultiplier/10 candles, at least one.
					var step = Math.Max((int)(Parameters.priceMultiplier/10.0), 1);
					if (delta > 0)
					{
						// Wheel up moves toward newer candles; any overshoot past the last candle
						// becomes empty space in maxCandles, candleCount pixels per candle, capped
						// at historyMaxOffsetX.
						Parameters.НомерПоследнейСвечки += step;
						if (Parameters.НомерПоследнейСвечки > Candles.Count - 1)
						{
							var diff = Parameters.НомерПоследнейСвечки - Candles.Count + 1;
							Parameters.maxCandles += diff*Parameters.candleCount;
							if (Parameters.maxCandles > historyMaxOffsetX)
								Parameters.maxCandles = historyMaxOffsetX;

							Parameters.НомерПоследнейСвечки = Candles.Count - 1;
						}
					}
					else
					{
						// Wheel down first shrinks the empty space down to 20 pixels, and only
						// then moves toward older candles.
						if (Parameters.maxCandles > 20)
						{
							Parameters.maxCandles -= step*Parameters.candleCount;
							if (Parameters.maxCandles < 20)
								Parameters.maxCandles = 20;
						}
						else
						{
							Parameters.НомерПоследнейСвечки -= step;
						}
					}

					// The final clamp keeps the last-visible index inside the candle list
					// whichever branch ran.
					if (Parameters.НомерПоследнейСвечки < 0)
						Parameters.НомерПоследнейСвечки = 0;
					if (Parameters.НомерПоследнейСвечки > Candles.Count - 1)
						Parameters.НомерПоследнейСвечки = Candles.Count - 1;

					UpdateScrollValue.SafeInvoke(Parameters.НомерПоследнейСвечки);
				}
			}

			OnMouseMove(lastMouseMove); // обновляем текущие координаты
			
			// обновляем график (оффсеты, координаты и т.п.)
			CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
		}
	}

	public void OnMouseDown(MouseEventArgs e)
	{
		try
		{
			// Trading objects are tried largest Size first; Any stops at the first one that takes
			// the press, and that object consumes the event.
			lock (this.TradingManager.TradingObjects)
			{
				if (this.TradingManager.TradingObjects.OrderByDescending((DrawingObject c) => c.Size).Any((DrawingObject x) => x.ProcessMouseDown(e)))
				{
					CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.TradingObjects);
					return;
				}
			}

			if (Data.DrawingObjects.Any((DrawingObject x) => x.ProcessMouseDown(e)))
			{
				CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
				return;
			}

			this.SelectedItem = null;
			// All three reference points start at the press location; later moves update them
			// separately.
			this.StateOnMouseDownMouseMiddleDown = e.Location;
			this.StateOnMouseDownMouseRightDown = e.Location;
			this.StateOnMouseDownMouseResizePanel = e.Location;
			if (e.Button == MouseButtons.Middle)
			{
				// Middle button starts a crosshair range anchored at the price row and bar that
				// the last OnMouseMove stored in topMargin and bottomMargin.
				this.SelectedItem = this.Data.CrossHair;
				this.Data.CrossHair.Pressed = true;
				this.Data.CrossHair.FirstPrice = (this.Data.CrossHair.SecondPrice = Parameters.topMargin);
				this.Data.CrossHair.FirstBar = (this.Data.CrossHair.SecondBar = Parameters.bottomMargin);
			}
			else if (e.Button == MouseButtons.Left)
			{
				// Left button picks a drag mode by region: plot area, right axis, or bottom axis.
				// A point exactly on the plot width boundary gets none of the three.
				if (e.X < Coordinates.plotArea.Width && e.Y < Coordinates.overflowMarker - Parameters.defaultLength)
				{
					this.StateOnMouseDown = SelectedObject.Chart;
				}
				else if (e.X > Coordinates.plotArea.Width)
				{
					this.StateOnMouseDown = SelectedObject.RightAxis;
				}
				else if (e.Y > Coordinates.overflowMarker - Parameters.defaultLength)
				{
					this.StateOnMouseDown = SelectedObject.BottomAxis;
				}

				IPanel panel = this.Data.FindPanelAt(e.Y, Parameters.barsType);
				if (panel != null)
				{
					// перемещение границы между панелями
					if (Math.Abs(e.Y - panel.Point.Y) < 5)
					{
						this.PressedPanel = panel;
						this.StateOnMouseDown = SelectedObject.Panel;
					}
				}

				// Marker hits are checked last, so they take priority over the region and the
				// panel border.
				if (this.Data.StartMarker.IsVisible && this.Data.StartMarker.ProcessMouseDown(e))
				{
					this.StateOnMouseDown = SelectedObject.FirstHLine;
				}
				if (this.Data.EndMarker.IsVisible && this.Data.EndMarker.ProcessMouseDown(e))
				{
					this.StateOnMouseDown = SelectedObject.SecondHLine;
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
		}
	}

	public void OnMouseUp(MouseEventArgs e)
	{
		try
		{
			// Drag state is cleared before objects are notified, so it is reset even when an
			// object handles the release.
			this.Data.CrossHair.Pressed = false;
			this.SelectedItem = null;
			this.StateOnMouseDown = SelectedObject.None;
			this.PressedPanel = null;

			lock (this.TradingManager.TradingObjects)
			{
				// Any stops at the first trading object or drawing object that reports a change;
				// both markers always get the release.
				if (this.TradingManager.TradingObjects.Any((DrawingObject x) => x.ProcessMouseUp(e)))
				{
					this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.TradingObjects);
				}
			}

			if (this.Data.DrawingObjects.Any((DrawingObject x) => x.ProcessMouseUp(e)))
			{
				this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
			}

			this.Data.StartMarker.ProcessMouseUp(e);
			this.Data.EndMarker.ProcessMouseUp(e);
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
		}
	}

	public void OnMouseMove(MouseEventArgs e)
	{
		try
		{
			this.lastMouseMove = e;
			// Disabled on every move; GlobalCrosshairMoved does the same.
			Coordinates.isEnabled = false;

			// Column from the right edge: pixels from the anchor, minus the empty margin and
			// sub-candle padding, divided by column width. For example, anchor 800, X 770,
			// maxCandles 20, paddingTop 0, candleCount 8 and clusterWidth 2 give 10/10 = 1, so
			// column 0.
			var column = (Coordinates.anchorPoint.X - lastMouseMove.X - Parameters.maxCandles + Coordinates.paddingTop) /
			             ((double) Parameters.candleCount + (double) Parameters.clusterWidth);
			this.НомерОтображенногоСтолбца = Convert.ToInt32(Math.Ceiling(column)) - 1;
			if (column < 0.0 && column > -1.0)
				this.НомерОтображенногоСтолбца = -1;
			this.IsMouseUnderCandles = this.НомерОтображенногоСтолбца >= 0;

			// Bar index is the last visible candle minus the column. For example,
			// НомерПоследнейСвечки 99 and column 2 give bar 97.
			var mouseOverBar = Parameters.НомерПоследнейСвечки - this.НомерОтображенногоСтолбца;
			Parameters.candleSpacing = mouseOverBar;

			// обновляем cursor
			var cursor = core.GetCursor(e);
			this.UpdateCursor.SafeInvoke(cursor);

			// определяем бар под курсором
			Parameters.bottomMargin = mouseOverBar;
			if (Parameters.bottomMargin < 0)
			{
				Parameters.bottomMargin = 0;
				this.IsMouseUnderCandles = false;
			}
			if (Parameters.bottomMargin >= Candles.Count)
			{
				Parameters.bottomMargin = Candles.Count - 1;
			}

			this.НомерСтолбцагдебыламышь = Parameters.bottomMargin;
			Parameters.origin = e.Location;

			// определяем цену под курсором
			var num = (int)((Coordinates.plotArea.Height - e.Y + Coordinates.bottomPadding) / Parameters.ВысотаСтрок);
			if (num < 0)
			{
				num = 0;
			}
			Parameters.topMargin = Parameters.gridStep + num;

			// Only free moves are broadcast, not drags. The price is multiplied by ChartScale so
			// receivers can divide by their own scale.
			if (Parameters.paintingMode == PaintingMode.SynchChartsWithCrosshair &&
			    this.Parameters.bottomMargin >= 0 && this.StateOnMouseDown == SelectedObject.None)
			    OnGlobalCrosshairMove.SafeInvoke(this.Data.Instrument, this.Data.LiveSource,
			        this.Parameters.topMargin * this.Parameters.ChartScale,
			        Candles[this.Parameters.bottomMargin].BeginTime, this.core);

			bool refreshChart = false;

			lock (this.TradingManager.TradingObjects)
			{
				// Trading objects except the order placer are tried largest Size first. The first
				// one that changes hides the order placer, resets every other trading object's
				// Size to 1.0, and stops the loop.
				var trading = this.TradingManager.TradingObjects
					.OrderByDescending((DrawingObject c) => c.Size)
					.Where(c => c.GetType() != typeof(OrderPlacer));
				foreach (var c in trading)
				{
					if (c.ProcessMouseMove(e))
					{
						refreshChart = true;
						this.TradingManager.OrderPlacer.Visible = false;

						lock (TradingManager.TradingObjects)
						{
							TradingManager.TradingObjects.Where(x => !ReferenceEquals(x, c)).ToList().ForEach(x => x.Size = 1.0);
							break;
						}
					}
				}
			}

			if (refreshChart)
			{
				this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
			}
			else
			{
				// The order placer is shown again and tried only when no other trading object
				// reacted.
				this.TradingManager.OrderPlacer.Visible = true;
				refreshChart = this.TradingManager.OrderPlacer.ProcessMouseMove(e);
				if (refreshChart)
				{
					this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
				}
				else
				{
					refreshChart = this.Data.DrawingObjects.Any((DrawingObject x) => x.ProcessMouseMove(e));
					if (refreshChart)
					{
						this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
					}
					else
					{
						if (this.SelectedItem != null)
						{
							// While the middle button is held, the range end follows the cursor.
							// Volume and Ask-Bid delta are summed over every bar between the two
							// ends inclusive, skipping indexes outside the list; for example, ends
							// 10 and 7 sum bars 7 to 10.
							if (this.SelectedItem.GetType() == typeof(PressedCrossHair))
							{
								this.Data.CrossHair.SecondBar = Parameters.bottomMargin;
								this.Data.CrossHair.SecondPrice = Parameters.topMargin;
								var volume = 0;
								var delta = 0;
								int num2 = Math.Min(this.Data.CrossHair.FirstBar, this.Data.CrossHair.SecondBar);
								while (num2 <= Math.Max(this.Data.CrossHair.FirstBar, this.Data.CrossHair.SecondBar))
								{
									if (num2 >= 0 && num2 < Candles.Count)
									{
										volume += Candles[num2].Volume;
										delta += Candles[num2].Ask - Candles[num2].Bid;
									}
									num2++;
								}
								this.Data.CrossHair.Volume = volume;
								this.Data.CrossHair.Delta = delta;
								this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.MousePositionChanged);
							}
						}
						else
						{
							bool changed = false;

							if (PressedPanel != null && StateOnMouseDown == SelectedObject.Panel)
							{
								// Dragging a border up enlarges the panel by the distance moved,
								// clamped to 30 pixels minimum and 80% of overflowMarker maximum.
								// The return skips all later drag handling.
								if (PressedPanel.ShowDigits && (Coordinates.plotArea.Height > 40 || this.StateOnMouseDownMouseResizePanel.Y < e.Y))
								{
									PressedPanel.Height += this.StateOnMouseDownMouseResizePanel.Y - e.Y;
									if (PressedPanel.Height < 30)
										PressedPanel.Height = 30;
									if (PressedPanel.Height > Coordinates.overflowMarker * 0.8)
										PressedPanel.Height = (int)(Coordinates.overflowMarker * 0.8);
									this.StateOnMouseDownMouseResizePanel = new Point(e.X, e.Y);
									this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.Panels);
									return;
								}
							}
							else if (mouseOverBar >= 0 && mouseOverBar < Candles.Count && e.X < Coordinates.plotArea.Width)
							{
								// Marker dragging is only possible with the cursor over an
								// existing bar inside the plot area. A change refreshes the
								// selection and redraws the histogram.
								if (this.Data.StartMarker.IsVisible && this.Data.StartMarker.ProcessMouseMove(e) || this.Data.EndMarker.IsVisible && this.Data.EndMarker.ProcessMouseMove(e))
								{
									this.Data.UpdateSelection();
									this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.Histogram);
									return;
								}
							}

							var deltaX = e.X - this.StateOnMouseDownMouseMiddleDown.X;
							var deltaY = e.Y - this.StateOnMouseDownMouseMiddleDown.Y;

							// процессинг сдвига графика за мышью
							if (this.StateOnMouseDown == SelectedObject.Chart && this.ProcessViewPortShiftWithMouse(e))
								changed = true;

							// Above width 20, dragging the bottom axis changes candleCount
							// directly by the horizontal pixel delta; dragging right narrows the
							// candles.
							if (this.StateOnMouseDown == SelectedObject.BottomAxis)
							{
								if (Parameters.candleCount > 20)
								{
									Parameters.candleCount -= deltaX;
									if (Parameters.candleCount < 1)
									{
										Parameters.candleCount = 1;
									}
									changed = true;
								}
								else
								{
									// At width 20 or less, the width changes by one per step, once
									// the cursor is more than a threshold away from the last step
									// point. The threshold ends up 20 for widths 4 and up, and 40
									// below that. Dragging left widens.
									int threshold = 40;
									if (Parameters.candleCount > 10)
									{
										threshold = Parameters.candleCount/2;
									}
									if (Parameters.candleCount >= 4)
									{
										threshold = 20;
									}
									int leftBig = 1;
									if (Math.Abs(this.StateOnMouseDownMouseRightDown.X - e.X) > threshold)
									{
										if (e.X < this.StateOnMouseDownMouseRightDown.X - leftBig)
										{
											this.Parameters.candleCount += leftBig;
											this.StateOnMouseDownMouseRightDown = new Point(e.X, e.Y);
											changed = true;
										}
										if (e.X > this.StateOnMouseDownMouseRightDown.X + leftBig)
										{
											this.Parameters.candleCount -= leftBig;
											if (Parameters.candleCount < 1)
											{
												Parameters.candleCount = 1;
											}
											this.StateOnMouseDownMouseRightDown = new Point(e.X, e.Y);
											changed = true;
										}
									}
								}
							}

							this.StateOnMouseDownMouseMiddleDown = new Point(e.X, e.Y);

							// Vertical chart drag collects pixels in bottomPadding and turns whole
							// rows into gridStep moves. For example, row height 10 and padding 25
							// move gridStep by 2 and leave 5; -25 moves it by -2 and leaves -5.
							if (e.X < Coordinates.plotArea.Width && this.StateOnMouseDown == SelectedObject.Chart && Parameters.showLabels)
							{
								Coordinates.bottomPadding += deltaY;
								var rows = (int)(Coordinates.bottomPadding / Parameters.ВысотаСтрок);
								if (rows != 0)
								{
									Parameters.gridStep += rows;
									Coordinates.bottomPadding = Coordinates.bottomPadding - (int)(rows * Parameters.ВысотаСтрок);
									changed = true;
								}
								else if (deltaY != 0)
								{
									changed = true;
								}
							}

							if (e.Y < Coordinates.plotArea.Height && this.StateOnMouseDown == SelectedObject.RightAxis)
							{
								// Dragging the right axis up spreads the offset over labelStep
								// rows. For example, height 400, row height 10, labelStep 10 and
								// offset 20 give row height 12, rows 40 to 33.3, shift -3, so
								// gridStep rises by 3.
								double offset = this.StateOnMouseDownMouseResizePanel.Y - e.Y;
								double oldRows = Coordinates.plotArea.Height/Parameters.ВысотаСтрок;
								double rowHeight = (Parameters.ВысотаСтрок*Parameters.labelStep + offset)/Parameters.labelStep;
								double newRows = Coordinates.plotArea.Height/rowHeight;
								int shift = (int)((newRows - oldRows)/2.0);
								if (shift != 0)
								{
									Parameters.ВысотаСтрок = rowHeight;
									this.StateOnMouseDownMouseResizePanel = new Point(e.X, e.Y);
									Parameters.showLabels = true;
									Parameters.gridStep -= shift;
									changed = true;
								}
							}

							// TryAutoTransform's result also counts as a change, which selects a
							// coordinates redraw instead of a cursor-only redraw.
							if (Parameters.TryAutoTransform())
								changed = true;

							this.CallDraw.SafeInvoke(changed
								? ChartControl.ChartChangedArgs.ChartCoordinatesChanged
								: ChartControl.ChartChangedArgs.MousePositionChanged);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
		}
	}

	bool ProcessViewPortShiftWithMouse(MouseEventArgs e)
	{
		// Horizontal chart drag. Pixels accumulate in paddingTop; each whole candle width
		// (candleCount + 1, or 1 for width 1) is converted into either less right-hand empty space
		// or a move of the last visible candle.
		var historyMaxOffsetX = Math.Max(500, Parameters.DefaultoffsetX);

		var delta = e.X - this.StateOnMouseDownMouseMiddleDown.X;
		if (delta == 0)
			return false;

		int currMarginX, candleNum, chartOffset;
		
		currMarginX = Coordinates.paddingTop;
		candleNum = Parameters.НомерПоследнейСвечки;
		chartOffset = Parameters.maxCandles;

		// Once the empty space is at its limit, dragging left is ignored and the padding cannot go
		// negative.
		if (delta < 0)
		{
			if (chartOffset >= historyMaxOffsetX)
				delta = 0;
		}

		currMarginX += delta;
		if (chartOffset >= historyMaxOffsetX)
		{
			if (currMarginX < 0)
				currMarginX = 0;
		}
		
		//По какому кол-ву свечей смещается график
		var candlesSize = Parameters.candleCount == 1 ? Parameters.candleCount : Parameters.candleCount + 1;
		// For example, width 8 gives a size of 9, and padding 20 gives 2 candles with 2 pixels
		// left over.
		var candlesDelta = currMarginX/candlesSize;
		//смещения по бокам компенсируем сдвигом графика
		if (candlesDelta == 0 && currMarginX >= 20 && chartOffset == 20)
		{
			currMarginX = currMarginX - Parameters.candleCount - 1;
			candleNum--;
			if (candleNum < 0)
				candleNum = 0;
			if (candleNum > Candles.Count - 1)
			{
				var diff = candleNum - Candles.Count + 1;
				chartOffset += diff*Parameters.candleCount;
				if (chartOffset > historyMaxOffsetX)
					chartOffset = historyMaxOffsetX;
				candleNum = Candles.Count - 1;
			}
			UpdateScrollValue.SafeInvoke(candleNum);
		}
		if (candlesDelta > 0)
		{
			// двигаем вправо - свечи остаются на месте (enjoy)
			currMarginX -= candlesDelta*candlesSize;
			// Dragging right first uses up the empty space (2 candles of width 8 remove 16 pixels,
			// down to 20). Only when none is left does it move to older candles.
			if (chartOffset > 20)
			{
				//Смещаем только отступ вправо для экрана
				chartOffset -= candlesDelta*Parameters.candleCount;
				if (chartOffset < 20)
					chartOffset = 20;
			}
			else
			{
				/*  в переменную candlesDelta мы отдали кол-во свечек на которые нужно было сместиться
				 *  и прописали их в переменную candleNum  */
				candleNum -= candlesDelta;
			}

			if (candleNum < 0)
			{
				candleNum = 0;
			}

			if (candleNum > Candles.Count - 1)
			{
				var i = candleNum - Candles.Count + 1;
				chartOffset += i*Parameters.candleCount;
				if (chartOffset > historyMaxOffsetX)
					chartOffset = historyMaxOffsetX;
				candleNum = Candles.Count - 1;
			}
			UpdateScrollValue.SafeInvoke(candleNum);
		} else if (candlesDelta < 0)
		{
			//Если отрицательное значение, отводим к положительному, чтобы корректно провести вычисления
			candlesDelta = -candlesDelta;
			
			currMarginX += candlesDelta*candlesSize;
			candleNum += candlesDelta;

			if (candleNum < 0)
			{
				candleNum = 0;
			}

			if (candleNum > Candles.Count - 1)
			{
				var i = candleNum - Candles.Count + 1;
				chartOffset += i*Parameters.candleCount;
				if (chartOffset > historyMaxOffsetX)
					chartOffset = historyMaxOffsetX;
				candleNum = Candles.Count - 1;
			}
			UpdateScrollValue.SafeInvoke(candleNum);
		}
		
		// Results are written back only here, so each early clamp above works on local copies.
		Coordinates.paddingTop = currMarginX;
		Parameters.НомерПоследнейСвечки = candleNum;
		Parameters.maxCandles = chartOffset;
		
		return true;
	}

	public void OnMouseClick(MouseEventArgs e)
	{
		try
		{
			// Both lists are re-sorted by Size ascending. The trading list is refilled in place,
			// so the same list instance is kept, and then walked largest Size first.
			Data.DrawingObjects = Data.DrawingObjects.OrderBy((DrawingObject x) => x.Size).ToList();

			lock (this.TradingManager.TradingObjects)
			{
				var sortedTrading = TradingManager.TradingObjects.OrderBy((DrawingObject x) => x.Size).ToList();
				TradingManager.TradingObjects.Clear();
				foreach (var item in sortedTrading)
					TradingManager.TradingObjects.Add(item);

				var trading = TradingManager.TradingObjects
					.OrderByDescending((DrawingObject c) => c.Size)
					.Where(c => c.GetType() != typeof(OrderPlacer));
				foreach (var c in trading)
				{
					if (c.ProcessMouseClick(e))
					{
						CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
						return;
					}
				}
			}

			if (TradingManager.OrderPlacer.ProcessMouseClick(e))
			{
				CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.TradingObjects);
				return;
			}

			if (Data.DrawingObjects.Any((DrawingObject x) => x.ProcessMouseClick(e)))
			{
				CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.DrawingObjects);
				return;
			}

			if (e.Button == MouseButtons.Left)
			{
				IPanel panel = Data.FindPanelAt(e.Y, Parameters.barsType);
				// Clicking a panel's close rectangle removes that panel. Handling continues
				// afterwards, so the same click can also reach the checks below.
				if (panel != null && panel.CloseRectangle.Width != 0
				    && e.X >= panel.CloseRectangle.X && e.X <= panel.CloseRectangle.X + panel.CloseRectangle.Width
				    && e.Y >= panel.CloseRectangle.Y && e.Y <= panel.CloseRectangle.Y + panel.CloseRectangle.Height)
				{
					Data.RemovePanel(panel);
					CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.Panels);
				}

				// Small hot area near the top right of the plot area scrolls back to the newest
				// candle without forcing recentring.
				if (e.X >= Coordinates.plotArea.Width - 30 && e.X <= Coordinates.plotArea.Width - 10 && e.Y >= 5 && e.Y <= 25)
				{
					ScrollTobeginingOfChart(false);
					return;
				}

				// Top corner at lastBoundary: the first click hides labels, later clicks reset
				// ChartOffset to 30 if it differs.
				if (e.X > Coordinates.lastBoundary - 15 && e.Y < 15)
				{
					if (Parameters.showLabels)
					{
						Parameters.showLabels = false;
						CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
					}
					else if (Parameters.Settings.ChartOffset != 30)
					{
						Parameters.Settings.ChartOffset = 30;
						CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
					}
					return;
				}

				if (Data.StartMarker.IsVisible && Data.StartMarker.ProcessMouseClick(e))
					return;

				if (Data.EndMarker.IsVisible && Data.EndMarker.ProcessMouseClick(e))
					return;

				// In Histogram mode, the first click sets the range start and the second sets its
				// end and applies it. Further clicks do nothing until Escape resets both to -1.
				if (Parameters.linkedWindowsMode == LinkedWindowsMode.Histogramm)
				{
					if (Parameters.bottomMargin < 0)
						Parameters.bottomMargin = 0;
					if (Parameters.bottomMargin >= Candles.Count)
						Parameters.bottomMargin = Candles.Count - 1;

					if (Data.VisibleRange.Firspos == -1)
					{
						Data.VisibleRange.Firspos = Parameters.bottomMargin;
					}
					else if (Data.VisibleRange.Secondpos == -1)
					{
						Data.VisibleRange.Secondpos = Parameters.bottomMargin;
						if (Data.VisibleRange.Firspos != -1 && Data.VisibleRange.Secondpos != -1)
							Data.UpdateVisibleRange();
					}
				}
			}

			// The context menu opens only for right clicks that no object or marker consumed.
			if (e.Button == MouseButtons.Right)
			{
				CallContextMenu.SafeInvoke(e.X, e.Y);
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
		}
	}

	public void ScrollTobeginingOfChart(bool forceCenterChart)
	{
		// Shows the newest candle with the default empty space and no sub-candle padding.
		Parameters.НомерПоследнейСвечки = Candles.Count - 1;
		UpdateScrollValue.SafeInvoke(Parameters.НомерПоследнейСвечки);
		Parameters.maxCandles = Parameters.DefaultoffsetX;
		Coordinates.paddingTop = 0;

		// Recentres the price grid on the last close when forced or when that close lies outside
		// gridStep..gridStep+labelStep. For example, gridStep 100, labelStep 40 and close 150 give
		// gridStep 130.
		if (forceCenterChart || (Data.LastClose < Parameters.gridStep || Data.LastClose > Parameters.gridStep + Parameters.labelStep))
			Parameters.gridStep = Data.LastClose - Parameters.labelStep/2;

		this.CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
	}

	public void OnMouseDoubleClick(MouseEventArgs e)
	{
		try
		{
		    // Settings open for the panel in MouseOverPanel before objects see the double click.
		    // That field is set from outside this class.
		    if (MouseOverPanel != null)
		        OpenIndicatorSettings.SafeInvoke(MouseOverPanel);

			bool flag;
			lock (this.TradingManager.TradingObjects)
			{
				// Handlers are tried in order (trading objects, drawing objects, start marker, end
				// marker) until one reports it handled the double click.
				flag = this.TradingManager.TradingObjects.OrderByDescending((DrawingObject c) => c.Size).Any((DrawingObject x) => x.ProcessMouseDoubleClick(e));
			}
			if (!flag)
			{
				flag = this.Data.DrawingObjects.Any((DrawingObject x) => x.ProcessMouseDoubleClick(e));
				if (!flag)
				{
					flag = this.Data.StartMarker.ProcessMouseDoubleClick(e);
					if (!flag)
					{
						flag = this.Data.EndMarker.ProcessMouseDoubleClick(e);
					}
				}
			}
		}
		catch (Exception ex)
		{
			LoggerHelper.LogError(this, string.Empty, ex);
		}
	}

	private void GlobalCrosshairMoved(Instrument2 instrument, SpreadCalculator spread, int scaledPrice, DateTime time, ChartCore sender)
	{
		try
		{
			// Ignores this worker's own broadcasts, and ignores all of them unless this chart is
			// in crosshair sync mode.
			if (sender == this.core) return;
			if (core.Parameters.paintingMode != PaintingMode.SynchChartsWithCrosshair) return;
			
			bool refresh = false;
			
			core.Parameters.autoFit = true;
			Coordinates.isEnabled = false;

			// The price is applied only when the instrument or the live spread source is the same
			// object. Otherwise the crosshair row is set to 0.
			bool flag = (object)Data.Instrument == (object)instrument || (object)Data.LiveSource == (object)spread && spread != null;
			if (flag)
			{
				// Integer division by this chart's scale. For example, a sender row of 30 at scale
				// 5 arrives as 150 and becomes 30 again at scale 5.
				var x = scaledPrice / core.Parameters.ChartScale;
				if (core.Parameters.topMargin != x)
					refresh = true;
				core.Parameters.topMargin = x;
			}
			else
				core.Parameters.topMargin = 0;

			// Without a spread, the time is shifted by 3 hours in either direction when only one
			// of the two instruments uses exchange time.
			if (spread == null)
			{
				if (Data.Instrument.UsesExchangeTime() && !instrument.UsesExchangeTime())
					time = time.AddHours(3.0);
				else if (!Data.Instrument.UsesExchangeTime() && instrument.UsesExchangeTime())
					time = time.AddHours(-3.0);
			}

			int num = this.Data.GetCandleIndexByTime(time);
			if (num != core.KeysWorker.НомерСтолбцагдебыламышь)
			{
				refresh = true;
			}
			core.KeysWorker.НомерСтолбцагдебыламышь = num;
			// Converts the received bar and price back to a screen point, then repeats
			// OnMouseMove's column and bar calculation from that point.
			core.Parameters.origin = new Point(Coordinates.FindColumnAt(core.KeysWorker.НомерСтолбцагдебыламышь, false), Coordinates.GetRowY(core.Parameters.topMargin, false));
			Coordinates.isEnabled = false;

			var column = (Coordinates.anchorPoint.X - core.Parameters.origin.X - Parameters.maxCandles + Coordinates.paddingTop) /
			             ((double) Parameters.candleCount + (double) Parameters.clusterWidth);
			this.НомерОтображенногоСтолбца = Convert.ToInt32(Math.Ceiling(column)) - 1;
			if (column < 0.0 && column > -1.0)
				this.НомерОтображенногоСтолбца = -1;
			this.IsMouseUnderCandles = this.НомерОтображенногоСтолбца >= 0;

			var bar = Parameters.НомерПоследнейСвечки - this.НомерОтображенногоСтолбца;
			Parameters.candleSpacing = bar;
			Parameters.bottomMargin = bar;
			if (Parameters.bottomMargin < 0)
			{
				Parameters.bottomMargin = 0;
				this.IsMouseUnderCandles = false;
			}
			if (Parameters.bottomMargin >= Candles.Count)
			{
				Parameters.bottomMargin = Candles.Count - 1;
			}
			this.НомерСтолбцагдебыламышь = Parameters.bottomMargin;

			// Redraws only when the row or the bar changed. Any exception is discarded without
			// logging.
			if (refresh)
				CallDraw.SafeInvoke(ChartControl.ChartChangedArgs.GlobalCrosshair);
		}
		catch (Exception)
		{ }
	}

	public void Unsubscribe()
	{
		// Must be called when the chart goes away; otherwise the static event keeps delivering
		// moves to this worker.
		OnGlobalCrosshairMove -= this.GlobalCrosshairMoved;
	}
}
}
