/*
 * Holds a price chart's shared state and turns it into layout, vertical scale and mouse cursors.
 * The constructor builds the trading manager, input worker, settings, layout and data manager
 * around one settings object, and sends their redraw requests into the CallDraw event.
 * UpdateCoordinates reads the settings to fix the visible candle window and stacks the bottom
 * panels. It then sizes the plot area and calls AutoScaleChart, which finds the vertical price
 * range from the visible candles and the price-overlay series. GetCursor picks a cursor from that
 * same layout, and the panel and trading-object lists are locked while they are walked.
 */
namespace SyveFen.Chartingg
{
	#region using

	using OBVENO.Common;
	using OBVENO.Common.Logging;
	using OBVENO.Types;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Forms;
	using SyveFen;
	using SyveFen.DrawingObjects;
	using SyveFen.Indicators.other;
	using Cursor = System.Windows.Forms.Cursor;
	using Point = System.Drawing.Point;
	using Size = System.Drawing.Size;

	#endregion using

	public class ChartCore
	{
		#region Fields

		/// <summary>
		/// Tolerance for treating a double as zero; a range bound within it counts as not yet set.
		/// </summary>
		private const double maxErrorOfDoubleComparison = 0.00001;

		public event Action<ChartControl.ChartChangedArgs> CallDraw;

		public Window				Owner;
		public ChartBoxKeysAndMouseWorker KeysWorker;
		public TradingManager		TradingManager;
		
		public Drawer				   Drawer;
		public bool					 IsDisposed;
		public void SetLastBarX(int x) { }
		#endregion Fields

		#region Properties

		public TimeAndSalesSettings Parameters { get; private set; }

		public ChartDataManager Data { get; private set; }

		public ChartLayout Coordinates { get; private set; }

		public bool IsVisible { get; set; }

		#endregion Properties

		#region Constructors

		public ChartCore()
		{
			IsVisible = true;

			// The same settings instance is given to the layout and to the data manager, so every
			// layout or scale change below is seen by both.
			TradingManager		   = new TradingManager(this);

			KeysWorker				= new ChartBoxKeysAndMouseWorker(this);

			Parameters				= new TimeAndSalesSettings();
			Coordinates			   = new ChartLayout(Parameters);

		    var dt = new ChartDataManager(Parameters)
		             {
		                 StartMarker = new ToggleVerticalLine(this) {IsUnderCursor = false},
		                 EndMarker = new ToggleVerticalLine(this) {IsUnderCursor = false}
		             };

		    Data					   = dt;

			// Redraw requests from the input worker, data and trading manager all go through
			// DrawNow to the CallDraw event.
			KeysWorker.CallDraw		+= DrawNow;


			Data.AddChartChangedHandler(DrawNow);


			Drawer					 = new Drawer(this);

			TradingManager.CallDraw += DrawNow;
		}

		#endregion Constructors

		#region Public methods

		public void DrawNow(ChartControl.ChartChangedArgs arg)
		{
			CallDraw.SafeInvoke(arg);
		}

