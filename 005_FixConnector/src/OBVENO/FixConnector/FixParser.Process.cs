/*
 * Appends a received chunk to the pending bytes and yields each complete FIX message now buffered.
 * A partial message stays in the buffer for the next call.
 */
namespace OBVENO.FixConnector {
    using System;
    using System.Collections.Generic;
    using Message = QuickFix.Message;

    public partial class FixParser {
        /// <summary>
        /// This is an iterator, so nothing is buffered until the result is enumerated.
        /// </summary>
        public IEnumerable<Message> Process(byte[] data, int length) {
            if (length == 0)
                yield break;

            if (_buffer.Length < _bufferLength + length)
                Array.Resize(ref _buffer, _bufferLength + length);

            Buffer.BlockCopy(data, 0, _buffer, _bufferLength, length);
            _bufferLength += length;

            string rawMessage;
            while ((rawMessage = ReadNextMessage()) != null)
                yield return ParseMessage(rawMessage);
        }
    }
}
