// Stand-in for the SmartCOM broker's server side: users, portfolios, symbols and their market data, in process, behind StServerClass.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartCOM3Lib
{
    /// <summary>The server every StServerClass reaches; a test or a run lists users and symbols and publishes market data here.</summary>
    public static class StServer
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        internal static readonly List<Instrument> Symbols = new List<Instrument>();
        internal static readonly List<StServerClass> Clients = new List<StServerClass>();
        internal static int LastId;

        public sealed class User
        {
            public string Password;
            public readonly Dictionary<string, Portfolio> Portfolios = new Dictionary<string, Portfolio>();
        }

        public sealed class Portfolio
        {
            public string Name, Exchange;
            public double Cash;
            /// <summary>Per symbol: volume, average price, realized P&amp;L.</summary>
            public readonly Dictionary<string, Tuple<double, double, double>> Positions = new Dictionary<string, Tuple<double, double, double>>();
            internal readonly List<Order> Orders = new List<Order>();
            internal readonly List<Trade> Trades = new List<Trade>();
        }

        public sealed class Instrument
        {
            public string Symbol, Name, ShortName, SecClass, Market;
            public int MinLot = 1, LotSize = 1;
            public double PriceStep, StepPrice, MinPrice, MaxPrice;
            public DateTime SettleDate;
            internal double Bid, BidVol, Ask, AskVol, Last;
        }

        internal sealed class Order
        {
            public Portfolio Portfolio;
            public Instrument Symbol;
            public StOrder_Action Action;
            public StOrder_Type Type;
            public StOrder_Validity Validity;
            public StOrder_State State;
            public double Price, Amount, Stop, Filled;
            public int Cookie;
            public string OrderId, OrderNo = "";
            public DateTime Time;
            public bool Triggered;
            public bool IsWorking => State == StOrder_State.StOrder_State_Pending || State == StOrder_State.StOrder_State_Open || State == StOrder_State.StOrder_State_Partial;
            public bool IsBuy => Action == StOrder_Action.StOrder_Action_Buy || Action == StOrder_Action.StOrder_Action_Cover;
        }

        internal sealed class Trade
        {
            public Order Order;
            public DateTime Time;
            public double Price, Amount;
            public string TradeNo;
        }

        public static Portfolio AddPortfolio(string login, string password, string portfolio, string exchange, double cash)
        {
            lock (Sync)
            {
                var u = Users.TryGetValue(login, out var x) ? x : Users[login] = new User();
                u.Password = password;
                return u.Portfolios[portfolio] = new Portfolio { Name = portfolio, Exchange = exchange, Cash = cash };
            }
        }

        public static void AddSymbol(Instrument symbol) { lock (Sync) Symbols.Add(symbol); }

        private static Instrument Find(string symbol) => Symbols.First(s => s.Symbol == symbol);

        /// <summary>New best bid and ask: sent to bid/ask listeners, then working orders trade against it.</summary>
        public static void SetBidAsk(string symbol, double bid, double bidVol, double ask, double askVol)
        {
            lock (Sync)
            {
                var s = Find(symbol);
                s.Bid = bid; s.BidVol = bidVol; s.Ask = ask; s.AskVol = askVol;

                foreach (var c in Clients.Where(c => c.BidAsks.Contains(symbol)).ToArray())
                    c.SendBidAsk(s);

                foreach (var o in Users.Values.SelectMany(u => u.Portfolios.Values).SelectMany(p => p.Orders).Where(o => o.Symbol == s).ToArray())
                    Match(o);
            }
        }

        /// <summary>Sends the book (levels best first) to quote listeners, one row per level.</summary>
        public static void SetQuotes(string symbol, double[] bids, double[] bidSizes, double[] asks, double[] askSizes)
        {
            lock (Sync)
                foreach (var c in Clients.Where(c => c.Quotes.Contains(symbol)).ToArray())
                    c.SendQuotes(symbol, bids, bidSizes, asks, askSizes);
        }

        public static void AddTick(string symbol, double price, double volume, StOrder_Action action)
        {
            lock (Sync)
            {
                Find(symbol).Last = price;
                var no = (++LastId).ToString();

                foreach (var c in Clients.Where(c => c.Ticks.Contains(symbol)).ToArray())
                    c.SendTick(symbol, price, volume, no, action);
            }
        }

        private static IEnumerable<StServerClass> Of(Portfolio p) => Clients.Where(c => c.Portfolios.Contains(p.Name)).ToArray();

        internal static void Publish(Order o)
        {
            foreach (var c in Of(o.Portfolio))
                c.SendOrder(o, 0, 1);
        }

        /// <summary>
        /// A working order trades against the best opposite quote: market at once, limit at its price or better,
        /// stops once the quote reaches the trigger. The fill is capped by the quoted volume.
        /// </summary>
        internal static void Match(Order o)
        {
            var s = o.Symbol;
            var px = o.IsBuy ? s.Ask : s.Bid;
            var vol = o.IsBuy ? s.AskVol : s.BidVol;

            if (!o.IsWorking || px <= 0)
                return;

            if ((o.Type == StOrder_Type.StOrder_Type_Stop || o.Type == StOrder_Type.StOrder_Type_StopLimit) && !o.Triggered)
            {
                if (o.IsBuy ? px < o.Stop : px > o.Stop)
                    return;

                o.Triggered = true;
            }

            if ((o.Type == StOrder_Type.StOrder_Type_Limit || o.Type == StOrder_Type.StOrder_Type_StopLimit) && (o.IsBuy ? px > o.Price : px < o.Price))
                return;

            var left = o.Amount - o.Filled;
            var qty = vol > 0 ? Math.Min(vol, left) : left;
            o.Filled += qty;
            o.State = qty < left ? StOrder_State.StOrder_State_Partial : StOrder_State.StOrder_State_Filled;

            var t = new Trade { Order = o, Time = DateTime.Now, Price = px, Amount = qty, TradeNo = (++LastId).ToString() };
            var p = o.Portfolio;
            p.Trades.Add(t);

            var pos = p.Positions.TryGetValue(s.Symbol, out var x) ? x : Tuple.Create(0d, 0d, 0d);
            var (volume, avg, pl) = (pos.Item1, pos.Item2, pos.Item3);
            var signed = o.IsBuy ? qty : -qty;
            var next = volume + signed;

            if (volume != 0 && Math.Sign(volume) != Math.Sign(signed))
            {
                var gain = (px - avg) * Math.Min(Math.Abs(volume), qty) * Math.Sign(volume);
                pl += gain;
                p.Cash += gain;
            }

            avg = next == 0 ? 0 : Math.Sign(next) != Math.Sign(volume) ? px : Math.Abs(next) > Math.Abs(volume) ? (avg * Math.Abs(volume) + px * qty) / Math.Abs(next) : avg;
            p.Positions[s.Symbol] = Tuple.Create(next, avg, pl);

            foreach (var c in Of(p))
            {
                c.SendOrder(o, 0, 1);
                c.SendTrade(t, 0, 1);
                c.SendPosition(p, s.Symbol);
                c.SendPortfolio(p);
            }
        }
    }
}
