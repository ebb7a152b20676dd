/*
 * Describes the protobuf-net reply that refuses a request by its request_id, with a required
 * numeric reject_code and optional text. The text uses the nullable-with-Specified pattern, and
 * unknown tags are kept in the extension object.
 */
namespace WebAPI
{

    [System.Serializable]
    [ProtoBuf.ProtoContract(Name=@"OrderRequestReject")]
    public class OrderRequestReject : ProtoBuf.IExtensible
    {
        private uint _request_id;
        private uint _reject_code;
        private string _text_message;
        private ProtoBuf.IExtension extensionObject;

        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"request_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint request_id
        {
            get { return _request_id; }
            set { _request_id = value; }
        }

        /// <summary>
        /// Required like request_id, so a reject_code of 0 is still written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"reject_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public uint reject_code
        {
            get { return _reject_code; }
            set { _reject_code = value; }
        }

        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string text_message
        {
            // A missing message reads as an empty string; text_messageSpecified shows whether one
            // was actually set.
            get { return _text_message ?? ""; }
            set { _text_message = value; }
        }
        [global::System.Xml.Serialization.XmlIgnore]
        [global::System.ComponentModel.Browsable(false)]
        public bool text_messageSpecified
        {
            get { return _text_message != null; }
            // Setting true on a missing message stores "", so an empty text is then written;
            // setting false clears it, and ShouldSerializetext_message follows this flag.
            set { if (value == (_text_message == null)) _text_message = value ? this.text_message : (string)null; }
        }
        private bool ShouldSerializetext_message() { return text_messageSpecified; }
        private void Resettext_message() { text_messageSpecified = false; }

        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
}
