/*
 * Handles the chart window's menu, scroll and close events. Most handlers set fields on
 * Chart.Parameters and then call DrawNow, naming what changed, so the redraw sees the new values.
 * Order entry takes its price from the clicked menu item's Tag and its direction and order type
 * from the item's text. Drawing tools are added by building an object bound to this chart and
 * handing it to Chart.Data. Closing the window tears down subscriptions, the redraw thread, child
 * windows, panels and drawing objects inside one try block, which logs any exception.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.ComponentModel;
using System.Windows;
using SyveFen;
using SyveFen.Chartingg;
using SyveFen.DrawingObjects;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.View;

namespace ChartWindows
{
	public sealed partial class ChartWindow : StyledWindow, ILayoutItem, ILoggerSource, IInstrumentObserver, IChartWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Drops the cached data for this chart, then reloads it with LoadChart(true, null), so the
		/// reload comes after the cache is gone.
		/// </summary>
		private void OnOpenTradingClick(object sender, EventArgs args)
		{
			// With a live source, the tick cache under the request's label is dropped; without one,
			// the candle cache of the session. The chart is then reloaded in both cases.
			if (this.Chart.Data.HasLiveSource())
			{
				// The request is built only to get the Label that keys the tick cache.
				TradeMarkerItem item = this.CreateHistoryRequest();
				AppSession.GetTradingSettings().DeleteCache(item.Label);
			}
			else
			{
				AppSession.GetDisplaySettings().RemoveCache(this.CreateChartLayout());
			}
			this.LoadChart(true, null);
		}

		/// <summary>
		/// Saves under the window's current LayoutName instead of asking for a new name.
		/// </summary>
		private void OnSaveLayoutClick(object sender, EventArgs args)
		{
			this.SaveLayoutAs(this.LayoutName);
		}

		/// <summary>
		/// The sender must be a WinForms ToolStripMenuItem. Four independent ifs test its text, so
		/// text matching no phrase sends nothing, and text matching two phrases would send two
		/// orders. For example, an item reading "Limit BUY" with Tag 101.5m calls OpenOrder(Buy,
		/// Limit, 101.5).
		/// </summary>
		private void OnOpenOrderMenuClick(object sender, EventArgs args)
		{
			System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = (System.Windows.Forms.ToolStripMenuItem)sender;
			// This is an unboxing cast, so the Tag must hold a boxed decimal; a boxed double or
			// int throws here.
			decimal price = (decimal)toolStripMenuItem.Tag;
			bool flag = toolStripMenuItem.Text.Contains("Market BUY");
			if (flag)
			{
				this.Chart.TradingManager.OpenOrder(OrderDirections.Buy, OrderTypes.Market, price, null, string.Empty);
			}
			bool flag2 = toolStripMenuItem.Text.Contains("Market SELL");
			if (flag2)
			{
				this.Chart.TradingManager.OpenOrder(OrderDirections.Sell, OrderTypes.Market, price, null, string.Empty);
			}
			bool flag3 = toolStripMenuItem.Text.Contains("Limit BUY");
			if (flag3)
			{
				this.Chart.TradingManager.OpenOrder(OrderDirections.Buy, OrderTypes.Limit, price, null, string.Empty);
			}
			bool flag4 = toolStripMenuItem.Text.Contains("Limit SELL");
			if (flag4)
			{
				this.Chart.TradingManager.OpenOrder(OrderDirections.Sell, OrderTypes.Limit, price, null, string.Empty);
			}
		}

		/// <summary>
		/// Wraps the flag and this window in a DispatchState and queues its SyncSpaceToggle on the
		/// UI thread through GuiAsync. Because flag is the negation of isReadOnly, the call is
		/// queued only when isReadOnly is true.
		/// </summary>
		private void RefreshAsync(bool isSpacePressed)
		{
			DispatchState state = new DispatchState();
			state.IsSpacePressed = isSpacePressed;
			state.Owner = this;
			bool flag = !this.isReadOnly;
			if (!flag)
			{
				base.Dispatcher.GuiAsync(new Action(state.SyncSpaceToggle));
			}
		}

		/// <summary>
		/// Collapses the scroll bar while isDragging is set and shows it otherwise; any exception
		/// is swallowed.
		/// </summary>
		private void UpdateScrollBarVisibility()
		{
			try
			{
				bool flag = this.isDragging;
				if (flag)
				{
					this.ScrollBar.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.ScrollBar.Visibility = Visibility.Visible;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Turns the scroll position into the chart's last-candle index. Only at the far right,
		/// where NewValue equals Maximum, does maxCandles get DefaultoffsetX; anywhere else it is
		/// 0. For example, with Maximum 500, scrolling to 500 sets the default offset and
		/// НомерПоследнейСвечки 500, while scrolling to 320 sets offset 0 and index 320.
		/// </summary>
		private void OnChartScrolled(object sender, System.Windows.Controls.Primitives.ScrollEventArgs args)
		{
			try
			{
				// Both values are truncated to int before they are compared, so a NewValue of
				// 499.9 against a Maximum of 500 counts as not at the end.
				int num = (int)args.NewValue;
				int num2 = (int)this.ScrollBar.Maximum;
				int num3 = (num == num2) ? this.Chart.Parameters.DefaultoffsetX : 0;
				this.Chart.Parameters.maxCandles = num3;
				this.Chart.Parameters.НомерПоследнейСвечки = num;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The teardown order is: mark the chart disposed, detach the instrument, key,
		/// redraw-thread and event-source handlers, stop live data and trading, release the
		/// listener count, run onApply, close child windows, delete panels and drawing objects, and
		/// abort updateThread. An exception at any step skips every later step and is logged.
		/// </summary>
		private void OnWindowClosing(object sender, EventArgs args)
		{
			try
			{
				this.Chart.IsDisposed = true;
				this.Chart.Data.UnsubscribeInstrumentEvents();
				// The depth and security handlers the constructor added are taken off, as UpdateInstrument does.
				if (!this.Chart.Data.HasLiveSource())
				{
					this.Chart.Data.Instrument.RemoveDepthHandler(new DepthEventsHandler(this.OnMarketDepthChanged));
					this.Chart.Data.Instrument.RemoveSecurityHandler(new Action<Instrument2, Security, IDataFeedConnector>(this.OnInstrumentUpdated));
				}
				this.Chart.KeysWorker.Unsubscribe();
				this.chartRefresher.StopRedrawThread();
				bool flag = this.eventSource != null;
				if (flag)
				{
					this.eventSource.UnsubscribeCandlesUpdated(new CandleListHandler(this.OnCandlesLoaded));
					this.eventSource.UnsubscribeBarTimeChanged(new TimeIndexHandler(this.OnBarTimeChanged));
				}
				this.Chart.Data.StopLiveData();
				this.UnsubscribeTrading();
				// The instrument's listener count drops by one only when the content grid is
				// visible and an instrument is set.
				bool flag2 = this.ContentGrid.Visibility == Visibility.Visible;
				if (flag2)
				{
					bool flag3 = this.Chart.Data.Instrument != null;
					if (flag3)
					{
						this.Chart.Data.Instrument.SetListenerCount(this.Chart.Data.Instrument.GetListenerCount() - 1);
					}
				}
				Action value = this.onApply;
				value.SafeInvoke();
				foreach (TickClusterWindow tickClusterWindow in this.openedWindows)
				{
					tickClusterWindow.Close();
				}
				foreach (TapeWindow tapeWindow in this.indicatorPanels)
				{
					tapeWindow.Close();
				}
				foreach (TapeWindow tapeWindow2 in this.indicatorPanels)
				{
					tapeWindow2.Close();
				}
				foreach (SpreadTapeWindow spreadTapeWindow in this.spreadTapeWindows)
				{
					spreadTapeWindow.Close();
				}
				foreach (IPanel panel in this.Chart.Data.Panels)
				{
					panel.Delete();
				}
				// The remover delegate is built on the first close and kept in
				// drawingObjectRemover for reuse.
				if (drawingObjectRemover == null)
				{
					drawingObjectRemover = new Action<DrawingObject>(DeleteDrawing);
				}
				this.Chart.Data.DrawingObjects.ForEach(drawingObjectRemover);
				this.updateThread.Abort();
			}
			catch (Exception ex)
			{
				this.LogError("1702_", ex);
			}
		}

		/// <summary>
		/// Restores the default settings, refreshes the settings grid so it shows them, then
		/// redraws with VisualParameters; any exception is swallowed.
		/// </summary>
		private void OnResetDefaultsClick(object sender, RoutedEventArgs args)
		{
			try
			{
				this.Chart.Parameters.Settings.ResetDefault();
				this.SettingsGrid.Update();
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.VisualParameters);
			}
			catch
			{
			}
		}

		private void OnSelectBarsTypeOne(object sender, RoutedEventArgs args)
		{
			try
			{
				// The Line, Bar and Candles modes all hide labels and the main menu
				// and show 5 candles.
				this.Chart.Parameters.showLabels = false;
				this.MainMenu.Visibility = Visibility.Collapsed;
				this.Chart.Parameters.barsType = BarsType.Line;
				this.Chart.Parameters.candleCount = 5;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		private void OnSelectBarsTypeTwo(object sender, RoutedEventArgs args)
		{
			try
			{
				this.Chart.Parameters.showLabels = false;
				this.MainMenu.Visibility = Visibility.Collapsed;
				this.Chart.Parameters.barsType = BarsType.Bar;
				this.Chart.Parameters.candleCount = 5;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		private void OnSelectBarsTypeThree(object sender, RoutedEventArgs args)
		{
			try
			{
				this.Chart.Parameters.showLabels = false;
				this.MainMenu.Visibility = Visibility.Collapsed;
				this.Chart.Parameters.barsType = BarsType.Candles;
				this.Chart.Parameters.candleCount = 5;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unlike the Line, Bar and Candles modes, TransparentCandles leaves candleCount unchanged.
		/// </summary>
		private void OnSelectBarsTypeFour(object sender, RoutedEventArgs args)
		{
			try
			{
				this.MainMenu.Visibility = Visibility.Collapsed;
				this.Chart.Parameters.showLabels = false;
				this.Chart.Parameters.barsType = BarsType.TransparentCandles;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The two cluster modes show the main menu again. The volume histogram uses 141 candles
		/// and sets clusterVisualization.
		/// </summary>
		private void OnSelectVolumeHistogram(object sender, RoutedEventArgs args)
		{
			try
			{
				this.Chart.Parameters.showLabels = false;
				this.Chart.Parameters.candleCount = 141;
				this.Chart.Parameters.barsType = BarsType.Clusters;
				this.Chart.Parameters.clusterVisualization = ClusterVisualizationType.VolumeHistogtram;
				this.MainMenu.Visibility = Visibility.Visible;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		/// <summary>
		/// The standard cluster view uses 100 candles and keeps whatever clusterVisualization was
		/// set before.
		/// </summary>
		private void OnSelectStandardView(object sender, RoutedEventArgs args)
		{
			try
			{
				this.Chart.Parameters.showLabels = false;
				this.Chart.Parameters.candleCount = 100;
				this.Chart.Parameters.barsType = BarsType.Clusters;
				this.MainMenu.Visibility = Visibility.Visible;
				this.Chart.DrawNow(ChartControl.ChartChangedArgs.ChartCoordinatesChanged);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each Add handler creates a new drawing object bound to this chart and passes it to
		/// Chart.Data.AddDrawingObject; none of these handlers calls DrawNow.
		/// </summary>
		private void OnAddTrendLineClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new TrendLine(this.Chart));
		}

		private void OnAddVerticalLineClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new VerticalLine(this.Chart));
		}

		private void OnAddHorizontalLineClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new HLine(this.Chart));
		}

		private void OnAddFiboRetracementClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new FiboRetracement(this.Chart));
		}

		private void OnAddRulerClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new Ruler(this.Chart));
		}

		private void OnAddTriangleClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new Triangle(this.Chart));
		}

		private void OnAddRectangleClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new RectangleObj(this.Chart));
		}

		private void OnAddCustomHistogramClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new CustomHistogramm(this.Chart));
		}

		private void OnAddTextMarkClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new TextMetka(this.Chart));
		}

		private void OnAddLabelClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new Label(this.Chart));
		}

		private void OnAddRightPriceMarkClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new RightPriceMetka(this.Chart));
		}

		private void OnAddLeftPriceMarkClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new LeftPriceMetka(this.Chart));
		}

		private void OnAddDotClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new Dot(this.Chart));
		}

		private void OnAddDiamondClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new Diamond(this.Chart));
		}

		private void OnAddSquareClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new Square(this.Chart));
		}

		private void OnAddUpArrowClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new UpArrow(this.Chart));
		}

		private void OnAddDownArrowClick(object sender, RoutedEventArgs args)
		{
			this.Chart.Data.AddDrawingObject(new DownArrow(this.Chart));
		}
	}
}
