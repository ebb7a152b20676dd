/*
 * Defines the numeric codes the message layer shares: feed flush scopes, exchange and news-wire
 * ids, tick, quote, halt, login and reject codes, security and subscription settings, order
 * attribute bits, and the CS_MESSAGE type ids grouped into numbered ranges. Many enums take
 * implicit values counted up from their first member, so a member's number depends on its position
 * and on every member before it. Three small structs each pair an internal TIMEOUT, OrderType or
 * FeedId with a FIX value and a display name. The internal futures enums store single character
 * codes as integers.
 */
using System;
using Garmedex.CoreObjects;
using Garmedex.Types;

namespace Garmedex.Messages 
{
    #region Enumerations

    public enum FLUSH_TYPE
    {
        FLUSH_NONE = 0,
        FLUSH_FEED = 1,
        FLUSH_SYMBOL_FOR_FEED = 2,
        FLUSH_MM_FOR_SYMBOL_FOR_FEED = 3,
        FLUSH_PRICE_FOR_SYMBOL_FOR_FEED = 4,
    }

    /// <summary>
    /// NTX_NONE is 0 and each following member counts up by one, so NTX_AMEX is 1 and NTX_XETRA is
    /// 55; inserting or reordering a member renumbers every member after it, while NTX_UNKNOWN
    /// stays fixed at 99.
    /// </summary>
    public enum NT_EXCHANGE
    {
        NTX_NONE = 0,
        NTX_AMEX,
        NTX_ATHENS,
        NTX_AUSTRALIA,
        NTX_BERLIN,
        NTX_BOMBAY,
        NTX_BUDAPEST,
        NTX_BRUX,
        NTX_CANADA_TQS,
        NTX_COLOMBO,
        NTX_COPENHAGEN,
        NTX_CYPRUS,
        NTX_DUBAI,
        NTX_EURONEXT,
        NTX_FRANKFURT,
        NTX_HELSINKI,
        NTX_HONG_KONG,
        NTX_JOHANNESBURG,
        NTX_KARACHI,
        NTX_KAZAKHSTAN,
        NTX_KOREA,
        NTX_KUWAIT,
        NTX_LSE,
        NTX_MEXICO,
        NTX_MILAN,
        NTX_NASDAQ,
        NTX_NASDAQ_MF,
        NTX_NASDAQ_NMS,
        NTX_NASDAQ_OTCBB,
        NTX_NASDAQ_SMALL,
        NTX_NYSE,
        NTX_OFEX,
        NTX_OSLO,
        NTX_OTC_PINK,
        NTX_OTHER_OTC,
        NTX_PARIS,
        NTX_PCX,
        NTX_PINK_SHEETS,
        NTX_RASDAQ,
        NTX_SHANGHAI,
        NTX_SINGAPORE,
        NTX_SPANISH_CATS,
        NTX_STOCKHOLM,
        NTX_TAIWAN,
        NTX_TAIWAN_OTC,
        NTX_TEL_AVIV,
        NTX_THAILAND,
        NTX_TOKYO,
        NTX_TORONTO,
        NTX_TORONTO_NEX,
        NTX_TORONTO_VE,
        NTX_VALENCIA,
        NTX_VIENNA,
        NTX_VIRT_X,
        NTX_WARSAW,
        NTX_XETRA,
        NTX_UNKNOWN = 99,
    }
    /// <summary>
    /// Counts the same way as NT_EXCHANGE: NTW_INPLAY is 1 through NTW_FLY_ON_THE_WALL at 6, with
    /// NTW_UNKNOWN pinned at 99.
    /// </summary>
    public enum NT_BASEWIRE : int
    {
        NTW_NONE = 0,
        NTW_INPLAY,
        NTW_BUSINESS_WIRE,
        NTW_MARKET_WIRE,
        NTW_PR_NEWS_WIRE,
        NTW_PRIME_ZONE,
        NTW_FLY_ON_THE_WALL,
        NTW_UNKNOWN = 99,
    }

    public enum STOCK_TICK
    {
        TICK_NONE = 0,
        TICK_UP,
        TICK_DOWN,
    }

