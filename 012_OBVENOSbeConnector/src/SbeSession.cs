/*
 * Server socket session that frames SBE messages. Each read first fills a 10-byte header and
 * checks its schema, template and version. It then reads TotalLength more bytes into a new packet
 * and passes it to the handler. Outgoing DirectBuffers are batched into one 32 KB buffer per send.
 * headerReceived, receivedCount and packetBytes carry the framing state between Process calls.
 */
namespace OBVENO.SbeConnector
{
	using OBVENO.Common;
	using OBVENO.Common.Logging;
	using OBVENO.DataFeedsCore.SessionServer;
	using OBVENO.SbeConnector.Base;
	using OBVENO.SbeConnector.Messages;
	using System;
	using System.Collections.Concurrent;
	using System.Net.Sockets;

	public sealed class SbeSession : SocketSession<DirectBuffer>
	{

		/// <summary>
		/// Filled with random bytes in the constructor; exposed as ConnectionErrorBytes and used as
		/// the Logout text when no reason is given.
		/// </summary>
		private readonly byte[] socketHeaderBytes = new byte[180];
		private readonly byte[] headerBytes = new byte[10];
		/// <summary>
		/// Used only by SetSendBuffer to batch outgoing items; 1 &lt;&lt; 15 = 32768 bytes.
		/// </summary>
		private readonly byte[] rcvBuf = new byte[1 << 15];
		/// <summary>
		/// Wraps headerBytes so headerEncoder can read the header in place once all 10 bytes have
		/// arrived.
		/// </summary>
		private readonly DirectBuffer headerDB;
		private readonly MessageHeader headerEncoder;
		private readonly Action<SbeSession, DirectBuffer> messageHandler;

		private bool headerReceived = false;
		private byte[] packetBytes;
		private DirectBuffer packetBuffer;
		private int receivedCount = 0;

		public SbeSession(Socket socket, Action<SbeSession, DirectBuffer> handler)
		   : base(SessionInfoType.Server, socket)
		{
			if (handler == null)
				throw new ArgumentNullException(@"handler");

			messageHandler = handler;

			headerDB = new DirectBuffer(headerBytes);
			headerEncoder = new MessageHeader();


			new Random().NextBytes(socketHeaderBytes);
		}



		public byte[] ConnectionErrorBytes => socketHeaderBytes;


		protected override void SetSendBuffer(ConcurrentQueue<DirectBuffer> items, SocketAsyncEventArgs e)
		{
			DirectBuffer db;
			int offset = 0;
			// Peek first and dequeue only after copying, so an item that would overflow the 32 KB
			// buffer stays queued for the next send; an item larger than the buffer is sent alone.
			while (items.TryPeek(out db))
			{
				var count = db.Buffer.Length;
				// Example: a 20 KB item is copied; a following 15 KB item would reach 35 KB, so
				// the loop breaks and that item stays queued.
				if (offset + count > rcvBuf.Length)
				{
					// A single item larger than 32 KB is sent from its own array.
					if (offset == 0)
					{
						items.TryDequeue(out db);
						e.SetBuffer(db.Buffer, 0, count);
						return;
					}
					break;
				}
				Buffer.BlockCopy(db.Buffer, 0, rcvBuf, offset, count);
				offset += count;

				items.TryDequeue(out db);
			}

			// An empty queue leaves a zero-length send buffer.
			if (offset == 0)
				LoggerHelper.LogError(this, "[NOT OK]: SetSendBuffer 0");

			e.SetBuffer(rcvBuf, 0, offset);
		}

		protected override void SetReceiveBuffer(SocketAsyncEventArgs e)
		{
			e.SetBuffer(headerBytes, 0, headerBytes.Length);
		}

		protected override void SendLogout(string reason = null)
		{
			var packet = new DirectBuffer(180 + headerBytes.Length);
			var encoder = new OBVENO.SbeConnector.Messages.Logout();
			encoder.WrapForEncode(packet, headerBytes.Length);
			// The encoder is passed to the message handler rather than written to the socket
			// directly.
			encoder.SetText(!string.IsNullOrWhiteSpace(reason) ? reason.ToByteArray(180) : socketHeaderBytes, 0);

			var header = new MessageHeader();
			header.Wrap(packet, 0, 0);
			header.BlockLength = 180;
			header.TemplateId = (ushort)SbeMessageType.Logout;
			header.SchemaId = 1;
			header.Version = 3;
			header.TotalLength = (ushort)encoder.Size;

			messageHandler(this, packet);
		}

		protected override void Process(SocketAsyncEventArgs e)
		{
			receivedCount += e.BytesTransferred;

			if (!headerReceived)
			{
				// Partial header reads continue at receivedCount until all 10 bytes are in.
				if (receivedCount == headerBytes.Length)
				{
					headerEncoder.Wrap(headerDB, 0, 0);
					if (ValidateHeader())
					{
						// Example: TotalLength 50 gives a 60-byte array, with the header copied
						// into bytes 0 to 9.
						packetBytes = new byte[headerBytes.Length + headerEncoder.TotalLength];
						packetBuffer = new DirectBuffer(packetBytes);
						Array.Copy(headerBytes, 0, packetBytes, 0, headerBytes.Length);

						e.SetBuffer(packetBytes, headerBytes.Length, packetBytes.Length - headerBytes.Length);
						headerReceived = true;
						// From here receivedCount counts the header, so the body check subtracts
						// 10.
						receivedCount = headerBytes.Length;
					}
					else
					{
						CloseClientSocket(@"Bad packet header");
					}
				}
				else
				{
					e.SetBuffer(headerBytes, receivedCount, headerBytes.Length - receivedCount);
				}
			}
			else
			{
				if (receivedCount - headerBytes.Length == headerEncoder.TotalLength)
				{
					// A new array is allocated for each message, so the next message does not
					// overwrite this buffer.
					messageHandler(this, packetBuffer);

					e.SetBuffer(headerBytes, 0, headerBytes.Length);
					headerReceived = false;
					receivedCount = 0;
				}
				else
				{
					e.SetBuffer(packetBytes, receivedCount, packetBytes.Length - receivedCount);
				}
			}

		}

		private bool ValidateHeader()
		{
			if (headerEncoder.SchemaId != 1)
				return false;

			// Accepts only templates 1 through 50, together with schema 1 and version 3.
			if (headerEncoder.TemplateId < (ushort)SbeMessageType.Logon || headerEncoder.TemplateId > 50)
				return false;

			if (headerEncoder.Version != 3)
				return false;

			return true;
		}
	}
}
