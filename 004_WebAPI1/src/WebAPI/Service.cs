/*
 * Declares the Ping and Pong protobuf-net messages, each with an optional string token and signed
 * times encoded with ZigZag. Pong reuses Ping's field numbers and types for token (1) and
 * ping_utc_time (2), and adds pong_utc_time as field 3. Those two fields therefore share one wire
 * layout across both messages.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;

namespace WebAPI
{
    [Serializable()]
    [ProtoContract(Name = @"Ping")]
    public class Ping : IExtensible
    {
        private string _token;
        [ProtoMember(1, IsRequired = false, Name = @"token", DataFormat = DataFormat.Default)]
        public string token
        {
            // The getter returns an empty string when the token is unset; tokenSpecified tells
            // unset apart from an explicit empty token.
            get { return _token ?? String.Empty; }
            set { _token = value; }
        }
        [XmlIgnore]
        [Browsable(false)]
        public bool tokenSpecified
        {
            get { return null != _token; }
            // Setting true on a null token stores an empty string so that it gets written. Setting
            // false clears a token that was set, and other calls change nothing.
            set { if (value == (null == _token)) _token = value ? token : (string)null; }
        }
        private bool ShouldSerializetoken() { return tokenSpecified; }
        private void Resettoken() { tokenSpecified = false; }

        private long _ping_utc_time;
        /// <summary>
        /// The field is required, so it is written even when zero. ZigZag keeps negative values
        /// short; for example, -1 is written as 1.
        /// </summary>
        [ProtoMember(2, IsRequired = true, Name = @"ping_utc_time", DataFormat = DataFormat.ZigZag)]
        public long ping_utc_time
        {
            get { return _ping_utc_time; }
            set { _ping_utc_time = value; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [Serializable()]
    [ProtoContract(Name = @"Pong")]
    public class Pong : IExtensible
    {
        private string _token;
        [ProtoMember(1, IsRequired = false, Name = @"token", DataFormat = DataFormat.Default)]
        public string token
        {
            get { return _token ?? String.Empty; }
            set { _token = value; }
        }
        [Browsable(false)]
        [XmlIgnore]
        public bool tokenSpecified
        {
            get { return null != _token; }
            // This follows the same rules as Ping.tokenSpecified: it changes state only when the
            // flag actually flips.
            set { if (value == (null == _token)) _token = value ? token : (string)null; }
        }
        private bool ShouldSerializetoken() { return tokenSpecified; }
        private void Resettoken() { tokenSpecified = false; }

        private long _ping_utc_time;
        [ProtoMember(2, IsRequired = true, Name = @"ping_utc_time", DataFormat = DataFormat.ZigZag)]
        public long ping_utc_time
        {
            get { return _ping_utc_time; }
            set { _ping_utc_time = value; }
        }

        private long _pong_utc_time;
        /// <summary>
        /// Field 3 exists only in Pong. A reader using Ping's contract would treat it as unknown
        /// and keep it in the extension object.
        /// </summary>
        [ProtoMember(3, IsRequired = true, Name = @"pong_utc_time", DataFormat = DataFormat.ZigZag)]
        public long pong_utc_time
        {
            get { return _pong_utc_time; }
            set { _pong_utc_time = value; }
        }

        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
