/* Generated SBE (Simple Binary Encoding) message codec */
namespace OBVENO.SbeConnector.IR.Generated
{
	using OBVENO.SbeConnector.Messages;

	/// <summary>
	/// Token signal; each code is one above the matching Signal member.
	/// </summary>
	public enum SignalCodec : byte
	{
	}

	/// <summary>
	/// IR frame: IrId (4) at 0, IrVersion (4) at 4, SchemaVersion (4) at 8; then PackageName,
	/// NamespaceName and SemanticVersion.
	/// </summary>
	public sealed class FrameCodec : SbeMessage
	{
		public const ushort BlockLength = 12;

		public FrameCodec() : base(BlockLength) { }

		public int IrId { get => I32(0); set => I32(0, value); }
		public int IrVersion { get => I32(4); set => I32(4, value); }
		public int SchemaVersion { get => I32(8); set => I32(8, value); }
		public int GetPackageName(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetNamespaceName(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetSemanticVersion(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
	}

	/// <summary>
	/// IR token: TokenOffset, TokenSize, FieldId, TokenVersion (4 each), then Signal, PrimitiveType,
	/// ByteOrder, Presence (1 each); then Name, ConstValue, MinValue, MaxValue, NullValue,
	/// CharacterEncoding, Epoch, TimeUnit and SemanticType, read in that order.
	/// </summary>
	public sealed class TokenCodec : SbeMessage
	{
		public const ushort BlockLength = 20;

		public TokenCodec() : base(BlockLength) { }

		public int TokenOffset { get => I32(0); set => I32(0, value); }
		public int TokenSize { get => I32(4); set => I32(4, value); }
		public int FieldId { get => I32(8); set => I32(8, value); }
		public int TokenVersion { get => I32(12); set => I32(12, value); }
		public SignalCodec Signal { get => (SignalCodec)U8(16); set => U8(16, (byte)value); }
		public PrimitiveTypeCodec PrimitiveType { get => (PrimitiveTypeCodec)U8(17); set => U8(17, (byte)value); }
		public ByteOrderCodec ByteOrder { get => (ByteOrderCodec)U8(18); set => U8(18, (byte)value); }
		public PresenceCodec Presence { get => (PresenceCodec)U8(19); set => U8(19, (byte)value); }
		public int GetName(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetConstValue(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetMinValue(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetMaxValue(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetNullValue(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetCharacterEncoding(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetEpoch(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetTimeUnit(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
		public int GetSemanticType(byte[] dst, int dstOffset, int length) => GetVarData(dst, dstOffset, length);
	}
}
