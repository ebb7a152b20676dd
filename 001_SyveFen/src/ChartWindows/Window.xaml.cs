using SyveFen.Chartingg.ChartControl;
using SyveFen.Indicators.other;
using OBVENO.Common;
using OBVENO.DataFeedsCore;
using OBVENO.Strategies;
using OBVENO.Types;
using System;
using System.Collections.Generic;
using System.Windows;


namespace ChartWindows {
    public sealed partial class ChartWindow {
        private void OnBarsTypeChanged(SyveFen.BarsType barsType) {
            MainMenu.Visibility = barsType != SyveFen.BarsType.Clusters ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SetHighlighted(bool highlighted) {
            BorderHighlighter highlighter = new BorderHighlighter();
            highlighter.IsHighlighted = highlighted;
            highlighter.Owner = this;
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => highlighter.UpdateBackground());
        }

        private void OpenChartOptions(IPanel grouped) {
            try {
                TimeAndSales.Windows.IndicatorsWindow ind = new TimeAndSales.Windows.IndicatorsWindow(Chart, grouped);
                ind.Owner = this;
                ind.ShowDialog();
            } catch { }
        }

        private void OnChartBoxMouseLeave(object sender, EventArgs args) {
            try
            {
                Chart.Coordinates.isEnabled = true;
                if (IsActive) Focus();
                Chart.DrawNow(ChartChangedArgs.MousePositionChanged);
            }
            catch { }
        }

        private void OnChartBoxMouseEnter(object sender, EventArgs args) {
            try {
                Chart.KeysWorker.OnMouseEnter(args);
                if (IsActive) chartRefresher.Focus();
            }
            catch { }
        }

        private void OnChartBoxMouseDown(object sender, System.Windows.Forms.MouseEventArgs args) {
            Chart.KeysWorker.OnMouseDown(args);
        }

        private void OnChartBoxMouseUp(object sender, System.Windows.Forms.MouseEventArgs args) {
            Chart.KeysWorker.OnMouseUp(args);
        }

        private void OnChartBoxMouseMove(object sender, System.Windows.Forms.MouseEventArgs args) {
            Chart.KeysWorker.OnMouseMove(args);
        }

        private void OnChartBoxMouseClick(object sender, System.Windows.Forms.MouseEventArgs args) {
            FocusInputBoxAsync();
            Chart.KeysWorker.OnMouseClick(args);
        }

        private void OnChartBoxMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs args) {
            Chart.KeysWorker.OnMouseDoubleClick(args);
        }

        private void OnChartBoxMouseWheel(object sender, System.Windows.Forms.MouseEventArgs args) {
            Chart.KeysWorker.OnMouseWheell(args.Delta);
        }

        private void OnChartBoxResize(object sender, EventArgs args) {
            try {
                Chart.Drawer.ChangeSize(chartRefresher.Width, chartRefresher.Height);
                Chart.UpdateCoordinates();
                Chart.DrawNow(ChartChangedArgs.SizeChanged);
            } catch { }
        }

        private void OnCursorChanged(System.Windows.Forms.Cursor _cursor) {
            if (chartRefresher.Cursor != _cursor) chartRefresher.Cursor = _cursor;
        }

