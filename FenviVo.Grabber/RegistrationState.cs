/*
 * Runs the grabber through registration and login. Init clears the stored login and password and
 * tells the UI to show the welcome state. A REGISTER or LOGIN UI event builds the matching
 * request, keeps it in _message and starts the control timer. Server replies in HandleNetEvent
 * either move the application on to AuthenticationState or ReadyState, or report the server's
 * error and ask the UI to show registration again. One shared instance comes from GetInstance, and
 * _app is set only by Init, so Init must run before any handler.
 */
using System;
using FenviVo.Net;
using FenviVo.Events;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	internal class RegistrationState : ConnectedState
	{
		#region Implementation
		/// <summary>
		/// Creates the single instance on first use with state Unspecified, and returns that same
		/// object on every later call.
		/// </summary>
		public static RegistrationState GetInstance()
		{
			if (_this == null) 
			_this = new RegistrationState (GrabControl.eState.Unspecified);
			return _this;
        }
		#endregion

		#region Constructions
		protected RegistrationState(GrabControl.eState   state)
            :base(state)
        {
        }
		#endregion

		#region Public access
		public override void Init (GrabControl  app)
        {
			Logger.WriteLog("Entering " + this.ToString(), Logger.INFO);
			_app = app;
			// Credentials are blanked on entry so the user must enter them again; nothing is saved
			// at this point.
			_app.Settings.User.Login = "";
			_app.Settings.User.Password = "";
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.STATE_CHANGE, (byte)_state));
			_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE_ID, "welcome"));
        }
		
		public override void UnInit ()
		{
            _message = null;
			StopControlTimer();
            Logger.WriteLog("Leaving " + this.ToString(), Logger.INFO);
        }
		#endregion

		#region Event handling
		public override void HandleNetEvent (object sender, NetEventArgs e)
        {
            // The base class handles the event first; the message ID taken from the raw data then
            // picks which reply type to parse.
            base.HandleNetEvent(sender, e);
			switch (NetMessage.ExtractID(e.Data))
			{
				case (UInt16)NetMessage.Messages.PingReply :
				{
						PingReply msg = new PingReply(e.Data);
						// Only valid replies whose originator is the server are acted on; any
						// other message is ignored.
						if (msg.IsValid && eOriginatorType.Server == msg.OriginatorType)
						{
							_app.HandlePingReply(msg);
						}
					}
					break;

				case (UInt16)NetMessage.Messages.RegistrationResp :
				{
						RegistrationResp msg = new RegistrationResp(e.Data);
						if ((true == msg.IsValid)&&
							(eOriginatorType.Server == msg.OriginatorType))
						{
							switch (msg.UserAccountStatus)
							{
								// Both Inactive and Active mean registration went through, so the
								// settings are saved and the application moves to authentication;
								// any other status stops the timer and reports the server's error
								// text.
								case eUserAccountStatus.Inactive :
								case eUserAccountStatus.Active :
									_app.Settings.Save();
									_app.SetState(AuthenticationState.GetInstance());
									break;
								default :
									StopControlTimer();
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE, msg.ErrorDescription));
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(msg.ErrorDescription, 10 * 1000, Notification.eType.tError)));
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.REGISTRATION_REQUEST));
									break;
							}
						}
						break;
					}
					
				case (UInt16)NetMessage.Messages.AuthenticationResp :
				{ 
						AuthenticationResp msg = new AuthenticationResp(e.Data);
						if ((true == msg.IsValid)&&
							(eOriginatorType.Server == msg.OriginatorType))
						{
							switch (msg.Result)
							{
								// Only Successful moves on to ReadyState, after flagging the
								// settings as authenticated; any other result reports the error
								// and returns the UI to registration.
								case eAuthenticationResult.Successful :
									_app.Settings.IsAuthenticated = true;
									_app.SetState(ReadyState.GetInstance());
									break;
								default :
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE, msg.ErrorDescription));
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(msg.ErrorDescription, Notification.eType.tError)));
									_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.REGISTRATION_REQUEST));
									StopControlTimer();
									break;
							}
						}
						break;
					}
			}
		}

		public override void HandleUIEvent (object sender, UIEventArgs e)
        {
			switch (e.Type)
			{
				case UIEventArgs.eType.REGISTER :
					_app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE_ID, "registering"));
					_message = new RegistrationReq(eOriginatorType.Grabber, _app.Settings.User);
					// The two requests differ in message type and in the second timer argument:
					// 10000 for registration, 5000 for login.
					StartControlTimer(0, 10 * 1000);
					break;

				case UIEventArgs.eType.LOGIN :
                {
                    _app.SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.INFO_MESSAGE_ID, "authenticating"));
					_message = new AuthenticationReq(eOriginatorType.Grabber, _app.Settings.User);
					StartControlTimer(0, 5 * 1000);
					break;
                }
            }
		}
		public override void HandleInternalEvent (object sender, InternalEventArgs e)
        {
        }
		public override void HandleErrorEvent (object sender, ErrorEventArgs e)
        {
        }
		public override string ToString()
		{
			return "RegistrationState";
		}
        #endregion

        #region Attributes
        /// <summary>
        /// Null until GetInstance first runs, then shared by all callers.
        /// </summary>
        protected static RegistrationState _this = null;
		#endregion
    }
}
