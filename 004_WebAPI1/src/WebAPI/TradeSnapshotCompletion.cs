/*
 * Defines the protobuf-net message that carries a required subscription id and a repeated list of
 * unsigned scope values, with extension storage for undeclared fields.
 */
namespace WebAPI
{

	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradeSnapshotCompletion")]
	public class TradeSnapshotCompletion : global::ProtoBuf.IExtensible
	{
		private uint _subscription_id;
		/// <summary>
		/// The list is readonly and never null, and the property has no setter, so deserialization
		/// adds to this list; an empty list writes nothing for field 2.
		/// </summary>
		private readonly global::System.Collections.Generic.List<uint> _subscription_scope = new global::System.Collections.Generic.List<uint>();
		private global::ProtoBuf.IExtension extensionObject;

		[global::ProtoBuf.ProtoMember(1, IsRequired=true, Name=@"subscription_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public uint subscription_id
		{
			get { return _subscription_id; }
			set { _subscription_id = value; }
		}
		[global::ProtoBuf.ProtoMember(2, Name=@"subscription_scope", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public global::System.Collections.Generic.List<uint> subscription_scope
		{
			get { return _subscription_scope; }
		}

		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
	}
}
