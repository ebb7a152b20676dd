/*
 * Cuts one framed FIX message off the front of the pending bytes. It drops anything before "8=",
 * reads the body length, skips the body, then finds the checksum field and its closing SOH.
 */
namespace OBVENO.FixConnector {
    using System;
    using System.Text;

    public partial class FixParser {
        /// <summary>Reads the next message from the byte buffer.</summary>
        /// <returns>The next message or null if no complete message is in the buffer.</returns>
        private string ReadNextMessage() {
            if (_buffer.Length < 2)
                return null;

            int position = StartIndexOf(_beginStringPattern, 0);
            if (position == -1)
                return null;

            RemoveBytes(position);
            position = 0;
            int length = 0;
            try {
                if (!ReadTotalLength(out length, out position))
                    return null;

                if (length > _buffer.Length - position)
                    return null;
                position += length;

                // The body length ends just after the last body SOH, so the search starts one byte
                // back to match that SOH as the start of the checksum pattern.
                position = StartIndexOf(_checksumPattern, position - 1);
                if (position == -1)
                    return null;

                // Skips the four bytes of SOH plus "10=" to reach the checksum value.
                position += 4;
                position = StartIndexOf(_separatorPattern, position);
                if (position == -1)
                    return null;

                // Includes the closing SOH in the returned message.
                position++;
                string message = Encoding.UTF8.GetString(_buffer, 0, position);
                RemoveBytes(position);
                return message;
            } catch (FormatException) {
                // ReadTotalLength zeroes length before it can throw, so a bad length field drops
                // the whole buffer before rethrowing.
                if (length > 0 && position <= _buffer.Length)
                    RemoveBytes(position);
                else
                    RemoveBytes(_buffer.Length);
                throw;
            }
        }
    }
}
