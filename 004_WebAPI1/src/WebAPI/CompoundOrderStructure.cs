/*
 * Defines a protobuf-net message for a compound order: a numeric type, a client-side compound id
 * and an ordered list of entries. Each entry can hold another CompoundOrderStructure, so instances
 * form a tree that serializes recursively.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable]
    [ProtoContract(Name = @"CompoundOrderStructure")]
    public class CompoundOrderStructure : IExtensible
    {
        private uint _type;

        /// <summary>
        /// With IsRequired, protobuf-net writes this field even when its value is zero, and
        /// TwosComplement encodes it as a plain varint.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"type", DataFormat = DataFormat.TwosComplement)]
        public uint type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _cl_compound_id;

        [ProtoMember(2, IsRequired = true, Name = @"cl_compound_id", DataFormat = DataFormat.Default)]
        public string cl_compound_id
        {
            get { return _cl_compound_id; }
            set { _cl_compound_id = value; }
        }

        /// <summary>
        /// The list has no setter, so protobuf-net adds decoded entries to this existing list, and
        /// callers add entries to it rather than replace it.
        /// </summary>
        private readonly List<CompoundOrderStructureEntry> _compound_order_entry = new List<CompoundOrderStructureEntry>();

        [ProtoMember(3, Name = @"compound_order_entry", DataFormat = DataFormat.Default)]
        public List<CompoundOrderStructureEntry> compound_order_entry
        {
            get { return _compound_order_entry; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
