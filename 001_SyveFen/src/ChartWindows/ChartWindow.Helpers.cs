/*
 * Small helper objects copy values into the chart window's controls, and they are usually queued
 * onto the UI thread. Each helper holds an Owner reference and the values captured when it was
 * built, and one method that writes those values into Owner's controls. For example,
 * UpdateSelectedStrategyOnUi fills a StrategySelector and passes SelectStrategy to
 * Dispatcher.GuiAsync. The rest of the part is menu handlers that forward to other click handlers
 * with null arguments, plus small predicates and wrappers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.Indicators;
using OBVENO.Strategies;
using OBVENO.Types;
using OBVENO.View;
using SyveFen;
using SyveFen.DrawingObjects;

namespace ChartWindows
{
	public sealed partial class ChartWindow : StyledWindow, ILayoutItem, ILoggerSource, IInstrumentObserver, IChartWindow, INotifyPropertyChanged, IComponentConnector
	{
		/// <summary>
		/// Copies a ChartTemplate into the window's controls, so Owner and Template must both be
		/// set first. Any exception is swallowed, so a failure partway leaves the earlier controls
		/// updated and the later ones unchanged.
		/// </summary>
		private sealed class TemplateApplier
		{
			public ChartWindow Owner;

			public ChartTemplate Template;

			public void ApplyTemplateToControls()
			{
				try
				{
					Owner.periodUpDown.Value = Template.ChartScale;
					Owner.enableAlertsCheckBox.IsChecked = Template.ScaleByLowerValue;
					Owner.Topmost = Template.AlwaysOnTop;
					// Histogram interval values 4, 5, 3, 6, 2, 7 and 1 map in that order to combo
					// indexes 0 through 6. For example, (AllPriceInterval)6 selects index 3. Any
					// other value leaves the current selection as it was.
					if (Template.histogramInterval == (AllPriceInterval)4)
					{
						Owner.templateComboBox.SelectedIndex = 0;
					}
					if (Template.histogramInterval == (AllPriceInterval)5)
					{
						Owner.templateComboBox.SelectedIndex = 1;
					}
					if (Template.histogramInterval == (AllPriceInterval)3)
					{
						Owner.templateComboBox.SelectedIndex = 2;
					}
					if (Template.histogramInterval == (AllPriceInterval)6)
					{
						Owner.templateComboBox.SelectedIndex = 3;
					}
					if (Template.histogramInterval == (AllPriceInterval)2)
					{
						Owner.templateComboBox.SelectedIndex = 4;
					}
					if (Template.histogramInterval == (AllPriceInterval)7)
					{
						Owner.templateComboBox.SelectedIndex = 5;
					}
					if (Template.histogramInterval == (AllPriceInterval)1)
					{
						Owner.templateComboBox.SelectedIndex = 6;
					}
					Owner.ShowVolumeCheckBox.IsChecked = Template.UseOpacility;
					Owner.showVolumeCheckBox.IsChecked = Template.ShowTxtMouse;
					Owner.ShowProfileCheckBox.IsChecked = Template.ShowValueArea;
					// With ShowHistogram false, customLineRadio is checked whatever typeHistogram
					// holds. With it true but the type outside 2–5, no radio button is changed.
					if (Template.ShowHistogram)
					{
						if (Template.typeHistogram == (ClusterType)3)
						{
							Owner.solidLineRadio.IsChecked = true;
						}
						if (Template.typeHistogram == (ClusterType)4)
						{
							Owner.dashedLineRadio.IsChecked = true;
						}
						if (Template.typeHistogram == (ClusterType)5)
						{
							Owner.dottedLineRadio.IsChecked = true;
						}
						if (Template.typeHistogram == (ClusterType)2)
						{
							Owner.noLineRadio.IsChecked = true;
						}
					}
					else
					{
						Owner.customLineRadio.IsChecked = true;
					}
					// These grids are bound to the live Chart.Parameters objects, not to the
					// template.
					Owner.ClusterSettingsGrid.SelectedObject = Owner.Chart.Parameters.ClusterSettings;
					Owner.SettingsGrid.SelectedObject = Owner.Chart.Parameters.Settings;
					Owner.UpdateBarsVisibility(Owner.Chart.Parameters.BarsType);
					Owner.UpdatePaintingModeIcons();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Holds a tooltip string until UpdateTooltip puts it on fileMenu.
		/// </summary>
		private sealed class LabelUpdate
		{
			public ChartWindow Owner;

			public string Tooltip;

			public void UpdateTooltip()
			{
				Owner.fileMenu.ToolTip = Tooltip;
			}
		}

		private sealed class BorderHighlighter
		{
			public ChartWindow Owner;

			public bool IsHighlighted;

			/// <summary>
			/// The preview border turns green while IsHighlighted is set and transparent otherwise.
			/// </summary>
			public void UpdateBackground()
			{
				Owner.previewBorder.Background = IsHighlighted ? Brushes.Green : Brushes.Transparent;
			}
		}

		private sealed class StrategySelector
		{
			public IStrategy Strategy;

			public ChartWindow Owner;

			public void SelectStrategy()
			{
				// A null strategy falls back to the first entry, index 0.
				if (Strategy != null)
				{
					Owner.StrategyBox.SelectedItem = Strategy;
					return;
				}
				Owner.StrategyBox.SelectedIndex = 0;
			}
		}

		private sealed class PanelStateUpdate
		{
			public ChartWindow Owner;

			public int Maximum;

			public bool ShouldSnap;

			/// <summary>
			/// Maximum is assigned before Value so the snap reaches the new maximum. For example,
			/// with Maximum 120 and ShouldSnap true, Value becomes 120. WPF's RangeBase coerces
			/// Value to the current Maximum, so the reverse order would clamp it to the old one.
			/// </summary>
			public void UpdateScrollBar()
			{
				Owner.ScrollBar.Maximum = Maximum;
				if (ShouldSnap)
				{
					Owner.ScrollBar.Value = Owner.ScrollBar.Maximum;
				}
			}
		}

		private sealed class PortfolioChangeContext
		{
			public ChartWindow Owner;

			public IStrategy Strategy;

			/// <summary>
			/// The strategy is added only when missing, so repeated calls do not create duplicates,
			/// and it is then selected.
			/// </summary>
			public void EnsureStrategyItem()
			{
				if (!Owner.StrategyBox.Items.Contains(Strategy))
				{
					Owner.StrategyBox.Items.Add(Strategy);
				}
				Owner.StrategyBox.SelectedItem = Strategy;
			}
		}

		private sealed class ModeChangeRelay
		{
			public ChartWindow Owner;

			public int Value;

			public void SetScrollValue()
			{
				Owner.ScrollBar.Value = Value;
			}
		}

		private sealed class NotSameKeyFilter
		{
			public KeyEventArgs LastKeyEvent;

			/// <summary>
			/// KeyEventArgs is compared by reference, so any event object other than the stored one
			/// returns true.
			/// </summary>
			public bool IsNotSameKey(KeyEventArgs e)
			{
				return e != LastKeyEvent;
			}
		}

		private sealed class OtherKeyFilter
		{
			public KeyEventArgs KeyEvent;

			/// <summary>
			/// Same reference test as NotSameKeyFilter, against KeyEvent.
			/// </summary>
			public bool IsNotOtherKey(KeyEventArgs e)
			{
				return e != KeyEvent;
			}
		}

		private sealed class RouteListLoader
		{
			public ChartWindow Owner;

			public Security Security;

			public void LoadRoutes()
			{
				// A null Security returns without touching the route controls.
				if (Security == null)
				{
					return;
				}
				// Locking on timeframeComboBox serializes this reload with any other code that
				// locks the same combo.
				lock (Owner.timeframeComboBox)
				{
					IEnumerable<string> routes = AppSession.GetFeedClient().GetRoutes(Security, Owner.Chart.TradingManager.SelectedPortfolio);
					// toggleBorder is shown only when more than one route exists.
					if (routes.Count() > 1)
					{
						Owner.toggleBorder.Visibility = Visibility.Visible;
					}
					else
					{
						Owner.toggleBorder.Visibility = Visibility.Collapsed;
					}
					Owner.timeframeComboBox.Items.Clear();
					foreach (string item in routes)
					{
						Owner.timeframeComboBox.Items.Add(item);
					}
					// The chart's current route is kept when it is still offered, otherwise the
					// first route is chosen. An empty route list leaves the combo empty with
					// nothing selected.
					if (routes.Contains(Owner.Chart.TradingManager.Route))
					{
						Owner.timeframeComboBox.SelectedItem = Owner.Chart.TradingManager.Route;
					}
					else if (routes.Any())
					{
						Owner.timeframeComboBox.SelectedIndex = 0;
					}
				}
			}
		}

		private sealed class ConnectionUpdate
		{
			public ChartWindow Owner;

			public bool KeepTypedText;

			/// <summary>
			/// Refills accountBox from the feed's portfolios. templateName holds an account ID that
			/// is still waiting to be matched.
			/// </summary>
			public void LoadPortfolios()
			{
				try
				{
					// When HasLiveSource() holds, every portfolio from the feed is listed; otherwise only
					// those returned by GetPortfoliosBySecurity for the chart's instrument.
					List<Portfolio> list = (Owner.Chart.Data.HasLiveSource() ? AppSession.GetFeedClient().Portfolios.ToList() : AppSession.GetFeedClient().GetPortfoliosBySecurity(Owner.Chart.Data.Instrument).ToList());
					Portfolio value = null;
					// Unless KeepTypedText is set, non-empty typed text becomes the pending
					// account ID to match.
					if (Owner.accountBox.Text != string.Empty && !KeepTypedText)
					{
						Owner.templateName = Owner.accountBox.Text;
					}
					Owner.accountBox.Items.Clear();
					foreach (Portfolio item in list)
					{
						// A match clears the pending ID so later loads do not reselect it. With
						// duplicate account IDs, the last matching portfolio wins.
						if (item.AccountID == Owner.templateName)
						{
							Owner.templateName = string.Empty;
							value = item;
						}
						Owner.accountBox.Items.Add(item);
					}
					if (value != null)
					{
						Owner.accountBox.SelectedItem = value;
					}
					// The first item is chosen only when nothing is selected and no ID is pending.
					// If templateName is "A1" and no portfolio has that ID, the box stays
					// unselected.
					if (Owner.accountBox.Items.Count != 0 && Owner.accountBox.SelectedIndex == -1 && string.IsNullOrEmpty(Owner.templateName))
					{
						Owner.accountBox.SelectedIndex = 0;
					}
				}
				catch (Exception exception)
				{
					// Failures from the feed or the controls are logged against the window rather
					// than rethrown.
					LoggerHelper.LogError(Owner, string.Empty, exception);
				}
			}
		}

		private sealed class PositionPnlUpdater
		{
			public ChartWindow Owner;

			public Position Position;

			/// <summary>
			/// Shows unrealized PnL, average price and volume for the position. Three pickers are
			/// reused as display fields.
			/// </summary>
			public void UpdatePnlDisplay()
			{
				// No position, or a flat one, clears all three fields.
				if (Position == null || Position.Volume == 0)
				{
					Owner.foregroundColorPicker.Value = null;
					Owner.accentColorPicker.Value = null;
					Owner.backgroundColorPicker.Value = null;
					return;
				}
				ChartTradingSettings.PnlType pnLMode = Owner.Chart.TradingManager.TradingSettings.PnLMode;
				if ((int)pnLMode == 0)
				{
					Owner.foregroundColorPicker.Value = Position.UnrealizedPnL;
					Owner.foregroundColorPicker.Format = ResourceStrings.LookupString(-1879443510);
					Owner.foregroundColorPicker.Prefix = Position.GetCurrencyString();
				}
				// Ticks divides PnL by absolute volume times tick cost. For example, PnL 50 with
				// volume -2 and tick cost 12.5 gives 50 / 25 = 2.
				if (pnLMode == ChartTradingSettings.PnlType.Ticks)
				{
					Owner.foregroundColorPicker.Value = Position.UnrealizedPnL / (Math.Abs(Position.Volume) * Position.Security.TickCost);
					Owner.foregroundColorPicker.Format = ResourceStrings.LookupString(-1879444497);
					Owner.foregroundColorPicker.Prefix = string.Empty;
				}
				// Percent mode is skipped on a zero balance to avoid dividing by zero, and the
				// field then keeps its previous value. For example, PnL 50 on balance 10000 gives
				// 0.5.
				if (pnLMode == ChartTradingSettings.PnlType.Percent && Position.Portfolio.Balance != 0m)
				{
					decimal num = Position.UnrealizedPnL * 100m / Position.Portfolio.Balance;
					Owner.foregroundColorPicker.Value = num;
					Owner.foregroundColorPicker.Prefix = ResourceStrings.LookupString(-1879443535);
					Owner.foregroundColorPicker.Format = ResourceStrings.LookupString(-1879444497);
				}
				if (pnLMode == ChartTradingSettings.PnlType.None)
				{
					Owner.foregroundColorPicker.Value = null;
				}
				// For an open position, average price and volume are written in every PnL mode.
				Owner.accentColorPicker.Value = Position.AveragePrice;
				Owner.backgroundColorPicker.Value = Position.Volume;
			}
		}

		private sealed partial class StrategyChangeContext
		{
			public ChartWindow Owner;

			public IStrategy Strategy;
		}

		/// <summary>
		/// Restoring through the IChartWindow interface closes this window.
		/// </summary>
		void IChartWindow.Restore()
		{
			Close();
		}

		/// <summary>
		/// The first two strategy entries are kept and everything after them is rebuilt for the
		/// current security and portfolio. The bound strategy is selected if there is one,
		/// otherwise index 0.
		/// </summary>
		private void RebuildStrategyList()
		{
			while (StrategyBox.Items.Count > 2)
			{
				StrategyBox.Items.RemoveAt(StrategyBox.Items.Count - 1);
			}
			foreach (IStrategy item in AppSession.GetFeedClient().GetStrategiesForSecurity(Chart.TradingManager.Security, Chart.TradingManager.SelectedPortfolio))
			{
				StrategyBox.Items.Add(item);
			}
			IStrategy strategy = AppSession.GetFeedClient().GetBoundStrategy(Chart.TradingManager.Security, Chart.TradingManager.SelectedPortfolio);
			if (strategy == null)
			{
				StrategyBox.SelectedIndex = 0;
			}
			else
			{
				StrategyBox.SelectedItem = strategy;
			}
		}

		/// <summary>
		/// Each menu handler below forwards to another click handler with null sender and args, so
		/// those targets must not depend on either argument.
		/// </summary>
		private void OnIndicatorsMenuClick(object sender, EventArgs args)
		{
			OnOpenChartOptionsClick(null, null);
		}

		private void On15SecondsMenuClick(object sender, EventArgs args)
		{
			// A temporary MenuItem carrying only a Name from the resource table is passed as the
			// sender to OnMenuItemClick.
			OnMenuItemClick(new MenuItem
			{
				Name = ResourceStrings.LookupString(-1879445339)
			}, null);
		}

		private void On5MinutesMenuClick(object sender, EventArgs args)
		{
			OnMenuItemClick(new MenuItem
			{
				Name = ResourceStrings.LookupString(-1879445358)
			}, null);
		}

		private void On15MinutesMenuClick(object sender, EventArgs args)
		{
			OnMenuItemClick(new MenuItem
			{
				Name = ResourceStrings.LookupString(-1879445352)
			}, null);
		}

		private void On1HourMenuClick(object sender, EventArgs args)
		{
			OnMenuItemClick(new MenuItem
			{
				Name = ResourceStrings.LookupString(-1879445362)
			}, null);
		}

		private void OnCandlesMenuClick(object sender, EventArgs args)
		{
			OnSelectBarsTypeThree(null, null);
		}

		private void OnTransparentCandlesMenuClick(object sender, EventArgs args)
		{
			OnSelectBarsTypeFour(null, null);
		}

		private void OnClustersMenuClick(object sender, EventArgs args)
		{
			OnSelectStandardView(null, null);
		}

		private void OnTrendLineMenuClick(object sender, EventArgs args)
		{
			OnAddTrendLineClick(null, null);
		}

		private void OnHorizontalLineMenuClick(object sender, EventArgs args)
		{
			OnAddHorizontalLineClick(null, null);
		}

		private void OnRectangleMenuClick(object sender, EventArgs args)
		{
			OnAddRectangleClick(null, null);
		}

		private void OnCustomHistogramMenuClick(object sender, EventArgs args)
		{
			OnAddCustomHistogramClick(null, null);
		}

		private void OnTextMenuClick(object sender, EventArgs args)
		{
			OnAddTextMarkClick(null, null);
		}

		private void OnLabelMenuClick(object sender, EventArgs args)
		{
			OnAddLabelClick(null, null);
		}

		private void OnLeftPriceLabelMenuClick(object sender, EventArgs args)
		{
			OnAddLeftPriceMarkClick(null, null);
		}

		private void OnDotMenuClick(object sender, EventArgs args)
		{
			OnAddDotClick(null, null);
		}

		private void OnDiamondMenuClick(object sender, EventArgs args)
		{
			OnAddDiamondClick(null, null);
		}

		private void OnDeleteAllMenuClick(object sender, EventArgs args)
		{
			OnDataCommandOneClick(null, null);
		}

		private void OnCopyAllMenuClick(object sender, EventArgs args)
		{
			OnDataCommandThreeClick(null, null);
		}

		private void OnReportBugMenuClick(object sender, EventArgs args)
		{
			OnNewTickWindowClick(null, null);
		}

		private void OnVisualSettingsMenuClick(object sender, EventArgs args)
		{
			OnTogglePropertyPanelClick(null, null);
		}

		/// <summary>
		/// A static wrapper so deletion can be passed as a single-argument delegate.
		/// </summary>
		private static void DeleteDrawing(DrawingObject drawing)
		{
			drawing.Delete();
		}

		private void UpdateStrategyOnUi(IStrategy strategy)
		{
			// The strategy is captured now, and adding it to the list happens later on the UI
			// thread through GuiAsync.
			StrategyAddHandler handler = new StrategyAddHandler();
			handler.Strategy = strategy;
			handler.Owner = this;
			base.Dispatcher.GuiAsync(handler.AddStrategyToList);
		}

		private void UpdateSelectedStrategyOnUi(IStrategy strategy)
		{
			StrategySelector selector = new StrategySelector();
			selector.Strategy = strategy;
			selector.Owner = this;
			base.Dispatcher.GuiAsync(selector.SelectStrategy);
		}

		private bool IsCandleAfterStart(Candle candle)
		{
			// A candle beginning exactly at Enddate counts as after the start.
			return candle.BeginTime >= Chart.Parameters.Enddate;
		}

		private void EnableMenu()
		{
			IsMenuEnabled = true;
		}

		private void UpdateCaption()
		{
			Caption = Chart.Parameters.BuildInstrumentLabels(Chart.Data, this);
		}

		private void DisableMenu()
		{
			IsMenuEnabled = false;
		}

		private static bool IsSmaIndicator(IndicatorTypeInfo info)
		{
			// The check is an exact type match, so subclasses of SMA return false. The same holds
			// for the EMA and ATR checks below.
			return info.Type == typeof(OBVENO.Indicators.Technical.SMA);
		}

		private static bool IsEmaIndicator(IndicatorTypeInfo info)
		{
			return info.Type == typeof(OBVENO.Indicators.Technical.EMA);
		}

		private static bool IsAtrIndicator(IndicatorTypeInfo info)
		{
			return info.Type == typeof(OBVENO.Indicators.Technical.ATR);
		}

		private void RefreshChart()
		{
			// Refreshing goes through chartRefresher rather than redrawing directly here.
			chartRefresher.Refresh();
		}
	}
}
