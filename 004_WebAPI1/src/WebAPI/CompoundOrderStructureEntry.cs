/*
 * Defines one entry of a compound order as a protobuf-net message with two optional fields: a
 * chain order id and a nested CompoundOrderStructure. The nested field lets compound orders
 * contain further compound orders. A null backing field marks the id as absent, separately from
 * the value the getter returns.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable]
    [ProtoContract(Name = @"CompoundOrderStructureEntry")]
    public class CompoundOrderStructureEntry : IExtensible
    {
        private string _chain_order_id;

        [ProtoMember(1, IsRequired = false, Name = @"chain_order_id", DataFormat = DataFormat.Default)]
        public string chain_order_id
        {
            // A null id means absent, but the getter returns empty in that case, so use
            // chain_order_idSpecified to tell an unset id from an empty one.
            get { return _chain_order_id ?? string.Empty; }
            set { _chain_order_id = value; }
        }

        [Browsable(false)]
        [XmlIgnore]
        public bool chain_order_idSpecified
        {
            get { return _chain_order_id != null; }
            // Acts only when presence changes: true on an absent id stores string.Empty, the
            // getter's fallback, and false clears the id to null.
            set
            {
                if (value == (_chain_order_id == null))
                    _chain_order_id = value ? chain_order_id : (string)null;
            }
        }
        /// <summary>
        /// Follows protobuf-net's ShouldSerialize and Reset naming, so the id is written only when
        /// present.
        /// </summary>
        private bool ShouldSerializechain_order_id() { return chain_order_idSpecified; }
        private void Resetchain_order_id() { chain_order_idSpecified = false; }

        private CompoundOrderStructure _compound_order_structure;

        [ProtoMember(2, IsRequired = false, Name = @"compound_order_structure", DataFormat = DataFormat.Default)]
        [DefaultValue(null)]
        public CompoundOrderStructure compound_order_structure
        {
            get { return _compound_order_structure; }
            set { _compound_order_structure = value; }
        }
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
