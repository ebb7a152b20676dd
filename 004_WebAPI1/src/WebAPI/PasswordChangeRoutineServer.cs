/*
 * Defines a protobuf-net message that holds a repeated list of PasswordRequest items and one
 * optional PasswordChangeResult. Fields with numbers not declared here are kept in an extension
 * object, so they survive a read-then-write round trip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable()]
    [ProtoContract(Name = @"PasswordChangeRoutineServer")]
    public class PasswordChangeRoutineServer : IExtensible
    {
        /// <summary>
        /// This list has no setter, so protobuf-net fills the existing list while reading field 1.
        /// Reading into an instance that already holds items appends to them rather than replacing
        /// them.
        /// </summary>
        private readonly List<PasswordRequest> _password_request = new List<PasswordRequest>();
        [ProtoMember(1, Name = @"password_request", DataFormat = DataFormat.Default)]
        public List<PasswordRequest> password_request
        {
            get { return _password_request; }
        }
        /// <summary>
        /// A null value means field 2 is absent, and protobuf-net does not write it.
        /// </summary>
        private PasswordChangeResult _password_change_result = default(PasswordChangeResult);
        [DefaultValue(null)]
        [ProtoMember(2, IsRequired = false, Name = @"password_change_result", DataFormat = DataFormat.Default)]
        public PasswordChangeResult password_change_result
        {
            get { return _password_change_result; }
            set { _password_change_result = value; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