		public Cursor GetCursor(MouseEventArgs e)
		{
			var tradingManagerTradingObjects = TradingManager.TradingObjects;
			DrawingObject tradingObject;
			lock (tradingManagerTradingObjects)
			{
				// Trading objects are checked before drawing objects, so a trading object under
				// the mouse decides the cursor.
				tradingObject = TradingManager.TradingObjects.FirstOrDefault(o => o.GetCursor(e) != null);

				if (tradingObject == null)
					tradingObject = Data.DrawingObjects.FirstOrDefault(o => o.GetCursor(e) != null);
			}
			
			Cursor cursor = Cursors.Arrow;

			IPanel splitter = Data.FindPanelAt(e.Y, Parameters.barsType);

			// Priority runs from trading or drawing object to start marker, end marker, panel
			// splitter (within 5 px of a panel's top) and panel close box, and then the painting
			// mode. If a close box exists but is missed, the cursor stays Arrow and never reaches
			// the later cases.
			if (tradingObject != null)
				cursor = tradingObject.GetCursor(e);
			else if (Data.StartMarker.IsVisible && Data.StartMarker.GetCursor(e) != null)
				cursor = Data.StartMarker.GetCursor(e);
			else if (Data.EndMarker.IsVisible && Data.EndMarker.GetCursor(e) != null)
				cursor = Data.EndMarker.GetCursor(e);
			else if (splitter != null && Math.Abs(e.Y - splitter.Point.Y) < 5)
				cursor = Cursors.HSplit;
			else if (splitter != null 
				&& splitter.CloseRectangle.Width != 0)
			{
				if (e.X >= splitter.CloseRectangle.X 
					&& e.X <= splitter.CloseRectangle.X + splitter.CloseRectangle.Width 
					&& e.Y >= splitter.CloseRectangle.Y 
					&& e.Y <= splitter.CloseRectangle.Y + splitter.CloseRectangle.Height)
					cursor = Cursors.Hand;
			}
			else if (Parameters.paintingMode == PaintingMode.Scale)
				cursor = Cursors.Default;
			else
				cursor = Cursors.Cross;


			// When the visible window differs from its default (last candle not at the end, or
			// maxTradeSize not at DefaultoffsetX), a 20×20 px box near the plot's top-right corner
			// shows a hand; this overrides any earlier choice.
			if (Parameters.minTradeSize != Data.Candles.Count - 1 || Parameters.maxTradeSize != Parameters.DefaultoffsetX)
			{
				if ( e.X >= Coordinates.plotArea.Width - 30 && e.X <= Coordinates.plotArea.Width - 10 && e.Y >= 5 && e.Y <= 25 )
					cursor = Cursors.Hand;
			}

			// A 15 px corner at the top of the last boundary also shows a hand, but only when
			// labels are on or the chart offset is not 30.
			if ( Parameters.showLabels || Parameters.Settings.ChartOffset != 30 )
			{
				if ( e.X > Coordinates.lastBoundary - 15 && e.Y < 15)
					cursor = Cursors.Hand;
			}

			return cursor;
		}

