// Stand-in for the program's own login server (DataFeedClient, port 6114) and data server (MarketDataClient, port 6121): it refuses every client.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyveFen.ServerStandIn
{
    /// <summary>
    /// Listens on the given address and port. A login client (DataFeedClient's protocol: length and
    /// request bytes, then the protocol version and a one-byte answer) always gets answer 1, login
    /// failed; a data client (MarketDataClient's protocol: its id first) is disconnected at once.
    /// </summary>
    public sealed class RefusingServer : IDisposable
    {
        /// <summary>Protocol version sent to login clients; 1.2 asks for no challenge.</summary>
        public const double ProtocolVersion = 1.2;
        public const byte LoginFailed = 1;

        private readonly TcpListener _listener;
        private readonly bool _login;

        public RefusingServer(IPAddress address, int port, bool login)
        {
            _listener = new TcpListener(address, port);
            _login = login;
        }

        /// <summary>Runs both servers on this machine (127.0.0.1) for the login window to reach.</summary>
        public static void Main()
        {
            new RefusingServer(IPAddress.Loopback, 6114, true).Start();
            new RefusingServer(IPAddress.Loopback, 6121, false).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public RefusingServer Start()
        {
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return this;
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        try
                        {
                            var stream = client.GetStream();
                            var reader = new BinaryReader(stream);
                            if (_login)
                            {
                                reader.ReadBytes(reader.ReadInt32());
                                var writer = new BinaryWriter(stream);
                                writer.Write(ProtocolVersion);
                                writer.Write(LoginFailed);
                                writer.Flush();
                            }
                            else
                            {
                                reader.ReadInt32();
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose() => _listener.Stop();
    }
}
