/*
 * Delegate signatures for chart events. Most list handlers pair a payload with an int index.
 * CandleHandler and CandleChangedHandler have the same shape but are distinct types, so an
 * instance of one cannot be assigned to the other.
 */
using System;
using System.Collections.Generic;
using OBVENO.Types;

public delegate void BlackBoxItemHandler(BlackBoxItem item);

public delegate void CandleIndexHandler(SyveFen.Candle candle, int index);

public delegate void CandleHandler(SyveFen.Candle candle);

public delegate void BlackBoxListHandler(List<BlackBoxItem> items, int index);

public delegate void DepthEventsHandler(List<OBVENOMarketDepthEventArgs> depths);

public delegate void CandleListHandler(List<SyveFen.Candle> candles, int index);

public delegate void CandleChangedHandler(SyveFen.Candle candle);

public delegate void TimeIndexHandler(DateTime time, int index);

public delegate void BigTradeListHandler(List<BigTrade> trades, int index);

public delegate void ObjectIndexHandler(object item, int index);
