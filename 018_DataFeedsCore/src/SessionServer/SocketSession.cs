using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using OBVENO.Common.Logging;

namespace OBVENO.DataFeedsCore.SessionServer
{
	/// <summary>
	/// Состояние сервера сессий.
	/// </summary>
	public enum ServerStates
	{
		Stopped,
		Starting,
		Started,
		Stopping
	}

	/// <summary>
	/// Normal - a session the server accepted from a client; Server - a session to a server.
	/// </summary>
	public enum SessionInfoType
	{
		Normal,
		Server
	}

	/// <summary>
	/// Message session over a connected socket. The subclass frames the bytes: SetReceiveBuffer gives the
	/// first read's buffer, Process handles each read (and sets the buffer of the next), SetSendBuffer packs
	/// queued messages into one send. When the connection ends other than by Stop, SendLogout(reason)
	/// tells the subclass (reason null for a lost connection).
	/// </summary>
	public abstract class SocketSession<T> : BaseLoggerSource
	{
		private readonly ConcurrentQueue<T> _outQueue = new ConcurrentQueue<T>();
		private readonly SocketAsyncEventArgs _receiveArgs = new SocketAsyncEventArgs();
		private readonly SocketAsyncEventArgs _sendArgs = new SocketAsyncEventArgs();
		private readonly object _sync = new object();
		private bool _sending;

		protected SocketSession(SessionInfoType type, Socket socket)
		{
			if (socket == null)
				throw new ArgumentNullException(nameof(socket));

			Socket = socket;

			_receiveArgs.Completed += (s, e) =>
			{
				if (OnReceived(e))
					Receive();
			};
			_sendArgs.Completed += (s, e) =>
			{
				if (OnSent(e))
					SendNext();
			};
		}

		public Socket Socket { get; }

		public bool IsClosed { get; private set; }

		public void SetLoggedIn() { }

		public void Start()
		{
			SetReceiveBuffer(_receiveArgs);
			Receive();
		}

		/// <summary>
		/// Closes the socket without SendLogout.
		/// </summary>
		public void Stop()
		{
			lock (_sync)
			{
				if (IsClosed)
					return;

				IsClosed = true;
			}

			CloseSocket();
		}

		public void Send(T message)
		{
			lock (_sync)
			{
				if (IsClosed)
				{
					this.LogWarn("Session {0:X} already closed.", GetHashCode());
					return;
				}

				_outQueue.Enqueue(message);

				// A send in flight picks the message up when it completes.
				if (_sending)
					return;

				_sending = true;
			}

			SendNext();
		}

		protected abstract void SetSendBuffer(ConcurrentQueue<T> items, SocketAsyncEventArgs e);

		protected abstract void SetReceiveBuffer(SocketAsyncEventArgs e);

		protected abstract void SendLogout(string reason = null);

		protected abstract void Process(SocketAsyncEventArgs e);

		protected void CloseClientSocket(string reason)
		{
			lock (_sync)
			{
				if (IsClosed)
					return;

				IsClosed = true;
			}

			this.LogInfo("Session {0:X} closed: {1}", GetHashCode(), reason);
			CloseSocket();
			SendLogout(reason);
		}

		private void Receive()
		{
			try
			{
				// A read that completes at once is handled here; otherwise in Completed.
				while (!Socket.ReceiveAsync(_receiveArgs))
				{
					if (!OnReceived(_receiveArgs))
						return;
				}
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}

		private bool OnReceived(SocketAsyncEventArgs e)
		{
			if (IsClosed)
				return false;

			// Zero bytes means the peer closed the connection.
			if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
			{
				CloseClientSocket(null);
				return false;
			}

			try
			{
				Process(e);
			}
			catch (Exception ex)
			{
				OnError(ex);
				return false;
			}

			return !IsClosed;
		}

		private void SendNext()
		{
			try
			{
				while (true)
				{
					lock (_sync)
					{
						if (IsClosed || _outQueue.IsEmpty)
						{
							_sending = false;
							return;
						}
					}

					SetSendBuffer(_outQueue, _sendArgs);

					// A pending send goes on in Completed.
					if (Socket.SendAsync(_sendArgs) || !OnSent(_sendArgs))
						return;
				}
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}

		/// <summary>
		/// After a send: sends the rest of a partial one; true when all is sent and the session is open.
		/// </summary>
		private bool OnSent(SocketAsyncEventArgs e)
		{
			if (e.SocketError != SocketError.Success)
			{
				CloseClientSocket(null);
				return false;
			}

			e.SetBuffer(e.Offset + e.BytesTransferred, e.Count - e.BytesTransferred);

			if (e.Count != 0 && !IsClosed)
			{
				if (!Socket.SendAsync(e))
					return OnSent(e);

				// Completed goes on with the rest.
				return false;
			}

			return !IsClosed;
		}

		private void OnError(Exception ex)
		{
			if (ex is ObjectDisposedException && IsClosed)
				return;

			this.LogError("Session error.", ex);
			CloseClientSocket(ex.Message);
		}

		private void CloseSocket()
		{
			try
			{
				Socket.Shutdown(SocketShutdown.Both);
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}

			Socket.Close();
		}
	}
}
