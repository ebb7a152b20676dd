// Stand-in for the TWS API (IBApi): the data classes and the EWrapper callback set the IB connector uses.
using System;

namespace IBApi
{
	public class Contract
	{
		public string Symbol { get; set; }
		public string SecType { get; set; }
		public string LocalSymbol { get; set; }
		public string Exchange { get; set; }
		public string Currency { get; set; }
		public string Multiplier { get; set; }
		internal string Key => LocalSymbol ?? Symbol;
		internal Contract Copy() => (Contract)MemberwiseClone();
	}

	public class ContractDetails
	{
		public Contract Summary { get; set; }
		public double MinTick { get; set; }
		public string MarketName { get; set; }
	}

	public class Order
	{
		public int OrderId { get; set; }
		public int ClientId { get; set; }
		public string Account { get; set; }
		public string FaProfile { get; set; }
		public string Action { get; set; }
		public string OrderType { get; set; }
		public int TotalQuantity { get; set; }
		public double LmtPrice { get; set; }
		public double AuxPrice { get; set; }
		public string Tif { get; set; }
		public bool OutsideRth { get; set; }
		public string OcaGroup { get; set; }
		internal Order Copy() => (Order)MemberwiseClone();
	}

	public class OrderState
	{
		public string Status { get; set; }
	}

	public class Execution
	{
		public int OrderId { get; set; }
		public string ExecId { get; set; }
		public string Time { get; set; }
		public string AcctNumber { get; set; }
		public string Side { get; set; }
		public int Shares { get; set; }
		public double Price { get; set; }
	}

	public class ExecutionFilter
	{
	}

	public class TagValue
	{
	}

	public class UnderComp
	{
	}

	public class CommissionReport
	{
	}

	public interface EWrapper
	{
		void error(Exception e);
		void error(string str);
		void error(int id, int errorCode, string errorMsg);
		void currentTime(long time);
		void tickPrice(int tickerId, int field, double price, int canAutoExecute);
		void tickSize(int tickerId, int field, int size);
		void tickString(int tickerId, int field, string value);
		void tickGeneric(int tickerId, int field, double value);
		void tickEFP(int tickerId, int tickType, double basisPoints, string formattedBasisPoints, double impliedFuture, int holdDays, string futureExpiry, double dividendImpact, double dividendsToExpiry);
		void deltaNeutralValidation(int reqId, UnderComp underComp);
		void tickOptionComputation(int tickerId, int field, double impliedVolatility, double delta, double optPrice, double pvDividend, double gamma, double vega, double theta, double undPrice);
		void tickSnapshotEnd(int tickerId);
		void nextValidId(int orderId);
		void managedAccounts(string accountsList);
		void connectionClosed();
		void accountSummary(int reqId, string account, string tag, string value, string currency);
		void accountSummaryEnd(int reqId);
		void bondContractDetails(int reqId, ContractDetails contract);
		void updateAccountValue(string key, string value, string currency, string accountName);
		void updatePortfolio(Contract contract, int position, double marketPrice, double marketValue, double averageCost, double unrealisedPNL, double realisedPNL, string accountName);
		void updateAccountTime(string timestamp);
		void accountDownloadEnd(string account);
		void orderStatus(int orderId, string status, int filled, int remaining, double avgFillPrice, int permId, int parentId, double lastFillPrice, int clientId, string whyHeld);
		void openOrder(int orderId, Contract contract, Order order, OrderState orderState);
		void openOrderEnd();
		void contractDetails(int reqId, ContractDetails contractDetails);
		void contractDetailsEnd(int reqId);
		void execDetails(int reqId, Contract contract, Execution execution);
		void execDetailsEnd(int reqId);
		void commissionReport(CommissionReport commissionReport);
		void fundamentalData(int reqId, string data);
		void historicalData(int reqId, string date, double open, double high, double low, double close, int volume, int count, double WAP, bool hasGaps);
		void historicalDataEnd(int reqId, string start, string end);
		void marketDataType(int reqId, int marketDataType);
		void updateMktDepth(int tickerId, int position, int operation, int side, double price, int size);
		void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price, int size);
		void updateNewsBulletin(int msgId, int msgType, string message, string origExchange);
		void position(string account, Contract contract, int pos, double avgCost);
		void positionEnd();
		void realtimeBar(int reqId, long time, double open, double high, double low, double close, long volume, double WAP, int count);
		void scannerParameters(string xml);
		void scannerData(int reqId, int rank, ContractDetails contractDetails, string distance, string benchmark, string projection, string legsStr);
		void scannerDataEnd(int reqId);
		void receiveFA(int faDataType, string faXmlData);
		void verifyMessageAPI(string apiData);
		void verifyCompleted(bool isSuccessful, string errorText);
		void verifyAndAuthMessageAPI(string apiData, string xyzChallenge);
		void verifyAndAuthCompleted(bool isSuccessful, string errorText);
		void displayGroupList(int reqId, string groups);
		void displayGroupUpdated(int reqId, string contractInfo);
	}
}
