using System;
using System.Collections.Concurrent;
using System.IO;
using IQConnectStandIn;
using Xunit;

namespace Tests.Part020
{
	public class IQFeedConnectorTests
	{
		[Fact]
		public void StartsIQConnectLoadsTheMarketListAndConnects()
		{
			// The connector starts IQFeed\IQConnect_Free.exe from the working directory: the stand-in goes there.
			Directory.CreateDirectory("IQFeed");
			File.Copy(typeof(IQConnectServer).Assembly.Location, Path.Combine("IQFeed", "IQConnect_Free.exe"), true);
			// The list's end marker is one of the connector's hidden strings, in this build its own number.
			File.WriteAllLines(Path.Combine("IQFeed", "markets.txt"), new[] { "11,CME,Chicago Mercantile Exchange", "12,NYMEX,New York Mercantile Exchange", "592396967" });

			var c = new IQFeedConnector.IQFeedConnector { Login = "user", Password = "pw" };
			var events = new BlockingCollection<string>();
			c.OnMarketsList += m => events.Add("markets");
			c.Connected += () => events.Add("connected");
			c.Disconnected += () => events.Add("disconnected");
			c.Connect();
			try
			{
				Assert.True(events.TryTake(out var first, 5000));
				Assert.Equal("markets", first);
				Assert.True(events.TryTake(out var second, 5000));
				Assert.Equal("connected", second);
				Assert.True(c.IsConnected);
				Assert.Equal("CME", IQFeedConnector.IQFeedConnector.MarketsbyID["11"].Item1);
				Assert.Equal("NYMEX", IQFeedConnector.IQFeedConnector.MarketsbyID["12"].Item1);
			}
			finally
			{
				c.Disconnect();
			}
		}
	}
}
