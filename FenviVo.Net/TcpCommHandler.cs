/*
 * Runs one TCP connection with a dedicated receiver thread. Init connects, or adopts a socket
 * passed to the constructor, then applies the timeouts and starts the thread. The thread waits on
 * Socket.Select and feeds what it reads into a MessageAccumulator. Each completed message returns
 * through OnNetEvent to DispatchEvent and reaches the base class listeners. Send writes a 4-byte
 * length prefix plus the payload synchronously on the caller's thread. The connection ends when
 * the peer closes, a read fails or UnInit closes the socket; the thread then clears its state and
 * asks the owner to drop this handler.
 */
using System;
using System.Collections;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Net
{
	public class TcpCommHandler : CommHandler
	{
		private TcpClientEx _socket = null;

		private MessageAccumulator _messageAccumulator = null;

		public TcpCommHandler(ushort localPort, IPEndPoint remoteEP) : base(localPort, remoteEP)
		{
			this._messageAccumulator = new MessageAccumulator(remoteEP);
			this._messageAccumulator.NetEventHandler += new NetEventHandler(this.OnNetEvent);
		}

		public TcpCommHandler(IPEndPoint remoteEP) : base(remoteEP)
		{
			this._messageAccumulator = new MessageAccumulator(remoteEP);
			this._messageAccumulator.NetEventHandler += new NetEventHandler(this.OnNetEvent);
		}

		/// <summary>
		/// Adopts an already connected socket: both ports are read from it, and Init skips
		/// connecting because _socket is already set.
		/// </summary>
		public TcpCommHandler(TcpClientEx tcpSocketEx) : base((ushort)((IPEndPoint)tcpSocketEx.Socket.LocalEndPoint).Port, (IPEndPoint)tcpSocketEx.Socket.RemoteEndPoint)
		{
			this._socket = tcpSocketEx;
			this._messageAccumulator = new MessageAccumulator((IPEndPoint)tcpSocketEx.Socket.RemoteEndPoint);
			this._messageAccumulator.NetEventHandler += new NetEventHandler(this.OnNetEvent);
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			this.DispatchEvent(e);
		}

		protected override void ReceiverThreadProc()
		{
			Logger.WriteLog(this.ToString() + "started", Logger.LOG_THREADS);
			this._messageAccumulator.Reset();
			try
			{
				while (true)
				{
					int receive = 0;
					byte[] buffer = new byte[4096];
					ArrayList readSocket = new ArrayList();
					readSocket.Add(this._socket.Socket);
					ArrayList exceptSocket = new ArrayList();
					exceptSocket.Add(this._socket.Socket);
					// A timeout of -1 waits indefinitely until the socket is readable or reports
					// an error; a socket still listed in exceptSocket means an error, which ends
					// the loop.
					Socket.Select(readSocket, null, exceptSocket, -1);
					if (exceptSocket.Count == 1) {
						this._messageAccumulator.Reset();
						break;
					}
					receive = this._socket.GetStream().Read(buffer, 0, buffer.Length);
					// Zero bytes means the peer closed its side.
					if (receive == 0)
					{
						this._messageAccumulator.Reset();
						break;
					}
					// The return value is ignored, so a partial message stays pending into the
					// next read.
					this._messageAccumulator.Append(buffer, 0, receive);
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
			}
			// This cleanup runs on every exit from the loop, whether by error, error report or
			// peer close.
			this._isActive = false;
			try
			{
				if (this._socket != null) this._socket.GetStream().Close();
			}
			catch (Exception exc)
			{
				Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
			}
			// RemoveFromList is called from this receiver thread, not from the thread that called
			// UnInit.
			if (this._owner != null)
				this._owner.RemoveFromList(this);
			this._socket = null;
			Logger.WriteLog(this.ToString() + "terminated", Logger.LOG_THREADS);
			GC.Collect();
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
					// Linger is disabled so Close does not block, and ReuseAddress lets a fixed
					// local port be bound again while an earlier connection on it is still
					// closing.
					this._socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(false, 0));
					this._socket.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
					this._socket.Connect(this._remoteEP);
				}
				// Only a finite TimeToLive sets ReceiveTimeout; TimeSpan.MaxValue leaves it
				// unchanged.
				if (this._timeToLive != TimeSpan.MaxValue)
					this._socket.ReceiveTimeout = (int)this._timeToLive.TotalMilliseconds;
				this._socket.SendTimeout = this._sendTimeout;
				// The actual port is read back, which matters when the system chose it.
				this._localPort = (ushort)((IPEndPoint)this._socket.Socket.LocalEndPoint).Port;
				ok = this.StartThreads();
				this._isActive = ok;
			}
			catch (Exception exc)
			{
				Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
				// On failure the half-built client is closed and cleared, so a later Init builds
				// and connects a fresh one to _remoteEP.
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
					// This is set before closing so that the receiver thread's error from the
					// forced close is not logged.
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
				GC.Collect();
			} 
			catch (Exception exc)
			{
				Logger.WriteLog(this.ToString() + exc.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(this.ToString() + exc.StackTrace, Logger.LOG_ERRORS);
			}
			Logger.WriteLog(this.ToString() + "uninitialized", Logger.LOG_THREADS);
			return ok;
		}

		public override bool Send(byte[] msg)
		{
			bool ok = false;
			if (this._socket != null)
			{
				try 
				{
					// The frame is the length as 4 bytes in machine byte order, then the payload,
					// so a 3-byte message goes out as 7 bytes; MessageAccumulator reads the same
					// layout.
					byte[] dataToSend = new byte[4+msg.Length];
					byte[] lenInByteArray = System.BitConverter.GetBytes(msg.Length);
					Util.CopyArray(lenInByteArray, 0, dataToSend, 0, lenInByteArray.Length);
					Util.CopyArray(msg, 0, dataToSend, lenInByteArray.Length, msg.Length);
					DateTime time = DateTime.Now;
					// Write blocks the caller until the socket takes the data or SendTimeout
					// passes; a timeout throws and marks the handler inactive.
					this._socket.GetStream().Write(dataToSend, 0, dataToSend.Length);
					this._socket.GetStream().Flush();
					Logger.WriteLog(this.ToString() + string.Format("sent {0} B within {1} ms to {2}", 
						dataToSend.Length, 
						DateTime.Now.Subtract(time).TotalMilliseconds, 
						this._remoteEP), Logger.LOG_NET);
					this._lastSendReceiveOccuredAt = DateTime.Now;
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
				}
			}
			else 
			{
				Logger.WriteLog(this.ToString() + "TcpCommHandler.Send: unknown/unavailable remote endpoint.");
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
