// Stand-in for the QuickFix library (QuickFIX/n): field maps, groups and messages in FIX tag=value form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using QuickFix.Fields;
using QuickFix.Fields.Converters;

namespace QuickFix
{
    public class FieldNotFoundException : Exception
    {
        public FieldNotFoundException(int tag) : base("field not found for tag: " + tag) { }
    }

    public class InvalidMessage : Exception
    {
        public InvalidMessage(string text) : base(text) { }
    }

    /// <summary>Fields by tag, kept as text in the order they were first set, plus repeating groups by counter tag.</summary>
    public partial class FieldMap
    {
        internal readonly Dictionary<int, string> Values = new Dictionary<int, string>();
        internal readonly List<int> Order = new List<int>();
        internal readonly Dictionary<int, List<Group>> Groups = new Dictionary<int, List<Group>>();

        internal void Set(int tag, string value)
        {
            if (!Values.ContainsKey(tag)) Order.Add(tag);
            Values[tag] = value;
        }

        public void SetField(FieldBase field) => Set(field.Tag, field.ToValueString());
        public bool IsSetField(int tag) => Values.ContainsKey(tag);

        public string GetField(int tag)
        {
            if (!Values.TryGetValue(tag, out var v)) throw new FieldNotFoundException(tag);
            return v;
        }

        public string GetString(int tag) => GetField(tag);
        public int GetInt(int tag) => int.Parse(GetField(tag), CultureInfo.InvariantCulture);
        public decimal GetDecimal(int tag) => decimal.Parse(GetField(tag), NumberStyles.Float, CultureInfo.InvariantCulture);
        public DateTime GetDateTime(int tag) => DateTimeConverter.Parse(GetField(tag));
        public char GetChar(int tag) { var f = new CharField(tag); f.Parse(GetField(tag)); return f.Obj; }

        protected T Get<T>(T field) where T : FieldBase
        {
            field.Parse(GetField(field.Tag));
            return field;
        }

        /// <summary>Appends the group and sets its counter field to the new count.</summary>
        public void AddGroup(Group group)
        {
            if (!Groups.TryGetValue(group.Field, out var list)) Groups[group.Field] = list = new List<Group>();
            list.Add(group);
            Set(group.Field, list.Count.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Groups are numbered from 1.</summary>
        public Group GetGroup(int num, int field)
        {
            if (!Groups.TryGetValue(field, out var list) || num < 1 || num > list.Count) throw new FieldNotFoundException(field);
            return list[num - 1];
        }

        internal void Write(StringBuilder sb, IEnumerable<int> tags)
        {
            foreach (var tag in tags)
            {
                sb.Append(tag).Append('=').Append(Values[tag]).Append(Message.SOH);
                if (Groups.TryGetValue(tag, out var list))
                    foreach (var g in list) g.Write(sb, new[] { g.Delim }.Where(g.Values.ContainsKey).Concat(g.Order.Where(t => t != g.Delim)));
            }
        }

        /// <summary>Builds the group that the counter tag starts; null when the tag starts no group here.</summary>
        protected virtual Group NewGroup(int counterTag) => null;

        /// <summary>Reads fields from index i on; a counter tag of a known group pulls in its entries.</summary>
        internal int Read(List<KeyValuePair<int, string>> fields, int i, Func<int, bool> accept)
        {
            while (i < fields.Count && accept(fields[i].Key))
            {
                var f = fields[i++];
                Set(f.Key, f.Value);
                if (NewGroup(f.Key) == null) continue;
                var list = Groups[f.Key] = new List<Group>();
                while (i < fields.Count)
                {
                    var g = NewGroup(f.Key);
                    if (fields[i].Key != g.Delim) break;
                    list.Add(g);
                    var first = true;
                    i = g.Read(fields, i, t => first ? !(first = false) : t != g.Delim && g.Fields.Contains(t));
                }
            }
            return i;
        }
    }

    public class Group : FieldMap
    {
        public int Field { get; }
        public int Delim { get; }
        internal readonly int[] Fields;

        public Group(int field, int delim, int[] fieldOrder)
        {
            Field = field;
            Delim = delim;
            Fields = fieldOrder;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, Order);
            return sb.ToString();
        }
    }

    public class Header : FieldMap { }

    public class Trailer : FieldMap { }