    /// <summary>
    /// No member stands for an empty state: SLOW_ASK takes 0, so a default or unset QUOTE_CONDITION
    /// reads as SLOW_ASK.
    /// </summary>
    public enum QUOTE_CONDITION
    {
        SLOW_ASK = 0,
        SLOW_BID,
        CLOSING,
        SLOW_BID_LRP,
        SLOW_ASK_LRP,
        MORNING_INDICATION,
        SLOW_BOTH,
        NON_FIRM,
        OPENING,
        REGULAR,
        SLOW_BOTH_LRP,
        SLOW_BOTH_LIST
    }

    /// <summary>
    /// HALT_NONE is 0 and the rest run from 1 to 13, ending at HALT_NO_OPEN_NO_RESUME.
    /// </summary>
    public enum HALT_CONDITION
    {
        HALT_NONE = 0,
        HALT_NEWS,
        HALT_ORDER_INFLUX,
        HALT_ORDER_IMBALANCE,
        HALT_RELATED_NEWS,
        HALT_RELATED_NEWS_PENDING,
        HALT_ADDITIONAL_INFO,
        HALT_NEWS_PENDING,
        HALT_RELATED_ADDITIONAL_INFO,
        HALT_RELATED,
        HALT_RESUMED,
        HALT_IN_VIEW,
        HALT_EQUIPMENT,
        HALT_NO_OPEN_NO_RESUME
    }

    /// <summary>
    /// LOGIN_SUCCESS takes 0, so a default LOGIN_RESULT reads as success; the failure codes run
    /// from 1 to 5.
    /// </summary>
    public enum LOGIN_RESULT
    {
        LOGIN_SUCCESS = 0,
        LOGIN_PASSWORD,
        LOGIN_VERSION,
        LOGIN_ERROR,
        LOGIN_NOT_ENTITLED,
        LOGIN_SERVER_IP
    }

    public enum REJECT_TYPE
    {
        REJECT_NONE = 0,
        REJECT_ORDER,
        REJECT_CANCEL,
        REJECT_ORDER_STATUS,
        REJECT_CANCEL_REPLACE
    }

    /// <summary>
    /// EX_NASDAQ is 1 through EX_NQLX at 5, while in NT_EXCHANGE 1 is NTX_AMEX, so a number from
    /// one exchange enum does not carry over to the other.
    /// </summary>
    public enum SECURITY_EXCHANGE
    {
        EX_NONE = 0,
        EX_NASDAQ,
        EX_NYSE,
        EX_AMEX,
        EX_CME,
        EX_NQLX,
    }

    public enum SECURITY_CATEGORY
    {
        CAT_NONE = 0,
        CAT_STOCK,
        CAT_CLASS_A_SHARES,
        CAT_CLASS_B_SHARES,
        CAT_ETF,
        CAT_INDEX,
        CAT_OPTION,
        CAT_FUTURE,
        CAT_BOND,
        CAT_AVAILABLE_TO_BORROW,
        CAT_THRESHOLD,
        CAT_SHORT_A,
        CAT_SHORT_B,
        CAT_HYBRID,
        CAT_HARD_TO_BORROW
    }

    /// <summary>
    /// Each member is a single distinct bit, so levels combine with |. For example,
    /// SUBSCRIBE_LEVEL1 | SUBSCRIBE_LEVEL2 is 0x11, and the Flags attribute makes ToString list
    /// both names. The bits are not in ascending order: EDGA and EDGX (0x20000, 0x40000) sit
    /// between BATS and INET, and the two Greeks bits sit above INET.
    /// </summary>
    [FlagsAttribute]
    public enum SUBSCRIPTION_LEVEL
    {
        SUBSCRIBE_LEVEL1 = 0x00000001,
        SUBSCRIBE_LEVEL2 = 0x00000010,
        SUBSCRIBE_OPEN_BOOK = 0x00000100,
        SUBSCRIBE_ARCA_BOOK = 0x00001000,
        SUBSCRIBE_BATS_BOOK = 0x00010000,
        SUBSCRIBE_INET_BOOK = 0x00100000,
        SUBSCRIBE_EDGA_BOOK = 0x00020000,
        SUBSCRIBE_EDGX_BOOK = 0x00040000,
        SUBSCRIBE_REFRESH = 0x01000000,
        SUBSCRIBE_MULTICAST = 0x10000000,
        SUBSCRIBE_GREEKS_BIDASK = 0x00200000,
        SUBSCRIBE_GREEKS_TRADE = 0x00400000
    }

