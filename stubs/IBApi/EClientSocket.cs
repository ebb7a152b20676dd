// Stand-in for the TWS API client socket: requests go to an in-process TWS (Tws) that answers through the EWrapper on a reader thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace IBApi
{
	public class EClientSocket
	{
		private readonly EWrapper _wrapper;
		private BlockingCollection<Action> _queue;
		private Tws _tws;
		internal int ClientId;
		/// <summary>Market data (Depth false) and book (Depth true) subscriptions by ticker id.</summary>
		internal readonly Dictionary<int, Tws.Sub> Subs = new Dictionary<int, Tws.Sub>();

		public EClientSocket(EWrapper wrapper)
		{
			_wrapper = wrapper;
		}

		/// <summary>Callbacks run in order on this client's reader thread.</summary>
		internal void Post(Action<EWrapper> call) => _queue?.Add(() => call(_wrapper));

		/// <summary>Only this machine is served; Tws.At(port) is the TWS listening there.</summary>
		public void eConnect(string host, int port, int clientId)
		{
			if (host != "127.0.0.1" && host != "localhost")
			{
				_wrapper.error(-1, 502, "Couldn't connect to TWS at " + host + ":" + port);
				return;
			}
			ClientId = clientId;
			var queue = _queue = new BlockingCollection<Action>();
			new Thread(() =>
			{
				foreach (var call in queue.GetConsumingEnumerable())
					try { call(); } catch (Exception e) { _wrapper.error(e); }
			}) { IsBackground = true }.Start();
			_tws = Tws.At(port);
			Call(t => t.Attach(this));
		}

		public void eDisconnect()
		{
			Call(t => t.Detach(this));
			_tws = null;
			_queue?.CompleteAdding();
			_queue = null;
		}

		private void Call(Action<Tws> request)
		{
			var tws = _tws;
			if (tws == null)
			{
				_wrapper.error(-1, 504, "Not connected");
				return;
			}
			lock (tws)
				request(tws);
		}

		public void reqContractDetails(int reqId, Contract contract) => Call(t => t.ContractDetails(this, reqId, contract));
		public void reqMktData(int tickerId, Contract contract, string genericTickList, bool snapshot, List<TagValue> options) => Call(t => t.Subscribe(this, tickerId, contract, false, 1));
		public void reqMarketDepth(int tickerId, Contract contract, int numRows, List<TagValue> options) => Call(t => t.Subscribe(this, tickerId, contract, true, numRows));
		public void placeOrder(int id, Contract contract, Order order) => Call(t => t.Place(this, id, contract, order));
		public void cancelOrder(int id) => Call(t => t.Cancel(this, id));
		public void requestFA(int faDataType) => Call(t => t.FA(this, faDataType));
		public void reqPositions() => Call(t => t.Positions(this));
		public void reqAllOpenOrders() => Call(t => t.OpenOrders(this));
		public void reqExecutions(int reqId, ExecutionFilter filter) => Call(t => t.Executions(this, reqId));
		public void reqAccountSummary(int reqId, string tags, string group) => Call(t => t.AccountSummary(this, reqId, tags));
	}
}
