// Stand-in for the CGate message classes (ru.micexrts.cgate.message): named fields with the typed readers the callers use.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ru.micexrts.cgate
{
	public enum MessageType
	{
		MsgOpen, MsgClose, MsgData, MsgStreamData, MsgTnBegin, MsgTnCommit,
		MsgP2ReplOnline, MsgP2ReplLifeNum, MsgP2ReplClearDeleted, MsgP2ReplReplState
	}
}

namespace ru.micexrts.cgate.message
{
	public class Message : IDisposable
	{
		public Message(MessageType type) { Type = type; }
		public MessageType Type { get; }
		public void Dispose() { }
	}

	/// <summary>A field; an unset field reads as its type's default, as in a fresh message of the scheme.</summary>
	public class Value
	{
		private readonly Dictionary<string, object> _fields;
		private readonly string _name;

		internal Value(Dictionary<string, object> fields, string name) { _fields = fields; _name = name; }

		private object Raw => _fields.TryGetValue(_name, out var v) ? v : null;

		private T As<T>(T empty) => Raw == null || Raw is string s && s == string.Empty ? empty : (T)Convert.ChangeType(Raw, typeof(T), CultureInfo.InvariantCulture);

		public void set(object value) => _fields[_name] = value;
		public sbyte asByte() => As<sbyte>(0);
		public short asShort() => As<short>(0);
		public int asInt() => As(0);
		public long asLong() => As(0L);
		public decimal asDecimal() => As(0m);
		public DateTime asDateTime() => As(DateTime.MinValue);
		public string asString() => Convert.ToString(Raw, CultureInfo.InvariantCulture) ?? string.Empty;
	}

	public class DataMessage : Message
	{
		private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

		public DataMessage(string msgName) : this(MessageType.MsgData, msgName) { }

		protected DataMessage(MessageType type, string msgName) : base(type) { MsgName = msgName; }

		public string MsgName { get; }
		public uint UserId { get; set; }
		public Value this[string name] => new Value(_fields, name);
	}

	/// <summary>A replicated row of table MsgName at revision Rev.</summary>
	public class StreamDataMessage : DataMessage
	{
		public StreamDataMessage(string msgName, long rev) : base(MessageType.MsgStreamData, msgName) { Rev = rev; }
		public long Rev { get; }
	}

	public class P2ReplLifeNumMessage : Message
	{
		public P2ReplLifeNumMessage(uint lifeNumber) : base(MessageType.MsgP2ReplLifeNum) { LifeNumber = lifeNumber; }
		public uint LifeNumber { get; }
	}

	public class P2ReplClearDeletedMessage : Message
	{
		public P2ReplClearDeletedMessage(long tableRev) : base(MessageType.MsgP2ReplClearDeleted) { TableRev = tableRev; }
		public long TableRev { get; }
	}

	public class P2ReplStateMessage : Message
	{
		public P2ReplStateMessage(string replState) : base(MessageType.MsgP2ReplReplState) { ReplState = replState; }
		public string ReplState { get; }
	}
}
