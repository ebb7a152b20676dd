/*
 * Carries the answer to one password prompt as a protobuf-net message whose three fields are all
 * required. request_id is written as a plain varint and the other two as strings. Fields with
 * unknown numbers are kept in the extension object.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable()]
    [ProtoContract(Name = @"PasswordResponse")]
    public class PasswordResponse : IExtensible
    {
        private uint _request_id;
        [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
        public uint request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }
        private string _encoding_type;
        [ProtoMember(2, IsRequired = true, Name = @"encoding_type", DataFormat = DataFormat.Default)]
        public string encoding_type
        {
            // Unlike the optional strings in PasswordRequest, these getters do not turn null into
            // an empty string, so an unset value reads back as null.
            get { return _encoding_type; }
            set { _encoding_type = value; }
        }
        private string _password;
        [ProtoMember(3, IsRequired = true, Name = @"password", DataFormat = DataFormat.Default)]
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
