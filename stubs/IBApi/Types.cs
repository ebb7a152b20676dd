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
		void error(int id, int errorCode, string errorMsg);
		void tickPrice(int tickerId, int field, double price, int canAutoExecute);
		void tickSize(int tickerId, int field, int size);
		void tickString(int tickerId, int field, string value);
		void nextValidId(int orderId);
		void managedAccounts(string accountsList);
		void accountSummary(int reqId, string account, string tag, string value, string currency);
		void accountSummaryEnd(int reqId);
		void orderStatus(int orderId, string status, int filled, int remaining, double avgFillPrice, int permId, int parentId, double lastFillPrice, int clientId, string whyHeld);
		void openOrder(int orderId, Contract contract, Order order, OrderState orderState);
		void openOrderEnd();
		void contractDetails(int reqId, ContractDetails contractDetails);
		void contractDetailsEnd(int reqId);
		void execDetails(int reqId, Contract contract, Execution execution);
		void execDetailsEnd(int reqId);
		void updateMktDepth(int tickerId, int position, int operation, int side, double price, int size);
		void position(string account, Contract contract, int pos, double avgCost);
		void positionEnd();
		void receiveFA(int faDataType, string faXmlData);
	}
}
