/*
 * Describes one trading session as a protocol buffer message for protobuf-net. It has a required
 * id and name, an optional UTC time range and primary flag, and repeated day and holiday entries.
 * The two collections are created once with the object and exposed without setters. As a result,
 * the serializer and callers both add to the same lists rather than replacing them. Unknown fields
 * are held in an extension object so they can be written back out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace WebAPI
{
    [ProtoContract(Name = @"SessionInfo")]
    [Serializable]
    public class SessionInfo : IExtensible
    {
        private readonly List<SessionDay> _session_day = new List<SessionDay>();
        private readonly List<SessionHoliday> _session_holiday = new List<SessionHoliday>();
        private uint _session_id;
        private long _from_utc_time;
        private long _to_utc_time;
        private string _name;
        private bool _is_primary;
        private IExtension extensionObject;

        /// <summary>
        /// Because it is marked required, the id is written even when it is zero rather than
        /// skipped like the optional defaulted fields.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"session_id", DataFormat = DataFormat.TwosComplement)]
        public uint session_id
        {
            get { return _session_id; }
            set { _session_id = value; }
        }

        /// <summary>
        /// ZigZag keeps negative time values compact on the wire.
        /// </summary>
        [DefaultValue(0L)]
        [ProtoMember(2, IsRequired = false, Name = @"from_utc_time", DataFormat = DataFormat.ZigZag)]
        public long from_utc_time
        {
            get { return _from_utc_time; }
            set { _from_utc_time = value; }
        }

        [DefaultValue(0L)]
        [ProtoMember(3, IsRequired = false, Name = @"to_utc_time", DataFormat = DataFormat.ZigZag)]
        public long to_utc_time
        {
            get { return _to_utc_time; }
            set { _to_utc_time = value; }
        }

        [ProtoMember(4, IsRequired = true, Name = @"name", DataFormat = DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Getter only: entries are appended to this list, and each becomes one repeated field with
        /// tag 5.
        /// </summary>
        [ProtoMember(5, DataFormat = DataFormat.Default, Name = @"session_day")]
        public List<SessionDay> session_day
        {
            get { return _session_day; }
        }

        [ProtoMember(6, DataFormat = DataFormat.Default, Name = @"session_holiday")]
        public List<SessionHoliday> session_holiday
        {
            get { return _session_holiday; }
        }

        [DefaultValue(false)]
        [ProtoMember(7, IsRequired = false, Name = @"is_primary", DataFormat = DataFormat.Default)]
        public bool is_primary
        {
            get { return _is_primary; }
            set { _is_primary = value; }
        }

        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }
}
