/*
 * Keeps one shared instance that owns the settings, a single TCP connection, the current
 * ConnectedState and a list of grabbers keyed by ID. Init loads the camera profiles and then
 * starts a worker thread that retries the connection every 3000 ms. Once connected, that thread
 * enters either the authentication or the registration state. Network and UI events reach the
 * current state under a lock on this instance, and a state can replace itself through SetState.
 * Results go back to the window through UIReflectionRequired and ConnectivityChanged, which can be
 * raised on the connecting thread or on whichever thread delivers network events.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using FenviVo.Net;
using FenviVo.Audio;
using FenviVo.Video;
using FenviVo.Events;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// The Grabber's logic: settings, the connection to the server and its states, and the cameras.
	/// </summary>
	public class GrabControl : ICommHandlerOwner
	{
		/// <summary>
		/// Values travel as bytes in STATE_CHANGE callbacks and the window parses them back, so
		/// their order is part of that exchange.
		/// </summary>
		public enum eState : byte { Unspecified, Connecting, Registered, AccountExpired, AccountDisabled }
		public enum eMode : byte { Idle, Broadcasting }
		/// <summary>
		/// These explicit values are used by the window as indexes into its scheduler icon array.
		/// </summary>
		public enum eSchedulerState : byte { On = 0, Off = 1 }

		/// <summary>
		/// This is a relative path, so it resolves against the process's current directory.
		/// </summary>
		private const string PROFILES_FILE = "grabber_profiles.xml";
		private const int RECONNECT_INTERVAL = 3000;

		/// <summary>
		/// DestroyInstance clears this reference, so a later GetInstance builds a new instance with
		/// freshly loaded settings.
		/// </summary>
		private static GrabControl _this = null;

		private Settings			_settings = null;
		private TcpCommHandler		_comm = null;
		/// <summary>
		/// Replaced only under lock(this). The State property reads it without the lock, as a
		/// snapshot.
		/// </summary>
		private ConnectedState		_currentState = null;
		/// <summary>
		/// Keyed by Grabber.ID: camera indexes 0 to n-1, plus -1 for the capture card, which
		/// therefore sorts first.
		/// </summary>
		private SortedList			_grabbers = new SortedList();
		/// <summary>
		/// Updated from valid AuthenticationResp messages before the state sees them. It stays
		/// Active until such a response arrives.
		/// </summary>
		private eUserAccountStatus	_accountStatus = eUserAccountStatus.Active;
		/// <summary>
		/// Last reported broadcasting flag, kept so that MODE_CHANGE is raised only when the value
		/// changes.
		/// </summary>
		private bool				_broadcasting = false;
		private bool				_isSchedulerActive = false;
		/// <summary>
		/// Set by UnInit. It ends Connect's retry loop and stops Connect from entering a state
		/// after shutdown.
		/// </summary>
		private bool				_closed = false;

		public event UICallbackEventHandler UIReflectionRequired;
		public event ConnectivityEventHandler ConnectivityChanged;

		public static GrabControl GetInstance()
		{
			if (_this == null)
				_this = new GrabControl();
			return _this;
		}

		/// <summary>
		/// UnInit shuts down the current state and the connection before the reference is dropped.
		/// </summary>
		public static void DestroyInstance()
		{
			if (_this != null)
				_this.UnInit();
			_this = null;
		}

		/// <summary>
		/// The settings are loaded at once: the window's preferences may save them before Init.
		/// </summary>
		private GrabControl()
		{
			_settings = new Settings("");
			_settings.Load();
		}

		/// <summary>
		/// Finds the server, loads the cameras, then connects on a worker thread.
		/// </summary>
		public void Init()
		{
			_settings.ClientSettings = _settings.ClientSettings;
			// Runs on the calling thread, so the grabber list is complete before the connect
			// thread starts.
			LoadConfiguration();
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.STATE_CHANGE, (byte)eState.Connecting));
			// Connect sleeps between attempts, so it runs on its own thread rather than the
			// caller's.
			new Thread(new ThreadStart(Connect)).Start();
		}

		/// <summary>
		/// Connects, retrying while the server is away, then signs in with the stored credentials
		/// or asks for them.
		/// </summary>
		private void Connect()
		{
			while (!_closed)
			{
				// Each attempt uses a new handler to the first IP listed for the presence server.
				// A handler whose Init fails is simply dropped.
				TcpCommHandler comm = new TcpCommHandler(_settings.PresenceServer.IP[0]);
				comm.Owner = this;
				comm.NetEventHandler += new NetEventHandler(OnNetEvent);
				if (comm.Init())
				{
					_comm = comm;
					break;
				}
				Thread.Sleep(RECONNECT_INTERVAL);
				// where the server is can be known only once it is up
				_settings.ClientSettings = new ClientSettings(_settings.ClientSettingsUrl, _settings.User.Login, _settings.Language);
			}
			// A shutdown that happens during the loop ends here, without entering any state.
			if (_closed)
				return;
			// Signs in directly only when both a login and a password are stored. Otherwise the
			// registration state asks for credentials.
			if (!Util.IsStringEmpty(_settings.User.Login) && !Util.IsStringEmpty(_settings.User.Password))
				SetState(AuthenticationState.GetInstance());
			else
				SetState(RegistrationState.GetInstance());
		}

		private void UnInit()
		{
			// Set first so that a Connect loop running on another thread stops at its next check.
			_closed = true;
			lock (this)
			{
				if (_currentState != null)
					_currentState.UnInit();
				_currentState = null;
			}
			// _comm is copied and cleared before UnInit, so Send on another thread sees either the
			// old handler or null.
			TcpCommHandler comm = _comm;
			_comm = null;
			if (comm != null)
				comm.UnInit();
		}

		/// <summary>
		/// The connection is gone: report it and connect again.
		/// </summary>
		public void RemoveFromList(CommHandler handler)
		{
			// After UnInit, _comm is null, so a drop reported during shutdown returns here and no
			// reconnect starts.
			if (handler != _comm)
				return;
			_comm = null;
			lock (this)
			{
				if (_currentState != null)
					_currentState.UnInit();
				_currentState = null;
			}
			if (ConnectivityChanged != null)
				ConnectivityChanged(this, new ConnectivityEventArgs(ConnectivityEventArgs.eLevel.lNone, Int32.MaxValue));
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.STATE_CHANGE, (byte)eState.Connecting));
			new Thread(new ThreadStart(Connect)).Start();
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			// The account status the server sent with the sign-in decides what the ready state shows.
			if (NetMessage.ExtractID(e.Data) == (UInt16)NetMessage.Messages.AuthenticationResp)
			{
				AuthenticationResp msg = new AuthenticationResp(e.Data);
				if (msg.IsValid)
					_accountStatus = msg.UserAccountStatus;
			}
			// Every message, including AuthenticationResp, is then passed to the current state. If
			// there is no state, the message is dropped.
			lock (this)
			{
				if (_currentState != null)
					_currentState.HandleNetEvent(sender, e);
			}
		}

		public void OnUIEvent(object sender, UIEventArgs e)
		{
			lock (this)
			{
				if (_currentState != null)
					_currentState.HandleUIEvent(sender, e);
			}
		}

		/// <summary>
		/// The old state is shut down before the new one's Init, all under the lock, so no event
		/// reaches a half-switched state. The lock is re-entrant, so a state may call SetState from
		/// inside Init.
		/// </summary>
		internal void SetState(ConnectedState state)
		{
			lock (this)
			{
				if (_currentState != null)
					_currentState.UnInit();
				_currentState = state;
				state.Init(this);
			}
		}

		/// <summary>
		/// Raised on the caller's thread, and the window moves it to its own UI thread.
		/// </summary>
		public void SetUI(object sender, UICallbackEventArgs e)
		{
			if (UIReflectionRequired != null)
				UIReflectionRequired(sender, e);
		}

		/// <summary>
		/// Uses a snapshot of _comm so a concurrent drop cannot null it between the check and the
		/// call. Returns false while not connected.
		/// </summary>
		internal bool Send(NetMessage msg)
		{
			TcpCommHandler comm = _comm;
			return comm != null && comm.Send(msg.ToByteArray());
		}

		internal void HandlePingReply(PingReply msg)
		{
			// Time from msg.Ticks to now, halved and truncated. For example, 241 ms elapsed gives
			// 120.
			int halfRoundtrip = (int)(TimeSpan.FromTicks(DateTime.Now.Ticks - msg.Ticks).TotalMilliseconds / 2);
			if (ConnectivityChanged != null)
				ConnectivityChanged(this, new ConnectivityEventArgs(halfRoundtrip));
		}

		/// <summary>
		/// The server's answer to SendGrabberActivationAllowedRequest: the camera starts, or the
		/// reason is shown.
		/// </summary>
		internal void HandlePermissionResponse(PermissionResponse response)
		{
			// Matches by profile Guid, so every grabber with that Guid is started or warned about.
			foreach (Grabber g in _grabbers.Values)
			{
				if (g.Profile.Guid == response.Cam)
				{
					if (response.Success)
						g.Start();
					else
						SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(response.Description, Notification.eType.tWarning)));
				}
			}
		}

		internal void StopGrabbers()
		{
			foreach (Grabber g in _grabbers.Values)
				if (g.State != eGrabberState.Idle)
					g.Stop();
		}

		/// <summary>
		/// Asks the server whether the camera may start; false when the request cannot be sent.
		/// </summary>
		public bool SendGrabberActivationAllowedRequest(Grabber grabber, eGrabberMode mode)
		{
			// The mode is stored on the profile before asking, so it is already in place when a
			// successful response starts the camera.
			grabber.Profile.Mode = mode;
			return Send(new PermissionReq(eOriginatorType.Grabber, new PermissionRequest(_settings.User.Login, grabber.Profile.Guid, PermissionRequest.eAction.cam_activation, mode)));
		}

		public void DistributeGrabberActivationReport(Grabber grabber, eGrabberMode mode, eActivationType activationType)
		{
			Send(new GrabberReport(eOriginatorType.Grabber, GrabberReport.eType.Activation, _settings.User.Login, grabber.Profile.Guid,
				string.Format("mode {0}, activation {1}, state {2}", mode, activationType, grabber.State)));
		}

		public void DistributeGrabberStatus(Grabber grabber)
		{
			Send(new GrabberReport(eOriginatorType.Grabber, GrabberReport.eType.Status, _settings.User.Login, grabber.Profile.Guid, grabber.Profile.ToString()));
		}

		private void OnMotionDetected(object sender, EventArgs e)
		{
			Grabber grabber = (Grabber)sender;
			// The "u" pattern writes the time as it is, with a trailing Z, and does not convert it
			// to UTC.
			Send(new GrabberReport(eOriginatorType.Grabber, GrabberReport.eType.Motion, _settings.User.Login, grabber.Profile.Guid, grabber.LastMotionTime.ToString("u")));
		}

		/// <summary>
		/// Tells the window when the first camera starts and the last one stops.
		/// </summary>
		private void OnGrabberStateEvent(object sender, GrabberStateEventArgs e)
		{
			// Recomputed from all grabbers rather than from e, so the flag is true while any
			// grabber is Running.
			bool broadcasting = false;
			foreach (Grabber g in _grabbers.Values)
				broadcasting |= (g.State == eGrabberState.Running);
			if (broadcasting != _broadcasting)
			{
				_broadcasting = broadcasting;
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.MODE_CHANGE, (byte)(broadcasting ? eMode.Broadcasting : eMode.Idle)));
			}
		}

		/// <summary>
		/// One grabber per camera, with the profile kept for it, and the capture card entry.
		/// </summary>
		private void LoadConfiguration()
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				// A missing or unreadable file leaves doc empty, so every camera gets a default
				// profile.
				if (File.Exists(PROFILES_FILE))
					doc.Load(PROFILES_FILE);
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
			}
			_grabbers.Clear();
			VideoDevice[] devices = VideoDevice.List();
			for (int i = 0; i < devices.Length; i++)
			{
				// The device Guid is upper-cased, so a saved guid matches only in upper case. With
				// no match, the camera gets a default profile under the device name.
				XmlNode node = doc.SelectSingleNode(string.Format("/profiles/profile[guid='{0}']", devices[i].Guid.ToString().ToUpper()));
				GrabberProfile profile = (node != null) ? new GrabberProfile(node) : new GrabberProfile(devices[i].Guid, devices[i].Name);
				AddGrabber(new Grabber(i, profile, devices[i]));
			}
			// Capture card entry: ID -1, an empty Guid and no device. It is never saved.
			AddGrabber(new Grabber(-1, new GrabberProfile(Guid.Empty, "capture card"), null));
		}

		private void AddGrabber(Grabber grabber)
		{
			grabber.StateEventHandler += new GrabberStateEventHandler(OnGrabberStateEvent);
			grabber.MotionDetected += new EventHandler(OnMotionDetected);
			// SortedList.Add throws on a duplicate ID. The Clear in LoadConfiguration prevents
			// that on reload.
			_grabbers.Add(grabber.ID, grabber);
		}

		/// <summary>
		/// Keeps the camera profiles in their own file beside grabber.xml.
		/// </summary>
		public bool SaveConfiguration()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<profiles></profiles>");
				// Only IDs of 0 or more are written, so the capture card is left out. The file is
				// rebuilt from scratch on every save.
				foreach (Grabber g in _grabbers.Values)
					if (0 <= g.ID)
						g.Profile.ToXmlNode(doc, doc.DocumentElement);
				doc.Save(PROFILES_FILE);
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				return false;
			}
		}

		public void StartScheduledTasks()
		{
			_isSchedulerActive = true;
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.SCHEDULER_STATE_CHANGE, (byte)eSchedulerState.On));
		}

		public void StopScheduledTasks()
		{
			_isSchedulerActive = false;
			SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.SCHEDULER_STATE_CHANGE, (byte)eSchedulerState.Off));
		}

		public bool IsSchedulerActive
		{
			get { return _isSchedulerActive; }
		}

		public Settings Settings
		{
			get { return _settings; }
		}

		public ClientSettings ClientSettings
		{
			get { return _settings.ClientSettings; }
		}

		public SortedList Grabbers
		{
			get { return _grabbers; }
		}

		public eState State
		{
			get
			{
				ConnectedState state = _currentState;
				// With no state, the result is Connecting, as between a dropped connection and the
				// next sign-in.
				return (state != null) ? state.State : eState.Connecting;
			}
		}

		internal eUserAccountStatus AccountStatus
		{
			get { return _accountStatus; }
		}

		public object[] CaptureAudioDevices
		{
			get { return WavePlayerRecorder.CaptureDevices; }
		}

		/// <summary>
		/// Motion detection is for signed-in accounts in service.
		/// </summary>
		public bool IsMotionDetectionAllowed
		{
			get { return State == eState.Registered; }
		}

		public Version Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version; }
		}
	}
}