    public interface IMessageFactory { }

    public class Message : FieldMap
    {
        public const char SOH = '\u0001';
        static readonly HashSet<int> HeaderTags = new HashSet<int> { 8, 9, 35, 49, 56, 34, 52, 43, 97, 122, 115, 128, 50, 57, 142, 143, 116, 144, 129, 145, 90, 91, 212, 213, 347, 369, 627 };
        static readonly HashSet<int> TrailerTags = new HashSet<int> { 10, 93, 89 };

        public Header Header { get; } = new Header();
        public Trailer Trailer { get; } = new Trailer();

        public Message() { }

        protected Message(string msgType)
        {
            Header.SetField(new BeginString("FIX.4.4"));
            Header.SetField(new MsgType(msgType));
        }

        /// <summary>BeginString, BodyLength, MsgType and the rest of the header, the body, then CheckSum.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Header.Write(sb, Header.Order.Where(t => t == 35));
            Header.Write(sb, Header.Order.Where(t => t != 8 && t != 9 && t != 35));
            Write(sb, Order);
            Trailer.Write(sb, Trailer.Order.Where(t => t != 10));
            var body = sb.ToString();
            var head = "8=" + (Header.IsSetField(8) ? Header.GetField(8) : "") + SOH + "9=" + Encoding.UTF8.GetByteCount(body) + SOH;
            return head + body + "10=" + CheckSum(head + body) + SOH;
        }

        static string CheckSum(string s) => (Encoding.UTF8.GetBytes(s).Sum(b => b) % 256).ToString("000", CultureInfo.InvariantCulture);

        static List<KeyValuePair<int, string>> Split(string raw)
        {
            var list = new List<KeyValuePair<int, string>>();
            foreach (var part in raw.Split(SOH))
            {
                if (part.Length == 0) continue;
                var eq = part.IndexOf('=');
                if (eq <= 0 || !int.TryParse(part.Substring(0, eq), NumberStyles.None, CultureInfo.InvariantCulture, out var tag))
                    throw new InvalidMessage("Bad field '" + part + "'");
                list.Add(new KeyValuePair<int, string>(tag, part.Substring(eq + 1)));
            }
            return list;
        }

        static string Find(string raw, int tag) => Split(raw).Where(f => f.Key == tag).Select(f => f.Value).FirstOrDefault();

        public static MsgType IdentifyType(string raw)
        {
            var t = Find(raw, 35);
            if (t == null) throw new InvalidMessage("MsgType not found");
            return new MsgType(t);
        }

        public static string ExtractBeginString(string raw) => Find(raw, 8);

        /// <summary>Reads a raw message; with validate the CheckSum must match the bytes before it.</summary>
        public void FromString(string raw, bool validate, DataDictionary.DataDictionary sessionDictionary, DataDictionary.DataDictionary appDictionary, IMessageFactory factory)
        {
            if (validate)
            {
                var end = raw.LastIndexOf(SOH + "10=", StringComparison.Ordinal);
                if (end < 0 || raw.Substring(end + 4).TrimEnd(SOH) != CheckSum(raw.Substring(0, end + 1)))
                    throw new InvalidMessage("Bad CheckSum");
            }
            var fields = Split(raw);
            var i = 0;
            while (i < fields.Count)
            {
                var tag = fields[i].Key;
                if (HeaderTags.Contains(tag)) i = Header.Read(fields, i, t => HeaderTags.Contains(t));
                else if (TrailerTags.Contains(tag)) i = Trailer.Read(fields, i, t => TrailerTags.Contains(t));
                else i = Read(fields, i, t => !HeaderTags.Contains(t) && !TrailerTags.Contains(t));
            }
        }
    }
}

namespace QuickFix.DataDictionary
{
    /// <summary>Stand-in: the message layouts live in the FIX44 message classes, so the dictionary is not read.</summary>
    public class DataDictionary
    {
        public DataDictionary(Stream stream) { }
    }
}

namespace QuickFix.Fields.Converters
{
    public static class DateTimeConverter
    {
        static readonly string[] Formats = { "yyyyMMdd-HH:mm:ss.fff", "yyyyMMdd-HH:mm:ss", "yyyyMMdd", "HH:mm:ss.fff", "HH:mm:ss" };
        public static DateTime Parse(string s) => DateTime.ParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
}
