// Stand-in for the CGate publisher: the server side checks each posted order message and answers it to the connection's reply listeners.
using System.Collections.Generic;
using System.Globalization;
using ru.micexrts.cgate.message;

namespace ru.micexrts.cgate
{
	public class Publisher : CGateObject
	{
		private static readonly Dictionary<long, int> Live = new Dictionary<long, int>();
		private static long _lastId;
		private readonly Connection _conn;

		public Publisher(Connection conn, string settings) { _conn = conn; }

		public void Open(string settings)
		{
			Need(_conn.State == State.Active, "Connection is not active");
			Need(State == State.Closed, "Publisher is not closed");
			State = State.Active;
		}

		public Message NewMessage(MessageKeyType type, string name)
		{
			Need(State == State.Active, "Publisher is not active");
			return new DataMessage(name);
		}

		/// <summary>The reply carries the posted UserId, "user_id" 0 with the exchange "order_id" when accepted, else an error code and "error_message".</summary>
		public void Post(Message message, PublishFlag flags)
		{
			Need(State == State.Active, "Publisher is not active");
			var m = (DataMessage)message;
			var reply = new DataMessage(m.MsgName) { UserId = m.UserId };
			var error = Check(m, out var orderId);
			reply["user_id"].set(error == null ? 0 : 1 + (int)m.UserId % 1000);
			reply["error_message"].set(error ?? string.Empty);
			reply["order_id"].set(orderId);
			if ((flags & PublishFlag.NeedReply) == 0) return;
			Listener[] listeners;
			lock (_conn.Listeners) listeners = _conn.Listeners.ToArray();
			foreach (var l in listeners)
				if (!l.IsReplication && l.State == State.Active) l.Enqueue(reply);
		}

		private static string Check(DataMessage m, out long orderId)
		{
			orderId = 0;
			decimal.TryParse(m["price"].asString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var price);
			var amount = m["amount"].asInt();
			var id = m["id_ord"].asLong();
			lock (Live)
				switch (m.MsgName)
				{
					case "fut_new_order":
						if (m["isin_id"].asString() == string.Empty || m["client_code"].asString() == string.Empty) return "Unknown instrument or client";
						if (m["dir"].asInt() != 1 && m["dir"].asInt() != 2) return "Wrong direction";
						if (amount <= 0 || price <= 0) return "Wrong amount or price";
						break;
					case "fut_cancel_order":
						if (!Live.Remove(id)) return "Order not found";
						return null;
					case "fut_replace_order":
						if (!Live.ContainsKey(id)) return "Order not found";
						if (amount <= 0 || price <= 0) return "Wrong amount or price";
						Live.Remove(id);
						break;
					default:
						return "Unknown message " + m.MsgName;
				}
			lock (Live) Live[orderId = ++_lastId] = amount;
			return null;
		}
	}
}