    /// <summary>
    /// RESET is 0, CONTINUE_FROM_SEQ 1 and RELOAD_FILTER 2.
    /// </summary>
    public enum QUEUE_SUBSCRIPTION
    {
        RESET = 0,
        CONTINUE_FROM_SEQ,
        RELOAD_FILTER,
    }

    /// <summary>
    /// Backed by uint so that bit 31 fits, and not marked Flags. Several members combine bits
    /// instead of holding a single bit, so a mask test such as (value &amp; X) != 0 can match more
    /// than one name.
    /// </summary>
    public enum ORDER_ATTRIBUTES : uint
    {
        ORDER_ATTRIB_DONOT_KEEP = (1 << 0),
        ORDER_ATTRIB_NEW_CANCEL_BY_FEED = (1 << 1),
        ORDER_ATTRIB_DEST_ISO = (1 << 2),
        ORDER_ATTRIB_DPLUS = (1 << 3),
        ORDER_ATTRIB_ADJUST = (1 << 4),
        ORDER_ATTRIB_DONTUSE_GROUP_CONV = (1 << 5),
        /// <summary>
        /// Equals DONOT_KEEP | ADJUST (0x11), so it cannot be told apart from setting those two
        /// bits on their own.
        /// </summary>
        ORDER_ATTRIB_SKIP_SDOT = ((1 << 4) | (1 << 0)),
        ORDER_PEGGED_MID = (1 << 6),
        ORDER_ATTRIB_DONTUSE_SHORT_MULT = (1 << 7),
        ORDER_PEGGED_REGULAR = (1 << 12),
        ORDER_PEGGED_REVERSE = (1 << 16),
        ORDER_CANCEL_BY_EXCH = (1 << 20),
        ORDER_ATTRIB_KEEP_EDGA = (1 << 17),
        ORDER_ATTRIB_KEEP_EDGX = (1 << 18),
        ORDER_CANCEL_BY_FEED = (1 << 24),
        ORDER_ADMIN_SUPER = (1 << 25),
        /// <summary>
        /// Written with 1u because the int expression 1 &lt;&lt; 31 is negative and cannot be a
        /// constant of a uint enum.
        /// </summary>
        ORDER_ATTRIB_DEST_AMEX = (1u << 31),
        /// <summary>
        /// Bits 28 to 30 work as one group. KEEP_ARCA is bit 29 alone and KEEP_INET adds bit 28;
        /// DEST_OTC is bit 30, KEEP_BATS is bits 30 and 28, KEEP_SDOT is bits 30 and 29, and NOW
        /// sets all three. KEEP_INET &amp; KEEP_ARCA is therefore nonzero, and only an equality
        /// test on all three bits separates these values.
        /// </summary>
        ORDER_ATTRIB_KEEP_ARCA = (1 << 29),
        ORDER_ATTRIB_KEEP_INET = ((1 << 29) | (1 << 28)),
        ORDER_ATTRIB_DEST_OTC = (1 << 30),
        ORDER_ATTRIB_KEEP_BATS = ((1 << 30) | (1 << 28)),
        ORDER_ATTRIB_KEEP_SDOT = ((1 << 30) | (1 << 29)),
        ORDER_ATTRIB_NOW = ((1 << 30) | (1 << 29) | (1 << 28))
    }

    /// <summary>
    /// Each group opens at an explicit START value, its members count up by one, and a STOP value
    /// caps it. For example, SUBSCRIBE is 1101 and GREEKS_INFO is 1142, while LOGIN is 1201 and
    /// SUBSCRIBE_TRADE_DATA is 1243. Adding a member renumbers only the later members of its own
    /// group; the START and STOP markers stay fixed.
    /// </summary>
    public enum CS_MESSAGE
    {
        NONE = 1000,

