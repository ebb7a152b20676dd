/*
 * Serves one TCP client that streams market and account data for a single instrument over a binary
 * protocol. Start launches a background thread that reads a handshake: the instrument id, tick
 * cost and tick size, then accounts and positions as length-prefixed UTF-8 text. It then registers
 * the id in the connector's Connections list and looks the security up in RegisterSecurities,
 * replying with byte 1 and closing if the security is not registered, or byte 0 to accept. After
 * that it loops over type-tagged messages: depth, best bid/ask, trades, order text, trade text and
 * a flag message. Any exception ends the loop through CloseConnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;

namespace NinjaTraderConnector
{
    /// <summary>
    /// Each instance owns one client socket and its reader and writer; the NinjaConnector passed in
    /// is shared and is used as a lock object by this class.
    /// </summary>
    public class NinjaServerConnection
    {
        /// <summary>
        /// Raised once during the handshake with the accounts text split on ';'; an empty accounts
        /// string still yields a one-element list holding an empty string.
        /// </summary>
        public event Action<List<string>> OnNewPortfolio;
        /// <summary>
        /// Raised for each type 3 message with its text split on ';'.
        /// </summary>
        public event Action<List<string>> OnNewOrders;
        /// <summary>
        /// Raised for each type 4 message with its text split on ';'; these are the text records,
        /// separate from the typed NewTrades feed.
        /// </summary>
        public event Action<List<string>> OnNewTrades;
        /// <summary>
        /// Raised once during the handshake with the positions text split on ';'.
        /// </summary>
        public event Action<List<string>> OnNewPositions;

        /// <summary>
        /// Raised with a one-element list for each type 0 message, but only when the security's
        /// subscription includes MarketDepth.
        /// </summary>
        public event Action<IEnumerable<MarketDepth>> MarketDepthsUpdate;
        /// <summary>
        /// Raised with a one-element list for each type 2 message, but only when the security's
        /// subscription includes Trades.
        /// </summary>
        public event Action<IEnumerable<Trade>> NewTrades;
        /// <summary>
        /// Raised for each type 1 message when the subscription includes BestBidAddAsk.
        /// </summary>
        public event Action<MarketDepth> BestBidAskUpdates;

        /// <summary>
        /// Stays 0 until the handshake thread reads it; it is the key used in Connections and
        /// RegisterSecurities and for matching securities.
        /// </summary>
        public long InstrumentID;

        /// <summary>
        /// Closed by CloseConnection; both the reader and the writer wrap this client's stream.
        /// </summary>
        public TcpClient TcpClient;

        /// <summary>
        /// Created on the worker thread, so the reader is null until Start's thread runs.
        /// </summary>
        private BinaryReader _reader;
        private BinaryWriter _writer;

        /// <summary>
        /// Shared connector that supplies the registries, the subscription state and the TimeDiff
        /// offset.
        /// </summary>
        private NinjaConnector _connector;
        /// <summary>
        /// Set either by the NewSecurities handler or by the RegisterSecurities lookup; many of the
        /// message handlers tolerate it being null.
        /// </summary>
        private Security _security;
        /// <summary>
        /// Tick size as sent by the client, copied into the security only where the security's
        /// value is still 0.
        /// </summary>
        private double _tickSize;
        private double _tickCost;

        /// <summary>
        /// Upper bound on each ReadBytes call in ReadString, so a large string is gathered piece by
        /// piece.
        /// </summary>
        private const int ReadChunkSize = 81920;

        public NinjaServerConnection(TcpClient client, NinjaConnector connector)
        {
            TcpClient = client;

            _connector = connector;

            // Fills _security once, from the first batch that contains a matching id; later
            // batches are ignored after that. If the event fires before the handshake,
            // InstrumentID is still 0 and the match is made against 0.
            _connector.NewSecurities += securities =>
                                        {
                                            if (_security == null)
                                                _security = securities.FirstOrDefault(s => s.Id == InstrumentID);
                                        };
        }

        /// <summary>
        /// Reads a string framed as an Int32 byte count followed by that many UTF-8 bytes, as used
        /// for the accounts, positions and order/trade text.
        /// </summary>
        private string ReadString()
        {
            var length = _reader.ReadInt32();
            // A zero count means no payload bytes follow, so nothing more is read.
            if (length == 0)
                return string.Empty;

            using (var result = new MemoryStream())
            {
                // A negative count reaches ReadBytes unchanged, which throws
                // ArgumentOutOfRangeException; Start's catch then closes the connection.
                var remaining = length;
                byte[] chunk;

                // Example: a count of 200000 is read as chunks of 81920, 81920 and 36160 bytes.
                do
                {
                    chunk = _reader.ReadBytes(Math.Min(remaining, ReadChunkSize));
                    result.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }
                while (remaining > 0 && chunk.Length > 0);

                // GetBuffer can be longer than the data written, so only result.Length bytes are
                // decoded.
                return Encoding.UTF8.GetString(result.GetBuffer(), 0, (int)result.Length);
            }
        }

        /// <summary>
        /// Returns at once; all reading happens on the new thread, and the handshake must finish
        /// before any typed message is processed.
        /// </summary>
        public void Start()
        {
            var thread = new System.Threading.Thread(() =>
                                                     {
                                                         try
                                                         {
                                                             _reader = new BinaryReader(TcpClient.GetStream());
                                                             _writer = new BinaryWriter(TcpClient.GetStream());

                                                             // The handshake field order is fixed: Int64 id,
                                                             // Double tick cost, Double tick size, then the
                                                             // accounts string and the positions string. Changing
                                                             // it desynchronises every read that follows.
                                                             InstrumentID = _reader.ReadInt64();
                                                             _tickCost = _reader.ReadDouble();
                                                             _tickSize = _reader.ReadDouble();

                                                             var accounts = ReadString();
                                                             var strings = accounts.Split(';').ToList();
                                                             OnNewPortfolio.SafeInvoke(strings);

                                                             var positions = ReadString();
                                                             LoggerHelper.LogDebug(this, positions);
                                                             OnNewPositions.SafeInvoke(
                                                                 positions.Split(';').ToList());

                                                             // This takes the Connections lock, a different lock
                                                             // from the one on _connector used just below. A
                                                             // duplicate id is only logged, and the connection
                                                             // carries on.
                                                             lock (_connector.Connections)
                                                             {
                                                                 if (_connector.Connections.Contains(InstrumentID))
                                                                     LoggerHelper.LogError(this,
                                                                         "Connection for instrument {0} already exists",
                                                                         InstrumentID);
                                                                 else
                                                                     _connector.Connections.Add(InstrumentID);
                                                             }

                                                             // The lookup runs under the connector lock so that
                                                             // it agrees with other code that locks the
                                                             // connector.
                                                             lock (_connector)
                                                             {
                                                                 if (_connector.RegisterSecurities
                                                                               .ContainsKey(InstrumentID))
                                                                 {
                                                                     _security =
                                                                         _connector.RegisterSecurities[InstrumentID];

                                                                     // Values already set on the security take priority;
                                                                     // the client's tick values only fill zeros.
                                                                     if (_security.TickSize == 0)
                                                                         _security.TickSize = Convert
                                                                             .ToDecimal(_tickSize);
                                                                     if (_security.TickCost == 0)
                                                                         _security.TickCost = Convert
                                                                             .ToDecimal(_tickCost);
                                                                 }
                                                                 else
                                                                 {
                                                                     // Byte 1 tells the client the instrument is not
                                                                     // registered. The connection is then closed and its
                                                                     // id removed from Connections before the thread
                                                                     // exits.
                                                                     _writer.Write((byte)1);
                                                                     CloseConnection(true);
                                                                     return;
                                                                 }
                                                             }

                                                             // Byte 0 accepts the instrument; from here on the
                                                             // client sends one type byte per message, each
                                                             // followed by its payload.
                                                             _writer.Write((byte)0);

                                                             while (true)
                                                             {
                                                                 // Type values not handled below consume no payload,
                                                                 // so the next byte read is taken as the next type.
                                                                 var type = _reader.ReadByte();

                                                                 // Type 0 is a depth update: Int32 seconds, Double
                                                                 // price, Int32 volume and a byte that is 1 for ask.
                                                                 if (type == 0)
                                                                 {
                                                                     // The lookup is repeated here only while _security
                                                                     // is null, using the same zero-only rule for tick
                                                                     // values.
                                                                     if (_security == null)
                                                                     {
                                                                         lock (_connector)
                                                                         {
                                                                             if (_connector.RegisterSecurities
                                                                                           .ContainsKey(
                                                                                               InstrumentID))
                                                                             {
                                                                                 _security =
                                                                                     _connector.RegisterSecurities[
                                                                                         InstrumentID];

                                                                                 if (_security.TickSize == 0)
                                                                                     _security.TickSize = Convert
                                                                                         .ToDecimal(_tickSize);
                                                                                 if (_security.TickCost == 0)
                                                                                     _security.TickCost = Convert
                                                                                         .ToDecimal(_tickCost);
                                                                             }
                                                                         }
                                                                     }

                                                                     var time = _reader.ReadInt32();
                                                                     var price = _reader.ReadDouble();
                                                                     var volume = _reader.ReadInt32();
                                                                     var isAsk = _reader.ReadByte();

                                                                     // The time is Unix seconds shifted back by the
                                                                     // connector's TimeDiff; for example, with time 1000
                                                                     // and TimeDiff 10 the result is 990 seconds after
                                                                     // the epoch.
                                                                     var md = new MarketDepth
                                                                              {
                                                                                  Time =
                                                                                      UnixTimeStampToDateTime(time)
                                                                                      .AddSeconds(
                                                                                          -_connector.TimeDiff),
                                                                                  Price = Convert.ToDecimal(price),
                                                                 Volume = volume,
                                                                                  Security = _security,
                                                                              };

                                                                     // Only the ask side sets Type here; any other byte
                                                                     // leaves Type at its default.
                                                                     if (isAsk == 1)
                                                                         md.Type = MarketDataType.Ask;

                                                                     // With no security there is no subscription to
                                                                     // check, so the update is dropped after being
                                                                     // parsed.
                                                                     if (_security != null)
                                                                     {
                                                                         var state =
                                                                             _connector.GetSubscription(_security);

                                                                         // The subscription is a flag set, so a security can
                                                                         // receive depth, quotes and trades at once.
                                                                         if ((state &
                                                                              SubscriptionType.MarketDepth) ==
                                                                             SubscriptionType.MarketDepth)
                                                                         {
                                                                             MarketDepthsUpdate.SafeInvoke(
                                                                                 new List<MarketDepth> { md });
                                                                         }
                                                                     }
                                                                 }
                                                                 else if (type == 1)
                                                                 {
                                                                     // Type 1 has the same layout as type 0 but describes
                                                                     // the best bid or ask.
                                                                     var time = _reader.ReadInt32();
                                                                     var price = _reader.ReadDouble();
                                                                     var volume = _reader.ReadInt32();
                                                                     var isAsk = _reader.ReadByte();

                                                                     var md = new MarketDepth()
                                                                              {
                                                                                  Time =
                                                                                      UnixTimeStampToDateTime(time)
                                                                                      .AddSeconds(
                                                                                          -_connector.TimeDiff),
                                                                                  Price = Convert.ToDecimal(price),
                                                                 Volume = volume,
                                                                                  Security = _security,
                                                                              };

                                                                     // The best price is stored on the security before
                                                                     // the subscription check, so it stays current even
                                                                     // when no one is subscribed.
                                                                     if (isAsk == 1)
                                                                     {
                                                                         md.Type = MarketDataType.Ask;
                                                                         if (_security != null)
                                                                             _security.BestAskPrice = md.Price;
                                                                     }
                                                                     else
                                                                     {
                                                                         if (_security != null)
                                                                             _security.BestBidPrice = md.Price;
                                                                     }

                                                                     if (_security != null)
                                                                     {
                                                                         var state =
                                                                             _connector.GetSubscription(_security);

                                                                         if ((state &
                                                                              SubscriptionType.BestBidAddAsk) ==
                                                                             SubscriptionType.BestBidAddAsk)
                                                                         {
                                                                             BestBidAskUpdates.SafeInvoke(md);
                                                                         }
                                                                     }
                                                                 }
                                                                 else if (type == 2)
                                                                 {
                                                                     // Type 2 is a trade: Int32 seconds, Double price,
                                                                     // Int32 volume and a direction byte.
                                                                     var time = _reader.ReadInt32();
                                                                     var price = _reader.ReadDouble();
                                                                     var volume = _reader.ReadInt32();
                                                                     var direction = _reader.ReadByte();

                                                                     var trade = new Trade
                                                                                 {
                                                                                     Time =
                                                                                         UnixTimeStampToDateTime(time)
                                                                                         .AddSeconds(
                                                                                             -_connector.TimeDiff),
                                                                                     Price = Convert.ToDecimal(price),
                                                                    Volume = volume,
                                                                                     Security = _security,
                                                                                 };

                                                                     // A direction of 1 means Buy and 2 means Sell; any
                                                                     // other value leaves OrderDirection unset.
                                                                     if (direction == 1)
                                                                         trade.OrderDirection =
                                                                             TradeDirection.Buy;
                                                                     if (direction == 2)
                                                                         trade.OrderDirection =
                                                                             TradeDirection.Sell;

                                                                     if (_security != null)
                                                                     {
                                                                         var state =
                                                                             _connector.GetSubscription(_security);

                                                                         if ((state & SubscriptionType.Trades) ==
                                                                             SubscriptionType.Trades)
                                                                         {
                                                                             NewTrades.SafeInvoke(
                                                                                 new List<Trade> { trade });
                                                                         }
                                                                     }
                                                                 }
                                                                 else if (type == 3)
                                                                 {
                                                                     // Type 3 carries one length-prefixed string of
                                                                     // ';'-separated order records.
                                                                     var orders = ReadString();
                                                                     LoggerHelper.LogDebug(this, orders);
                                                                     OnNewOrders.SafeInvoke(
                                                                         orders.Split(';').ToList());
                                                                 }
                                                                 else if (type == 4)
                                                                 {
                                                                     // Type 4 carries ';'-separated trade records in the
                                                                     // same framing as type 3.
                                                                     var orders = ReadString();
                                                                     LoggerHelper.LogDebug(this, orders);
                                                                     OnNewTrades.SafeInvoke(
                                                                         orders.Split(';').ToList());
                                                                 }
                                                                 else if (type == 5)
                                                                 {
                                                                     // Type 5 has no payload; it only sets a static flag
                                                                     // on NinjaServer, which affects all connections.
                                                                     NinjaServer.IsNinja8 = true; 
                                                                 }
                                                             }
                                                         }
                                                         catch (Exception)
                                                         {
                                                             // Any read failure, including the stream closing,
                                                             // ends the thread after the id is removed and the
                                                             // client is closed.
                                                             CloseConnection(true);
                                                         }
                                                     });

            // A background thread does not keep the process alive after the main threads end.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Turns seconds past 1970-01-01 into a DateTime of unspecified kind; for example, 86400
        /// gives 1970-01-02 00:00:00.
        /// </summary>
        DateTime UnixTimeStampToDateTime(int unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            return dtDateTime;
        }

        /// <summary>
        /// Passing true removes every Connections entry equal to InstrumentID, under the same lock
        /// that Start uses to add it.
        /// </summary>
        public void CloseConnection(bool removeFromInstruments)
        {
            if (removeFromInstruments)
            {
                lock (_connector.Connections)
                {
                    _connector.Connections.RemoveAll(s => s == InstrumentID);
                }
            }

            try
            {
                // The client is closed first. If Start's thread has not yet created the reader,
                // _reader is null, and the exception that follows is swallowed, which also skips
                // the writer.
                TcpClient.Close();
                _reader.Close();
                _writer.Close();
            }
            catch
            {
            }
        }
    }
}
