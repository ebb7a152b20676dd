using System;
using System.Collections.Generic;
using System.Threading;
using OBVENO.FixConnector;
using OBVENO.FixServer;
using QuickFix.Fields;
using QuickFix.FIX44;
using Xunit;

namespace Tests.Part006
{
    public class FixServerTests
    {
        /// <summary>SenderCompID must equal Username: otherwise a Logout comes back and no Login is raised.</summary>
        [Fact]
        public void LogonWithWrongSenderIsRejected()
        {
            var port = Tests.Part005.FixPair.FreePort();
            var server = new FixServer { Address = "127.0.0.1", Port = port };
            var logins = new List<string>();
            server.Login += (id, login, password) => logins.Add(login);
            server.Start();
            var session = new OBVENO.FixConnector.FixSession { SenderId = "intruder", TargetId = "ObvenoClientId", ConnecionType = FixConnecionType.Obveno, HeartbeatTimeout = TimeSpan.FromSeconds(30) };
            QuickFix.Message reply = null;
            var got = new ManualResetEventSlim();
            session.NewMessage += m => { reply = m; got.Set(); };
            try
            {
                session.Connect("127.0.0.1", port);
                session.Send(new Logon { Username = new Username("trader"), Password = new Password("secret"), HeartBtInt = new HeartBtInt(30), EncryptMethod = new EncryptMethod(0) });

                Assert.True(got.Wait(5000));
                Assert.Equal("Logon message format error.", Assert.IsType<Logout>(reply).Text.Obj);
                Assert.Equal("intruder", reply.Header.GetField(Tags.SenderCompID));
                Thread.Sleep(200);
                Assert.Empty(logins);
            }
            finally
            {
                session.Disconnect();
                server.Stop();
            }
        }
    }
}
