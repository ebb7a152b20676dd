/*
 * Encodes and decodes messages as byte arrays in two layouts. The current layout is a 12-byte
 * header holding the field count, total length and type id as 4-byte ints, then a 2-byte offset
 * slot per field, then the field data. A subclass's static constructor calls SetFieldIndex to
 * number its index constants and cache its property fields. Serialize then sizes and allocates the
 * buffer, and the subclass calls Set for each field. Deserialize reads the header back so that Get
 * can find each field. An older fixed-position layout uses the Old* helpers, the vTable
 * Deserialize overload and ToByteArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Garmedex.Types;

namespace Garmedex.Messages
{
    public abstract class Message : IPoolable, ICloneable, ICustomLoggable
    {
        public abstract CS_MESSAGE Type { get; }

        protected Message()
        {
        }

        [Pool(0)]
        public int FieldCount { get; private set; }
        [Pool(1)]
        public virtual int IncomingMessageLength { get; private set; }
        public int LastSerializedLength { get; private set; }

        public override string ToString()
        {
            return Type.ToString();
        }

        /// <summary>
        /// Equality and the hash code depend only on Type, so two messages of the same type are
        /// equal whatever their field values. Because of the cast, an argument that is not a
        /// Message throws instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Type == ((Message)obj).Type;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        /// <summary>
        /// Appends |name=value for each public non-constant IProperty field whose Size is non-zero.
        /// Fields are sorted by ordinal name so the order is stable; for example Beta comes before
        /// FeedID.
        /// </summary>
        public virtual string ToAdvString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Type.ToString());
            FieldInfo[] fields = GetType().GetFields();
            Array.Sort(fields, s_oFieldComparer);
            foreach (FieldInfo field in fields)
            {
                if (!field.IsLiteral && !field.IsPrivate)
                {
                    IProperty prop = field.GetValue(this) as IProperty;
                    if (prop != null && prop.Size() > 0)
                        sb.AppendFormat("|{0}={1}", field.Name, prop);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the copy through the parameterless constructor, so every concrete message needs
        /// one. Only public IProperty fields are carried over; Direction, UseAdvancedLogging and
        /// the buffer state keep the new instance's defaults.
        /// </summary>
        public object Clone()
        {
            object msg = Activator.CreateInstance(GetType());
            FieldInfo[] fields = GetType().GetFields();
            foreach (FieldInfo fi in from fi in fields where implements(fi.FieldType, typeof(IProperty)) select fi)
                fi.SetValue(msg, fi.GetValue(this));
            return msg;
        }

        public MessageDirection Direction { get; set; }
        public bool UseAdvancedLogging { get; set; }

        public virtual void Populate(System.Data.DataRow row)
        {
            row["MsgType"] = Type.ToString();
        }

        public virtual void Clear() { }

        public byte[] Data { get; private set; }
        protected int Index { get; private set; }
        protected int DataSize { get; private set; }

        public static int MAX_MSG_TYPE { get; private set; }
        /// <summary>
        /// The not-set marker is the two bytes of (short)-1, which read back through ToUInt16 as
        /// 0xFFFF. MAX_MSG_TYPE becomes the largest positive CS_MESSAGE value, and the field cache
        /// is sized so each type id can index it directly.
        /// </summary>
        static Message()
        {
            s_fieldNotSet = BitConverter.GetBytes((short)-1);
            foreach (CS_MESSAGE type in Enum.GetValues(typeof(CS_MESSAGE)).Cast<CS_MESSAGE>().Where(type => (int)type > MAX_MSG_TYPE))
                MAX_MSG_TYPE = (int)type;

            s_arrFieldInfo = new List<FieldInfo>[MAX_MSG_TYPE + 1];
        }

        /// <summary>
        /// Stores the chain of types from Message down to the given type, base first. It then
        /// numbers every static non-public readonly int field of each type consecutively from 0, in
        /// the order reflection lists them, so base constants take the lowest indexes. Abstract
        /// types stop there. For a concrete type, its public IProperty instance fields, inherited
        /// ones included, are cached under the type id of a freshly created instance.
        /// </summary>
        protected static void SetFieldIndex(Type type)
        {
            Type walk = type;
            LinkedList<Type> typeList = new LinkedList<Type>();
            while (walk != null && walk != typeof(Message))
            {
                typeList.AddFirst(walk);
                walk = walk.BaseType;
            }

            int offset = 0;
            foreach (FieldInfo field in typeList.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic), (t, i) => new { t, i })
                                                .Where(i => i.i.FieldType == typeof(int) && i.i.IsInitOnly).Select(i => i.i))
                    field.SetValue(null, offset++);

            if (type.IsAbstract)
                return;

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            List<FieldInfo> fieldList = fields.Where(info => implements(info.FieldType, typeof(IProperty))).ToList();

            Message msg = (Message)Activator.CreateInstance(type);
            s_arrFieldInfo[(int)msg.Type] = fieldList;
        }

        private static bool implements(Type type, Type interf)
        {
            Type[] interfaces = type.GetInterfaces();
            return interfaces.Any(t => t == interf);
        }

        /// <summary>
        /// Allocates Data for the header, offset table and data, writes the three header ints and
        /// resets the write cursor; the override must then call Set for every cached field.
        /// Example: fields of sizes 4, 0 and 8 give 12 + 3*2 + 12 = 30 bytes.
        /// </summary>
        public virtual byte[] Serialize()
        {
            DataSize = 0;
            List<FieldInfo> fieldList = s_arrFieldInfo[(int)Type];
            foreach (IProperty prop in fieldList.Select(info => (IProperty)info.GetValue(this)))
                DataSize += prop.Size();

            LastSerializedLength = FIXED_HEADER_SIZE + fieldList.Count * 2 + DataSize;
            Data = new byte[LastSerializedLength];

            Array.Copy(BitConverter.GetBytes(fieldList.Count), 0, Data, 0, 4);
            Array.Copy(BitConverter.GetBytes(LastSerializedLength), 0, Data, 4, 4);
            Array.Copy(BitConverter.GetBytes((int)Type), 0, Data, 8, 4);
            m_iRunningOffset = 0;

            m_iOutHeaderSize = FIXED_HEADER_SIZE + fieldList.Count * 2;

            return Data;
        }

        protected void Set(int field)
        {
            mapSet(field, 0);
        }

        /// <summary>
        /// mapSet records the start and advances the cursor first, so the value lands at the cursor
        /// minus its size. Whatever Size reports is reserved, whether or not a value is then
        /// written.
        /// </summary>
        protected void Set(int field, Property<int> prop)
        {
            mapSet(field, prop.Size());
            if (!prop.IsSet)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            Array.Copy(BitConverter.GetBytes(prop.Value), 0, Data, offset, prop.Size());
        }

        protected void Set(int field, Property<uint> prop)
        {
            mapSet(field, prop.Size());
            if (!prop.IsSet)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            Array.Copy(BitConverter.GetBytes(prop.Value), 0, Data, offset, prop.Size());
        }

        protected void Set(int field, Property<double> prop)
        {
            mapSet(field, prop.Size());
            if (!prop.IsSet)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            Array.Copy(BitConverter.GetBytes(prop.Value), 0, Data, offset, prop.Size());
        }

        /// <summary>
        /// A bool is written as the int 1 or 0, and Size bytes of that int are copied.
        /// </summary>
        protected void Set(int field, Property<bool> prop)
        {
            mapSet(field, prop.Size());
            if (!prop.IsSet)
                return;
            int val = prop.Value ? 1 : 0;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            Array.Copy(BitConverter.GetBytes(val), 0, Data, offset, prop.Size());
        }

        protected void Set(int field, Property<char> prop)
        {
            mapSet(field, prop.Size());
            if (!prop.IsSet)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            Data[offset] = (byte)prop.Value;
        }

        /// <summary>
        /// Used for property types without their own overload, such as enum-valued ones. It stores
        /// the value cast to int in 4 bytes; a zero Size or a null value marks the field absent.
        /// </summary>
        protected void Set<T>(int field, T val) where T : IProperty
        {
            if (val.Size() > 0)
            {
                object v = val.GetValue();
                if (v != null)
                {
                    mapSet(field, 4);
                    int offset = m_iOutHeaderSize + m_iRunningOffset - 4;
                    Array.Copy(BitConverter.GetBytes((int)v), 0, Data, offset, 4);
                    return;
                }
            }
            mapSet(field, 0);
        }

        /// <summary>
        /// The value is stored as an 8-byte UTC file time; the matching Get returns it converted to
        /// local time.
        /// </summary>
        protected void Set(int field, Property<DateTime> prop)
        {
            mapSet(field, prop.Size());
            if (!prop.IsSet)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            Array.Copy(BitConverter.GetBytes(prop.Value.ToFileTimeUtc()), 0, Data, offset, prop.Size());
        }

        protected void Set(int field, BinaryProperty prop)
        {
            mapSet(field, prop.Size());
            if (prop.Size() == 0)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            for (int i = 0; i < prop.Value.Length; i++)
                Data[offset + i] = prop.Value[i];
        }

        /// <summary>
        /// Each character is narrowed to its low byte. A zero byte follows the last character, and
        /// Get stops reading there.
        /// </summary>
        protected void Set(int field, StringProperty prop)
        {
            mapSet(field, prop.Size());
            if (prop.Size() == 0)
                return;
            int offset = m_iOutHeaderSize + m_iRunningOffset - prop.Size();
            for (int i = 0; i < prop.Value.Length; i++)
                Data[offset + i] = (byte)prop.Value[i];
            Data[offset + prop.Value.Length] = 0;
        }


        /// <summary>
        /// Writes the field's offset, measured from the start of the data area, into its 2-byte
        /// slot and advances the cursor by the length. A zero length writes the not-set marker and
        /// leaves the cursor alone. Example: after fields of 4 and 8 bytes the cursor is 12, so the
        /// next present field's slot gets 12.
        /// </summary>
        private void mapSet(int field, int length)
        {
            int headerOffset = FIXED_HEADER_SIZE + field * 2;
            if (length == 0)
            {
                Array.Copy(s_fieldNotSet, 0, Data, headerOffset, 2);
                return;
            }
            Array.Copy(BitConverter.GetBytes((short)m_iRunningOffset), 0, Data, headerOffset, 2);
            m_iRunningOffset += length;
        }


        /// <summary>
        /// Bytes 8 to 11 hold the type id in the current layout. In the old layout with a vTable
        /// slot, the same bytes hold the type as ToByteArray wrote it, with 1000 subtracted from
        /// ids above 1000. A value of at least 1000 therefore selects the current layout; anything
        /// lower selects the old layout with vTable.
        /// </summary>
        protected Message(byte[] buffer, int index)
        {
            if (BitConverter.ToInt32(buffer, index + 8) >= 1000)
                Deserialize(buffer, index);
            else
                Deserialize(buffer, index, true);
        }

        /// <summary>
        /// Keeps a reference to the caller's buffer and the start position, then reads the field
        /// count and the declared length. It rejects a negative count, a length too short for the
        /// header plus offset table, or a message running past the end of the buffer. The long
        /// arithmetic stops large values from overflowing these checks. The type id is not compared
        /// with Type.
        /// </summary>
        public virtual void Deserialize(byte[] buffer, int index)
        {
            Data = buffer;
            Index = index;
            FieldCount = BitConverter.ToInt32(Data, Index);
            IncomingMessageLength = BitConverter.ToInt32(Data, Index + 4);
            if (FieldCount < 0 ||
                IncomingMessageLength < FIXED_HEADER_SIZE + (long)FieldCount * 2 ||
                (long)Index + IncomingMessageLength > Data.Length)
                throw new ArgumentException("Message header does not match the buffer.", "buffer");
        }

        /// <summary>
        /// Every Get leaves the target untouched when the field is absent or its index is at or
        /// beyond the incoming field count. A message with fewer fields therefore leaves the
        /// remaining properties as they were.
        /// </summary>
        protected void Get(int field, ref Property<int> obj)
        {
            if (!contains(field))
                return;
            obj = (Property<int>)BitConverter.ToInt32(Data, offset(field));
        }

        protected void Get(int field, ref Property<uint> obj)
        {
            if (!contains(field))
                return;
            obj = (Property<uint>)BitConverter.ToUInt32(Data, offset(field));
        }

        protected void Get(int field, ref Property<bool> obj)
        {
            if (!contains(field))
                return;
            // Any positive int reads as true; zero or a negative value reads as false.
            obj = (Property<bool>)(BitConverter.ToInt32(Data, offset(field)) > 0);
        }

        protected void Get(int field, ref Property<float> obj)
        {
            if (!contains(field))
                return;
            obj = (Property<float>)BitConverter.ToSingle(Data, offset(field));
        }

        protected void Get(int field, ref Property<double> obj)
        {
            if (!contains(field))
                return;
            obj = (Property<double>)BitConverter.ToDouble(Data, offset(field));
        }

        protected void Get(int field, ref Property<DateTime> obj)
        {
            if (!contains(field))
                return;
            obj = (Property<DateTime>)DateTime.FromFileTimeUtc((long)BitConverter.ToUInt64(Data, offset(field))).ToLocalTime();
        }

        protected void Get(int field, ref Property<char> obj)
        {
            if (!contains(field))
                return;
            obj = (Property<char>)(char)Data[offset(field)];
        }

        /// <summary>
        /// Reads bytes as characters until a zero byte or the end of the declared message length,
        /// whichever comes first.
        /// </summary>
        protected void Get(int field, ref StringProperty obj)
        {
            if (!contains(field))
                return;
            int offset = this.offset(field);
            int end = Index + IncomingMessageLength;
            StringBuilder sb = new StringBuilder();
            for (int i = offset; i < end; i++)
            {
                if (Data[i] == 0)
                    break;
                sb.Append((char)Data[i]);
            }
            obj = (StringProperty)sb.ToString();
        }

        /// <summary>
        /// The length runs to the next present field's offset, or to the end of the data for the
        /// last one. It is checked against the message end before any bytes are copied.
        /// </summary>
        protected void Get(int field, ref BinaryProperty obj)
        {
            if (!contains(field))
                return;
            int offset = this.offset(field);
            int length = computeLength(field);
            if (length < 0 || offset < 0 || (long)offset + length > (long)Index + IncomingMessageLength)
                throw new ArgumentException("Field length does not match the message.", "field");
            byte[] data = new byte[length];
            Array.Copy(Data, offset, data, 0, length);
            obj = (BinaryProperty)data;
        }

        protected void Get(int field, ref BinaryProperty obj, int length)
        {
            if (!contains(field))
                return;
            int offset = this.offset(field);
            byte[] data = new byte[length];
            Array.Copy(Data, offset, data, 0, length);
            obj = (BinaryProperty)data;
        }

        /// <summary>
        /// Reads a 4-byte int and passes it to the property's SetValue, mirroring the generic Set.
        /// </summary>
        protected void Get<T>(int field, ref T obj) where T : IProperty
        {
            if (!contains(field))
                return;
            obj.SetValue(BitConverter.ToInt32(Data, offset(field)));
        }

        /// <summary>
        /// Returns the offset within the data area. An absent field takes the offset of the nearest
        /// present field before it, or 0 if there is none, which is where its data would have
        /// begun.
        /// </summary>
        private int mapGet(int field)
        {
            if (field >= 0 && field < FieldCount)
            {
                int ofst = BitConverter.ToUInt16(Data, Index + FIXED_HEADER_SIZE + field * 2);
                if (ofst == BitConverter.ToUInt16(s_fieldNotSet, 0))
                    ofst = mapGet(field - 1);
                return ofst;
            }
            if (field == FieldCount)
                return IncomingMessageLength - (Index + FIXED_HEADER_SIZE + field * 2);
            return 0;
        }

        private int offset(int field)
        {
            return Index + FIXED_HEADER_SIZE + FieldCount * 2 + mapGet(field);
        }

        /// <summary>
        /// A field is present when its index is below the incoming field count and its slot is not
        /// the not-set marker.
        /// </summary>
        private bool contains(int field)
        {
            if (field < FieldCount)
            {
                int ofst = BitConverter.ToUInt16(Data, Index + FIXED_HEADER_SIZE + field * 2);
                return ofst != BitConverter.ToUInt16(s_fieldNotSet, 0);
            }
            return false;
        }

        /// <summary>
        /// Example: with field 0 at offset 0, field 1 absent and field 2 at 10, field 0's length is
        /// 10. This assumes the data lies in field index order, which holds when Set is called in
        /// index order.
        /// </summary>
        private int computeLength(int field)
        {
            int next = field + 1;
            while (next < FieldCount && !contains(next)) next++;
            if (next == FieldCount)
                return IncomingMessageLength - FIXED_HEADER_SIZE - FieldCount * 2 - mapGet(field);
            else
                return mapGet(next) - mapGet(field);
        }

        private static readonly FIComparer s_oFieldComparer = new FIComparer();
        private class FIComparer : IComparer<FieldInfo>
        {
            public int Compare(FieldInfo x, FieldInfo y)
            {
                return String.CompareOrdinal(x.Name, y.Name);
            }
        };

        private static readonly List<FieldInfo>[] s_arrFieldInfo;
        private static readonly byte[] s_fieldNotSet;
        public const int FIXED_HEADER_SIZE = 12;
        /// <summary>
        /// Write state shared by Serialize and Set: the size of the header plus offset table, and
        /// the cursor within the data area.
        /// </summary>
        private int m_iOutHeaderSize;
        private int m_iRunningOffset;

        protected Message(byte[] buffer, int index, bool vTable)
        {
            Deserialize(buffer, index, vTable);
        }

        /// <summary>
        /// For the old layout only the buffer, start and length are read here, and the start skips
        /// the 4-byte vTable slot when there is one. Subclasses read their fixed fields after
        /// OldSize bytes.
        /// </summary>
        public virtual void Deserialize(byte[] buffer, int index, bool vTable)
        {
            Data = buffer;
            Index = index;
            if (vTable)
                Index += 4;
            IncomingMessageLength = BitConverter.ToInt32(Data, Index);
        }

        /// <summary>
        /// Sizes the array from the most-derived OldSize and writes the length and type after the
        /// optional vTable slot. For example, a type id of 1005 is stored as 5.
        /// </summary>
        public virtual byte[] ToByteArray(bool vTable)
        {
            LastSerializedLength = OldSize(vTable);
            byte[] returnValue = new byte[LastSerializedLength];

            int offset = vTable ? 4 : 0;

            OldSetInt(returnValue, LastSerializedLength, offset + 0);
            OldSetInt(returnValue, (int)Type > 1000 ? (int)Type - 1000 : (int)Type, offset + 4);
            return returnValue;
        }

        protected string OldGetString(byte[] buff, int index, int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = index; i < index + length; ++i)
            {
                if (buff[i] == '\0')
                    break;
                sb.Append((char)buff[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The old header is the length and type ints, plus 4 bytes when a vTable slot comes first;
        /// subclasses add their fixed fields on top.
        /// </summary>
        protected virtual int OldSize(bool vTable)
        {
            return 8 + (vTable ? 4 : 0);
        }

        protected void OldSetInt(byte[] buff, Property<int> prop, int offset)
        {
            Array.Copy(BitConverter.GetBytes((int)prop), 0, buff, offset, 4);
        }

        protected void OldSetUInt(byte[] buff, Property<uint> prop, int offset)
        {
            Array.Copy(BitConverter.GetBytes((uint)prop), 0, buff, offset, 4);
        }

        protected void OldSetFloat(byte[] buff, Property<float> prop, int offset)
        {
            Array.Copy(BitConverter.GetBytes((float)prop), 0, buff, offset, 4);
        }

        protected void OldSetDouble(byte[] buff, Property<double> prop, int offset)
        {
            Array.Copy(BitConverter.GetBytes((double)prop), 0, buff, offset, 8);
        }

        /// <summary>
        /// Writes the value converted by Helpers.ToTimeT as a 4-byte int at the given offset.
        /// </summary>
        protected void OldSetDateTime(byte[] buff, Property<DateTime> prop, int offset)
        {
            OldSetInt(buff, Helpers.ToTimeT((DateTime)prop), offset);
            OldSetInt(buff, Helpers.ToTimeT((DateTime)prop), offset);
        }

        /// <summary>
        /// Writes exactly length bytes: characters narrowed to their low byte, cut at length and
        /// zero-padded when shorter. A null value counts as empty.
        /// </summary>
        protected void OldSetString(byte[] buff, string value, int offset, int length)
        {
            if (value == null)
                value = string.Empty;

            for (int i = 0; i < length; ++i)
            {
                if (i < value.Length)
                    buff[i + offset] = (byte)value[i];
                else
                    buff[i + offset] = (byte)'\0';
            }
        }
    }
}
