/*
 * Integer bit masks for order attribute words; most are single bits tested with AND, but the
 * highest values form a small multi-bit field.
 */
namespace Garmedex.Messages
{
    public class BitMasks
    {
        public const int ORDER_ATTRIB_AON = 0x1;
        public const int ORDER_ATTRIB_NEW_CANCEL_BY_FEED = 0x2;
        public const int ORDER_ATTRIB_DEST_ISO = 0x4;
        public const int ORDER_ATTRIB_DPLUS = 0x8;
        public const int ORDER_ATTRIB_ADJUST = 0x10;
        public const int ORDER_ATTRIB_ECNONLY = 0x20;
        public const int ORDER_ATTRIB_FASTMKT = 0x40;
        public const int ORDER_ATTRIB_INET_SHAVE = 0x80;
        public const int ORDER_ATTRIB_FAST_SHAVE = 0x100;

        public const int ORDER_PEGGED_REGULAR = 0x1000;
        public const int ORDER_PEGGED_REVERSE = 0x10000;
        public const int ORDER_CANCEL_BY_EXCH = 0x100000;
        public const int ORDER_CANCEL_BY_FEED = 0x1000000;
        public const int ORDER_TIMED = 0x2000000;

        /// <summary>
        /// 0x11 is the union of the 0x1 and 0x10 bits.
        /// </summary>
        public const int ORDER_ATTRIB_SKIP_SDOT = 0x11;

        /// <summary>
        /// Bits 28 to 30 hold a value from 1 to 7 rather than independent flags: 0x30000000
        /// combines the 0x10000000 and 0x20000000 bits, so these are read by comparing (mask &amp;
        /// 0x70000000) for equality.
        /// </summary>
        public const int ORDER_ATTRIB_DEST_AMEX = 0x10000000;
        public const int ORDER_ATTRIB_KEEP_ARCA = 0x20000000;
        public const int ORDER_ATTRIB_KEEP_INET = 0x30000000;
        public const int ORDER_ATTRIB_DEST_OTC = 0x40000000;
        public const int ORDER_ATTRIB_KEEP_BATS = 0x50000000;
        public const int ORDER_ATTRIB_KEEP_SDOT = 0x60000000;
        public const int ORDER_ATTRIB_NOW = 0x70000000;

        public const int ORDER_ATTRIB_KEEP_EDGA = 0x20000;
        public const int ORDER_ATTRIB_KEEP_EDGX = 0x40000;
    }
}
