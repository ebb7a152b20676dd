namespace OBVENO.FixConnector {
    using System;
    using System.Linq;

    public partial class FixParser {
        /// <summary>Looks for the given pattern in the byte buffer.</summary>
        /// <param name="pattern">The byte-pattern to look for.</param>
        /// <param name="startIndex">The index to start looking for the given pattern.</param>
        /// <returns>-1 if no pattern was found or the index of the start of the pattern if a pattern was found.</returns>
        private int StartIndexOf(byte[] pattern, int startIndex) {
            if (pattern.Length > _buffer.Length)
                return -1;

            // The last candidate index is Length minus the pattern length, so matching never reads
            // past the end. With 10 bytes and a 3-byte pattern, index 7 is the last checked.
            for (int index = startIndex; index <= _buffer.Length - pattern.Length; index++) {
                bool found = !pattern.Where((value, offset) => _buffer[index + offset] != value).Any();
                if (found)
                    return index;
            }

            return -1;
        }

        /// <summary>Removes the given amount of bytes from the start of the buffer.</summary>
        /// <param name="amount">The amount of bytes to remove.</param>
        private void RemoveBytes(int amount) {
            if (amount == 0)
                return;

            // Copies the remainder into a new array on every call. The amount must not exceed the
            // buffer length.
            byte[] rest = new byte[_buffer.Length - amount];
            Buffer.BlockCopy(_buffer, amount, rest, 0, _buffer.Length - amount);
            _bufferLength -= amount;
            _buffer = rest;
        }
    }
}
