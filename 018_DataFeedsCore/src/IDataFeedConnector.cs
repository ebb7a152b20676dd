using System;
using System.Collections.Generic;

namespace OBVENO.DataFeedsCore
{
    /// <summary>
    /// Данный интерфейс шлюза к брокеру.
    /// </summary>
    public interface IDataFeedConnector
    {
        /// <summary>
        /// Поддерживается ли брокером активация серверного OCO заявления.
        /// </summary>
        bool IsSupportedServerOCO { get; }

        /// <summary>
        /// Поддерживается ли брокером торговля стоп-заявлениями.
        /// </summary>
        bool IsSupportedStopOrders { get; }

        /// <summary>
        /// Поддерживается ли брокером выставление/перестановка/снятие заявлений.
        /// </summary>
        bool IsSupportedTradingFunctions { get; }

        /// <summary>
        /// Установлено ли в данный момент подключение к брокеру.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Поддерживается ли брокером торговля бумагами российского рынка.
        /// </summary>
        bool IsSupportedRussianMarket { get; }

        /// <summary>
        /// Поддерживается ли брокером торговля внебиржевыми контрактами американского срочного рынка.
        /// </summary>
        bool IsSupportedAmericanFutures { get; }

        /// <summary>
        /// Установление подключения к брокеру.
        /// </summary>
        event Action Connected;

        /// <summary>
        /// Разрыв подключения с брокером.
        /// </summary>
        event Action Disconnected;

        /// <summary>
        /// Получены новые данные торговых операций клиента.
        /// </summary>
        event Action<IEnumerable<MyTrade>> NewMyTrades;

        /// <summary>
        /// Получены новые данные заявлений клиента.
        /// </summary>
        event Action<IEnumerable<Order>> NewOrders;

        /// <summary>
        /// Получены новые данные позиций клиента.
        /// </summary>
        event Action<IEnumerable<Position>> NewPositions;

        /// <summary>
        /// Получены новые данные портфелей клиента.
        /// </summary>
        event Action<IEnumerable<Portfolio>> NewPortfolios;

        /// <summary>
        /// Получены новые данные бумаг.
        /// </summary>
        event Action<IEnumerable<Security>> NewSecurities;

        /// <summary>
        /// Изменились данные заявления одного клиента.
        /// </summary>
        event Action<Order> OrderChanged;

        /// <summary>
        /// Возникли ошибки при выставлении заявления клиента.
        /// </summary>
        event Action<string, Order> OrdersRegisterFailed;

        /// <summary>
        /// Возникли ошибки при снятии заявления клиента.
        /// </summary>
        event Action<string, Order> OrdersCancelFailed;

        /// <summary>
        /// Изменились данные портфеля одного клиента.
        /// </summary>
        event Action<IEnumerable<Portfolio>> PortfoliosChanged;

        /// <summary>
        /// Изменились данные позиции одного клиента.
        /// </summary>
        event Action<IEnumerable<Position>> PositionsChanged;

        /// <summary>
        /// Изменились данные лучших котировок.
        /// </summary>
        event Action<MarketDepth> BestBidAskUpdates;

        /// <summary>
        /// Получены новые данные котировок.
        /// </summary>
        event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;

        /// <summary>
        /// Получены новые данные сделок.
        /// </summary>
        event Action<IEnumerable<Trade>> NewTrades;

        /// <summary>
        /// Произошла ошибка (например, при подключении).
        /// </summary>
        event Action<Exception> Error;

        /// <summary>
        /// Доступен полный ответ на запрос о бумагах клиента (например, по фильтру).
        /// </summary>
        event Action<SecurityFilter, Exception, IEnumerable<Security>> SearchSecuritiesResult;

        /// <summary>
        /// Получен ответ на запрос о регистрации бумаги для получения данных (котировки, сделки).
        /// </summary>
        event Action<Security, Exception> RegisterSecurityResult;

        /// <summary>
        /// Установить подключение к брокеру.
        /// </summary>
        void Connect();

        /// <summary>
        /// Разорвать подключение с брокером.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Отозвать (отменить) активное заявление клиента.
        /// </summary>
        /// <param name="order">Заявление.</param>
        void CancelOrder(Order order);

        /// <summary>
        /// Зарегистрировать/выставить заявление в систему брокера.
        /// </summary>
        /// <param name="order">Заявление для регистрации.</param>
        void RegisterOrder(Order order);

        /// <summary>
        /// Зарегистрировать/выставить заявление в систему брокера.
        /// </summary>
        /// <param name="orders">Заявление для регистрации.</param>
        void RegisterOrders(IEnumerable<Order> orders);

        /// <summary>
        /// Изменить заявление.
        /// </summary>
        /// <param name="order">Заявление.</param>
        /// <param name="neworder">Новое заявление.</param>
        void ModifyOrder(Order order, Order neworder);

        /// <summary>
        /// Зарегистрировать торговый инструмент для получения данных.
        /// </summary>
        /// <param name="security">Торговый инструмент.</param>
        void RegisterSecurity(Security security);

        /// <summary>
        /// Выполнить поиск торговых инструментов по указанному фильтру.
        /// </summary>
        /// <param name="filter">Фильтр.</param>
        void SearchSecurities(SecurityFilter filter);

        /// <summary>
        /// Включено ли получение рыночных данных.
        /// </summary>
        bool MarketDataStreamEnabled { get; set; }

        /// <summary>
        /// Коллекция с торговыми инструментами.
        /// </summary>
        IEnumerable<Security> Securities { get; }

        /// <summary>
        /// Коллекция с портфолио.
        /// </summary>
        IEnumerable<Portfolio> Portfolios { get; }

        /// <summary>
        /// Коллекция с данными торговых операций.
        /// </summary>
        IEnumerable<MyTrade> MyTrades { get; }

        /// <summary>
        /// Коллекция с данными заявлений.
        /// </summary>
        IEnumerable<Order> Orders { get; }

        /// <summary>
        /// Коллекция с данными позиций.
        /// </summary>
        IEnumerable<Position> Positions { get; }

        /// <summary>
        /// Получена новость.
        /// </summary>
        event Action<News> NewNews;

        /// <summary>
        /// Маршруты, через которые можно выставить заявление по инструменту.
        /// </summary>
        IEnumerable<string> GetRoutes(Security security);

        /// <summary>
        /// Портфели, в которых можно торговать инструментом.
        /// </summary>
        IEnumerable<Portfolio> GetPortfolios(Security security);

        /// <summary>
        /// Подписаться на рыночные данные инструмента.
        /// </summary>
        void SubscribeToMarketData(Security security, SubscriptionType subscriptionTypes);
    }
}
