/*
 * Runs one TCP connection without a receiver thread, using the socket's Begin/End calls. Init
 * connects and StartThreads posts the first BeginReceive into a shared 4096-byte buffer. Each
 * OnReceive callback feeds the bytes to the MessageAccumulator and then posts the next receive, so
 * only one receive is pending at a time. Send frames the message as a 4-byte length plus the
 * payload and posts BeginSend, and the _ready event allows one posted send at a time until OnSend
 * releases it. A zero-byte read or a failed receive or send closes the socket and asks the owner
 * to drop this handler.
 */
using System;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Net
{
	/// <summary>
	/// This class implements an asynchronous communication handler that works over TCP/IP.
	/// </summary>
	public class TcpCommHandlerAsync : CommHandler
	{
		public TcpCommHandlerAsync(ushort localPort, IPEndPoint remoteEP) : base(localPort, remoteEP)
		{
			this._messageAccumulator = new MessageAccumulator(remoteEP);
			this._messageAccumulator.NetEventHandler += new NetEventHandler(this.OnNetEvent);
		}

		public TcpCommHandlerAsync(IPEndPoint remoteEP) : base(remoteEP)
		{
			this._messageAccumulator = new MessageAccumulator(remoteEP);
			this._messageAccumulator.NetEventHandler += new NetEventHandler(this.OnNetEvent);
		}

		public TcpCommHandlerAsync(TcpClientEx tcpSocketEx) : base((ushort)((IPEndPoint)tcpSocketEx.Socket.LocalEndPoint).Port, (IPEndPoint)tcpSocketEx.Socket.RemoteEndPoint)
		{
			this._socket = tcpSocketEx;
			this._messageAccumulator = new MessageAccumulator((IPEndPoint)tcpSocketEx.Socket.RemoteEndPoint);
			this._messageAccumulator.NetEventHandler += new NetEventHandler(this.OnNetEvent);
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			this.DispatchEvent(e);
		}

		/// <summary>
		/// Left empty because StartThreads is overridden to post an asynchronous receive instead of
		/// starting a thread.
		/// </summary>
		protected override void ReceiverThreadProc() {}

		private TcpClientEx _socket = null;

		private MessageAccumulator _messageAccumulator = null;

		/// <summary>
		/// The same buffer is reused by each receive; the next BeginReceive is posted only after
		/// the accumulator has copied the previous bytes out.
		/// </summary>
		private byte[] _buffer = new byte[4096];

		protected void OnReceive(IAsyncResult ar)
		{
			try
			{
				// After UnInit has closed the socket this call fails and the catch below performs
				// the shutdown; _reportErrors is false by then, so nothing is logged as an error.
				int received = this._socket.Socket.EndReceive(ar);
				if (received > 0)
				{
					// A true result means the chunk ended on a message boundary with nothing
					// pending, so the reset loses no data.
					if (this._messageAccumulator.Append(this._buffer, 0, received)) 
						_messageAccumulator.Reset();
					this._lastSendReceiveOccuredAt = DateTime.Now;
					// The next receive is posted from inside the callback, so exactly one stays
					// pending; bytes that arrive in between wait in the socket.
					this._socket.Socket.BeginReceive(this._buffer, 0, this._buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), this);
				} 
				else 
				{
					// A zero-byte read means the peer closed; throwing sends it through the same
					// cleanup as any error.
					throw new Exception(string.Format("{0} read 0 bytes", this.ToString()));
				}
			}
			catch (Exception exc)
			{
				this._messageAccumulator.Reset();
				if (this._reportErrors)
				{
					Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
					Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
				}
				this._isActive = false;
				try
				{
					if (this._socket != null) this._socket.GetStream().Close();
				}
				catch (Exception closeExc)
				{
					Logger.WriteLog(this.ToString() + closeExc.Message, Logger.LOG_ERRORS);
					Logger.WriteLog(this.ToString() + closeExc.StackTrace, Logger.LOG_ERRORS);
				}
				// The owner is told to drop this handler, and the socket is then cleared so a
				// later Send only logs that the endpoint is unavailable.
				if (this._owner != null)
					this._owner.RemoveFromList(this);
				this._socket = null;
				Logger.WriteLog(this.ToString() + "terminated", Logger.LOG_THREADS);
			}
		}

		protected override bool StartThreads() 
		{ 
			// Posts the first receive and starts no thread, so ReceiverThreadProc never runs for
			// this class.
			this._socket.Socket.BeginReceive(this._buffer, 0, this._buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), this);
			return true;
		}

		/// <summary>
		/// Unlike the base, this returns true without detaching any listeners, so they stay
		/// attached after UnInit.
		/// </summary>
		protected override bool StopThreads() 
		{ 
			return true;
		}

		public override bool Init()
		{
			bool ok = false;
			this._reportErrors = true;
			try
			{
				if (this._socket == null)
				{
					// With no local port set, the system picks one; otherwise the client binds
					// that port on the first address returned by a host name lookup for this
					// machine.
					this._socket = (this._localPort == 0) ? new TcpClientEx() :
						new TcpClientEx(new IPEndPoint(Dns.GetHostByName(Dns.GetHostName()).AddressList[0], this._localPort));
					this._socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(false, 0));
					this._socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
					this._socket.Connect(this._remoteEP);
				}
				if (this._timeToLive != TimeSpan.MaxValue)
					this._socket.ReceiveTimeout = (int)this._timeToLive.TotalMilliseconds;
				this._socket.SendTimeout = this._sendTimeout;
				this._localPort = (ushort)((IPEndPoint)this._socket.Socket.LocalEndPoint).Port;
				ok = this.StartThreads();
				this._isActive = ok;
			}
			catch (Exception exc)
			{
				Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
				if (this._socket != null)
				{
					try
					{
						this._socket.Close();
						this._socket = null;
					}
					catch (Exception)
					{ 
						this._socket = null; 
					}
				}
			}
			return ok;
		}

		public override bool UnInit()
		{
			bool ok = false;
			this._isActive = false;
			try 
			{
				Logger.WriteLog(this.ToString() + "uninitializing...", Logger.LOG_THREADS);
				if (this._socket != null)
				{
					this._reportErrors = false;
					this._socket.ReceiveTimeout = 0;
					try 
					{ 
						this._socket.GetStream().Close();
					} 
					catch (Exception exc) 
					{ 
						Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
						Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
					}
					try 
					{ 
						this._socket.Close(); 
					} 
					catch (Exception exc) 
					{ 
						Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
						Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
					}
					this._socket = null;
				}
				ok = this.StopThreads();				
			} 
			catch (Exception exc)
			{
				Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
			}
			Logger.WriteLog(this.ToString() + "uninitialized", Logger.LOG_THREADS);
			return ok;
		}

		/// <summary>
		/// Starts signalled so the first Send goes through; each Send takes the event, and OnSend
		/// or a failure hands it back.
		/// </summary>
		private AutoResetEvent _ready = new AutoResetEvent(true);

		protected void OnSend(IAsyncResult ar)
		{
			try
			{
				// The event is released on success only when at least one byte went out; zero sent
				// bytes is treated as a failure.
				int sent = this._socket.Socket.EndSend(ar);
				if (sent > 0)
				{
					this._lastSendReceiveOccuredAt = DateTime.Now;
					this._ready.Set();
				} 
				else 
				{
					throw new Exception(string.Format("{0} sent 0 bytes", this.ToString()));
				}
			}
			catch (Exception exc)
			{
				Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
				// a failed send closes the handler, as a failed Send does, and lets the next Send answer
				this.UnInit();
				this._ready.Set();
				if (this._owner != null)
					this._owner.RemoveFromList(this);
			}
		}

		public override bool Send(byte[] msg)
		{
			bool ok = false;
			if (this._socket != null)
			{
				try 
				{
					this._ready.WaitOne();
					byte[] dataToSend = new byte[4+msg.Length];
					byte[] lenInByteArray = System.BitConverter.GetBytes(msg.Length);
					Util.CopyArray(lenInByteArray, 0, dataToSend, 0, lenInByteArray.Length);
					Util.CopyArray(msg, 0, dataToSend, lenInByteArray.Length, msg.Length);
					// A true result only means the send was posted; a delivery failure shows up
					// later in OnSend, not in this return value.
					this._socket.Socket.BeginSend(dataToSend, 0, dataToSend.Length, SocketFlags.None, new AsyncCallback(this.OnSend), this);
					ok = true;
				}
				catch (Exception exc)
				{
					this._isActive = false;
					if (this._reportErrors)
					{
						Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
						Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
					}
					// Unlike the threaded handler, a failed post here closes the connection at
					// once and releases _ready for the next caller.
					this.UnInit();
					this._ready.Set();
					if (this._owner != null)
						this._owner.RemoveFromList(this);
				}
			}
			else 
			{
				Logger.WriteLog(this.ToString() + "TcpCommHandlerAsync.Send: unknown/unavailable remote endpoint.");
			}
			return ok;
		}

		/// <summary>
		/// The connection already has a single peer, so remoteEP is ignored.
		/// </summary>
		public override bool SendTo(byte[] msg, IPEndPoint remoteEP)
		{
			return this.Send(msg);
		}

		public override string ToString()
		{
			return string.Format("<TCP client (local port {0}) for {1}> ", this._localPort, this._remoteEP);
		}

		/// <summary>
		/// All multicast calls only log on TCP; the Join overloads return false.
		/// </summary>
		public override bool JoinMulticastGroup(IPAddress multicastAddr)
		{
			Logger.WriteLog(this.ToString() + "IGMP insupported", Logger.LOG_ERRORS);
			return false;
		}

		public override bool JoinMulticastGroup(int ifindex, IPAddress multicastAddr)
		{
			Logger.WriteLog(this.ToString() + "IGMP insupported", Logger.LOG_ERRORS);
			return false;
		}

		public override bool JoinMulticastGroup(IPAddress multicastAddr, int timeToLive)
		{
			Logger.WriteLog(this.ToString() + "IGMP insupported", Logger.LOG_ERRORS);
			return false;
		}

		public override void DropMulticastGroup(IPAddress multicastAddr)
		{
			Logger.WriteLog(this.ToString() + "IGMP insupported", Logger.LOG_ERRORS);
		}

		public override void DropMulticastGroup(IPAddress multicastAddr, int ifindex)
		{
			Logger.WriteLog(this.ToString() + "IGMP insupported", Logger.LOG_ERRORS);
		}
	}
}
