using System;
using System.Threading;
using FenviVo.Net;
using FenviVo.Events;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// A state of the connection to the server. The control timer resends _message until a reply
	/// stops it.
	/// </summary>
	internal abstract class ConnectedState
	{
		/// <summary>
		/// Null until Init sets it.
		/// </summary>
		protected GrabControl			_app = null;
		protected GrabControl.eState	_state;
		protected NetMessage			_message = null;
		private Timer					_controlTimer = null;

		protected ConnectedState(GrabControl.eState state)
		{
			_state = state;
		}

		public abstract void Init(GrabControl app);

		public abstract void UnInit();

		/// <summary>
		/// Subclasses call this first, so every received message ID is logged.
		/// </summary>
		public virtual void HandleNetEvent(object sender, NetEventArgs e)
		{
			Logger.WriteLog(string.Format("{0}: message {1}", this, NetMessage.ExtractID(e.Data)), Logger.LOG_NET);
		}

		public virtual void HandleUIEvent(object sender, UIEventArgs e)
		{
		}

		public virtual void HandleInternalEvent(object sender, InternalEventArgs e)
		{
		}

		public virtual void HandleErrorEvent(object sender, ErrorEventArgs e)
		{
		}

		/// <summary>
		/// Disposes any running timer first, so only one timer resends at a time. A dueTime of 0
		/// sends at once.
		/// </summary>
		protected void StartControlTimer(int dueTime, int period)
		{
			StopControlTimer();
			_controlTimer = new Timer(new TimerCallback(OnControlTimer), null, dueTime, period);
		}

		protected void StopControlTimer()
		{
			if (_controlTimer != null)
				_controlTimer.Dispose();
			_controlTimer = null;
		}

		private void OnControlTimer(object state)
		{
			// _message is read once, so UnInit clearing it between the check and the send cannot
			// hand Send a null.
			NetMessage msg = _message;
			if (msg != null)
				_app.Send(msg);
		}

		public GrabControl.eState State
		{
			get { return _state; }
		}
	}

	/// <summary>
	/// Signs in with the stored credentials.
	/// </summary>
	internal class AuthenticationState : ConnectedState
	{
		/// <summary>
		/// One shared instance. _app and _message are set again on each Init, so nothing from an
		/// earlier entry carries over.
		/// </summary>
		private static AuthenticationState _this = null;

		public static AuthenticationState GetInstance()
		{
			if (_this == null)
				_this = new AuthenticationState();
			return _this;
		}

		private AuthenticationState() : base(GrabControl.eState.Connecting)
		{
		}

		public override void Init(GrabControl app)
		{
			Logger.WriteLog("Entering " + this.ToString(), Logger.INFO);
			_app = app;
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE_ID, "authenticating"));
			// A new request, with a new challenge, on each entry. The resends reuse this same
			// message.
			_message = new AuthenticationReq(eOriginatorType.Grabber, _app.Settings.User);
			// Sends at once and then every 5 seconds until a response moves the app to another
			// state.
			StartControlTimer(0, 5 * 1000);
		}

		public override void UnInit()
		{
			_message = null;
			StopControlTimer();
			Logger.WriteLog("Leaving " + this.ToString(), Logger.INFO);
		}

		public override void HandleNetEvent(object sender, NetEventArgs e)
		{
			base.HandleNetEvent(sender, e);
			if (NetMessage.ExtractID(e.Data) == (UInt16)NetMessage.Messages.AuthenticationResp)
			{
				AuthenticationResp msg = new AuthenticationResp(e.Data);
				// Only a valid response from the server counts. Anything else is ignored, and the
				// resending goes on.
				if (msg.IsValid && eOriginatorType.Server == msg.OriginatorType)
				{
					if (msg.Result == eAuthenticationResult.Successful)
					{
						_app.Settings.IsAuthenticated = true;
						_app.SetState(ReadyState.GetInstance());
					}
					else
					{
						// On failure the error shows for 10 seconds and the user goes back to
						// registration.
						_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(msg.ErrorDescription, 10 * 1000, Notification.eType.tError)));
						_app.SetState(RegistrationState.GetInstance());
					}
				}
			}
		}

		public override string ToString()
		{
			return "AuthenticationState";
		}
	}

	/// <summary>
	/// Signed in: reports the account's state, pings, grants camera starts and signs out.
	/// </summary>
	internal class ReadyState : ConnectedState
	{
		private static ReadyState _this = null;

		public static ReadyState GetInstance()
		{
			if (_this == null)
				_this = new ReadyState();
			return _this;
		}

		private ReadyState() : base(GrabControl.eState.Registered)
		{
		}

		public override void Init(GrabControl app)
		{
			Logger.WriteLog("Entering " + this.ToString(), Logger.INFO);
			_app = app;
			// Credentials that signed in are kept for the next start.
			_app.Settings.Save();
			// Expired and Disabled get their own states; every other status counts as Registered.
			// _state is set on every entry because the instance is reused.
			switch (_app.AccountStatus)
			{
				case eUserAccountStatus.Expired:	_state = GrabControl.eState.AccountExpired;	break;
				case eUserAccountStatus.Disabled:	_state = GrabControl.eState.AccountDisabled;	break;
				default:							_state = GrabControl.eState.Registered;		break;
			}
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.STATE_CHANGE, (byte)_state));
			// An empty text clears the info message shown while authenticating.
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE, ""));
			// A ping made without a time takes the time of each sending, so every 5-second resend
			// measures a fresh round trip.
			_message = new PingReq(eOriginatorType.Grabber);
			StartControlTimer(0, 5 * 1000);
		}

		public override void UnInit()
		{
			_message = null;
			StopControlTimer();
			// Leaving this state stops every camera.
			_app.StopGrabbers();
			Logger.WriteLog("Leaving " + this.ToString(), Logger.INFO);
		}

		public override void HandleNetEvent(object sender, NetEventArgs e)
		{
			base.HandleNetEvent(sender, e);
			switch (NetMessage.ExtractID(e.Data))
			{
				case (UInt16)NetMessage.Messages.PingReply:
				{
					PingReply msg = new PingReply(e.Data);
					if (msg.IsValid && eOriginatorType.Server == msg.OriginatorType)
						_app.HandlePingReply(msg);
					break;
				}
				case (UInt16)NetMessage.Messages.PermissionResp:
				{
					PermissionResp msg = new PermissionResp(e.Data);
					if (msg.IsValid && eOriginatorType.Server == msg.OriginatorType)
						_app.HandlePermissionResponse(msg.Response);
					break;
				}
			}
		}

		public override void HandleUIEvent(object sender, UIEventArgs e)
		{
			if (e.Type == UIEventArgs.eType.SIGN_OUT)
			{
				// Signing out forgets the password but keeps the login, saves that, and goes back
				// to registration.
				_app.Settings.IsAuthenticated = false;
				_app.Settings.User.Password = "";
				_app.Settings.Save();
				_app.SetState(RegistrationState.GetInstance());
			}
		}

		public override string ToString()
		{
			return "ReadyState";
		}
	}
}
