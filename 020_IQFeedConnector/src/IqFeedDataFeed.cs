/*
 * Turns raw update rows for one security into trade and quote events for subscribers.
 * ProcessMarketData reads one split row and, depending on marker texts in field 10, builds a
 * trade, a bid and an ask from it. It drops quotes that repeat the last one kept per ECN in
 * _borders, orders what is left and raises the trade or single-quote events. PublishDepthPair
 * reads a differently laid out row into an ask and bid pair, raised as one batch. Both readers
 * take their times from ConvertToDateTime.
 */
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed class IqFeedDataFeed
{
    private readonly Security _security;

    private readonly bool _adjustForUTC = true;

    /// <summary>
    /// Looked up by an id read from resources when the instance is built; FindSystemTimeZoneById
    /// throws if that id is not known on the machine.
    /// </summary>
    private readonly TimeZoneInfo _easternTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TextResources.GetText(592397001));

    /// <summary>
    /// One pair per ECN name: Primary holds the last accepted ask and Secondary the last accepted
    /// bid. They serve both to drop repeated quotes and to classify trades.
    /// </summary>
    private readonly Dictionary<string, MarketDataPair> _borders = new Dictionary<string, MarketDataPair>();

    public IqFeedDataFeed(Security security)
    {
        _security = security;
        // Only CFD securities have their parsed times converted to UTC; every other type keeps the
        // time as parsed.
        _adjustForUTC = (_security.Type == SecType.Cfd);
    }


    public void SubscribeDepthBatch(Action<IEnumerable<MarketDepth>> values)
    {
        // Handlers added here receive only the two-item batches raised by PublishDepthPair, never
        // the single quotes from ProcessMarketData.
        MarketDepthFeedDelegate += values;
    }

    public void UnsubscribeDepthBatch(Action<IEnumerable<MarketDepth>> values)
    {
        MarketDepthFeedDelegate -= values;
    }

    public void SubscribeTrades(Action<Trade> value)
    {
        AllTradesFeedDelegate += value;
    }

    public void UnsubscribeTrades(Action<Trade> value)
    {
        AllTradesFeedDelegate -= value;
    }
    
    public void SubscribeDepth(Action<MarketDepth> value)
    {
        AllQuotesFeedDelegate += value;
    }

    public void UnsubscribeDepth(Action<MarketDepth> value)
    {
        AllQuotesFeedDelegate -= value;
    }

    private event Action<IEnumerable<MarketDepth>> MarketDepthFeedDelegate;
    private event Action<Trade> AllTradesFeedDelegate;
    private event Action<MarketDepth> AllQuotesFeedDelegate;

    /// <summary>
    /// Kept across calls and set only when a row carries a trade, so a row with quotes but no trade
    /// is ordered by an earlier trade's direction.
    /// </summary>
    private TradeDirection LastDirection;

    /// <summary>
    /// Обработка новых данных пришедших из sink и формирование новых данных:
    ///     1) Update - передается при новой торговой транзакции и хранит объем транзакции
    ///     2) Bid - переаются при изменении цены или объема первого bid, а также при новой транзакции хранит объем заявки
    ///     3) Ask - переаются при изменении цены или объема первого ask, а также при новой транзакции хранит объем заявки
    ///     
    /// Из полученных данных мы формируем транзакции и пытаемся получить направление транзакции (buy/sell)
    /// </summary>
    /// <param name="updateMessage"></param>
    public void ProcessMarketData(string[] updateMessage)
    {
        var universalUpdateMessages = new List<UniversalMarketData>();
        // Field 10 decides which of the three sections below run; one row may match several of
        // them.
        var timestamp = updateMessage[10];

        // 1) ЕСЛИ ОТВЕТ В ФОРМАТЕ ОБНОВЛЕНИЯ ТРАНЗАКЦИИ - ПРИКЛАДЫВАЕМ Trade
        if (timestamp.Contains(TextResources.GetText(592399661)))
        {
            // The ECN name comes from a shared lookup keyed by field 14; an unknown id throws, and
            // this method has no catch.
            var ecn = IQFeedConnector.IQFeedConnector.MarketsbyID[updateMessage[14]].Item1;
            var border = GetBorder(ecn);
            var price = Convert.ToDecimal(updateMessage[2], CultureInfo.InvariantCulture);
            var timeStamp = updateMessage[8] + TextResources.GetText(592399669) + updateMessage[9];
            var outTime = ConvertToDateTime(timeStamp);

            // With ask 10.02 and bid 10.00 held for this ECN: price 10.02 gives Buy, 10.00 gives
            // Sell and 10.01 stays Unknown. Because the bid test runs second, Sell wins when both
            // tests hold.
            var direction = TradeDirection.Unknown;
            if (border.Primary != null)
            {
                if (price >= border.Primary.Price)
                    direction = TradeDirection.Buy;
            }
            if (border.Secondary != null)
            {
                if (price <= border.Secondary.Price)
                    direction = TradeDirection.Sell;
            }
            // Set before the volume check, so a zero-volume trade still changes the ordering of
            // later rows.
            LastDirection = direction;

            var mdUpdateMsg = new UniversalMarketData()
            {
                Time = outTime,
                Price = price,
                Type = MarketDataType.Trade,
                Volume = Convert.ToInt32(updateMessage[3]),
                Direction = direction,
                Ecn = ecn,
            };

            // A trade with zero volume is not published.
            if (mdUpdateMsg.Volume != 0)
                universalUpdateMessages.Add(mdUpdateMsg);
        }
        //ЕСЛИ ДАННЫЕ BID ИЗМЕНИЛИСЬ 
        if (timestamp.Contains(TextResources.GetText(592399677)))
        {
            // Bid rows take their ECN id from field 16, price from field 6, volume from field 7
            // and time from field 11.
            var ecn = IQFeedConnector.IQFeedConnector.MarketsbyID[updateMessage[16]].Item1;
            var border = GetBorder(ecn);
            var timeStamp = updateMessage[8] + TextResources.GetText(592399669) + updateMessage[11];
            var outTime = ConvertToDateTime(timeStamp);

            var mdUpdateMsg = new UniversalMarketData()
            {
                Time = outTime,
                Price = Convert.ToDecimal(updateMessage[6], CultureInfo.InvariantCulture),
                Type = MarketDataType.Bid,
                Volume = Convert.ToInt32(updateMessage[7]),
                Ecn = ecn,
            };

            // A bid is kept if none is held yet, if it is newer, or if it has the same time but a
            // different price or volume. Example: with 10.00 x 5 held at 09:30:01, a new 10.00 x 5
            // at 09:30:01 is dropped, and any bid timed 09:30:00 is dropped too.
            if (
                    (border.Secondary == null)
                    ||
                    (border.Secondary.Time < outTime)
                    ||
                    ((border.Secondary.Time == outTime) && ((border.Secondary.Price != mdUpdateMsg.Price) || (border.Secondary.Volume != mdUpdateMsg.Volume)))
             )
            {
                universalUpdateMessages.Add(mdUpdateMsg);

                // Stored only when accepted, so the next row and the next trade's direction are
                // judged against this quote.
                border.Secondary = mdUpdateMsg;
            }
        }
        //ЕСЛИ ДАННЫЕ ASK ИЗМЕНИЛИСЬ
        if (timestamp.Contains(TextResources.GetText(592399621)))
        {
            // Ask rows read the ECN id from field 15, price from field 4, volume from field 5 and
            // time from field 12, with the same acceptance rule as bids.
            var ecn = IQFeedConnector.IQFeedConnector.MarketsbyID[updateMessage[15]].Item1;
            var border = GetBorder(ecn);
            var timeStamp = updateMessage[8] + TextResources.GetText(592399669) + updateMessage[12];
            var outTime = ConvertToDateTime(timeStamp);

            var mdUpdateMsg = new UniversalMarketData()
            {
                Time = outTime,
                Price = Convert.ToDecimal(updateMessage[4], CultureInfo.InvariantCulture),
                Type = MarketDataType.Ask,
                Volume = Convert.ToInt32(updateMessage[5]),
                Ecn = ecn,
            };

            if (
                    (border.Primary == null)
                    ||
                    (border.Primary.Time < outTime)
                    ||
                    ((border.Primary.Time == outTime) && ((border.Primary.Price != mdUpdateMsg.Price) || (border.Primary.Volume != mdUpdateMsg.Volume)))
             )
            {

                universalUpdateMessages.Add(mdUpdateMsg);
                border.Primary = mdUpdateMsg;
            }
        }

        //УПОРЯДОЧИВАЕМ ДАННЫЕ: СНАЧАЛА СДЕЛКИ, ЗАТЕМ BID/ASK В ЗАВИСИМОСТИ ОТ НАПРАВЛЕНИЯ ПОСЛЕДНЕЙ СДЕЛКИ
        if (universalUpdateMessages.Count > 1)
        {
            var newMsgs = new List<UniversalMarketData>();
            newMsgs.AddRange(universalUpdateMessages.Where(o => o.Type == MarketDataType.Trade));

            if (LastDirection == TradeDirection.Buy)
            {
                newMsgs.AddRange(universalUpdateMessages.Where(o => o.Type == MarketDataType.Bid));
                newMsgs.AddRange(universalUpdateMessages.Where(o => o.Type == MarketDataType.Ask));
            }
            else
            {
                newMsgs.AddRange(universalUpdateMessages.Where(o => o.Type == MarketDataType.Ask));
                newMsgs.AddRange(universalUpdateMessages.Where(o => o.Type == MarketDataType.Bid));
            }

            universalUpdateMessages = newMsgs;
        }

        // Trades go to trade subscribers and every bid or ask goes to single-quote subscribers,
        // one event per item.
        foreach (var item in universalUpdateMessages)
        {
            if (item.Type == MarketDataType.Trade)
            {
                var trade = new Trade
                {
                    OrderDirection = item.Direction,
                    Price = item.Price,
                    Security = _security,
                    Time = item.Time,
                    Volume = item.Volume,
                    ECN = item.Ecn,
                };
                // delegate
                AllTradesFeedDelegate.SafeInvoke(trade);
            }
            else
            {
                var md = new MarketDepth()
                {
                    Type = item.Type,
                    Price = item.Price,
                    Security = _security,
                    Time = item.Time,
                    Volume = item.Volume,
                    ECN = item.Ecn,
                };
                // delegate
                AllQuotesFeedDelegate.SafeInvoke(md);
            }
        }
    }

    /// <summary>
    /// Creates an empty pair the first time an ECN is seen, so callers always get a pair to read
    /// and update.
    /// </summary>
    private MarketDataPair GetBorder(string ecn)
    {
        if (!_borders.ContainsKey(ecn))
            _borders.Add(ecn, new MarketDataPair());

        return _borders[ecn];
    }

    /// <summary>
    /// Подготовка данных после получения новых данных из sink'а для стркутура Bid / Ask
    /// </summary>
    /// <param name="updateMessage"></param>
    public void PublishDepthPair(string[] updateMessage)
    {
        // Any parse, index or conversion error in this row is logged instead of being passed to
        // the caller, and nothing is raised for that row.
        try
        {
            // Here the ask time is in field 7 and the bid time in field 10, each joined to the
            // date-like field 8 just as in ProcessMarketData.
            var askTimestamp = updateMessage[8] + TextResources.GetText(592399669) + updateMessage[7];
            var askTime = ConvertToDateTime(askTimestamp);

            var bidTimestamp = updateMessage[8] + TextResources.GetText(592399669) + updateMessage[10];
            var bidTime = ConvertToDateTime(bidTimestamp);

            var ask = new MarketDepth()
            {
                Price = Convert.ToDecimal(updateMessage[3], CultureInfo.InvariantCulture),
                Security = _security,
                Time = askTime,
                Volume = Convert.ToInt32(updateMessage[5]),
                Type = MarketDataType.Ask
            };

            var bid = new MarketDepth()
            {
                Price = Convert.ToDecimal(updateMessage[4], CultureInfo.InvariantCulture),
                Security = _security,
                Time = bidTime,
                Volume = Convert.ToInt32(updateMessage[6]),
                Type = MarketDataType.Bid
            };

            // Ask and bid are raised together as one batch, ask first, and the ECN is not set on
            // either item.
            MarketDepthFeedDelegate.SafeInvoke(new List<MarketDepth> { ask, bid });
        }
        catch (Exception error)
        {
            LoggerHelper.LogError(this, "Ошибка получения данных: SecurityDataFeed.FeedDataLast", error);
        }
    }

    /// <summary>
    /// Конвертирование времени из строки в datetime с учетом таймзоны
    /// </summary>
    /// <param name="timestamp"></param>
    /// <returns></returns>
    private DateTime ConvertToDateTime(string timestamp)
    {
        // This value is always replaced below; the parse throws if the text fits neither format.
        var outTime = DateTime.Now;

        // The format is chosen by whether the text contains a resource marker, so two timestamp
        // layouts can be read.
        if (timestamp.Contains(TextResources.GetText(592399629)))
            outTime = DateTime.ParseExact(timestamp, TextResources.GetText(592399637), CultureInfo.InvariantCulture);
        else outTime = DateTime.ParseExact(timestamp, TextResources.GetText(592399735), CultureInfo.InvariantCulture);

        // The parsed time is taken as a time in the zone held in _easternTimeZone and shifted to
        // UTC.
        if (_adjustForUTC)
            outTime = TimeZoneInfo.ConvertTimeToUtc(outTime, _easternTimeZone);

        return outTime;
    }
}
