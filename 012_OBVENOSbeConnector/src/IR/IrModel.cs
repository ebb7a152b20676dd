using System;
using System.Collections.Generic;
using OBVENO.SbeConnector.Base;
using OBVENO.SbeConnector.IR.Generated;

namespace OBVENO.SbeConnector.IR
{
    /// <summary>A primitive type of the IR with its encoded size in bytes.</summary>
    public sealed class PrimitiveType
    {
        private static readonly int[] Sizes = { 1, 1, 2, 4, 8, 1, 2, 4, 8, 4, 8 };
        private static readonly PrimitiveType[] All = Array.ConvertAll(
            (SbePrimitiveType[])Enum.GetValues(typeof(SbePrimitiveType)), t => new PrimitiveType(t));

        private PrimitiveType(SbePrimitiveType type)
        {
            Type = type;
            Size = Sizes[(int)type];
        }

        public SbePrimitiveType Type { get; }
        public int Size { get; }

        public static PrimitiveType Get(SbePrimitiveType type) => All[(int)type];

        public override string ToString() => Type.ToString();
    }

    /// <summary>A constant, min, max or null value of a token: a number, or text for char arrays.</summary>
    public sealed class PrimitiveValue
    {
        public PrimitiveValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Maps the IR codes to the IR model and reads token values.</summary>
    public static class ValueConverter
    {
        public static Signal Translate(SignalCodec codec) => (Signal)(Check((byte)codec, 1, 17) - 1);

        /// <summary>NONE gives null: the token has no primitive type.</summary>
        public static PrimitiveType Translate(PrimitiveTypeCodec codec) =>
            codec == PrimitiveTypeCodec.NONE ? null : PrimitiveType.Get((SbePrimitiveType)(Check((byte)codec, 1, 11) - 1));

        public static ByteOrder Translate(ByteOrderCodec codec) => (ByteOrder)Check((byte)codec, 0, 1);

        public static Presence Translate(PresenceCodec codec) => (Presence)Check((byte)codec, 0, 2);

        /// <summary>
        /// Reads length bytes at 0 of buffer as a value of type: chars as text, otherwise one
        /// number. No bytes (or no type) give null.
        /// </summary>
        public static PrimitiveValue CharSequenceGet(DirectBuffer buffer, PrimitiveType type, int length)
        {
            if (length == 0 || type == null)
                return null;
            switch (type.Type)
            {
                case SbePrimitiveType.Char: return new PrimitiveValue(System.Text.Encoding.UTF8.GetString(buffer.Buffer, 0, length));
                case SbePrimitiveType.Int8: return new PrimitiveValue((sbyte)buffer.Uint8Get(0));
                case SbePrimitiveType.UInt8: return new PrimitiveValue(buffer.Uint8Get(0));
                case SbePrimitiveType.Int16: return new PrimitiveValue((short)buffer.Uint16GetLittleEndian(0));
                case SbePrimitiveType.UInt16: return new PrimitiveValue(buffer.Uint16GetLittleEndian(0));
                case SbePrimitiveType.Int32: return new PrimitiveValue(buffer.Int32GetLittleEndian(0));
                case SbePrimitiveType.UInt32: return new PrimitiveValue(buffer.Uint32GetLittleEndian(0));
                case SbePrimitiveType.Int64: return new PrimitiveValue(buffer.Int64GetLittleEndian(0));
                case SbePrimitiveType.UInt64: return new PrimitiveValue(buffer.Uint64GetLittleEndian(0));
                case SbePrimitiveType.Float: return new PrimitiveValue(BitConverter.ToSingle(buffer.Buffer, 0));
                default: return new PrimitiveValue(buffer.DoubleGetLittleEndian(0));
            }
        }

        private static int Check(byte code, int min, int max)
        {
            if (code < min || code > max)
                throw new ArgumentOutOfRangeException(nameof(code), "Unknown code: " + code);
            return code;
        }
    }

    /// <summary>How a token's value is encoded.</summary>
    public sealed class Encoding
    {
        public PrimitiveType PrimitiveType { get; private set; }
        public ByteOrder ByteOrder { get; private set; }
        public Presence Presence { get; private set; }

        public override string ToString() => $"(primitiveType={PrimitiveType}, byteOrder={ByteOrder}, presence={Presence})";

        internal sealed class EncodingBuilder
        {
            private readonly Encoding e = new Encoding();

            public EncodingBuilder PrimitiveType(PrimitiveType v) { e.PrimitiveType = v; return this; }
            public EncodingBuilder ByteOrder(ByteOrder v) { e.ByteOrder = v; return this; }
            public EncodingBuilder Presence(Presence v) { e.Presence = v; return this; }
            public EncodingBuilder ConstValue(PrimitiveValue v) => this;
            public EncodingBuilder MinValue(PrimitiveValue v) => this;
            public EncodingBuilder MaxValue(PrimitiveValue v) => this;
            public EncodingBuilder NullValue(PrimitiveValue v) => this;
            public EncodingBuilder CharacterEncoding(string v) => this;
            public EncodingBuilder Epoch(string v) => this;
            public EncodingBuilder TimeUnit(string v) => this;
            public EncodingBuilder SemanticType(string v) => this;
            public Encoding Build() => e;
        }
    }

    public partial class Token
    {
        internal sealed partial class TokenBuilder
        {
            public TokenBuilder Signal(Signal v) { signal = v; return this; }
            public TokenBuilder Name(string v) { name = v; return this; }
            public TokenBuilder Id(int v) { id = v; return this; }
            public TokenBuilder Version(int v) { version = v; return this; }
            public TokenBuilder Size(int v) { size = v; return this; }
            public TokenBuilder Offset(int v) { offset = v; return this; }
            public TokenBuilder Encoding(Encoding v) { encoding = v; return this; }
            public Token Build() => new Token(signal, name, id, version, size, offset, encoding);
        }
    }

    /// <summary>A decoded IR; nothing reads its schema identity or message tokens, so it keeps none.</summary>
    public sealed class IntermediateRepresentation
    {
        public IntermediateRepresentation(string packageName, string namespaceName, int id, int version, string semanticVersion, IList<Token> headerTokens)
        {
        }

        public void AddMessage(long messageId, IList<Token> messageTokens) { }
    }
}
