// Stand-in for the OEC broker API's log, enum and data types (OEC, OEC.Data, OEC.API namespaces).
using System;
using System.Collections.Generic;
using System.Linq;

namespace OEC
{
    public enum Severity { Trace, Verbose, Debug, Info, Warning, Error, Critical }

    public interface ILogImpl
    {
        void Start(string path);
        void WriteLine(Severity severity, string format, params object[] args);
    }
}

namespace OEC.Data
{
    public enum OrderState { None, Sent, Working, PartialFilled, Filled, CancelPending, Recalled, Completed, Failed }
    public enum FailReason { InvalidUserOrPassword }
    public enum OrderType { Market, Limit, Stop, StopLimit }
    public enum ContractType { All }
    public enum SymbolLookupMode { AllMonths }
    public enum OrderSide { Buy, Sell }
    [Flags] public enum OrderFlags { None = 0, FlashOrder = 1, GoodTillMonth = 2 }
}

namespace OEC.API
{
    using OEC.Data;

    public delegate void APIAction();

    public interface ThreadingPolicy
    {
        object SetTimer(int timeout, EventHandler action);
        void KillTimer(object timerObject);
        void Send(APIAction action);
        void Post(APIAction action);
    }

    public enum LogLevel { Info, Debug }

    public class LoggingConfiguration { public LogLevel Level { get; set; } = LogLevel.Info; }

    /// <summary>The API's log: its debug lines go to the installed ILogImpl when the configured level is Debug.</summary>
    public static class Log
    {
        private static ILogImpl _impl;
        internal static LogLevel Level = LogLevel.Info;
        public static void Initialize(ILogImpl impl) { _impl = impl; }
        public static void Start() { _impl?.Start(null); }

        internal static void Debug(string format, params object[] args)
        {
            if (Level == LogLevel.Debug)
                _impl?.WriteLine(Severity.Debug, format, args);
        }
    }

    public static class Version
    {
        public static readonly DateTime MinimumStart = new DateTime(1900, 1, 1);
        public static readonly DateTime MaximumEnd = new DateTime(2100, 1, 1);
    }

    public class Currency { }
    public class Balance { public double Cash { get; set; } public double OpenPnL { get; set; } public double RealizedPnL { get; set; } }

    public class Account
    {
        public string Spec { get; set; }
        public Balance TotalBalance { get; } = new Balance();
        internal readonly Dictionary<Contract, Position> Positions = new Dictionary<Contract, Position>();
        internal readonly List<Order> Orders = new List<Order>();
    }

    public class Exchange { public string Name { get; set; } }
    public class Route { }

    public class DOM
    {
        public DateTime LastUpdate { get; set; }
        public double[] BidLevels { get; set; } = new double[0];
        public long[] BidSizes { get; set; } = new long[0];
        public string[] BidExchanges { get; set; } = new string[0];
        public double[] AskLevels { get; set; } = new double[0];
        public long[] AskSizes { get; set; } = new long[0];
        public string[] AskExchanges { get; set; } = new string[0];
    }

    public class Price
    {
        public DateTime LastDateTime { get; set; }
        public double BidPrice { get; set; }
        public int BidVol { get; set; }
        public double AskPrice { get; set; }
        public int AskVol { get; set; }
    }

    public class Contract
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public Exchange Exchange { get; set; }
        public double TickSize { get; set; }
        public double ContractSize { get; set; }
        public DOM DOM { get; } = new DOM();
        internal readonly Price CurrentPrice = new Price();
    }

    public class ContractList : List<Contract> { }

    public class SymbolLookupCriteria
    {
        public string SearchText { get; set; }
        public ContractType ContractType { get; set; }
        public SymbolLookupMode Mode { get; set; }
    }

    public class Subscription { public Contract Contract { get; internal set; } }

    public class Ticks
    {
        public double[] PriceList { get; set; }
        public double[] Prices => PriceList;
        public DateTime[] TimestampList { get; set; }
        public int[] VolumeList { get; set; }
    }

    public class PositionSide { public int Volume { get; set; } public double Price { get; set; } }

    public class Position
    {
        public Contract Contract { get; internal set; }
        public PositionSide Net { get; } = new PositionSide();
        public double OTE { get; set; }
        public double NetGain { get; set; }
        public double RealizedCommissions { get; set; }
    }

    public class Fill
    {
        public int ID { get; set; }
        public DateTime Timestamp { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
    }

    public class FillList : List<Fill> { public int TotalQuantity => this.Sum(f => f.Quantity); }

    public class OrderStateItem { public OrderState State { get; set; } public string Comments { get; set; } }
    public class OrderStateList { public OrderStateItem Current { get; internal set; } = new OrderStateItem(); }

    [Flags]
    public enum OrderParts { None = 0, Account = 1, Contract = 2, Route = 4, Quantity = 8, Price = 16, Price2 = 32 }

    public class NewOrderDraft
    {
        public Account Account { get; set; }
        public Contract Contract { get; set; }
        public Route Route { get; set; }
        public OrderSide Side { get; set; }
        public int Quantity { get; set; }
        public string Comments { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public OrderFlags Flags { get; set; }
        public OrderType Type { get; set; }
        public double Price { get; set; }
        public double Price2 { get; set; }
        public void ClearExtData() { }

        public OrderParts GetInvalidParts()
        {
            var r = OrderParts.None;
            if (Account == null) r |= OrderParts.Account;
            if (Contract == null) r |= OrderParts.Contract;
            if (Route == null) r |= OrderParts.Route;
            if (Quantity <= 0) r |= OrderParts.Quantity;
            if (Type != OrderType.Market && Price <= 0) r |= OrderParts.Price;
            if (Type == OrderType.StopLimit && Price2 <= 0) r |= OrderParts.Price2;
            return r;
        }
    }

    public class Order
    {
        public int ID { get; internal set; }
        public Account Account { get; internal set; }
        public Contract Contract { get; internal set; }
        public string Comments { get; internal set; }
        public DateTime Timestamp { get; internal set; }
        public int Quantity { get; internal set; }
        public bool IsBuySide { get; internal set; }
        public OrderType Type { get; internal set; }
        public double Price { get; internal set; }
        public double Price2 { get; internal set; }
        public FillList Fills { get; } = new FillList();
        public OrderStateList States { get; } = new OrderStateList();
        public OrderState CurrentState => States.Current.State;
        internal Order Linked;
        internal bool Triggered;
    }
}
