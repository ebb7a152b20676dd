/*
 * String keys naming the fields of a log record: the first group describes the log entry itself
 * and the second carries details of the logged message.
 */
namespace Garmedex.Messages
{
    internal class DBLog
    {
        /// <summary>
        /// Being const and internal, these values are copied into callers within this assembly at
        /// compile time.
        /// </summary>
        public const string LOGTIME = "LogTime";
        public const string APPNAME = "AppName";
        public const string APPID   = "AppIP";
        public const string LOGLEVEL = "Level";
        public const string MESSAGE = "Message";

        // The following fields are filled by the advanced logging of each message
        public const string MSGTYPE    = "MsgType";
        public const string DIRECTION  = "Direction";
        public const string USERID     = "UserID";
        public const string ORDERID    = "OrderID";
        public const string ORDERREF   = "OrderRef";
        public const string ORDERTYPE  = "OrderType";
        public const string ACCOUNTID = "AccountID";
        public const string VENUE = "Venue";
        public const string GIVEUP = "GiveUp";
        /// <summary>
        /// Distinct from LOGTIME: this key belongs to the per-message group, not to the entry's own
        /// timestamp.
        /// </summary>
        public const string TIME       = "Time";
        public const string PRICE      = "Price";
        public const string STOPPRICE  = "StopPrice";
        public const string SIZE       = "Size";
        public const string SIDE       = "Side";
        public const string SYMBOL     = "Symbol";
        public const string STATUS     = "Status";
        public const string SEQUENCE   = "Sequence";
        public const string EXECUTIONID = "ExecutionID";
        public const string REJECTREASON = "RejectReason";
        public const string POSITION   = "Position";
        public const string OCCREQ     = "OCCReq";
        public const string BETA       = "Beta";
        public const string NETDELTA   = "NetDelta";
        public const string VOLATILITY = "Volatility";
        public const string OPENPNL    = "OpenPNL";
        /// <summary>
        /// The key string is "ClosedPNL" although the constant is named CLOSEPNL, so code that
        /// matches columns by text must use the value.
        /// </summary>
        public const string CLOSEPNL   = "ClosedPNL";
        public const string LOGIN = "Login";
    }
}
