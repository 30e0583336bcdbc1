/*
 * Defines the activity events that the services report, and each one flattens itself into a
 * Hashtable of named values. The abstract base holds the common fields: a new uppercase GUID id,
 * the event type, the producer's kind and endpoint, and the lowercased user. Its Serialize writes
 * those shared keys into the table. Each subclass sets its own eType through the base constructor.
 * When a subclass carries extra data, it overrides Serialize by calling the base first and then
 * adding its own keys to the same table. ActivityTracker turns that table into a form-encoded POST
 * body, so the key names and numeric enum values form the wire format.
 */
using System;
using System.Collections;
using System.Net;

namespace FenviVo.Common
{
	public abstract class ActivityEvent
	{
		/// <summary>
		/// Serialize sends these values as integers and Alert stores them as integers in its XML,
		/// so renumbering or reordering members changes what receivers and saved alerts decode.
		/// </summary>
		public enum eType
		{
			generic						= 0,
			registration				= 1,
			login						= 2,
			logout						= 3,
			cam_started					= 4,
			cam_stopped					= 5,
			start_capture				= 6,
			stop_capture				= 7,
			retrieve_archive			= 8,
			start_playback				= 9,
			pause_playback				= 10,
			stop_playback				= 11,
			transaction_committed		= 12,
			snapshot					= 13,
			viewer_started				= 14,
			viewer_stopped				= 15,
			server_started				= 16,
			server_stopped				= 17,
			critical_error				= 18,
			cam_published				= 19,
			account_status_changed		= 20,
			motion_detected				= 21,
			sms_notifications_acquired	= 22,
			low_balance					= 23
		};

		/// <summary>
		/// Each instance gets its own hyphenated hex GUID at construction, so two events built from
		/// identical arguments still have different ids.
		/// </summary>
		protected string		_id					= Guid.NewGuid().ToString().ToUpper();
		protected eType			_type				= eType.generic;
		protected eOriginatorType _producerType		= eOriginatorType.undefined;
		protected IPEndPoint	_producerEP			= null;
		protected string		_user				= "";

		/// <summary>
		/// Protected, so only subclasses create events, each passing its fixed eType. A null user
		/// throws NullReferenceException from ToLower during construction, while an empty string is
		/// accepted.
		/// </summary>
		protected ActivityEvent( eType type, eOriginatorType producerType, IPEndPoint producerEP, string user )
		{
			_type			= type;
			_producerType	= producerType;
			_producerEP		= producerEP;
			_user			= user.ToLower();		// users will treat logins independently of case
		}

		/// <summary>
		/// Builds a new table on every call with five base keys. The endpoint is stored as the
		/// IPEndPoint object itself, or null, and the tracker later renders it with
		/// Convert.ToString. Overrides must call this first and must not reuse any of these key
		/// names, because Hashtable.Add throws ArgumentException on a duplicate key.
		/// </summary>
		public virtual Hashtable Serialize()
		{			
			Hashtable ht	= new Hashtable();

			ht.Add( @"id",					_id );
			ht.Add( @"type",				(int)_type );
			ht.Add( @"producer_type",		(int)_producerType );
			ht.Add( @"producer_ep",			_producerEP );
			ht.Add( @"user",				_user );

			return ht;
		}
	}

	/// <summary>
	/// Registration record that adds a country and two counters, copied as the caller passes them.
	/// </summary>
	public class RegistrationEvent : ActivityEvent
	{
		protected string	_country		= "";
		protected int		_online			= 0;
		protected int		_total			= 0;

		public RegistrationEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string country, int online, int total ) : base( eType.registration, producerType, producerEP, user )
		{
			_country	= country;
			_online		= online;
			_total		= total;
		}

