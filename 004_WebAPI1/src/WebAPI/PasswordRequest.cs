/*
 * Models one password prompt as a protobuf-net message with two required numbers, three optional
 * strings, a repeated list of Encoding items and a nested PasswordType enum. Each optional string
 * stores null for "absent" while its getter reports an empty string. A matching Specified flag and
 * ShouldSerialize method let protobuf-net write the field only when a value was set. Fields with
 * unknown numbers read from the wire are kept in an extension object and written back out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable()]
    [ProtoContract(Name = @"PasswordRequest")]
    public class PasswordRequest : IExtensible
    {
        private uint _request_id;
        /// <summary>
        /// The field is required, so it is written even when zero. TwosComplement on a uint gives a
        /// plain varint.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
        public uint request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }
        private uint _password_type;
        /// <summary>
        /// This holds the raw wire number, so comparing it with the nested enum needs a cast; for
        /// example, (uint)PasswordType.ONE_TIME is 2.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"password_type", DataFormat = DataFormat.TwosComplement)]
        public uint password_type
        {
            get { return _password_type; }
            set { _password_type = value; }
        }
        private string _user_prompt_type;
        [ProtoMember(3, IsRequired = false, Name = @"user_prompt_type", DataFormat = DataFormat.Default)]
        public string user_prompt_type
        {
            // The getter returns an empty string when the field is unset, so a caller cannot tell
            // unset from empty here; user_prompt_typeSpecified tells the two apart.
            get { return _user_prompt_type ?? String.Empty; }
            set { _user_prompt_type = value; }
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool user_prompt_typeSpecified
        {
            get { return null != _user_prompt_type; }
            // The setter acts only when the flag would change. Setting true on a null field stores
            // the getter's empty string, so the field is then written as empty. Setting false on a
            // set field clears it to null. Any other call does nothing.
            set { if (value == (null == _user_prompt_type)) _user_prompt_type = value ? user_prompt_type : (string)null; }
        }
        /// <summary>
        /// protobuf-net calls this to skip field 3 when no value was set.
        /// </summary>
        private bool ShouldSerializeuser_prompt_type() { return user_prompt_typeSpecified; }
        private void Resetuser_prompt_type() { user_prompt_typeSpecified = false; }

        private string _user_prompt_type_alt;
        [ProtoMember(4, IsRequired = false, Name = @"user_prompt_type_alt", DataFormat = DataFormat.Default)]
        public string user_prompt_type_alt
        {
            get { return _user_prompt_type_alt ?? String.Empty; }
            set { _user_prompt_type_alt = value; }
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool user_prompt_type_altSpecified
        {
            get { return null != _user_prompt_type_alt; }
            // The same flag rules as user_prompt_typeSpecified apply here, to field 4.
            set { if (value == (null == _user_prompt_type_alt)) _user_prompt_type_alt = value ? user_prompt_type_alt : (string)null; }
        }
        private bool ShouldSerializeuser_prompt_type_alt() { return user_prompt_type_altSpecified; }
        private void Resetuser_prompt_type_alt() { user_prompt_type_altSpecified = false; }

        private string _user_prompt;
        [ProtoMember(5, IsRequired = false, Name = @"user_prompt", DataFormat = DataFormat.Default)]
        public string user_prompt
        {
            get { return _user_prompt ?? String.Empty; }
            set { _user_prompt = value; }
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool user_promptSpecified
        {
            get { return null != _user_prompt; }
            set { if (value == (null == _user_prompt)) _user_prompt = value ? user_prompt : (string)null; }
        }
        /// <summary>
        /// This lets protobuf-net skip field 5 while _user_prompt is null.
        /// </summary>
        private bool ShouldSerializeuser_prompt() { return user_promptSpecified; }
        private void Resetuser_prompt() { user_promptSpecified = false; }

        /// <summary>
        /// Repeated field 6 has no setter, so deserialization adds items to this existing list.
        /// </summary>
        private readonly List<Encoding> _encoding = new List<Encoding>();
        [ProtoMember(6, Name = @"encoding", DataFormat = DataFormat.Default)]
        public List<Encoding> encoding
        {
            get { return _encoding; }
        }

        [ProtoContract(Name = @"PasswordType")]
        public enum PasswordType
        {
            [ProtoEnum(Name = @"STATIC", Value = 1)]
            STATIC = 1,
            [ProtoEnum(Name = @"ONE_TIME", Value = 2)]
            ONE_TIME = 2,
            [ProtoEnum(Name = @"NEW_STATIC", Value = 3)]
            NEW_STATIC = 3,
            [ProtoEnum(Name = @"CUR_AND_NEW_STATIC", Value = 4)]
            CUR_AND_NEW_STATIC = 4,
            [ProtoEnum(Name = @"TEXT", Value = 5)]
            TEXT = 5,
        }

        /// <summary>
        /// Holds fields whose numbers are not declared in this class, so they are written back
        /// unchanged. It is created only when createIfMissing is true.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
