// Stand-in for the Rithmic R|API types (com.omnesys.rapi): the infos, reports, order parameters and constants the connectors use.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace com.omnesys.rapi
{
	public static class Constants
	{
		public const string TRADE_ROUTE_STATUS_UP = "UP", TRADE_ROUTE_STATUS_DOWN = "DOWN";
		public const string ORDER_DURATION_DAY = "DAY", ORDER_DURATION_GTC = "GTC";
		public const string ORDER_ENTRY_TYPE_MANUAL = "manual";
		public const string BUY_SELL_TYPE_BUY = "B", BUY_SELL_TYPE_SELL = "S";
		public const string ORDER_TYPE_LIMIT = "LMT", ORDER_TYPE_MARKET = "MKT", ORDER_TYPE_STOP_LIMIT = "STP LMT", ORDER_TYPE_STOP_MARKET = "STP",
			ORDER_TYPE_MKT_IF_TOUCHED = "MIT", ORDER_TYPE_LMT_IF_TOUCHED = "LIT";
		// 023 reads "200" as working and "210" as finished.
		public const string LINE_STATUS_OPEN = "200", LINE_STATUS_COMPLETE = "210", LINE_STATUS_PENDING_OPEN = "pending open",
			LINE_STATUS_PENDING_CANCEL = "pending cancel", LINE_STATUS_PENDING_MODIFY = "pending modify", LINE_STATUS_MODIFY_PENDING = "modify pending",
			LINE_STATUS_TRIGGER_PENDING = "trigger pending", LINE_STATUS_MOD_TRIGGER_PENDING = "mod trigger pending",
			LINE_STATUS_ORDER_RCVD_BY_EXCH_GWAY = "received by exchange gateway";
	}

	public enum AlertType { ConnectionClosed, ConnectionBroken, LoginComplete, LoginFailed, ForcedLogout, ShutdownSignal }
	public enum ConnectionId { MarketData, TradingSystem, PnL, History }
	public enum CallbackType { New, Update }

	[Flags]
	public enum SubscriptionFlags { Prints = 1, Trade = Prints, Best = 2, Bbo = Best, Quotes = 4, Quote = Quotes }

	/// <summary>Base of every callback argument.</summary>
	public abstract class RInfo
	{
		public object Context;
		public int RpCode;
		public int Ssboe, Usecs;

		/// <summary>Writes the public fields as "Name: value" lines.</summary>
		public void Dump(StringBuilder sb)
		{
			sb.Append(GetType().Name).AppendLine();
			foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				sb.AppendFormat("{0}: {1}", f.Name, f.GetValue(this)).AppendLine();
		}
	}

	public struct DoubleData { public bool Use; public double Value; }
	public struct IntData { public int Value; }

	public class AccountInfo
	{
		public string AccountId, FcmId, IbId;
		public override string ToString() => AccountId;
	}

	public class AlertInfo : RInfo { public AlertType AlertType; public ConnectionId ConnectionId; public string Message; }
	public class AccountListInfo : RInfo { public List<AccountInfo> Accounts = new List<AccountInfo>(); }

	public class BidInfo : RInfo
	{
		public double Price; public int Size, NumOrders; public CallbackType CallbackType;
	}
	public class AskInfo : BidInfo { }
	public class TradeInfo : RInfo
	{
		public double Price; public int Size; public string AggressorSide; public CallbackType CallbackType;
	}
	public class OrderBookInfo : RInfo { public List<AskInfo> Asks = new List<AskInfo>(); public List<BidInfo> Bids = new List<BidInfo>(); }
	public class PriceIncrRow { public double PriceIncr; }
	public class PriceIncrInfo : RInfo { public List<PriceIncrRow> Rows = new List<PriceIncrRow>(); }
	public class RefDataInfo : RInfo { public string ExpirationTime; public double SinglePointValue; }

	public class LineInfo : RInfo
	{
		public AccountInfo Account;
		public string OrderNum, Symbol, Exchange, BuySellType, OrderType, Status, EntryType, OrderDuration, Text, ExchOrdId;
		public double PriceToFill = double.NaN, TriggerPrice = double.NaN;
		public int QuantityToFill, Filled;
	}
	public class OrderReplayInfo : RInfo { public List<LineInfo> Orders = new List<LineInfo>(); }

	public class PnlInfo : RInfo
	{
		public AccountInfo Account; public string Symbol, Exchange;
		public DoubleData AccountBalance, ClosedPnl, OpenPnl, AvgOpenFillPrice; public IntData Position;
	}
	public class PnlReplayInfo : RInfo { public List<PnlInfo> PnlInfoList = new List<PnlInfo>(); }

	public class OrderReport : RInfo
	{
		public AccountInfo Account; public string OrderNum, Symbol, Exchange, BuySellType, ReportId, Text;
	}
	public class OrderFillReport : OrderReport { public double FillPrice; public int FillSize; }
	public class OrderCancelReport : OrderReport { }
	public class OrderFailureReport : OrderReport { }
	public class OrderModifyReport : OrderReport { }
	public class OrderNotCancelledReport : OrderReport { }
	public class OrderNotModifiedReport : OrderReport { }
	public class OrderRejectReport : OrderReport { }
	public class OrderBustReport : OrderReport { }
	public class OrderStatusReport : OrderReport { }
	public class OrderTradeCorrectReport : OrderReport { }
	public class OrderTriggerPulledReport : OrderReport { }
	public class OrderTriggerReport : OrderReport { }
	public class SodReport : RInfo { }
	public class ExecutionReplayInfo : RInfo { public List<OrderFillReport> Executions = new List<OrderFillReport>(); }

	public class TradeRouteInfo : RInfo { public string Exchange, TradeRoute, Status; }
	public class TradeRouteListInfo : RInfo { public List<TradeRouteInfo> TradeRoutes = new List<TradeRouteInfo>(); }

	// Callbacks this stand-in never raises.
	public class OpenInterestInfo : RInfo { }
	public class BinaryContractListInfo : RInfo { }
	public class ClosePriceInfo : RInfo { }
	public class ClosingIndicatorInfo : RInfo { }
	public class EndQuoteInfo : RInfo { }
	public class EquityOptionStrategyListInfo : RInfo { }
	public class ExchangeListInfo : RInfo { }
	public class HighPriceInfo : RInfo { }
	public class InstrumentByUnderlyingInfo : RInfo { }
	public class LowPriceInfo : RInfo { }
	public class MarketModeInfo : RInfo { }
	public class OpenPriceInfo : RInfo { }
	public class OptionListInfo : RInfo { }
	public class OpeningIndicatorInfo : RInfo { }
	public class SettlementPriceInfo : RInfo { }
	public class StrategyInfo : RInfo { }
	public class StrategyListInfo : RInfo { }
	public class TradeVolumeInfo : RInfo { }
	public class TimeBarInfo : RInfo { }
	public class TimeBarReplayInfo : RInfo { }
	public class TradeReplayInfo : RInfo { }
	public class PasswordChangeInfo : RInfo { }
	public class ProductRmsListInfo : RInfo { }
	public class SingleOrderReplayInfo : RInfo { }

	/// <summary>Common fields of a new order.</summary>
	public abstract class BaseOrderParams
	{
		public AccountInfo Account; public object Context;
		public string Symbol, Exchange, EntryType, Tag, UserMsg, BuySellType, Duration, TradeRoute;
		public int Qty;
		public double Price = double.NaN, TriggerPrice = double.NaN;
		internal abstract string OrderType { get; }
	}
	public class LimitOrderParams : BaseOrderParams { internal override string OrderType => Constants.ORDER_TYPE_LIMIT; }
	public class MarketOrderParams : BaseOrderParams { internal override string OrderType => Constants.ORDER_TYPE_MARKET; }
	public class StopMarketOrderParams : BaseOrderParams { internal override string OrderType => Constants.ORDER_TYPE_STOP_MARKET; }
	public class StopLimitOrderParams : BaseOrderParams { internal override string OrderType => Constants.ORDER_TYPE_STOP_LIMIT; }

	/// <summary>One order of an OCA list.</summary>
	public class OrderParams
	{
		internal readonly BaseOrderParams Params;
		public OrderParams(BaseOrderParams p) { Params = p; }
	}

	/// <summary>A change to a working order; NaN prices stay as they are.</summary>
	public abstract class BaseModifyOrderParams
	{
		public AccountInfo Account; public object Context;
		public string EntryType, Exchange, OrderNum, Symbol;
		public int Qty;
		public double Price = double.NaN, TriggerPrice = double.NaN;
	}
	public class ModifyLimitOrderParams : BaseModifyOrderParams { }
	public class ModifyStopMarketOrderParams : BaseModifyOrderParams { }
	public class ModifyStopLimitOrderParams : BaseModifyOrderParams { }

	public class REngineParams
	{
		public string AdmCnnctPt, DmnSrvrAddr, DomainName, LicSrvrAddr, LocBrokAddr, LoggerAddr, CertFile, AppName, AppVersion, LogFilePath;
		public AdmCallbacks AdmCallbacks;
	}

	public abstract class AdmCallbacks
	{
		public virtual void Alert(AlertInfo info) { }
	}
}
