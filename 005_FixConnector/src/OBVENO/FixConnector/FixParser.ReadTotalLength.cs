namespace OBVENO.FixConnector {
    using System;
    using System.Globalization;
    using System.Text;

    public partial class FixParser {
        /// <summary>Looks for the message's body length after '9=' (as string) and parses the value.</summary>
        /// <param name="length">The body length given in the length field.</param>
        /// <param name="position">The index right after the length field.</param>
        /// <returns>TRUE if the byte-length could be parsed, otherwise FALSE.</returns>
        /// <exception cref="FormatException">The length field was not correctly formatted.</exception>
        private bool ReadTotalLength(out int length, out int position) {
            length = 0;
            position = 0;
            if (_buffer.Length < 1)
                return false;

            int start = StartIndexOf(_bodyLengthPattern, 0);
            if (start == -1)
                return false;

            // Advances three bytes from the pattern start to where the value begins.
            start += 3;
            int end = StartIndexOf(_separatorPattern, start);
            if (end == -1)
                return false;

            string text = Encoding.UTF8.GetString(_buffer, start, end - start);
            int parsedLength;
            // NumberStyles.None accepts digits only, so "-5", " 12" and values above int.MaxValue
            // throw. Leading zeros pass: "0178" gives 178.
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out parsedLength))
                throw new FormatException("The body length field is not a valid non-negative number.");
            length = parsedLength;
            // Example: the value sits at indexes 10-11 and the separator at 12, which gives 13,
            // the first body byte.
            position = end + 1;
            return true;
        }
    }
}