        MARKET_DATA_START = 1100,
        SUBSCRIBE,
        SYMBOL_DATA,
        INFO,
        LEVEL1,
        LEVEL2,
        ECN_BOOK,
        VOLUME,
        TRADE,
        CLOSING_REPORT,
        REQUEST_MARKET_IMBALANCE,
        REQUEST_MARKET_INDICATION,
        INDEX,
        REQUEST_SECURITY_STATUS,
        SUBSCRIBE_FILTER,
        SUBSCRIBE_SYMBOL_LETTER,
        REQUEST_LOST_SEQUENCE,
        SUBSCRIBE_CUSTOM_MARKET_SORTER,
        USE_COMPRESSION,
        RECOVER_LEVEL1_SEQUENCE,
        RECOVER_LEVEL2_SEQUENCE, 
        RECOVER_INFO_SEQUENCE,
        SETTINGS,
        MULTICAST_GROUP_INFO,
        REQUEST_MULTICAST_GROUP_INFO,
        MULTICAST_GROUP_SEQUENCE,
        NEWSTRADE_HEADLINE_REQUEST,
        NEWS_TRADE_STORY_REQUEST,
        COMMODITY_REQUEST,
        COMMODITY_RESPONSE,
        COMMODITY_LEVEL1,
        COMMODITY_LEVEL2,
        OPTION_REQUEST,
        OPTION_RESPONSE,
        FUTURE_REQUEST,
        SERVER_INFO,
        REQUEST_NYSE_MARKET_IMBALANCE,
        REQUEST_NYSE_REG_MARKET_IMBALANCE,
        LEVEL_ZERO,
        REQUEST_CUSTOM_MARKET_FILTER,
        GREEKS_LEVEL1,
        GREEKS_TRADE,
        GREEKS_INFO,
        MARKET_DATA_STOP = 1199,

        USER_START = 1200,
        LOGIN,
        ORDER,
        CANCEL,
        REJECT,
        EXECUTION,
        POSITION,
        REQUEST,
        ACCOUNT,
        RISK,
        TEXT,
        DUMMY_TRADE,
        FPM_BASKET_ACTIVATE,
        FPM_BASKET_DEACTIVATE,
        BASKET_ADD,
        BASKET_UPDATE,
        BASKET_REMOVE,
        BASKET_ITEM_ADD,
        BASKET_ITEM_UPDATE,
        BASKET_ITEM_REMOVE,
        BASKET_USER_LINK_ADD,
        BASKET_USER_LINK_REMOVE,
        ORDER_STATUS,
        CANCEL_REPLACE,
        BULLET_POSITION,
        CUSTOM_ORDER,
        SYMBOL_STAT,
        LOGOUT,
        CONVERSION,
        ADMIN_ACCESS_DATA,
        ADMIN_REQUEST_LINK_ACCOUNT,
        ADMIN_ACCESS_DATA_WITH_EQ,
        PNL_EXPOSURE,
        RISK_PNL_EXPOSURE,
        RISK_PNL,
        NYSE_BOOTHS,
        ACCOUNT_STATUS,
        ALLOCATION,
        CHANGE_CUSTOMER,
        TRADER_DESTINATIONS,
        RISK_DATA,
        OCO,
        CONTAINER,
        SUBSCRIBE_TRADE_DATA,
        USER_STOP = 1299,

        UPDATE_START = 1300,
        MARKET_SORTER,
        HIGH_LOW,
        MARKET_FILTER,
        CROSSED,
        FYI,
        MARKET_IMBALANCE,
        UP_MOVES,
        DOWN_MOVES,
        PRINT_MOVES,
        TOP_CHNGES,
        TOP_VOLUME,
        MARKET_INDICATION,
        SECURITY_STATUS,
        CUSTOM_MARKET_SORTER,
        NEWSTRADE_HEADLINE,
        NEWSTRADE_STORY,
        NYSE_MARKET_IMBALANCE,
        UPDATE_STOP = 1399,

        /// <summary>
        /// STATUS through REFRESH_ACCOUNT take the values 1401 to 1407.
        /// </summary>
        SERVER_START = 1400,
        STATUS,
        PING,
        LATENCY,
        TIME,
        PERFORMANCE,
        SANITYCHECK,
        REFRESH_ACCOUNT,
        SERVER_STOP = 1499,

        /// <summary>
        /// BAR through REQUEST_BAR take the values 1501 to 1511.
        /// </summary>
        CHART_START = 1500,
        BAR,
        INTRADAY_BAR,
        DAILY_BAR,
        WEEKLY_BAR,
        MONTHLY_BAR,
        TICKS,
        UPDATE_BAR,
        UPDATE_TICK,
        REFRESH,
        TICKS_END,
        REQUEST_BAR,
        CHART_STOP = 1599,

