/*
 * Accepts TCP clients from the local machine on a background thread and relays each client's
 * reports through this server's events. StartListening opens the listener and runs an accept loop.
 * For each client, the loop wraps it in a NinjaServerConnection, subscribes to that connection's
 * events, starts it and records it in _connections under a lock. StopServer stops the listener,
 * ends the loop thread, and closes and clears every recorded connection. StartListening must run
 * first, because StopServer uses the listener, thread and connector that it sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OBVENO.Common;
using OBVENO.DataFeedsCore;

namespace NinjaTraderConnector
{
    public class NinjaServer
    {
        public static bool IsNinja8;

        private Thread _listenThread;

        /// <summary>
        /// Holds only the most recently accepted client; each client is also handed to its own
        /// connection object.
        /// </summary>
        private TcpClient _client;

        private TcpListener _listener;

        private bool _isListening;

        private NinjaConnector _connector;

        public event Action<List<string>> OnNewPortfolio;

        public event Action<List<string>> OnNewPositions;

        public event Action<List<string>> OnNewOrders;

        public event Action<List<string>> OnNewTrades;

        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;

        public event Action<IEnumerable<Trade>> NewTrades;

        public event Action<MarketDepth> BestBidAskUpdates;

        public void StartListening(NinjaConnector connector)
        {
            try
            {
                _connector = connector;
                var loopbackIp = IPAddress.Parse("127.0.0.1");
                // The port is fixed on the loopback address, so only processes on this machine can
                // connect. If the port is already taken, Start throws, the outer catch logs and
                // rethrows it to the connector, and no thread is started.
                _listener = new TcpListener(loopbackIp, 61883);
                _listener.Start();
                _isListening = true;
                _listenThread = new Thread(() =>
                {
                    try
                    {
                        // The loop ends through the catch below: once StopServer stops the
                        // listener, the blocked AcceptTcpClient throws and the thread returns.
                        while (_isListening)
                        {
                            try
                            {
                                // Blocks until a client connects.
                                _client = _listener.AcceptTcpClient();
                                var connection = new NinjaServerConnection(_client, _connector);
                                connection.OnNewPortfolio += RaiseNewPortfolio;
                                // Positions are forwarded inline, in the same way that the Raise
                                // methods below forward portfolio, order and trade lists.
                                connection.OnNewPositions += delegate(List<string> s)
                                {
                                    OnNewPositions.SafeInvoke<List<string>>(s);
                                };
                                connection.OnNewOrders += RaiseNewOrders;
                                connection.OnNewTrades += RaiseNewTrades;
                                // These events forward to this server's own events at raise time,
                                // so handlers added to NewTrades, BestBidAskUpdates or
                                // MarketDepthsUpdate after this client connects still receive data.
                                connection.NewTrades += t => { var h = NewTrades; if (h != null) h(t); };
                                connection.BestBidAskUpdates += d => { var h = BestBidAskUpdates; if (h != null) h(d); };
                                connection.MarketDepthsUpdate += d => { var h = MarketDepthsUpdate; if (h != null) h(d); };
                                connection.Start();
                                // The lock is needed because StopServer enumerates and clears this
                                // list from another thread.
                                lock (_connections)
                                {
                                    _connections.Add(connection);
                                }
                            }
                            catch (Exception)
                            {
                                // A failure while accepting or wiring up any one client ends the
                                // whole accept loop, so no further clients are taken.
                                return;
                            }
                        }
                    }
                    catch
                    {
                    }
                });
                // As a background thread, the accept loop does not keep the process alive on exit.
                _listenThread.IsBackground = true;
                _listenThread.Start();
            }
            catch (Exception ex)
            {
                _connector.AddMsg("StartListening error:" + ex.Message);
                throw;
            }
        }

        public void StopServer()
        {
            try
            {
                // Stopping the listener first makes a blocked AcceptTcpClient throw, so the accept
                // loop exits through its catch.
                _listener.Stop();
            }
            catch (Exception ex)
            {
                _connector.AddMsg("StopServer listener error:" + ex.Message);
            }
            try
            {
                // A failure here is logged and shutdown continues, so the connections below are
                // still closed.
                _listenThread.Abort();
            }
            catch (Exception ex2)
            {
                _connector.AddMsg("StopServer th error:" + ex2.Message);
            }
            lock (_connections)
            {
                // Closing and clearing under the lock keeps the accept thread from adding a
                // connection during the enumeration.
                foreach (NinjaServerConnection ninjaServerConnection in _connections)
                {
                    ninjaServerConnection.CloseConnection(true);
                }
                _connections.Clear();
            }
        }

        /// <summary>
        /// Forwards a connection's portfolio lines to subscribers of this server's OnNewPortfolio,
        /// through the OBVENO.Common SafeInvoke extension.
        /// </summary>
        private void RaiseNewPortfolio(List<string> s)
        {
            OnNewPortfolio.SafeInvoke<List<string>>(s);
        }

        private void RaiseNewOrders(List<string> s)
        {
            OnNewOrders.SafeInvoke<List<string>>(s);
        }

        private void RaiseNewTrades(List<string> s)
        {
            OnNewTrades.SafeInvoke<List<string>>(s);
        }

        /// <summary>
        /// This public list is separate from _connections; StartListening and StopServer only add
        /// to and close _connections.
        /// </summary>
        public List<NinjaServerConnection> Connections = new List<NinjaServerConnection>();

        private List<NinjaServerConnection> _connections = new List<NinjaServerConnection>();
    }
}
