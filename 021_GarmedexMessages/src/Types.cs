namespace Garmedex.Messages
{
    #region DataReducer enums

    /// <summary>
    /// Security trading status codes.
    /// </summary>
    public enum BW_SECURITY_STATUS
    {
        STATUS_NO_STATUS = 0,
        STATUS_OPENING_DELAY = 1,
        STATUS_TRADING_HALT = 2,
        STATUS_RESUME = 3,
        STATUS_NO_OPEN_NO_RESUME = 4
    }
    #endregion

    #region root enums

    public enum ACCOUNT_STATUS
    {
        ACCOUNT_GREEN = 0,
        ACCOUNT_YELLOW = 1,
        ACCOUNT_RED = 2
    }

    /// <summary>
    /// Application IDs. The numbers are not listed in order (19 sits after 4), so check a value is
    /// unused before adding one.
    /// </summary>
    public enum APPL_ID
    {
        APPL_NONE = 0,     // dummy appl id, also means STP or not yet known
        APPL_AXCESS_PRO = 1,
        APPL_IAXCESS = 2,
        APPL_HTTP = 3,
        APPL_INST = 4,
        APPL_INST_BSKPF = 19,     // special appl id for profile appends from within the app

        APPL_MARKET_CENTRAL = 5,
        APPL_CLIENT_PORTAL = 6,
        APPL_MONITOR = 7,
        APPL_ISLAND_FEED = 8,
        APPL_ARCA_FEED = 9,
        APPL_INCA_FEED = 10,
        APPL_BATS_FEED = 11,
        APPL_REDI_FEED = 12,
        APPL_MKXT_FEED = 13,
        APPL_NYSE      = 14,
        APPL_ISI_FEED  = 15,
        APPL_SOES_FEED = 16,
        APPL_SNET_FEED = 17,
        APPL_NASDAQ_FEED = 18,
        APPL_DIRECT_PLUS = 20,
        APPL_CME_FEED = 21,
        APPL_NQLX_FEED = 22,
        APPL_LH_FEED = 23,
        APPL_BKWD_FEED = 24,        // backward connector  - the general bw fix connector
        APPL_BCN_ADMIN = 25,        // backward connector  - BCN administration

        APPL_BKWD_FIX        = 26,  // special old backward connector fix traders connect here
        APPL_SP_FEED         = 27,
        APPL_PHLX_FEED       = 28,
        APPL_FLEX_FEED       = 29,
        APPL_NYSE_OBOOK_FEED = 30,
        APPL_SIAC_CQS_FEED   = 31,
        APPL_SIAC_CTS_FEED   = 32,
        APPL_CHART           = 33,

        APPL_CP_AGGREGATOR = 34,
        APPL_MULTICAST_SERVER = 35,
        APPL_NEWS_FEED = 36,
        APPL_NYSE_BQ = 37,
        APPL_TRADES_ZERO_FEED       = 38,
        APPL_LEVEL1_ZERO_FEED       = 39,
        /// <summary>
        /// Marks the end of the range, so new IDs must go below it.
        /// </summary>
        APPL_LAST = 40
    }
    #endregion
}
