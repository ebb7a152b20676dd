/*
 * Interfaces a chart offers to the code around it: market data queries such as candles, last price
 * and best bid and ask, plus owner window lookup, instrument updates and index or range selection.
 */
using System.Windows;
using SyveFen.TradingModule;
using OBVENO.Types;

public interface IChartContext
{
    /// <summary>
    /// Returns one candle for the chosen HistogramInterval period rather than a candle by index.
    /// </summary>
    SyveFen.Candle GetHistogramCandle(HistogramInterval interval);
    Window GetOwnerWindow();
    decimal TickSize { get; }
    decimal GetLastPrice();
    int GetCandlesCount();
    OBVENOMarketDepthEventArgs GetBestBid();
    OBVENOMarketDepthEventArgs GetBestAsk();
}

public interface IInstrumentObserver
{
    void UpdateInstrument(ChartWindows.Instrument2 instrument, bool state);
}

public interface IValueSetter
{
    void SetIndex(int index);
    void SetRange(int start, int end);
}