        private void OnStrategyChanged(Security sec, Portfolio por, IStrategy str) {
            StrategyChangeContext context = new StrategyChangeContext();
            context.Strategy = str;
            context.Owner = this;
            if (por != Chart.TradingManager.SelectedPortfolio) return;
            if (sec != Chart.TradingManager.Security) return;
            if (context.Strategy == Chart.TradingManager.SelectedStrategy) return;
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => context.SyncStrategyList());
        }

        private void OnSecurityChanged(Security value) {
            RouteListLoader loader = new RouteListLoader();
            loader.Security = value;
            loader.Owner = this;
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => loader.LoadRoutes());
        }

        private void OnStrategyAdded(IStrategy str)
        {
            PortfolioChangeContext context = new PortfolioChangeContext();
            context.Strategy = str;
            context.Owner = this;
            if (context.Strategy.Portfolio != Chart.TradingManager.SelectedPortfolio) return;
            if (context.Strategy.Security != Chart.TradingManager.Security) return;
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => context.EnsureStrategyItem());
        }

        private void OnStrategiesChanged() {
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => RebuildStrategyList());
        }

        private void SubscribeTrading() {
            Chart.TradingManager.Init(this);
            AppSession.GetFeedClient().AddConnectionStateHandler(OnConnectionStateChanged);
        }

        private void OnMarketDepthChanged(List<OBVENOMarketDepthEventArgs> args) {
            DepthLabelUpdater updater = new DepthLabelUpdater();
            updater.Owner = this;
            updater.FirstDepthArgs = Chart.Data.Instrument.Depth.BestBid();
            if (updater.FirstDepthArgs != null) {
                if (updater.FirstDepthArgs.price != dragStartX || updater.FirstDepthArgs.Volume != dragStartY) {
                    dragStartX = updater.FirstDepthArgs.price;
                    dragStartY = updater.FirstDepthArgs.Volume;
                    OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => updater.UpdateFirstPrice());
                }
            }
            updater.SecondDepthArgs = Chart.Data.Instrument.Depth.BestAsk();
            if (updater.SecondDepthArgs != null) {
                if (updater.SecondDepthArgs.price != lastMouseX || updater.SecondDepthArgs.Volume != lastMouseY) {
                    lastMouseX = updater.SecondDepthArgs.price;
                    lastMouseY = updater.SecondDepthArgs.Volume;
                    OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => updater.UpdateSecondPrice());
                }
            }
        }

        private void OnConnectionStateChanged(TradingCore.TradingCoreConnectionState state, string message) {
            OBVENO.Common.Extensions.GuiAsync(Dispatcher, () => {
                if (AppSession.GetFeedClient().HasActiveConnector() == false) {
                    ContentGrid.IsEnabled = false;
                    if (ContentGrid.Visibility == Visibility.Collapsed) {
                        sizeMenu.Visibility = Visibility.Collapsed;
                    }
                    isReadOnly = false;
                } else {
                    isReadOnly = true;
                    ContentGrid.IsEnabled = true;
                    sizeMenu.Visibility = Visibility.Visible;
                }
                UpdateTradingSecurity(Chart.Data.Instrument);
                SetTradingEnabled(false);
            });
            Chart.TradingManager.UpdatePosition();
            Chart.TradingManager.UpdateMyTradesList();
            Chart.TradingManager.UpdateOrderList();
        }

        private void UnsubscribeTrading() {
            Chart.TradingManager.Deinit();
            AppSession.GetFeedClient().RemoveConnectionStateHandler(OnConnectionStateChanged);
        }

        private void OnSizeRequested(int left, int top) {
        }

        private void OnHotKeyUp(SyveFen.other.HotKeys hotKey) {
            try {
                Chart.TradingManager.FastOrderEntryEnabled = false;
                RefreshAsync(false);
            } catch { }
        }

        private void OnHotKeyDown(SyveFen.other.HotKeys hotKey) {
            try {
                if (hotKey == SyveFen.other.HotKeys.TradingChart) {
                    Chart.TradingManager.FastOrderEntryEnabled = true;
                    RefreshAsync(true);
                }
            } catch { }
        }

        private void OnHotKeyPressed(SyveFen.other.HotKeys hotKey) {
            try {
                switch (hotKey) {
                    case SyveFen.other.HotKeys.SellMarket:
                        OnSellMarketClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.BuyAsk:
                        OnBuyAskClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.BuyBid:
                        OnBuyBidClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.BuyMarket:
                        OnBuyMarketClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.SellAsk:
                        OnSellAskClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.SellBid:
                        OnSellBidClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.CancelAsks:
                        OnCancelAsksClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.CancelBids:
                        OnCancelBidsClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.CancelAll:
                        OnCancelAllClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.ClosePosition:
                        Chart.TradingManager.ClosePosition(Chart.TradingManager.CurrentPosition);
                        break;
                    case SyveFen.other.HotKeys.Reverse:
                        OnReverseClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.Indicators:
                        OnOpenChartOptionsClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.Properties:
                        OnTogglePropertyPanelClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddTrendLine:
                        OnAddTrendLineClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddVerticalLine:
                        OnAddVerticalLineClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddHorizontalLine:
                        OnAddHorizontalLineClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddFibonacci:
                        OnAddFiboRetracementClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddRuler:
                        OnAddRulerClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddTriangle:
                        OnAddTriangleClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddRectangle:
                        OnAddRectangleClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddMarketProfile:
                        OnAddCustomHistogramClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddText:
                        OnAddTextMarkClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddLabel:
                        OnAddLabelClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddRightLabel:
                        OnAddRightPriceMarkClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddLeftLabel:
                        OnAddLeftPriceMarkClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddDot:
                        OnAddDotClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddDiamond:
                        OnAddDiamondClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddSquare:
                        OnAddSquareClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddUpArrow:
                        OnAddUpArrowClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.AddDownArrow:
                        OnAddDownArrowClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.DeleteAll:
                        OnDataCommandOneClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.DelSelected:
                        Chart.Data.RemoveSelectedObjects();
                        break;
                    case SyveFen.other.HotKeys.CopyAll:
                        OnDataCommandThreeClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.CopySelected:
                        OnDataCommandFiveClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.Paste:
                        OnPaintChartClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.PageUp:
                        Chart.Parameters.НомерПоследнейСвечки += (int)Chart.Parameters.BarsPerPage;
                        if (Chart.Parameters.НомерПоследнейСвечки > Chart.Data.Candles.Count - 1) Chart.Parameters.НомерПоследнейСвечки = Chart.Data.Candles.Count - 1;
                        ChangeMode(Chart.Parameters.НомерПоследнейСвечки);
                        break;
                    case SyveFen.other.HotKeys.PageDown:
                        Chart.Parameters.НомерПоследнейСвечки -= (int)Chart.Parameters.BarsPerPage;
                        if (Chart.Parameters.НомерПоследнейСвечки < 0) Chart.Parameters.НомерПоследнейСвечки = 0;
                        ChangeMode(Chart.Parameters.НомерПоследнейСвечки);
                        break;
                    case SyveFen.other.HotKeys.Undo:
                        OnDataCommandSixClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.SelectAll:
                        OnDataCommandFourClick(null, null);
                        break;
                    case SyveFen.other.HotKeys.TradingChart:
                        break;
                }
                Chart.DrawNow(ChartChangedArgs.ChartCoordinatesChanged);
            } catch{}
        }
    }
}
