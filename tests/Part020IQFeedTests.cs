using System;
using System.IO;
using System.Threading;
using IQConnectStandIn;
using Xunit;

namespace Tests.Part020
{
	public class IQFeedConnectorTests
	{
		[Fact]
		public void StartsIQConnectAndReadsTheMarketList()
		{
			// The connector starts IQFeed\IQConnect_Free.exe from the working directory: the stand-in goes there.
			Directory.CreateDirectory("IQFeed");
			File.Copy(typeof(IQConnectServer).Assembly.Location, Path.Combine("IQFeed", "IQConnect_Free.exe"), true);
			// The list's end marker is a hidden string, so the list never ends here and Connected (quotes, depth) never comes.
			File.WriteAllLines(Path.Combine("IQFeed", "markets.txt"), new[] { "11,CME,Chicago Mercantile Exchange", "12,NYMEX,New York Mercantile Exchange" });

			var c = new IQFeedConnector.IQFeedConnector { Login = "user", Password = "pw" };
			c.Connect();
			try
			{
				var markets = IQFeedConnector.IQFeedConnector.MarketsbyID;
				Assert.True(SpinWait.SpinUntil(() => markets.ContainsKey("12"), 5000), "market list");
				Assert.Equal("CME", markets["11"].Item1);
				Assert.Equal("NYMEX", markets["12"].Item1);
			}
			finally
			{
				c.Disconnect();
			}
		}
	}
}
