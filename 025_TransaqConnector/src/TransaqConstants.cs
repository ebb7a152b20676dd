using System.Globalization;

namespace TransaqConnector
{
	/// <summary>
	/// TXML names the answer parsers read: root nodes of callback messages, their attributes and
	/// child elements.
	/// </summary>
	internal static class AnswerDescription
	{
		public const string AnswerSuccess = "success";
		public const string AnswerTime = "servertime";
		public const string NodeMessageType = "connected";
		public const string AnswerTypeConnect = "true";
		public const string AnswerTypeDisconnect = "false";
		public const string AnswerTypeDisconnectWithReason = "Disconnected: {0}";

		public const string NodeNameServerStatus = "server_status";
		public const string NodeNameError = "error";
		public const string NodeNameMessage = "messages";
		public const string NodeNameClient = "client";
		public const string NodeClientId = "id";
		public const string NodeCurrency = "currency";
		// Market id of a client or a security (1 stock, 4 futures).
		public const string NodeId = "market";
		public const string NodeSecType = "market";

		public const string NodeArrayNews = "news";
		public const string NodeNameNewsHeader = "news_header";
		public const string NodeNewsHeaderTime = "timestamp";
		public const string NodeNewsHeaderSource = "source";
		public const string NodeNewsHeaderTitle = "title";

		public const string NodeArraySecurities = "securities";
		public const string NodeNameSecurity = "security";
		public const string NodeActive = "active";
		public const string NodeSecId = "secid";
		public const string NodeNameSecCode = "seccode";
		public const string NodeNameMarket = "board";
		public const string NodeNameName = "shortname";
		public const string NodePoint = "decimals";
		public const string NodeMinstep = "minstep";
		public const string NodePointCost = "point_cost";
		public const string NodeLotsize = "lotsize";
		public const string NodeOtcFields = "register";
		// The futures board, and the exchange name futures securities get.
		public const string NodeFortsName = "FUT";
		public const string NodeWhenNull = "FORTS";
		public const string SecurityCodeTemplate = "{0}@{1}";

		public const string NodeSecInfo = "sec_info";
		public const string NodeArraySecInfoUpd = "sec_info_upd";
		public const string NodeMinPrice = "minprice";
		public const string NodeMaxPrice = "maxprice";

		public const string NodeArrayQuotations = "quotations";
		public const string NodeNameQuotation = "quotation";
		public const string NodeSecBid = "bid";
		public const string NodeSecBidDepth = "biddepth";
		public const string NodeSecOffer = "offer";
		public const string NodeSecOfferDepth = "offerdepth";

		public const string NodeArrayAlltrades = "alltrades";
		public const string NodeArrayTrades = "trades";
		public const string NodeNameTrade = "trade";
		public const string NodeTime = "time";
		public const string NodeTradeNumber = "tradeno";
		public const string NodeTradePrice = "price";
		public const string NodeTradeQuantity = "quantity";
		public const string NodeTradeBuySell = "buysell";
		public const string NodeTradeBuySellBuy = "B";
		public const string NodeTradeComission = "comission";
		public const string NodeOpenInterest = "openinterest";

		public const string NodeArrayQuotes = "quotes";
		public const string NodeNameQuote = "quote";
		public const string NodeDepthQBid = "buy";
		public const string NodeDepthQOffer = "sell";

		public const string NodeArrayOrders = "orders";
		public const string NodeNameOrder = "order";
		public const string NodeNameStopOrder = "stoporder";
		public const string NodeTransactionId = "transactionid";
		public const string NodeOrderNumber = "orderno";
		public const string NodeActiveOrderNumber = "activeorderno";
		public const string NodeNameStatus = "status";
		public const string NodeResult = "result";
		public const string NodeOrderBalance = "balance";
		public const string NodeAcceptTime = "accepttime";
		public const string NodeStopLoss = "stoploss";

		public const string NodeArrayPositions = "positions";
		public const string NodeNameMoney = "money_position";
		public const string NodeNameStockPosition = "sec_position";
		public const string NodeNameFortsMoney = "forts_money";
		public const string NodeNameFortsPosition = "forts_position";
		public const string NodeNameRegister = "register";
		public const string NodeSaldo = "saldo";
		public const string NodeSaldoIn = "saldoin";
		public const string NodeCurrent = "current";
		public const string NodeStartNet = "startnet";
		public const string NodeTotalNet = "totalnet";

		public const string NodeCandles = "candles";
	}

	/// <summary>
	/// Pieces of the TXML commands; the *Command / *EndCommand pairs enclose a value, the market data
	/// templates take {0} code and {1} board.
	/// </summary>
	internal static class SendCommandByTransaqTemplate
	{
		public const string ConnectCommand = "<command id=\"connect\">";
		public const string LoginCommand = "<login>";
		public const string LoginEndCommand = "</login>";
		public const string PasswordCommand = "<password>";
		public const string PasswordEndCommand = "</password>";
		public const string AddressCommand = "<host>";
		public const string AddressEndCommand = "</host>";
		public const string PortCommand = "<port>";
		public const string PortEndCommand = "</port>";
		public const string RqDelayCommand = "<rqdelay>";
		public const string RqDelayEndCommand = "</rqdelay>";
		public const string ChangeSessionDataTime = "<session_timeout>120</session_timeout><request_timeout>20</request_timeout>";
		public const string ChangeSessionDataSecurity = "<micex_registers>true</micex_registers>";
		public const string ChangeSessionNews = "<news>true</news>";
		public const string EndCommand = "</command>";
		public const string DisconnectCommand = "<command id=\"disconnect\"/>";
		public const string SubscribeCommand = "<command id=\"subscribe\">";
		public const string UnsubscribeCommand = "<command id=\"unsubscribe\">";
		public const string QuotationsCommand = "<quotations><security><board>{1}</board><seccode>{0}</seccode></security></quotations>";
		public const string AllTradesCommand = "<alltrades><security><board>{1}</board><seccode>{0}</seccode></security></alltrades>";
		public const string QuotesCommand = "<quotes><security><board>{1}</board><seccode>{0}</seccode></security></quotes>";
		public const string OldPasswordCommand = "<command id=\"change_pass\" oldpass=\"";
		public const string NewPasswordCommand = "\" newpass=\"";
		public const string ChangePasswordEndCommand = "\"/>";
	}

	internal static class TransaqConnectorResources
	{
		public const string TransaqConnectorName = "Transaq";
	}

	/// <summary>
	/// Hidden strings: decodes nothing, each call gives its own number as text.
	/// </summary>
	internal static class StringDecoder
	{
		public static string LookupString(int id) => id.ToString(CultureInfo.InvariantCulture);
	}
}

/// <summary>
/// The currency board, whose securities go out under the stock market's name.
/// </summary>
internal static class SampleStrings
{
	public const string SecurityDollarNotationMarketType = "CETS";
	public const string SecurityRateNotation = "MICEX";
}
