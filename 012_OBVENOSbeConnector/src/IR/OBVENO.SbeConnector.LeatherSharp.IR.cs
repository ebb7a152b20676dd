using System;
using System.Collections.Generic;
using System.IO;
using OBVENO.SbeConnector.IR;
using OBVENO.SbeConnector.IR.Generated;
using OBVENO.SbeConnector.Base;

namespace OBVENO.SbeConnector.IR
{
    /// <summary>
    /// Decoder for the SBE IR
    /// </summary>
    public sealed class IrDecoder
    {
        /// <summary>
        /// The scratch buffers below are reused for every token. One instance must not decode on
        /// two threads at once, and each value must be converted before the next read overwrites
        /// it.
        /// </summary>
        private readonly FrameCodec frameCodec = new FrameCodec();
        private readonly TokenCodec tokenCodec = new TokenCodec();
        private readonly DirectBuffer buffer;
        private readonly long size;
        private readonly byte[] valueBuffer = new byte[4096];
        private readonly DirectBuffer valueBufferDb;
        private readonly byte[] tokenNameBuffer = new byte[1024];
        private IList<Token> tokens;

        /// <summary>
        /// This is the read position in buffer. It is never reset, so an instance decodes only
        /// once: a second Decode would start at the end of the data.
        /// </summary>
        private int offset = 0;
        private int irId;
        private int irVer;
        private string package;
        private string ns;
        private string semVer;

        /// <summary>
        /// Create a new decoder for a given SBE IR file.
        /// </summary>
        /// <param name="fileName">of the SBE IR</param>
        public IrDecoder(string fileName)
        {
            // The whole file is loaded into memory, and size bounds the token loop in Decode.
            var irData = File.ReadAllBytes(fileName);
            buffer = new DirectBuffer(irData);
            size = irData.Length;
            offset = 0;
            valueBufferDb = new DirectBuffer(valueBuffer);
        }

        /// <summary>
        /// Create a new decoder for a given SBE IR file.
        /// </summary>
        /// <param name="buffer">holding the string contents of an IR file.</param>
        public IrDecoder(byte[] buffer)
        {
            size = buffer.Length;
            this.buffer = new DirectBuffer(buffer);
            offset = 0;
            valueBufferDb = new DirectBuffer(valueBuffer);
        }

        /// <summary>
        /// Decode an SBE IR.
        /// </summary>
        /// <returns>the {@link IntermediateRepresentation} as decoded from the buffer.</returns>
        public IntermediateRepresentation Decode()
        {
            // The frame must be read first, because it sets the package, namespace, ids and the
            // offset where tokens begin.
            DecodeFrame();

            var tokenBuffer = new List<Token>();
            // Every byte after the frame is taken as tokens. DecodeToken advances offset on each
            // pass, so the loop ends once offset reaches size.
            while (offset < size)
            {
                tokenBuffer.Add(DecodeToken());
            }

            var i = 0;
            var length = tokenBuffer.Count;
            // An IR with no tokens throws here. If the first token is not a composite, there is no
            // header and tokens stays null for the representation.
            if (tokenBuffer[0].Signal == Signal.BeginComposite)
            {
                i = ExtractHeaderTokens(tokenBuffer, 0);
            }

            var ir = new IntermediateRepresentation(package, ns, irId, irVer, semVer, tokens);

            // i starts on the header's EndComposite, or at 0. Tokens outside a
            // BeginMessage..EndMessage run are skipped.
            for (; i < length; ++i)
            {
                if (Signal.BeginMessage == tokenBuffer[i].Signal)
                {
                    // This returns the index of the EndMessage token, so the loop's ++i resumes
                    // just after it.
                    i = ExtractMessageTokens(tokenBuffer, i, ir);
                }
            }

            return ir;
        }

