using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using KeraLua;
using OBVENO.FixConnector;
using QuickFix.Fields;
using QuickFix.FIX44;
using Xunit;

namespace Tests.Part007
{
    /// <summary>007 loaded by require into a Lua state as QUIK does (main on its own thread), FIX on 127.0.0.1, and a 005 FIX session logged on to it.</summary>
    internal sealed class QuikRun : IDisposable
    {
        static readonly LuaFunction Open = l => Module1.luaopen_QuikFixServer(l);

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string path, int mode);

        // The runner shadow-copies assemblies without the native Lua beside them: load it from the build folder.
        static QuikRun()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                dlopen(Path.Combine(Path.GetDirectoryName(new Uri(typeof(QuikRun).Assembly.CodeBase).LocalPath), "liblua54.so"), 0x102);
        }
        readonly Lua _lua = new Lua();
        readonly Thread _main;
        public readonly FixSession Fix = new FixSession { SenderId = "<login>", TargetId = "QUIK", ConnecionType = FixConnecionType.Obveno, HeartbeatTimeout = TimeSpan.FromSeconds(30) };
        public readonly BlockingCollection<QuickFix.Message> Got = new BlockingCollection<QuickFix.Message>();

        public QuikRun(string password = "<password>")
        {
            var port = Tests.Part005.FixPair.FreePort();
            Lua("FixAddress = '127.0.0.1' FixPort = " + port + " TPlusLimit = 2 quotes = {}" +
                " function getQuoteLevel2(c, s) return quotes[c .. '|' .. s] end");
            _lua.GetGlobal("package");
            _lua.GetField(-1, "preload");
            _lua.PushCFunction(Open);
            _lua.SetField(-2, "QuikFixServer");
            _lua.Pop(2);
            Lua("require('QuikFixServer')");
            var main = _lua.NewThread();
            _main = new Thread(() => { main.GetGlobal("main"); main.PCall(0, 0, 0); });
            _main.Start();
            Fix.NewMessage += Got.Add;
            Fix.Connect("127.0.0.1", port);
            Fix.Send(new Logon { Username = new Username("<login>"), Password = new Password(password), HeartBtInt = new HeartBtInt(30), EncryptMethod = new EncryptMethod(0) });
        }

        public void Lua(string chunk) => Assert.False(_lua.DoString(chunk), chunk);

        public T Next<T>() where T : QuickFix.Message
        {
            Assert.True(Got.TryTake(out var m, 5000), "no " + typeof(T).Name);
            return Assert.IsType<T>(m);
        }

        public void Nothing() => Assert.False(Got.TryTake(out var m, 300), "unexpected " + m);

        public void Subscribe(string cls, string sec)
        {
            var req = new MarketDataRequest { MDReqID = new MDReqID("1"), SubscriptionRequestType = new SubscriptionRequestType('1'), MarketDepth = new QuickFix.Fields.MarketDepth(5), MDUpdateType = new MDUpdateType(1) };
            req.AddGroup(new MarketDataRequest.NoMDEntryTypesGroup { MDEntryType = new MDEntryType('0') });
            req.AddGroup(new MarketDataRequest.NoRelatedSymGroup { Symbol = new Symbol(sec), SecurityExchange = new SecurityExchange(cls) });
            Fix.Send(req);
            Thread.Sleep(300);
        }

        public void Dispose()
        {
            Fix.Disconnect();
            Lua("OnStop(1)");
            Assert.True(_main.Join(5000), "main did not end");
            _lua.Dispose();
        }
    }

    public class QuikFixServerTests
    {
        const string Order5 = "{order_num=5, flags=9, price=250.6, qty=5, balance=2, account='L01', firmid='MC01', sec_code='SBER', class_code='TQBR', brokerref='C1/777'}";

        static string Trade(int id) => "OnMyTrade({trade_num=" + id + ", order_num=5, flags=0, price=250.6, qty=3, account='L01', sec_code='SBER', class_code='TQBR'})";

        /// <summary>A quote, an order and trades before and after the order's external id reach the 005 session as FIX.</summary>
        [Fact]
        public void QuikRowsComeOutAsFix()
        {
            using (var run = new QuikRun())
            {
                run.Next<Logon>();
                run.Subscribe("TQBR", "SBER");
                run.Lua("quotes['TQBR|SBER'] = {bid_count='1', offer_count='1', bid={{price='250.5', quantity='10'}}, offer={{price='250.6', quantity='7'}}} OnQuote('TQBR', 'SBER')");
                var md = run.Next<MarketDataSnapshotFullRefresh>();
                Assert.Equal("SBER", md.Symbol.Obj);
                var bid = (MarketDataSnapshotFullRefresh.NoMDEntriesGroup)md.GetGroup(1, Tags.NoMDEntries);
                var ask = (MarketDataSnapshotFullRefresh.NoMDEntriesGroup)md.GetGroup(2, Tags.NoMDEntries);
                Assert.Equal(new object[] { MDEntryType.BID, 250.5m, 10m, MDEntryType.OFFER, 250.6m, 7m },
                    new object[] { bid.MDEntryType.Obj, bid.MDEntryPx.Obj, bid.MDEntrySize.Obj, ask.MDEntryType.Obj, ask.MDEntryPx.Obj, ask.MDEntrySize.Obj });

                // The trade is held while order 5 has no external id.
                run.Lua(Trade(11));
                run.Nothing();
                run.Lua("OnOrder(" + Order5 + ")");
                var order = run.Next<ExecutionReport>();
                Assert.Equal(new object[] { "5", "777", 'I', "L01", "TQBR", 2m, 3m },
                    new object[] { order.OrderID.Obj, order.OrigClOrdID.Obj, order.ExecType.Obj, order.Account.Obj, order.SecurityExchange.Obj, order.LeavesQty.Obj, order.CumQty.Obj });
                var held = run.Next<ExecutionReport>();
                Assert.Equal(new object[] { 'F', "11", "777", "5", 250.6m, 3m }, new object[] { held.ExecType.Obj, held.ExecID.Obj, held.ClOrdID.Obj, held.OrderID.Obj, held.LastPx.Obj, held.LastQty.Obj });
                run.Lua(Trade(12));
                Assert.Equal("12", run.Next<ExecutionReport>().ExecID.Obj);
            }
        }

        /// <summary>Only subscribed codes' quotes go out; depo limits of the set T+ kind only; a refused transaction is a reject.</summary>
        [Fact]
        public void FiltersAndRejects()
        {
            using (var run = new QuikRun())
            {
                run.Next<Logon>();
                run.Subscribe("TQBR", "SBER");
                run.Lua("quotes['TQBR|GAZP'] = {bid_count='0', offer_count='0'} OnQuote('TQBR', 'GAZP') OnQuote('SMAL', 'SBER')");
                run.Lua("OnDepoLimit({sec_code='SBER', trdaccid='L01', firmid='MC01', limit_kind=0, currentbal=5, openbal=1, awg_position_price=100})");
                run.Nothing();
                run.Lua("OnDepoLimit({sec_code='SBER', trdaccid='L01', firmid='MC01', limit_kind=2, currentbal=7, openbal=1, awg_position_price=100})");
                var pos = run.Next<PositionReport>();
                Assert.Equal(new object[] { "L01", "SBER", "TQBR" }, new object[] { pos.Account.Obj, pos.Symbol.Obj, pos.SecurityExchange.Obj });
                var ep = (PositionReport.NoPositionsGroup)pos.GetGroup(1, Tags.NoPositions);
                Assert.Equal(new object[] { "EP", 7m }, new object[] { ep.PosType.Obj, ep.LongQty.Obj });

                run.Lua("OnTransReply({status=4, order_num=0, brokerref='C1/778', result_msg='No money', account='L01', sec_code='SBER', class_code='TQBR'})");
                var reject = run.Next<ExecutionReport>();
                Assert.Equal(new object[] { ExecType.REJECTED, "778", "No money" }, new object[] { reject.ExecType.Obj, reject.OrigClOrdID.Obj, reject.Text.Obj });
            }
        }

        /// <summary>The logon check takes only the literals in the code; a refused client gets nothing.</summary>
        [Fact]
        public void WrongPasswordIsLoggedOut()
        {
            using (var run = new QuikRun("secret"))
            {
                Assert.Equal("Authorize error.", run.Next<Logout>().Text.Obj);
                run.Lua("OnOrder(" + Order5 + ")");
                run.Nothing();
            }
        }
    }
}
