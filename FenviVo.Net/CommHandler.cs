/*
 * Provides the shared base for transport handlers. A subclass opens its socket in Init and begins
 * receiving through StartThreads, then passes each complete inbound message to DispatchEvent,
 * which raises NetEventHandler on the receiving thread. Errors and internal notices go out through
 * their own events. The base keeps the endpoints, an owner to notify, a last-activity time, a
 * receive time limit and a send timeout, which subclasses apply when they initialise.
 * CommThreadMessage pairs a payload and a destination with a ThreadMessage id.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using FenviVo.Threading;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Net
{
	public abstract class CommHandler
	{
		public event NetEventHandler NetEventHandler;
		protected ushort _localPort = 0;
		protected IPEndPoint _remoteEP = null;
		public event ErrorEventHandler ErrorEventHandler;
		protected Thread _thrdReceiver = null;
		public event InternalEventHandler InternalEventHandler;

		public CommHandler(ushort localPort)
		{
			_localPort = localPort;
		}

		public CommHandler(ushort localPort, IPEndPoint remoteEP)
		{
			_localPort = localPort;
			_remoteEP = remoteEP;
		}

		public CommHandler(IPEndPoint remoteEP)
		{
			_remoteEP = remoteEP;
		}

		protected void NotifyNetEventListeners(NetEventArgs e)
		{
			// The event is copied to a local first, so a listener removed on another thread
			// between the null check and the call cannot turn the call into a null invocation.
			NetEventHandler handler = NetEventHandler;
			if (handler != null)
				handler(this, e);
		}

		protected void NotifyErrorEventListeners(ErrorEventArgs e)
		{
			ErrorEventHandler handler = ErrorEventHandler;
			if (handler != null)
				handler(this, e);
		}

		protected void NotifyInternalEventListeners(InternalEventArgs e)
		{
			InternalEventHandler handler = InternalEventHandler;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// By default one receiver thread runs ReceiverThreadProc at above-normal priority; the
		/// async TCP handler overrides this and starts no thread.
		/// </summary>
		protected virtual bool StartThreads()
		{
			this._thrdReceiver = new Thread(new ThreadStart(ReceiverThreadProc));
			this._thrdReceiver.Priority = ThreadPriority.AboveNormal;
			this._thrdReceiver.Start();
			return true;
		}

		/// <summary>
		/// Only the net and error listeners are detached here; the internal listener stays
		/// attached, and no thread is joined.
		/// </summary>
		protected virtual bool StopThreads()
		{
			this.NetEventHandler = null;
			this.ErrorEventHandler = null;
			return true;
		}

		protected bool _isActive = false;
		public bool IsActive
		{
			get { return this._isActive; }
		}
		protected ICommHandlerOwner _owner = null;

		protected abstract void ReceiverThreadProc();

		public abstract bool Init();

		public abstract bool UnInit();

		public abstract bool Send(byte[] msg);

		public abstract bool SendTo(byte[] msg, IPEndPoint remoteEP);

		protected virtual void DispatchEvent(NetEventArgs e)
		{
			NotifyNetEventListeners(e);
		}

		protected virtual void DispatchEvent(ErrorEventArgs e)
		{
			NotifyErrorEventListeners(e);
		}

		public ushort LocalPort
		{
			get
			{
				return this._localPort;
			}
		}

		public IPEndPoint RemoteEP
		{
			get
			{
				return this._remoteEP;
			}
		}

		public ICommHandlerOwner Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}

		public abstract bool JoinMulticastGroup(IPAddress multicastAddr);

		public abstract bool JoinMulticastGroup(int ifindex, IPAddress multicastAddr);

		public abstract bool JoinMulticastGroup(IPAddress multicastAddr, int timeToLive);

		public abstract void DropMulticastGroup(IPAddress multicastAddr);

		public abstract void DropMulticastGroup(IPAddress multicastAddr, int ifindex);

		protected System.Timers.Timer _tmrInactivityDetection = null;

		protected bool _isInactivityDetectionTimerActive = false;

		protected DateTime _lastSendReceiveOccuredAt = DateTime.Now;
		public DateTime LastSendReceiveOccuredAt
		{
			get
			{
				return _lastSendReceiveOccuredAt;
			}
		}

		/// <summary>
		/// TimeSpan.MaxValue means no limit; any other value becomes the socket receive timeout, in
		/// milliseconds, when a TCP handler runs Init.
		/// </summary>
		protected TimeSpan _timeToLive = TimeSpan.MaxValue;
		public TimeSpan TimeToLive
		{
			get
			{
				return _timeToLive;
			}
			set
			{
				_timeToLive = value;
			}
		}

		/// <summary>
		/// UnInit clears this so that read and send failures caused by its own close are not logged
		/// as errors; Init sets it again.
		/// </summary>
		protected bool _reportErrors = true;

		protected long _hash = System.DateTime.Now.Ticks;
		public long Hash
		{
			get
			{
				return _hash;
			}
			set
			{
				_hash = value;
			}
		}

		protected int _sendTimeout = 5000; // 5 seconds

		public int SendTimeout
		{
			get { return _sendTimeout; }
			// A negative value is ignored and keeps the previous timeout; zero is accepted, and on
			// a socket zero means no time limit.
			set { 
				if (value >= 0)
					_sendTimeout = value;
			}
		}
	}

	internal class CommThreadMessage: ThreadMessage
	{
		public const uint TM_SEND = 1001;

		private byte[] _message = null;

		private IPEndPoint _remoteEP = null;

		public CommThreadMessage(uint id) : base(id)
		{
		}

		public CommThreadMessage(uint id, byte[] message, IPEndPoint remoteEP) : base(id)
		{
			this._message = message;
			this._remoteEP = remoteEP;
		}
		public byte[] Message
		{
			get { return this._message; }
		}
		public IPEndPoint RemoteEP
		{
			get { return this._remoteEP; }
		}
	}
}