        /// <summary>
        /// Collects the header from index through the first EndComposite, both included, and
        /// returns that EndComposite's index. A nested composite would end the list at its own
        /// EndComposite. Running off the end without one throws ArgumentOutOfRangeException.
        /// </summary>
        private int ExtractHeaderTokens(IList<Token> tokenBuffer, int index)
        {
            var thisList = new List<Token>();
            var token = tokenBuffer[index];
            thisList.Add(token);

            do
            {
                token = tokenBuffer[++index];
                thisList.Add(token);
            }
            while (Signal.EndComposite != token.Signal);

            tokens = thisList;

            return index;
        }

        /// <summary>
        /// Collects one message from its BeginMessage through the first EndMessage, both included.
        /// Without an EndMessage the index runs past the list and throws.
        /// </summary>
        private int ExtractMessageTokens(IList<Token> tokenBuffer, int index, IntermediateRepresentation ir)
        {
            var thisList = new List<Token>();
            var token = tokenBuffer[index];
            thisList.Add(token);

            do
            {
                token = tokenBuffer[++index];
                thisList.Add(token);
            }
            while (Signal.EndMessage != token.Signal);

            // The message is keyed by the EndMessage token's id, so that token must carry the same
            // id as its BeginMessage.
            ir.AddMessage(tokenBuffer[index].Id, thisList);

            return index;
        }

        /// <summary>
        /// Reads the frame at the current offset, which is 0 on first use. Only IR version 0 is
        /// accepted; any other version throws before the names are read.
        /// </summary>
        private void DecodeFrame()
        {
            frameCodec.WrapForDecode(buffer, offset, 12, 0);

            irId = frameCodec.IrId;
            if (frameCodec.IrVersion != 0)
            {
                throw new InvalidOperationException("Unknown library schema version: " + frameCodec.IrVersion);
            }

            irVer = frameCodec.SchemaVersion;

            var length = frameCodec.GetPackageName(tokenNameBuffer, 0, tokenNameBuffer.Length);
            var enc = System.Text.Encoding.GetEncoding("UTF-8");
            package = enc.GetString(tokenNameBuffer, 0, length);

            length = frameCodec.GetNamespaceName(tokenNameBuffer, 0, tokenNameBuffer.Length);
            enc = System.Text.Encoding.GetEncoding("UTF-8");
            ns = enc.GetString(tokenNameBuffer, 0, length);
            // An empty namespace or semantic version is stored as null, but an empty package name
            // stays an empty string.
            if (string.IsNullOrEmpty(ns))
            {
                ns = null;
            }

            length = frameCodec.GetSemanticVersion(tokenNameBuffer, 0, tokenNameBuffer.Length);
            enc = System.Text.Encoding.GetEncoding("UTF-8");
            semVer = enc.GetString(tokenNameBuffer, 0, length);
            if (string.IsNullOrEmpty(semVer))
            {
                semVer = null;
            }

            // Advance by frameCodec.Size only after all three names have been read, keeping the
            // frame's fixed read order.
            offset += frameCodec.Size;
        }

