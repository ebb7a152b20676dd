// Stand-in for the Rithmic R|API callback base (com.omnesys.rapi.RCallbacks): every callback does nothing until overridden.
namespace com.omnesys.rapi
{
	public abstract class RCallbacks
	{
		public virtual void Alert(AlertInfo info) { }
		public virtual void AskQuote(AskInfo info) { }
		public virtual void BidQuote(BidInfo info) { }
		public virtual void BestAskQuote(AskInfo info) { }
		public virtual void BestBidQuote(BidInfo info) { }
		public virtual void TradePrint(TradeInfo info) { }
		public virtual void LimitOrderBook(OrderBookInfo info) { }
		public virtual void PriceIncrUpdate(PriceIncrInfo info) { }
		public virtual void RefData(RefDataInfo info) { }
		public virtual void AccountList(AccountListInfo info) { }
		public virtual void ExecutionReplay(ExecutionReplayInfo info) { }
		public virtual void LineUpdate(LineInfo info) { }
		public virtual void OrderReplay(OrderReplayInfo info) { }
		public virtual void PnlReplay(PnlReplayInfo info) { }
		public virtual void PnlUpdate(PnlInfo info) { }
		public virtual void CancelReport(OrderCancelReport info) { }
		public virtual void FailureReport(OrderFailureReport info) { }
		public virtual void FillReport(OrderFillReport info) { }
		public virtual void ModifyReport(OrderModifyReport info) { }
		public virtual void NotCancelledReport(OrderNotCancelledReport info) { }
		public virtual void NotModifiedReport(OrderNotModifiedReport info) { }
		public virtual void OtherReport(OrderReport info) { }
		public virtual void RejectReport(OrderRejectReport info) { }
		public virtual void OpenInterest(OpenInterestInfo info) { }
		public virtual void BinaryContractList(BinaryContractListInfo info) { }
		public virtual void ClosePrice(ClosePriceInfo info) { }
		public virtual void ClosingIndicator(ClosingIndicatorInfo info) { }
		public virtual void EndQuote(EndQuoteInfo info) { }
		public virtual void EquityOptionStrategyList(EquityOptionStrategyListInfo info) { }
		public virtual void ExchangeList(ExchangeListInfo info) { }
		public virtual void HighPrice(HighPriceInfo info) { }
		public virtual void InstrumentByUnderlying(InstrumentByUnderlyingInfo info) { }
		public virtual void LowPrice(LowPriceInfo info) { }
		public virtual void MarketMode(MarketModeInfo info) { }
		public virtual void OpenPrice(OpenPriceInfo info) { }
		public virtual void OptionList(OptionListInfo info) { }
		public virtual void OpeningIndicator(OpeningIndicatorInfo info) { }
		public virtual void SettlementPrice(SettlementPriceInfo info) { }
		public virtual void Strategy(StrategyInfo info) { }
		public virtual void StrategyList(StrategyListInfo info) { }
		public virtual void TradeCondition(TradeInfo info) { }
		public virtual void TradeVolume(TradeVolumeInfo info) { }
		public virtual void TimeBar(TimeBarInfo info) { }
		public virtual void TimeBarReplay(TimeBarReplayInfo info) { }
		public virtual void TradeReplay(TradeReplayInfo info) { }
		public virtual void PasswordChange(PasswordChangeInfo info) { }
		public virtual void ProductRmsList(ProductRmsListInfo info) { }
		public virtual void SingleOrderReplay(SingleOrderReplayInfo info) { }
		public virtual void OpenOrderReplay(OrderReplayInfo info) { }
		public virtual void SodUpdate(SodReport info) { }
		public virtual void TradeRoute(TradeRouteInfo info) { }
		public virtual void TradeRouteList(TradeRouteListInfo info) { }
		public virtual void BustReport(OrderBustReport info) { }
		public virtual void StatusReport(OrderStatusReport info) { }
		public virtual void TradeCorrectReport(OrderTradeCorrectReport info) { }
		public virtual void TriggerPulledReport(OrderTriggerPulledReport info) { }
		public virtual void TriggerReport(OrderTriggerReport info) { }
		public virtual void BestBidAskQuote(BidInfo bid, AskInfo ask) { }
	}
}