		public void UpdateCoordinates()
		{
			Coordinates.columnOffset = Coordinates.paddingTop;
			// These settings fix the visible candle window. minTradeSize is the newest index and
			// tickStep is the column count; both loops in the scaling code walk back from
			// minTradeSize.
			Parameters.maxTradeSize = Parameters.maxCandles;

			Parameters.priceMultiplier = Coordinates.GetColumnIndexAt();
		    Parameters.tickStep = Parameters.priceMultiplier;
			Parameters.minTradeSize = Parameters.НомерПоследнейСвечки;
			var bottomPanelsHeight = 0;

			bool lockTaken = false;
			List<IPanel> p = Data.Panels;
			
			try
			{
				// The panel list is locked while it is walked, and it is released in finally only
				// if the lock was taken.
				Monitor.Enter(p, ref lockTaken);
				foreach (IPanel panelManager in Data.Panels)
				{
					if (!panelManager.OverlayOnPrice)
					{
						if ((Parameters.barsType == BarsType.Clusters || panelManager.ShowDigits) && panelManager.IsVisibleAtBottomPanels)
						{
							// Bottom panels stack upward from the plot's lower edge. With
							// overflowMarker 500, defaultLength 20 and heights 100 and 80, the
							// first panel gets Y=381 and the second Y=301, and neither goes above
							// Y=10.
							bottomPanelsHeight = bottomPanelsHeight + panelManager.Height;

							panelManager.Point = new Point(0, Math.Max(Coordinates.overflowMarker
								- Parameters.defaultLength
								- bottomPanelsHeight + 1, 10));

							panelManager.Rectangle = new Rectangle(panelManager.Point, new Size(Coordinates.lastBoundary
								- Parameters.defaultOffset, panelManager.Height));

							panelManager.ChartPoint = new Point(0, panelManager.Point.Y + 6);
							panelManager.ChartRectangle = new Rectangle(panelManager.ChartPoint, new Size(panelManager.Rectangle.Width, panelManager.Rectangle.Height - 10));
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(p);
			}

			// The plot fills what the bottom panels leave, but is never shorter than 30 px; in the
			// example above its height is 300.
			Coordinates.plotArea = new Rectangle(new Point(0, 0), new Size(Coordinates.lastBoundary
				- Parameters.defaultOffset, Math.Max(Coordinates.overflowMarker - Parameters.defaultLength - bottomPanelsHeight, 30)));
			Coordinates.offsetPoint = new Point(Coordinates.plotArea.Width, Coordinates.overflowMarker - Parameters.defaultLength);
			Coordinates.anchorPoint = new Point(Coordinates.plotArea.Width, Coordinates.plotArea.Y);

		    AutoScaleChart();
		}

		public void AutoScaleChart()
		{
			CalculateMinAndMaxValue();

			Parameters.labelStep = Coordinates.GetVisibleRowCount();
			// depthLevels becomes the top visible row, counted from gridStep, the bottom one:
			// gridStep 1000 with 50 rows gives 1049.
			Parameters.depthLevels = Parameters.gridStep + (Parameters.labelStep - 1);
			// clusterWidth is reset each time, and it is recomputed only for candle charts.
			Parameters.clusterWidth = 0;

			if (Parameters.barsType == BarsType.Candles)
			{
				Parameters.UpdateClusterWidth();
			}
		}

		private void CalculateMinAndMaxValue()
		{
			try
			{
				Tuple<double, double> minMaxValues = GetMinAndMaxValueFromCandles();
				// The helper returns (max, min), so minValue here holds the overlay maximum and
				// maxValue the overlay minimum. The checks below use them in that sense to widen
				// the candle range.
				double minValue = minMaxValues.Item1;
				double maxValue = minMaxValues.Item2;
				int maxValueFromCandles = 0, minValueFromCandles = 0;
				int j = Parameters.minTradeSize + 1;

				for (int iCandlePointer = 0; iCandlePointer <= Parameters.tickStep + 1; iCandlePointer++)
				{
					j--;
					if (j < 0)
						break;

					if (j <= Data.Candles.Count - 1)
					{
						var numbersOfPixelsOccupiedByBar = Coordinates.GetColumnX(iCandlePointer);
						// A bar counts only if it is still on screen. Zero marks a bound as unset,
						// so the first visible High and Low always replace it.
						var isDisplayableBar = (numbersOfPixelsOccupiedByBar + Parameters.candleCount) > 0;
						if (isDisplayableBar)
						{
							if (Data.Candles[j].High > maxValueFromCandles || maxValueFromCandles == 0)
								maxValueFromCandles = Data.Candles[j].High;
							if (Data.Candles[j].Low < minValueFromCandles || minValueFromCandles == 0)
								minValueFromCandles = Data.Candles[j].Low;
						}
					}
				}

				if (Math.Abs(minValue) > maxErrorOfDoubleComparison && minValue > maxValueFromCandles)
					maxValueFromCandles = (int)minValue + 2;
				if (Math.Abs(maxValue) > maxErrorOfDoubleComparison && maxValue < minValueFromCandles)
					minValueFromCandles = (int)maxValue - 2;

				int offsetHeight = Parameters.Settings.ChartOffset;
				double heightOfBar = 2;

				if (maxValueFromCandles != 0 && minValueFromCandles != 0 && Coordinates.plotArea.Height != 0)
				{
					int tickCount = maxValueFromCandles - minValueFromCandles;

					if (Parameters.barsType == BarsType.Clusters)
						tickCount += 1;

					// The chart offset is kept free of rows. With a plot height of 300, offset 30,
					// max 1100 and min 1010, there are 90 ticks, so the height is 3 px, the shift
					// is round(30/6)=5 and the bottom becomes 1005.
					heightOfBar = (Coordinates.plotArea.Height - offsetHeight) / (double)tickCount;

					// A vanishing or negative row height returns early and leaves the row height
					// and gridStep unchanged.
					if (heightOfBar < 0.000001)
						return;

					int correctChartVertShift = Convert.ToInt32(offsetHeight / (2 * heightOfBar));
					minValueFromCandles -= correctChartVertShift;
				}

				// The scale is written back only when labels are off; otherwise the row height and
				// gridStep keep their current values.
				if (!Parameters.showLabels)
				{
					if (maxValueFromCandles != 0 && minValueFromCandles != 0 && Coordinates.plotArea.Height != 0)
					{
						Parameters.ВысотаСтрок = heightOfBar;
					}

					if (minValueFromCandles != 0)
					{
						Parameters.gridStep = minValueFromCandles;
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure is logged and swallowed, so the scale keeps its previous values.
				LoggerHelper.LogError(this, string.Empty, exception);
			}
		}
		#endregion Public methods

		#region Private methods

		private Tuple<double, double> GetMinAndMaxValueFromCandles()
		{
			IPanel additionalPanel = null;
			var chartPanes = Data.Panels;
			double maxValue = 0, minValue = 0;

			bool lockTaken = false;

			try
			{
				Monitor.Enter(chartPanes, ref lockTaken);

				foreach (IPanel panel in Data.Panels)
				{
					additionalPanel = panel;
					// Only series overlaid on price take part. Each series' MaximumValue is
					// rebuilt from 0 over the same visible window used for the candles.
					var visibleValueSeries = additionalPanel.OldSeries.Where(IsSeriesOverlayOnPrice); // индикаторы на цену
					foreach (DataSeries series in visibleValueSeries)
					{
						int j = Parameters.minTradeSize + 1;
						series.MaximumValue = 0;
						for (int iCandlePointer = 0; iCandlePointer <= Parameters.tickStep + 1; iCandlePointer++)
						{
							j--;
							if (j < 0)
								break;
							if (j > Data.Candles.Count - 1)
								continue;

							Value item = series.GetValue(j);
							if (item != null)
							{
								double value = item.value;
								if (series.MaximumValue < value)
									series.MaximumValue = value;

								// A value widens the range only if its panel uses the scale or the
								// series is neither hidden nor a big-trades series.
								if (additionalPanel.UseScale || (series.VisualType != VisualMode.Hide && series.VisualType != VisualMode.BigTrades))
								{
									if (value > maxValue || Math.Abs(maxValue) < maxErrorOfDoubleComparison)
										maxValue = value;

									// Because && binds tighter than ||, a zero value is skipped
									// unless min is still unset.
									if (value != 0 && value < minValue || Math.Abs(minValue) < maxErrorOfDoubleComparison)
										minValue = value;
								}
							}
						}
					}

					if (additionalPanel.OverlayOnPrice && (additionalPanel.UseScale))
					{
						int j = Parameters.minTradeSize + 1;
						for (int iCandlePointer = 0; iCandlePointer <= Parameters.tickStep + 1; iCandlePointer++)
						{
							j--;
							if (j < 0)
								break;
							if (j > Data.Candles.Count - 1)
								continue;

							MaxMin maxMinInItem = additionalPanel.GetMaxMin(j);

							if (maxMinInItem != null)
							{
								var maxV = maxMinInItem.Maximum;
								var minV = maxMinInItem.Minimum;

								// For panels with IsNewVersion, the bounds are divided by
								// minPriceStep before they are compared.
								if (additionalPanel.IsNewVersion)
								{
									maxV /= Parameters.minPriceStep;
									minV /= Parameters.minPriceStep;
								}

								if (maxV > maxValue || Math.Abs(maxValue) < maxErrorOfDoubleComparison)
									maxValue = maxV;

								if (minV != 0 && minV < minValue || Math.Abs(minValue) < maxErrorOfDoubleComparison)
									minValue = minV;
							}
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(chartPanes);
			}

			// The maximum comes first in the tuple and the minimum second.
			return new Tuple<double, double>(maxValue, minValue);
		}

		private static bool IsSeriesOverlayOnPrice(DataSeries series) => series.OverlayOnPrice;
		#endregion Private methods
	}
}