        FIX_MESSAGE = 1600,

        /// <summary>
        /// BW_CLIENT_LINK_HWND is 3001, up to BW_CLIENT_RISK_SUBSCRIPTION at 3006; between
        /// CHART_STOP and this range only FIX_MESSAGE (1600) is defined.
        /// </summary>
        BW_CLIENT_START = 3000,
        BW_CLIENT_LINK_HWND,
        BW_CLIENT_SUBCRIBE_MSG_TYPE,
        BW_CLIENT_CHECK_SYMBOL,
        BW_CLIENT_LINK_ID,
        BW_CLIENT_SETTINGS,
        BW_CLIENT_RISK_SUBSCRIPTION,
        BW_CLIENT_STOP = 4000,
    };

    /// <summary>
    /// Starts at 1, so 0, the default value, matches no member.
    /// </summary>
    public enum DBARTYPE
    {
        INTRADAY = 1,
        DAILY = 2,
        WEEKLY = 3,
        MONTHLY = 4,
        TICK = 5
    };

    #endregion

    #region Futures

    /// <summary>
    /// Internal to the assembly; each member stores a character code as its integer value, so
    /// FCX_CME is 'C' (67) and casting it to char gives the letter back.
    /// </summary>
    enum FC_EXCHANGE
    {
        FCX_NONE = 0,
        FCX_CME = 'C',
        FCX_CMECBT = 'B',
        FCX_ECBOT = 'T',
        FCX_EUREX = 'E',
        FCX_NYBOT = 'N',
        FCX_XEUREX = 'X',
    }

    /// <summary>
    /// Each month is stored as its futures month letter's character code; for example, FCM_JAN is
    /// 'F' (70) and FCM_DEC is 'Z' (90).
    /// </summary>
    enum FC_MONTH
    {
        FCM_NONE = 0,
        FCM_JAN = 'F',
        FCM_FEB = 'G',
        FCM_MAR = 'H',
        FCM_APR = 'J',
        FCM_MAY = 'K',
        FCM_JUN = 'M',
        FCM_JUL = 'N',
        FCM_AUG = 'Q',
        FCM_SEP = 'U',
        FCM_OCT = 'V',
        FCM_NOV = 'X',
        FCM_DEC = 'Z',
    }

    #endregion

    /// <summary>
    /// In a default instance the enum is 0, the FIX char is '\0' and the name is null, so BWTIF
    /// reads as TIMEOUT_IOC.
    /// </summary>
    public struct TIF
    {
        public TIMEOUT BWTIF;
        public char TIFFixVal;
        public string TIFName;
    }

    /// <summary>
    /// TIMEOUT_IOC is 0, and the other members fill the consecutive range 99984 to 99999, one value
    /// apart, with TIMEOUT_DAY at the top.
    /// </summary>
    public enum TIMEOUT
    {
        TIMEOUT_IOC = 0,
        TIMEOUT_SESSION = 99984,
        TIMEOUT_WEEK = 99985,
        TIMEOUT_OX = 99986,
        TIMEOUT_CX = 99987,
        TIMEOUT_OPG_AT = 99988,
        TIMEOUT_MARKET_CLOSE_AT = 99989,
        TIMEOUT_CO = 99990,
        TIMEOUT_IOOC = 99991,
        TIMEOUT_IOCC = 99992,
        TIMEOUT_GTC = 99993,
        TIMEOUT_GTX = 99994,
        TIMEOUT_OPG = 99995,
        TIMEOUT_OC = 99996,
        TIMEOUT_FOK = 99997,
        TIMEOUT_MARKET_CLOSE = 99998,
        TIMEOUT_DAY = 99999
    }

    /// <summary>
    /// Like TIF, a default instance holds a zero OrderType, a '\0' FIX char and a null name.
    /// </summary>
    public struct ORDERTYPE
    {
        public OrderType BWOrderType;
        public char OrderTypeFixVal;
        public string OrderTypeName;
    }

    /// <summary>
    /// Unlike TIF and ORDERTYPE, the FIX value here is a string, not a single char.
    /// </summary>
    public struct FEED
    {
        public FeedId BWFeedID;
        public string FeedFixVal;
        public string FeedName;
    }
}
