// Stand-in for IQConnect (the IQFeed client program): its four local sockets on 127.0.0.1, answering the lines the IQFeed connector sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IQConnectStandIn
{
	/// <summary>
	/// Main port: greets with the protocol line, which the connector waits for. Lookup port: answers
	/// "S,CONNECT" with the market list, one "id,name,description" line each, taken from markets.txt
	/// beside the program (sent as written) or else a few built-in markets. Level 1 and update ports:
	/// take the connector's commands; they carry no market data here. Ports are IQConnect's defaults.
	/// </summary>
	public sealed class IQConnectServer
	{
		public int MainPort = 9100, LookupPort = 9200, Level1Port = 5009, UpdatePort = 9300;
		private readonly List<TcpListener> _listeners = new List<TcpListener>();
		private int _open, _served;

		public static void Main()
		{
			var server = new IQConnectServer();
			server.Start();
			// Ends after three quiet seconds once everything it served is closed, or after a minute with no connector.
			for (int idle = 0, quiet = 0; idle < 600 && quiet < 30; Thread.Sleep(100))
				if (server._served == 0) idle++;
				else quiet = server._open > 0 ? 0 : quiet + 1;
			server.Stop();
		}

		public void Start()
		{
			Listen(MainPort, w => w.Write("S,CURRENT PROTOCOL,6.1\r\n"), null);
			Listen(LookupPort, null, (w, line) =>
			{
				if (line.StartsWith("S,CONNECT"))
					foreach (var market in Markets())
						w.Write(market + "\r\n");
			});
			Listen(Level1Port, null, null);
			Listen(UpdatePort, null, null);
		}

		public void Stop()
		{
			foreach (var l in _listeners)
				l.Stop();
		}

		private static IEnumerable<string> Markets()
		{
			var file = Path.Combine(Path.GetDirectoryName(typeof(IQConnectServer).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar)), "markets.txt");
			return File.Exists(file) ? File.ReadAllLines(file) : new[] { "1,NYSE,New York Stock Exchange", "2,CME,Chicago Mercantile Exchange", "3,NYMEX,New York Mercantile Exchange" };
		}

		private void Listen(int port, Action<StreamWriter> greet, Action<StreamWriter, string> answer)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			_listeners.Add(listener);
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var client = listener.AcceptTcpClient();
						Interlocked.Increment(ref _open);
						Interlocked.Increment(ref _served);
						new Thread(() => Serve(client, greet, answer)) { IsBackground = true }.Start();
					}
				}
				catch { }
			}) { IsBackground = true }.Start();
		}

		private void Serve(TcpClient client, Action<StreamWriter> greet, Action<StreamWriter, string> answer)
		{
			try
			{
				using (client)
				{
					var stream = client.GetStream();
					var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true };
					greet?.Invoke(writer);
					var reader = new StreamReader(stream, Encoding.ASCII);
					string line;
					while ((line = reader.ReadLine()) != null)
						answer?.Invoke(writer, line);
				}
			}
			catch { }
			finally
			{
				Interlocked.Decrement(ref _open);
			}
		}
	}
}