        /// <summary>
        /// Decodes one token at offset and then moves offset past it. The fixed fields are read
        /// first, then the name, the four values and the four text attributes, in that order.
        /// </summary>
        private Token DecodeToken()
        {
            var builder = new Token.TokenBuilder();
            var encodingBuilder = new Encoding.EncodingBuilder();

            tokenCodec.WrapForDecode(buffer, offset, 20, 0);

            builder.Offset(tokenCodec.TokenOffset).Size(tokenCodec.TokenSize)
                .Id(tokenCodec.FieldId).Version(tokenCodec.TokenVersion).Signal(ValueConverter.Translate(tokenCodec.Signal));

            var primitiveType = ValueConverter.Translate(tokenCodec.PrimitiveType);

            encodingBuilder
                .PrimitiveType(ValueConverter.Translate(tokenCodec.PrimitiveType))
                .ByteOrder(ValueConverter.Translate(tokenCodec.ByteOrder))
                .Presence(ValueConverter.Translate(tokenCodec.Presence));

            var length = tokenCodec.GetName(tokenNameBuffer, 0, tokenNameBuffer.Length);
            var enc = System.Text.Encoding.GetEncoding("UTF-8");
            var tokenName = enc.GetString(tokenNameBuffer, 0, length);
            builder.Name(tokenName);

            // Each Get copies raw bytes into valueBuffer and returns their count. CharSequenceGet
            // reads that many bytes through valueBufferDb, which wraps the same array, so each
            // value is converted before the next Get overwrites it.
            encodingBuilder.ConstValue(
                ValueConverter.CharSequenceGet(
                    valueBufferDb,
                    primitiveType,
                    tokenCodec.GetConstValue(valueBuffer, 0, valueBuffer.Length)));

            encodingBuilder.MinValue(
                ValueConverter.CharSequenceGet(
                    valueBufferDb,
                    primitiveType,
                    tokenCodec.GetMinValue(valueBuffer, 0, valueBuffer.Length)));

            encodingBuilder.MaxValue(
                ValueConverter.CharSequenceGet(
                    valueBufferDb,
                    primitiveType,
                    tokenCodec.GetMaxValue(valueBuffer, 0, valueBuffer.Length)));

            encodingBuilder.NullValue(
                ValueConverter.CharSequenceGet(
                    valueBufferDb,
                    primitiveType,
                    tokenCodec.GetNullValue(valueBuffer, 0, valueBuffer.Length)));

            length = tokenCodec.GetCharacterEncoding(tokenNameBuffer, 0, tokenNameBuffer.Length);
            enc = System.Text.Encoding.GetEncoding("UTF-8");
            tokenName = enc.GetString(tokenNameBuffer, 0, length);
            // An empty text attribute becomes null rather than an empty string.
            encodingBuilder.CharacterEncoding(tokenName.Length == 0 ? null : tokenName);

            length = tokenCodec.GetEpoch(tokenNameBuffer, 0, tokenNameBuffer.Length);
            enc = System.Text.Encoding.GetEncoding("UTF-8");
            tokenName = enc.GetString(tokenNameBuffer, 0, length);
            encodingBuilder.Epoch(tokenName.Length == 0 ? null : tokenName);

            length = tokenCodec.GetTimeUnit(tokenNameBuffer, 0, tokenNameBuffer.Length);
            enc = System.Text.Encoding.GetEncoding("UTF-8");
            tokenName = enc.GetString(tokenNameBuffer, 0, length);
            encodingBuilder.TimeUnit(tokenName.Length == 0 ? null : tokenName);

            length = tokenCodec.GetSemanticType(tokenNameBuffer, 0, tokenNameBuffer.Length);
            enc = System.Text.Encoding.GetEncoding("UTF-8");
            tokenName = enc.GetString(tokenNameBuffer, 0, length);
            encodingBuilder.SemanticType(tokenName.Length == 0 ? null : tokenName);

            // Advance only after the last variable-length read, the semantic type.
            offset += tokenCodec.Size;

            return builder.Encoding(encodingBuilder.Build()).Build();
        }
    }

    /// <summary>
    /// SBE IR token.
    /// </summary>
    public partial class Token
    {
        /// <summary>
        /// Id used for not applicable fields.
        /// </summary>
        public const int InvalidId = -1;

        /// <summary>
        /// used when the token represents a variable length field.
        /// </summary>
        public const int VariableSize = -1;

        /// <summary>
        /// used when the offset of the token is not know or can not be know.
        /// </summary>
        public const int UnknownOffset = -1;

        private readonly Signal signal;
        private readonly string name;
        private readonly int id;
        private readonly int version;
        private readonly int size;
        private readonly int offset;
        private readonly Encoding encoding;