		/// <summary>
		/// Adds three keys after the base ones, giving eight entries: country, online and total
		/// alongside id, type, producer_type, producer_ep and user.
		/// </summary>
		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"country", _country );
				ht.Add( @"online", _online );
				ht.Add( @"total", _total );
			}
			return ht;
		}
	}

	/// <summary>
	/// Login and logout carry only the base fields, so they use the base Serialize unchanged.
	/// </summary>
	public class LoginEvent : ActivityEvent
	{
		public LoginEvent( eOriginatorType producerType, IPEndPoint producerEP, string user ) : base( eType.login, producerType, producerEP, user )
		{
		}
	}

	public class LogoutEvent : ActivityEvent
	{
		public LogoutEvent( eOriginatorType producerType, IPEndPoint producerEP, string user ) : base( eType.logout, producerType, producerEP, user )
		{
		}
	}

	/// <summary>
	/// Camera start record; the activation type is sent as its integer value under act_type, and
	/// the public flag as a boolean under public.
	/// </summary>
	public class CamStartedEvent : ActivityEvent
	{
		protected string	_cam		= "";
		protected eActivationType _activationType	= eActivationType.local;
		protected string	_publishPoint = "";
		protected bool		_public		= false;

		public CamStartedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string cam, eActivationType activationType, string publishPoint, bool publik ) : base( eType.cam_started, producerType, producerEP, user )
		{
			_cam			= cam;
			_activationType	= activationType;
			_publishPoint	= publishPoint;
			_public			= publik;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"cam", _cam );
				
				ht.Add( @"act_type", (int)_activationType );
				ht.Add( @"pub_point", _publishPoint );
				ht.Add( @"public", _public );
			}
			return ht;
		}
	}

	/// <summary>
	/// Carries only a camera name, written under the cam key.
	/// </summary>
	public class CamStoppedEvent : ActivityEvent
	{
		protected string	_cam = "";

		public CamStoppedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string cam ) : base( eType.cam_stopped, producerType, producerEP, user )
		{
			_cam		= cam;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"cam", _cam );
			}
			return ht;
		}
	}

	/// <summary>
	/// Capture start and stop use the same cam key as the camera events, so receivers tell them
	/// apart only by the type value.
	/// </summary>
	public class StartCaptureEvent : ActivityEvent
	{
		protected string _cam		= "";

		public StartCaptureEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string cam ) : base( eType.start_capture, producerType, producerEP, user )
		{
			_cam		= cam;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"cam", _cam );
			}
			return ht;
		}
	}

	public class StopCaptureEvent : ActivityEvent
	{
		protected string _cam = "";

		public StopCaptureEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string cam ) : base( eType.stop_capture, producerType, producerEP, user )
		{
			_cam		= cam;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"cam", _cam );
			}
			return ht;
		}
	}

	/// <summary>
	/// The three playback events differ only in their eType; each adds the played file under the
	/// file key.
	/// </summary>
	public class StartPlaybackEvent : ActivityEvent
	{
		protected string _file		= "";

		public StartPlaybackEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string file ) : base( eType.start_playback, producerType, producerEP, user )
		{
			_file		= file;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"file", _file );
			}
			return ht;
		}
	}

	public class PausePlaybackEvent : ActivityEvent
	{
		protected string _file	= "";

		public PausePlaybackEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string file ) : base( eType.pause_playback, producerType, producerEP, user )
		{
			_file		= file;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"file", _file );
			}
			return ht;
		}
	}

	public class StopPlaybackEvent : ActivityEvent
	{
		protected string _file	= "";

		public StopPlaybackEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string file ) : base( eType.stop_playback, producerType, producerEP, user )
		{
			_file		= file;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"file", _file );
			}
			return ht;
		}
	}

	/// <summary>
	/// Archive retrieval carries no data beyond the base fields.
	/// </summary>
	public class RetrieveArchiveEvent : ActivityEvent
	{
		public RetrieveArchiveEvent( eOriginatorType producerType, IPEndPoint producerEP, string user ) : base( eType.retrieve_archive, producerType, producerEP, user )
		{
		}
	}

	/// <summary>
	/// Records a committed transaction: the service level is written as its integer value, and
	/// period and fee as given. Because fee is a double, Convert.ToString on the tracker side
	/// formats it with the current culture, so 9.99 can become 9,99.
	/// </summary>
	public class TransactionCommittedEvent : ActivityEvent
	{
		protected UserInfo.eServiceType	_service		= UserInfo.eServiceType.basic;
		protected int						_period			= 0;
		protected double					_fee			= 0;

		public TransactionCommittedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, UserInfo.eServiceType service, int period, double fee ) : base( eType.transaction_committed, producerType, producerEP, user )
		{
			_service	= service;
			_period		= period;
			_fee		= fee;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"service", (int)_service );
				ht.Add( @"period", _period );
				ht.Add( @"fee", _fee );
			}
			return ht;
		}
	}

	/// <summary>
	/// Bundles thirteen server counters into one event, each copied from the constructor argument
	/// in the same position. Since all thirteen are int, swapping two arguments compiles without
	/// error and silently sends wrong numbers.
	/// </summary>
	public class SnapshotEvent : ActivityEvent
	{
		protected int		_broadcasterClients	= 0;
		protected int		_mobileClients		= 0;
		protected int		_webClients			= 0;
		protected int		_totalCams			= 0;
		protected int		_onlineCams			= 0;
		protected int		_publicCams			= 0;
		protected int		_capturingCams		= 0;
		protected int		_inQueueSize		= 0;
		protected int		_inQueueProcRate	= 0;
		protected int		_activeClientHandlerCount = 0;
		protected int		_uploadRate			= 0;
		protected int		_downloadRate		= 0;
		protected int		_tcpServerThreads	= 0;

		public SnapshotEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, 
			int broadcasterClients, int mobileClients, int webClients, int totalCams, int onlineCams, int publicCams, int capturingCams, int inQueueSize, int inQueueProcRate, int activeClientHandlerCount, int uploadRate, int downloadRate, int tcpServerThreads ) : base( eType.snapshot, producerType, producerEP, user )
		{
			_broadcasterClients		= broadcasterClients;
			_mobileClients			= mobileClients;
			_webClients				= webClients;
			_totalCams				= totalCams;
			_onlineCams				= onlineCams;
			_publicCams				= publicCams;
			_capturingCams			= capturingCams;
			_inQueueSize			= inQueueSize;
			_inQueueProcRate		= inQueueProcRate;
			_activeClientHandlerCount	= activeClientHandlerCount;
			_uploadRate				= uploadRate;
			_downloadRate			= downloadRate;
			_tcpServerThreads		= tcpServerThreads;
		}

		/// <summary>
		/// Field names are shortened on the wire: _inQueueSize goes out as queue_size, and
		/// _activeClientHandlerCount as client_handlers.
		/// </summary>
		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"broadcaster_clients", _broadcasterClients );
				ht.Add( @"mobile_clients", _mobileClients );
				ht.Add( @"web_clients", _webClients );
				ht.Add( @"total_cams", _totalCams );
				ht.Add( @"online_cams", _onlineCams );
				ht.Add( @"public_cams", _publicCams );
				ht.Add( @"capturing_cams", _capturingCams );
				ht.Add( @"queue_size", _inQueueSize );
				ht.Add( @"queue_proc_rate", _inQueueProcRate );
				ht.Add( @"client_handlers", _activeClientHandlerCount );
				ht.Add( @"upload_rate", _uploadRate );
				ht.Add( @"download_rate", _downloadRate );
				ht.Add( @"tcp_threads", _tcpServerThreads );
			}
			return ht;
		}
	}

	/// <summary>
	/// The startup duration is a long passed through unchanged in whatever unit the caller
	/// measured.
	/// </summary>
	public class ServerStartedEvent : ActivityEvent
	{
		protected long		_startupDuration = 0;

		public ServerStartedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, long startupDuration ) : base( eType.server_started, producerType, producerEP, user )
		{
			_startupDuration	= startupDuration;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"startup_duration", _startupDuration );
			}
			return ht;
		}
	}

	public class ServerStoppedEvent : ActivityEvent
	{
		public ServerStoppedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user ) : base( eType.server_stopped, producerType, producerEP, user )
		{
		}
	}

	/// <summary>
	/// Holds a category and a free-text description; the tracker percent-escapes both into the POST
	/// body, so any characters can be used.
	/// </summary>
	public class CriticalErrorEvent : ActivityEvent
	{
		protected string	_category		= "";
		protected string	_description	= "";

		public CriticalErrorEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string category, string description ) : base( eType.critical_error, producerType, producerEP, user )
		{
			_category		= category;
			_description	= description;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"category", _category );
				ht.Add( @"description", _description );
			}
			return ht;
		}
	}

	/// <summary>
	/// Publishing a camera adds only its name under cam.
	/// </summary>
	public class CamPublishedEvent : ActivityEvent
	{
		protected string	_cam = "";

		public CamPublishedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string cam ) : base( eType.cam_published, producerType, producerEP, user )
		{
			_cam		= cam;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"cam", _cam );
			}
			return ht;
		}
	}

	/// <summary>
	/// The status is written as a byte, unlike the other enum fields, which are written as int.
	/// </summary>
	public class AccountStatusChangedEvent : ActivityEvent
	{
		protected eUserAccountStatus	_status = eUserAccountStatus.Active;

		public AccountStatusChangedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, eUserAccountStatus status ) : base( eType.account_status_changed, producerType, producerEP, user )
		{
			_status		= status;
		}

		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"status", (byte)_status );
			}
			return ht;
		}
	}

	/// <summary>
	/// Motion report carrying the camera, a guid string, the detection time and an optional preview
	/// image.
	/// </summary>
	public class MotionDetectedEvent : ActivityEvent
	{
		protected string	_cam		= "";
		protected string	_guid		= "";
		protected DateTime	_time		= DateTime.Now;
		protected byte[]	_preview	= null;

		public MotionDetectedEvent( eOriginatorType producerType, IPEndPoint producerEP, string user, string cam, string guid, DateTime time, byte[] preview ) : base( eType.motion_detected, producerType, producerEP, user )
		{
			_cam		= cam;
			_guid		= guid;
			_time		= time;
			_preview	= preview;
		}

		/// <summary>
		/// The time goes out as Unix milliseconds from Util. The preview key is added only when a
		/// preview exists, so receivers get four extra keys with a preview and three without.
		/// </summary>
		public override Hashtable Serialize()
		{
			Hashtable ht = base.Serialize();
			{
				ht.Add( @"cam", _cam );
				ht.Add( @"guid", _guid );
				ht.Add( @"time", Generic.Util.DateTimeToUnixMilliseconds( _time ) );

				if( _preview != null )
				{
					ht.Add( @"preview", Generic.Util.ByteArray2HexString( _preview ) );
				}
			}
			return ht;
		}
	}
}
