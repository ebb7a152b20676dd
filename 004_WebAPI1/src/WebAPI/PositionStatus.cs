/*
 * Describes one account's position in one contract as a protobuf-net message. It carries a list of
 * subscription ids, an optional snapshot flag, the required account, contract and short-side flag,
 * repeated open positions and purchase-and-sales groups, and optional contract metadata. Repeated
 * members are read-only lists that deserialization fills in place. The optional bool uses a
 * nullable backing field so an absent value can be told apart from false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable()]
    [ProtoContract(Name = @"PositionStatus")]
    public class PositionStatus : IExtensible
    {
        /// <summary>
        /// This repeated field is not packed, so each id is written with its own field-1 tag.
        /// </summary>
        private readonly List<uint> _subscription_id = new List<uint>();
        [ProtoMember(1, Name = @"subscription_id", DataFormat = DataFormat.TwosComplement)]
        public List<uint> subscription_id
        {
            get { return _subscription_id; }
        }

        /// <summary>
        /// The field is nullable so that field 2 can be absent. The getter turns null into false,
        /// so use is_snapshotSpecified to tell an absent value from an explicit false.
        /// </summary>
        private bool? _is_snapshot;
        [ProtoMember(2, IsRequired = false, Name = @"is_snapshot", DataFormat = DataFormat.Default)]
        public bool is_snapshot
        {
            get { return _is_snapshot ?? default(bool); }
            set { _is_snapshot = value; }
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool is_snapshotSpecified
        {
            get { return _is_snapshot != null; }
            // Setting true on an absent value stores false as an explicit value, which then gets
            // written. Setting false on a present value clears it to null.
            set { if (value == (_is_snapshot == null)) _is_snapshot = value ? is_snapshot : (bool?)null; }
        }
        private bool ShouldSerializeis_snapshot() { return is_snapshotSpecified; }
        private void Resetis_snapshot() { is_snapshotSpecified = false; }

        private int _account_id;
        /// <summary>
        /// ZigZag encoding keeps small negative ids short: -1 is written as 1, and 1 is written as
        /// 2.
        /// </summary>
        [ProtoMember(3, IsRequired = true, Name = @"account_id", DataFormat = DataFormat.ZigZag)]
        public int account_id
        {
            get { return _account_id; }
            set { _account_id = value; }
        }

        private uint _contract_id;
        [ProtoMember(4, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
        public uint contract_id
        {
            get { return _contract_id; }
            set { _contract_id = value; }
        }

        private bool _is_short_open_position;
        /// <summary>
        /// The field is required, so it is written even when false.
        /// </summary>
        [ProtoMember(5, IsRequired = true, Name = @"is_short_open_position", DataFormat = DataFormat.Default)]
        public bool is_short_open_position
        {
            get { return _is_short_open_position; }
            set { _is_short_open_position = value; }
        }
        /// <summary>
        /// Field 6 has no setter, so protobuf-net appends the open positions it reads to this
        /// existing list.
        /// </summary>
        private readonly List<OpenPosition> _open_position = new List<OpenPosition>();
        [ProtoMember(6, Name = @"open_position", DataFormat = DataFormat.Default)]
        public List<OpenPosition> open_position
        {
            get { return _open_position; }
        }

        private readonly List<PurchaseAndSalesGroup> _purchase_and_sales_group = new List<PurchaseAndSalesGroup>();
        [ProtoMember(7, Name = @"purchase_and_sales_group", DataFormat = DataFormat.Default)]
        public List<PurchaseAndSalesGroup> purchase_and_sales_group
        {
            get { return _purchase_and_sales_group; }
        }

        /// <summary>
        /// A null value means field 8 is absent and is not written.
        /// </summary>
        private ContractMetadata _contract_metadata = default(ContractMetadata);
        [DefaultValue(null)]
        [ProtoMember(8, IsRequired = false, Name = @"contract_metadata", DataFormat = DataFormat.Default)]
        public ContractMetadata contract_metadata
        {
            get { return _contract_metadata; }
            set { _contract_metadata = value; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