        /// <summary>
        /// Constructor to create an SBE IR token.
        /// </summary>
        /// <param name="signal">type of the token which is a driver for the decoding schema.</param>
        /// <param name="name">of the token.</param>
        /// <param name="id">identifier to be applied for tokens that represent a field.</param>
        /// <param name="version">field since version for the protocol labelled by id.</param>
        /// <param name="encoding">of the field which could be for a group or message.</param>
        /// <param name="size">of the token which is length of the primitive type.</param>
        /// <param name="offset">of the token as the absolute byte offset within a message.</param>
        public Token(
            Signal signal,
            string name,
            int id,
            int version,
            int size,
            int offset,
            Encoding encoding)
        {
            this.signal = signal;
            this.name = name;
            this.id = id;
            this.version = version;
            this.size = size;
            this.offset = offset;
            this.encoding = encoding;
        }

        /// <summary>
        /// Signal type of this {@link Token}.
        /// </summary>
        /// <returns>the encoding type of this {@link Token}</returns>
        public Signal Signal
        {
            get { return signal; }
        }

        /// <summary>
        /// Name of the this {@link Token}.
        /// </summary>
        /// <returns>the name of this {@link Token}.</returns>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Id applied to an SBE field to uniquely identify it.
        /// <p>
        /// Only relevant for tokens that represent actual SBE fields.
        ///
        /// </summary>
        /// <returns>the id applied to an SBE field to uniquely identify it.</returns>
        public int Id
        {
            get { return id; }
        }

        /// <summary>
        /// Version in which an SBE field was added to a type.
        /// <p>
        /// Only relevant for tokens that represent actual SBE fields.
        ///
        /// </summary>
        /// <returns>the version number in which an SBE field was added to a message.</returns>
        public int Version
        {
            get { return version; }
        }

        /// <summary>
        /// Contextual use of this {@link Token}.
        /// </summary>
        /// <returns>the contextual use of this {@link Token}.</returns>
        public VersionContext VersionContext
        {
            get
            {
                // Begin and end message tokens carry the template's own version. Every other token
                // carries the version in which its field first appeared.
                return Signal == Signal.BeginMessage || Signal == Signal.EndMessage
                    ? VersionContext.TemplateVersion
                    : VersionContext.SinceTemplateVersion;
            }
        }

        /// <summary>
        /// Encoded size in bytes of this {@link Token}.
        /// </summary>
        /// <returns>the encoded size in bytes of this {@link Token}.</returns>
        public int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Length of an array type token in elements.
        /// If not an array or m_size is 0 then 0 will be returned.
        /// </summary>
        /// <returns>the number of elements for an array token.</returns>
        public int ArrayLength
        {
            get
            {
                // This divides the size by the element size: a size of 8 with a 4-byte primitive
                // gives 2. Without a primitive type, or with size 0, the result is 0.
                return encoding.PrimitiveType == null || size == 0 ? 0 : size / encoding.PrimitiveType.Size;
            }
        }

        /// <summary>
        /// Offset in bytes for the start of a token as an absolute byte offset within a message.
        /// </summary>
        /// <returns>the offset in bytes for the start of a token.</returns>
        public int Offset
        {
            get { return offset; }
        }

        /// <summary>
        /// Encoding defines how the token is encoded into a bytes.
        /// </summary>
        /// <returns>the encoding of this {@link Token}.</returns>
        public Encoding Encoding
        {
            get { return encoding; }
        }

        public override string ToString()
        {
            return string.Format(
                "(signal=%s, name=%s, id=%d, version=%d, size=%d, offset=%d, encoding=%s)",
                Signal,
                Name, id, version, size, offset, encoding, '}');
        }

        internal sealed partial class TokenBuilder
        {
            Signal signal;
            string name;
            /// <summary>
            /// The id stays InvalidId until set, and encoding starts as a new Encoding, so a built
            /// token never has a null encoding.
            /// </summary>
            int id = Token.InvalidId;
            int version;
            int size;
            int offset;
            Encoding encoding = new Encoding();
        }
    }
}
