namespace OBVENO.PlazaConnector.Schemas
{
    /// <summary>
    /// Тип схемы
    /// </summary>
    public enum SchemeType
    {
        //------------------------------------------------------------------------------------------------------------
        //                                              FORTS - Фьючерсы и Опционы
        //------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Снапшот по сессии (fut_session)
        /// </summary>
        FutSession,

        /// <summary>
        /// Снапшот по сессии (fut_sess_contents)
        /// </summary>
        FutSessContents,

        /// <summary>
        /// Параметры сессии (common)
        /// </summary>
        FutCommon,

        /// <summary>
        /// Анонимные сделки (fut_trade)
        /// </summary>
        FutAllTrades,

        /// <summary>
        /// Сделки для участника (deal)
        /// </summary>
        FutDeals,

        /// <summary>
        /// Собственные заявки (orders)
        /// </summary>
        FutOrders,

        /// <summary>
        /// Собственные сделки (user_deal)
        /// </summary>
        FutTrades,

        /// <summary>
        /// Данные по портфелям (com_multileg)
        /// </summary>
        FutPortfolios,

        /// <summary>
        /// Данные по позициям (pos)
        /// </summary>
        FutPositions,

        /// <summary>
        /// Аггрегированный стакан 5 уровней (orders_aggr)
        /// </summary>
        FutAggr5,

        /// <summary>
        /// Аггрегированный стакан 20 уровней (orders_aggr)
        /// </summary>
        FutAggr20,

        /// <summary>
        /// Аггрегированный стакан 50 уровней (orders_aggr)
        /// </summary>
        FutAggr50,

        /// <summary>
        /// Данные по маржинальному риску (com_multileg)
        /// </summary>
        FutMargin,

        /// <summary>
        /// Лог заявок (orders_log)
        /// </summary>
        FutOrdLog,

        /// <summary>
        /// Стакан заявок (orders_aggr)
        /// </summary>
        FutOrdBook,

        /// <summary>
        /// Данные по торговой сессии (fut_info)
        /// </summary>
        FutOrdInfo,

        //------------------------------------------------------------------------------------------------------------
        //                                              MCX - Фондовый рынок
        //------------------------------------------------------------------------------------------------------------

        McxSecurities,

        /// <summary>
        /// Параметры режима торгов (mcx_common)
        /// </summary>
        McxCommon,

        /// <summary>
        /// Параметры торговой сессии (mcx_trade)
        /// </summary>
        McxTrades,

        /// <summary>
        /// Аггрегированный стакан (mcx_aggr)
        /// </summary>
        McxAggr,

        /// <summary>
        /// () Параметры режима торгов (cc_info)
        /// </summary>
        McxCcSecurities,

        /// <summary>
        /// Параметры режима торгов (cc_common)
        /// </summary>
        McxCcCommon,

        /// <summary>
        /// Параметры торговой сессии (cc_trade)
        /// </summary>
        McxCcTrades,

        /// <summary>
        /// Аггрегированный стакан (cc_common)
        /// </summary>
        McxCcAggr,

        // Connector's own queue entries: a scheme begun (SchemeMessage3), committed (SchemeMessage),
        // cleared (SchemeMessage2), a subscription (SecurityMessage), a search (SecurityFilterMessage).
        AggrEnd,
        DataCompleted,
        RevisionInfo,
        CommitSnapshotFromCache1,
        SecurityFilter,
    }
}
