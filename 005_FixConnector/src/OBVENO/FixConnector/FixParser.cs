/*
 * Holds the state behind FIX parsing: byte patterns used to frame messages, the growing buffer of
 * received bytes, and the session and application dictionaries used to build typed messages.
 * Dictionaries are loaded once per connection type into a static cache shared by all parsers, so
 * every parser of a type reuses the same pair. Raw message text cut from the buffer is typed by
 * its MsgType and filled in with validation against those dictionaries.
 */
namespace OBVENO.FixConnector {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using OBVENO.Common;
    using DataDictionary = QuickFix.DataDictionary.DataDictionary;
    using Message = QuickFix.Message;

    public partial class FixParser {
        private readonly byte[] _beginStringPattern;
        private readonly byte[] _checksumPattern;
        private readonly byte[] _bodyLengthPattern;
        private readonly byte[] _separatorPattern;
        /// <summary>
        /// Pending bytes not yet consumed as a complete message. The array is replaced by a shorter
        /// copy each time bytes are removed from the front.
        /// </summary>
        private byte[] _buffer;
        private int _bufferLength;
        private readonly DataDictionary _sessionDictionary;
        private readonly DataDictionary _appDictionary;
        private readonly QuickFix.FIX44.MessageFactory _messageFactory;
        private static readonly Dictionary<FixConnecionType, Tuple<DataDictionary, DataDictionary>> Dictionaries = new Dictionary<FixConnecionType, Tuple<DataDictionary, DataDictionary>>();

        public FixParser(FixConnecionType type) {
            _beginStringPattern = Encoding.UTF8.GetBytes("8=");
            // The leading SOH makes the pattern match only at a field boundary, so a tag ending in
            // 9, such as 19=, is not mistaken for the body length.
            _bodyLengthPattern = Encoding.UTF8.GetBytes("\u00019=");
            // Anchored on SOH in the same way, so tags such as 110= do not match the checksum
            // field.
            _checksumPattern = Encoding.UTF8.GetBytes("\u000110=");
            _separatorPattern = Encoding.UTF8.GetBytes("\u0001");
            _buffer = new byte[0];
            var dictionaries = GetDictionaries(type);
            _sessionDictionary = dictionaries.Item1;
            _appDictionary = dictionaries.Item2;
            _messageFactory = new QuickFix.FIX44.MessageFactory();
        }

        private static Tuple<DataDictionary, DataDictionary> GetDictionaries(FixConnecionType type) {
            // Parsers are made on several threads (client connects, server accepts), so the cache is locked.
            lock (Dictionaries)
            return Dictionaries.SafeGet(type, key => {
                byte[] data;
                // Obveno, Quik and the acceptor share one dictionary text. Any other unlisted type throws
                // ArgumentOutOfRangeException.
                switch (type) {
                    case FixConnecionType.Obveno:
                    case FixConnecionType.Quik:
                    case FixConnecionType.Acceptor:
                        data = Encoding.UTF8.GetBytes(ResourceStrings.GetTertiaryText());
                        break;
                    case FixConnecionType.Cts:
                        data = Encoding.UTF8.GetBytes(ResourceStrings.GetPrimaryText());
                        break;
                    case FixConnecionType.TradingTechnologies:
                        data = Encoding.UTF8.GetBytes(ResourceStrings.GetSecondaryText());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                DataDictionary sessionDictionary;
                // The same bytes are parsed twice so the session and application dictionaries are
                // separate instances.
                using (var stream = new MemoryStream(data)) {
                    sessionDictionary = new DataDictionary(stream);
                }

                DataDictionary appDictionary;
                using (var stream = new MemoryStream(data)) {
                    appDictionary = new DataDictionary(stream);
                }

                return new Tuple<DataDictionary, DataDictionary>(sessionDictionary, appDictionary);
            });
        }

        private Message ParseMessage(string rawMessage) {
            var msgType = Message.IdentifyType(rawMessage);
            var beginString = Message.ExtractBeginString(rawMessage);
            Message message;
            // One message type, compared against a decoded value, is built directly as a FIX 4.4
            // PositionReport. Every other type goes through the FIX 4.4 factory.
            if (msgType.Obj != null && msgType.Obj == TextResolver.DecodeText(-1887947378)) {
                message = new QuickFix.FIX44.PositionReport();
            } else {
                message = _messageFactory.Create(beginString, msgType.Obj);
            }
            // The second argument turns on validation against the two dictionaries.
            message.FromString(rawMessage, true, _sessionDictionary, _appDictionary, _messageFactory);
            return message;
        }
    }
}
