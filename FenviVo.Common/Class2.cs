using System;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using FenviVo.Generic;
using System.Threading;
using System.Runtime.CompilerServices;

namespace FenviVo.Common
{
	public class Language
	{
		private string _id = "";
		private string _label = "";
		private Hashtable _entries = new Hashtable();

		public Language(){}

		public string getNodeName()
		{
			return "language";
		}

		public bool deserialize(XmlNode node)
		{
            // A language without an id attribute is rejected, and the object is left unchanged.
            if(node.Attributes["id"] == null)
            {
                return false;
            }

			_id = (node.Attributes["id"] != null) ? node.Attributes["id"].InnerText : "";
            _label = (node.Attributes["label"] != null) ? node.Attributes["label"].InnerText : "";

            if (Util.IsStringEmpty(_label))
            {
                _label = _id;
            }

            Logger.WriteLog("lang: " + _id, LoggingEvents.Information_BaseLogic);

			_entries.Clear();

            // Every child node is stored, including text and comment nodes under names like
            // "#text". A repeated child name makes Hashtable.Add throw.
            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];
                _entries.Add(child.Name, child.InnerText);
            }

			return true;
		}

		public string getId() { return _id; }
		public string getLabel() { return _label; }
		public Hashtable getEntries() { return _entries; }

		public string getEntry(string key)
		{
			// An empty key yields an empty string. An unknown key is logged and the key itself is
			// returned, so missing translations show up as their keys.
			if(Util.IsStringEmpty(key)) return "";

			string str = (string)_entries[key];

            if (null == str)
			{
                Logger.WriteLog(key + " -> " + str, LoggingEvents.Error);
				str = this.getDefault(key);
			}
		
			return str;
		}

		private string getDefault(string key)
		{
			return key;
		}

		#region OVERRIDES
		public override string ToString()
		{
			return getLabel();
		}
		#endregion
	}

	public class LanguagePack
	{
        /// <summary>
        /// Created on the first call and shared after that.
        /// </summary>
        public static LanguagePack getInstance()
        {
            if (_this == null)
            {
                _this = new LanguagePack();
            }

            return _this;
        }

		private Hashtable _entries = new Hashtable();
		private LanguagePack() {}

		public string getNodeName()
		{
			return "languages";
		}

		public bool deserialize(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(file);
                // A null resolver stops external resources referenced by the file from being
                // fetched.
                reader.XmlResolver = null;
                try { doc.Load(reader); }
                finally { reader.Close(); }

                XmlNodeList nodel = doc.SelectNodes("/languages/language");
                // Entries are never cleared, so loading a file that repeats an id already held
                // throws. The catch then returns false, and languages added before the failure
                // stay in the pack.
                foreach (XmlNode eNode in nodel)
                {
                    Language lang = new Language();
                    if (lang.deserialize(eNode))
                    {
                        _entries.Add(lang.getId(), lang);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog(e.Message, LoggingEvents.InternalError);
                Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
                return false;
            }
			
			return true;
		}

		public int size() { return _entries.Count; }

		public ArrayList getLanguages()
		{
			// Returns a copy in Hashtable order, which is unspecified.
			return new ArrayList(_entries.Values);
		}

        public Language getEntry(string key)
		{
			// An empty key gives an empty Language. An unknown key falls back to "en" when it is
			// loaded, and otherwise to an empty Language.
			if (Util.IsStringEmpty(key)) return new Language();

            if (!_entries.ContainsKey(key))
			{
                Logger.WriteLog("requested " + key + ", contains: " + _entries.ContainsKey(key), LoggingEvents.Error);
				if(_entries.ContainsKey("en"))
                {
                    return (Language) _entries["en"];
                }

				return new Language();
			}
            
            return (Language)_entries[key];
        }

        private static LanguagePack _this = null;
    }


	/// <summary>
	/// Local station parameters
	/// </summary>
	public class LocalStationParameters
	{
		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="user">User login</param> 
		/// <param name="host">Host in the form of NETBIOS name or FQDN/DNS name</param>
		public LocalStationParameters(string user, string host, string ip)
		{
			_user = user;
			_host = host;
			_ip = ip;

		}//LocalStationParameters

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="xml">Station parameters encoded as xml string</param> 
		public LocalStationParameters(string xml)
		{
			FromXmlNode(xml);
		}//LocalStationParameters
		
		/// <summary>
		/// Serialize parameters as xml
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			try
			{
				XmlNode root = doc.CreateElement("local_station_params");
				parent.AppendChild(root);
				
				XmlNode xmlN = null;

				//user
				xmlN = doc.CreateElement("user");
				xmlN.InnerText = _user;
				root.AppendChild(xmlN);

				//host
				xmlN = doc.CreateElement("host");
				xmlN.InnerText = _host;
				root.AppendChild(xmlN);

				//ip
				xmlN = doc.CreateElement("ip");
				xmlN.InnerText = _ip;
				root.AppendChild(xmlN);
				
				return true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, LoggingEvents.InternalError);
				Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
				return false;
			}
		}//ToXmlNode
		
		/// <summary>
		/// Extract settings from xml
		/// </summary>
		/// <param name="xml">xml</param> 
		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// If LoadXml throws, the fields keep their initial empty strings.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				_user = Util.GetXmlNodeData(doc.FirstChild, "user");
				_host = Util.GetXmlNodeData(doc.FirstChild, "host");
				_ip = Util.GetXmlNodeData(doc.FirstChild, "ip");
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, LoggingEvents.InternalError);
				Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
			}
		}//FromXmlNode
		
		#region PROPERTIES

		/// <summary>
		/// User login
		/// </summary>
		public string User
		{
			get{ return _user;}
		}//User
		
		/// <summary>
		/// Host in the form of NETBIOS name or FQDN/DNS name
		/// </summary>
		public string Host
		{
			get{ return _host;}
		}//Host
		
		/// <summary>
		/// IP 
		/// </summary>
		public string IP
		{
			get{ return _ip;}
		}//IP
		
		#endregion PROPERTIES
		
		#region OVERRIDES
		public override string ToString()
		{
			return String.Format("{0}/{1}/{2}", _user, _host, _ip);
		}//ToString
		#endregion OVERRIDES


		#region PRIVATE_MEMBERS
		private string _user = "";
		private string _host = "";
		private string _ip = "";
		#endregion PRIVATE_MEMBERS

	}//LocalStationParameters
	/// <summary>
	/// Localmotion detection settings
	/// </summary>
	public class MotionSettings : IBinSerializable
	{
		/// <summary>
		/// ctor
		/// </summary>
		public MotionSettings()
		{
		}//MotionSettings

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="notifyOnMotion">Notify user</param> 
		/// <param name="motionDetectionSensitivity">Sensitivity</param>
		/// <param name="minMotionDetectionInterval">Minimum motion detection interval</param>
		/// <param name="activateCaptureOnMotionDetection">Capture on motion detection</param>
		/// <param name="captureLength">Capture length</param>		
		public MotionSettings(bool notifyOnMotion,
							int motionDetectionSensitivity, 
							int minMotionDetectionInterval, 
							bool activateCaptureOnMotionDetection, 
							int captureLength)
		{
			_notifyOnMotion = notifyOnMotion;
			// Out-of-range arguments are silently dropped by the setters and the field defaults
			// are kept. For example, a sensitivity of 150 leaves it at 5.
			MotionDetectionSensitivity = motionDetectionSensitivity;
			MinMotionDetectionInterval = minMotionDetectionInterval;
			ActivateCaptureOnMotionDetection = activateCaptureOnMotionDetection;
			CaptureLength = captureLength;
		}//MotionSettings

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="xml">Motion settings encoded as xml string</param> 
		public MotionSettings(string xml)
		{
			FromXmlNode(xml);
		}//MotionSettings
		
		/// <summary>
		/// Serialize
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			try
			{
				XmlNode root = doc.CreateElement("motion_settings");
				parent.AppendChild(root);
				
				XmlNode xmlN = null;

				xmlN = doc.CreateElement("notify_on_motion");
				xmlN.InnerText = _notifyOnMotion.ToString();
				root.AppendChild(xmlN);

				xmlN = doc.CreateElement("motion_detection_sensitivity");
				xmlN.InnerText = _motionDetectionSensitivity.ToString();
				root.AppendChild(xmlN);

				// The element name must stay in step with the key read in FromXmlNode.
				xmlN = doc.CreateElement("min_motion_alert_interval");
				xmlN.InnerText = _minMotionDetectionInterval.ToString();
				root.AppendChild(xmlN);

				xmlN = doc.CreateElement("act_capture_on_motion_detection");
				xmlN.InnerText = _activateCaptureOnMotionDetection.ToString();
				root.AppendChild(xmlN);

				xmlN = doc.CreateElement("capture_length");
				xmlN.InnerText = _captureLength.ToString();
				root.AppendChild(xmlN);
				
				return true;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, LoggingEvents.InternalError);
				Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
				return false;
			}
		}//ToXmlNode
		
		/// <summary>
		/// Extract settings from xml
		/// </summary>
		/// <param name="xml">xml</param> 
		protected void FromXmlNode(string xml)
		{
			try
			{
				// If LoadXml throws, every field keeps its initializer value.
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				// The XML fallbacks (notify true, sensitivity 95, capture true) differ from the
				// field initializers (false, 5, false). Absent elements therefore give different
				// values from a default-constructed object.
				_notifyOnMotion = Util.GetXmlNodeData(doc.FirstChild, "notify_on_motion", true);
				_motionDetectionSensitivity = Util.GetXmlNodeData(doc.FirstChild, "motion_detection_sensitivity", (int)95);
				_minMotionDetectionInterval = Util.GetXmlNodeData(doc.FirstChild, "min_motion_alert_interval", (int)1);
				_activateCaptureOnMotionDetection = Util.GetXmlNodeData(doc.FirstChild, "act_capture_on_motion_detection", true);
				_captureLength = Util.GetXmlNodeData(doc.FirstChild, "capture_length", (int)1);
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, LoggingEvents.InternalError);
				Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
			}
		}//FromXmlNode

		#region IBinSerializable implementation

		/// <summary>
		/// Serialized data length 
		/// </summary>
		public int MinSerializedLength
		{
			get{ return 8;}
		}//MinSerializedLength
		
		/// <summary>
		/// Deserialize
		/// The order of serialized data must correspond the order used in setter and getter of members
		/// Consequtive call to setter and getter must leave offset unchanges 
		/// </summary>
		/// <param name="version">Protocol version</param>
		/// <param name="arr">Byte array containign serialized data</param>
		/// <param name="offset">Starting offset</param>
		public int DeSerialize(eSerializationVersion version, byte[] arr, int offset)
		{
			// Needs at least 8 bytes from offset, or returns -1. Layout: byte 0 holds flags (bit 0
			// notify, bit 1 capture), bytes 1 to 3 hold sensitivity, interval and capture length,
			// and bytes 4 to 7 are reserved. For offset 10 it returns 18.
			if (MinSerializedLength <= arr.Length - offset)
			{
				int index  = offset;
				try
				{
					// Fields are written directly, so the setter range checks are skipped and
					// Modified is not raised. Each value comes from one byte, so it can be
					// anything from 0 to 255.
					_notifyOnMotion = (arr[index]  & 0x01) != 0;
					_activateCaptureOnMotionDetection = (arr[index]  & 0x02) != 0;
					index++;

					_motionDetectionSensitivity = arr[index];
					index ++;

					_minMotionDetectionInterval = arr[index];
					index ++;

					_captureLength = arr[index];
					index ++;

					//reserved
					index += 4;

					return index;
				}
				catch (Exception e)
				{
					Logger.WriteLog(e.Message, LoggingEvents.InternalError);
					Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
				}
			}
			return -1;
		}//IBinSerializable.DeSerialize

		#endregion IBinSerializable implementation
		
		/// <summary>
		/// Modified event
		/// </summary>
		public event EventHandler Modified;
		//notify MotionSettings change
		private void NotifyModifiedEventListeners()
		{
			if (Modified != null)
			{
				Modified(this, new EventArgs());
			}
		}//NotifyModifiedEventListners
		
		#region PUBLIC_PROPERTIES

        /// <summary>
        /// NotifyOnMotion
        /// </summary>
        public bool NotifyOnMotion
		{
			get{ return _notifyOnMotion;}
			set
			{
				_notifyOnMotion = value;
				NotifyModifiedEventListeners();
			}
		}//NotifyOnMotion

        /// <summary>
        /// MinMotionDetectionInterval
        /// </summary>
        public int MinMotionDetectionInterval
		{
			get{ return _minMotionDetectionInterval;}
			set
			{
				// Out-of-range values are ignored without raising Modified. The 1 to 240 range
				// fits the single byte DeSerialize reads.
				if (1 <= value && value <= 240)
				{
					_minMotionDetectionInterval = value;
					NotifyModifiedEventListeners();
				}
			}
		}//MinMotionDetectionInterval
		
		/// <summary>
		/// MotionDetectionSensitivity
		/// </summary>
		public int MotionDetectionSensitivity
		{
			get{ return _motionDetectionSensitivity;}
			set
			{
				// Out-of-range values are ignored without raising Modified.
				if (0 <= value && value <= 100)
				{
					_motionDetectionSensitivity = value;
					NotifyModifiedEventListeners();
				}
			}
		}//MotionDetectionSensitivity

		/// <summary>
		/// ActivateCaptureOnMotionDetection
		/// </summary>
		public bool ActivateCaptureOnMotionDetection 
		{
			get{ return _activateCaptureOnMotionDetection;}
			set
			{
				_activateCaptureOnMotionDetection = value;
				NotifyModifiedEventListeners();
			}
		}//ActivateCaptureOnMotionDetection

        /// <summary>
        /// CaptureLength
        /// </summary>
        public int CaptureLength 
		{
			get{ return _captureLength;}
			set
			{
				// Out-of-range values are ignored without raising Modified. The 1 to 240 range
				// fits the single byte DeSerialize reads.
				if (1 <= value && value <= 240)
				{
					_captureLength = value;
					NotifyModifiedEventListeners();
				}
			}
		}//CaptureLength
		#endregion PUBLIC_PROPERTIES
		
		
		#region OVERRIDES
		public override string ToString()
		{
			return String.Format("notify on motion: {0}, sensitivity: {1}, alert interval: {2}", 
									_notifyOnMotion, 
									_motionDetectionSensitivity,
									_minMotionDetectionInterval);
		}//ToString
		#endregion OVERRIDES
		
		#region PRIVATE_MEMBERS
		private bool _notifyOnMotion = false;
		private int _motionDetectionSensitivity = 5;
		private int _minMotionDetectionInterval = 1;
		private bool _activateCaptureOnMotionDetection = false;
		private int _captureLength = 1;
		#endregion PRIVATE_MEMBERS
	}//MotionSettings
	/// <summary>
	/// Thread safe FIFO
	/// </summary>
	public class NotifiableQueue
	{
		/// <summary>
		/// ctor
		/// </summary>
		public NotifiableQueue()
		{
			_queue = Queue.Synchronized(new Queue());
		}//NotifiableQueue
		
		/// <summary>
		/// CountChanged
		/// </summary>
		public event EventHandler CountChanged;
		//notify queue modification
		private void NotifyCountChangedEventListeners()
		{
			if (CountChanged != null)
			{
				CountChanged(this, new EventArgs());
			}
		}//CountChanged
		
		/// <summary>
		/// Enqueue
		/// </summary>
		/// <param name="o">Object to be enqueued</param>
		public void Enqueue(object o)
		{
			// CountChanged handlers run on the enqueuing thread while this lock is held. A handler
			// that waits for another thread using this queue would block that thread.
			lock (this)
			{
				_queue.Enqueue(o);
				NotifyCountChangedEventListeners();
			}
		}//Enqueue
		
		/// <summary>
		/// Dequeue
		/// </summary>
		public object Dequeue() 
		{
			// Returns null when the queue is empty, which cannot be told apart from a null that
			// was enqueued.
			object o = null;

			lock (this)
			{
				if (_queue.Count > 0)
				{
					o = _queue.Dequeue();
					// Raised only when an item was actually removed.
					NotifyCountChangedEventListeners();
				}
			}
			return o;
		}//Dequeue

		/// <summary>
		/// Count
		/// </summary>
		public int Count
		{
			get{ 
				int retVal = 0;
				lock (this)
				{
					retVal = _queue.Count;
				}
				return retVal;
				}
		}//Count
		
		#region PRIVATE_MEMBERS
		private Queue _queue = null;
		#endregion PRIVATE_MEMBERS
		
	}//NotifiableQueue
	/// <summary>
	/// Class defining notifications that can appear on client side as popups.
	/// </summary>
	public class Notification
	{
		
		#region PUBLIC_ENUMERATIONS
		public enum eType
		{
			tInfo = 0,
			tWarning = 1,
			tQuestion = 2,
			tError = 3,
			tUrlLink = 4
		}//eType
		#endregion PUBLIC_ENUMERATIONS
		
		#region PUBLIC_CONSTANTS
		/// <summary>
		/// Five seconds in milliseconds.
		/// </summary>
		public const int DEFAULT_DURATION = (5*1000);
		#endregion PUBLIC_CONSTANTS


		/// <summary>
		/// ctor
		/// </summary>
        public Notification(object data)
        {
            _data = data;
        }//Notification

		/// <summary>
		/// ctor
		/// </summary>
        public Notification(object data, int duration)
        {
            _data = data;
            _duration = duration;
        }//Notification

		/// <summary>
		/// ctor.
		/// </summary>
        public Notification(object data, int duration, eType type)
        {
            _data = data;
            _duration = duration;
            _type = type;
        }//Notification

		/// <summary>
		/// ctor.
		/// </summary>
        public Notification(object data, eType type)
        {
            _data = data;
            _type = type;
        }//Notification


        //defines notification data, it can be plain strings or composite objects 
        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }//Data
        
        //defines duration of the notification in ms 
        public int Duration
        {
            get { return _duration; }
            set 
            {
                // Negative values are clamped to 0, so the -1 "until closed" value used by
                // PopupNotifier cannot be set here.
                _duration = value;
                if (_duration < 0)
                _duration = 0; 
            }
        }//Duration

 
        //the type of notification is used to mark (color, icon, etc) appropriatly the notification as it is triggered on parent window 
        public eType Type
        {
            get { return _type; }
            set { _type = value; }
        }//Type
        
        //Notification ID is set to the time the notification is created in ticks by defauls
        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }//ID

        //String 
        public override string ToString()
        {
            return Type.ToString() + ", " + ID.ToString() + ",\"" + ((null != Data) ? Data.ToString() : "null") + "\"," + Duration.ToString();
        }//ToString

        //Compare notifications by ID
        public bool Equals(Notification obj)
        {
            if (null != obj)
            {
                return obj.ID == _id;
            }
            
            // With a null argument this falls back to reference equality and returns false.
            return base.Equals(obj);
        }//Equals
        
        #region PRIVATE_MEMBERS
        /// <summary>
        /// Creation time in ticks. Two notifications created within one clock tick share an ID and
        /// compare equal.
        /// </summary>
        private long _id = DateTime.Now.Ticks;
        private object _data = null;
        private int _duration = DEFAULT_DURATION;
        private eType _type = eType.tInfo;
        #endregion PRIVATE_MEMBERS
    }//Notification
	/// <summary>
	/// Link with display text
	/// </summary>
	public class UrlLink
	{
		public UrlLink(string text, string url)
		{
			_text = text;
			_url = url;
		}//UrlLink

		public string Text
		{
			get{ return _text;}
		}//Text

		public string Url
		{
			get{ return _url;}
		}//Url

		#region PRIVATE_MEMBERS
		private string _text;
		private string _url;
		#endregion PRIVATE_MEMBERS
	}//UrlLink
	/// <summary>
	/// This class is used either as authorization request or
	/// to return authorization to client
	/// based on authorized actions server send different 
	/// instances of PermissionResponse class
	/// </summary>
	public class PermissionRequest
	{
		public PermissionRequest() {}

		/// <summary>
		/// ctor
		/// </summary>
		public PermissionRequest(
			string login, 
			Guid cam, 
			eAction action, 
			Object param)
		{
			_login = login;
			_cam = cam;
			_action = action;
			_param = param;
		}//PermissionRequest

		/// <summary>
		/// ctor
		/// </summary>
		public PermissionRequest(
			string login, 
			Guid cam, 
			eAction action)
		{
			_login = login;
			_cam = cam;
			_action = action;
		}//PermissionRequest

		#region PUBLIC_PROPERTIES
		
		/// <summary>
		/// Login
		/// </summary>
		public string Login
		{
			get{ return _login;}
			set{ _login = value;}
		}//Login

		/// <summary>
		/// Cam
		/// </summary>
		public Guid Cam
		{
			get{ return _cam;}
			set{ _cam = value;}
		}//Cam

		/// <summary>
		/// Action
		/// </summary>
		public eAction Action
		{
			get{ return _action;}
			set{ _action = value;}
		}//Action

		/// <summary>
		/// Param
		/// </summary>
		public Object Param
		{
			get{ return _param;}
			set{ _param = value;}
		}//Param

		#endregion PUBLIC_PROPERTIES


		#region OVERRIDES
		public override string ToString()
		{
			return String.Format("PermissionRequest: login: {0}, cam: {1}, action: {2}, param: {3}", _login, _cam, _action, _param);
		}//ToString
		#endregion OVERRIDES

		#region XML_SERIALIZATION
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			try
			{
				XmlNode root = doc.CreateElement("permission-request");
				parent.AppendChild(root);
				
				XmlNode xmlN = null;

				//login
				xmlN = doc.CreateElement("login");
				xmlN.InnerText = this.Login;
				root.AppendChild(xmlN);

				//cam
				xmlN = doc.CreateElement("cam");
				// The camera id is written as an upper-case GUID string.
				xmlN.InnerText = this.Cam.ToString().ToUpper();
				root.AppendChild(xmlN);

				//action
				xmlN = doc.CreateElement("action");
				// Written by member name, so renaming an eAction member changes the XML produced.
				xmlN.InnerText = this.Action.ToString();
				root.AppendChild(xmlN);

				//param is optional
				if (this.Param != null)
				{
					xmlN = doc.CreateElement("param");
					root.AppendChild(xmlN);
					// Only the exact FrameStreamQuality type is written as child elements.
					// Subclasses and any other type fall back to ToString.
					if (this.Param.GetType().Equals(typeof(FrameStreamQuality)))
					{
						((FrameStreamQuality)this.Param).ToXmlNode(doc, xmlN);
					}
					else
					{
						xmlN.InnerText = this.Param.ToString();
					}
				}

				return true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, LoggingEvents.InternalError);
				Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
				return false;
			}
		}//ToXmlNode
		#endregion XML_SERIALIZATION

		#region PRIVATE_MEMBERS
		private string  _login  = "";
		private Guid  _cam  = Guid.Empty;
		private eAction  _action  = eAction.view;
		private Object  _param  = null;
		#endregion PRIVATE_MEMBERS
		
		#region PUBLIC ENUMERATIONS
		public enum eAction
		{
			view = 0,
			cam_activation = 1,
			cam_deactivation = 2,
			stream_quality_adjustment = 3,
			cam_publicity_adjustment = 4,
			capture_activation = 5,
			archive_access = 6,
			motion_detection = 7,
			cam_connection = 8
		};//eAction
		#endregion PUBLIC ENUMERATIONS
	}//PermissionRequest
	/// <summary>
	/// This class is used either as authorization 
	/// request or to return authorization to client
	/// based on authorized action server sends 
	/// different instances of PermissionResponse class
	/// </summary>
	public partial class PermissionResponse
	{
		public PermissionResponse() {}

		/// <summary>
		/// ctor
		/// </summary>
		public PermissionResponse(
			Guid cam, bool success, string description, eLevel level, PermissionRequest.eAction action)
		{

			_cam = cam;
			_success = success;
			_description = description;
			_level = level;
			_action = action;
		}//PermissionResponse	

		/// <summary>
		/// ctor
		/// </summary>
		public PermissionResponse(string xml)
		{
			FromXmlNode(xml);
		}//PermissionResponse
			
		#region PUBLIC_PROPERTIES
		
		/// <summary>
		/// Success/failure flag 
		/// is set true is cam = Guid.Empty except for the case of
		/// cam_connection action
		/// </summary>
		public bool Success
		{
			get{ return _success;}
			set{ _success = value;}
		}//Success

		/// <summary>
		/// Cam that permission is reposnse to
		/// </summary>
		public Guid Cam
		{
			get{ return _cam;}
			set{ _cam = value;}
		}//Cam

		/// <summary>
		/// Description
		/// </summary>
		public string Description
		{
			get{ return _description;}
			set{ _description = value;}
		}//Description

		/// <summary>
		/// Action
		/// </summary>
		public PermissionRequest.eAction Action
		{
			get{ return _action;}
			set{ _action = value;}
		}//PermissionRequest.eAction

		/// <summary>
		/// Level
		/// </summary>
		public eLevel Level
		{
			get{ return _level;}
			set{ _level = value;}
		}//Level

		/// <summary>
		/// Param
		/// </summary>
		public Object Param
		{
			get{ return _param;}
			set{ _param = value;}
		}//Param

		#endregion PUBLIC_PROPERTIES


		#region OVERRIDES
		public override string ToString()
		{
			return String.Format("PermissionResponse: success: {0}, cam: {1}, level: {2}, description: {3}, param: {4}", _success, _cam, _level, _description, _param);
		}//ToString
		#endregion OVERRIDES

		#region PRIVATE_MEMBERS
		private Guid  _cam  = Guid.Empty;
		private bool  _success  = false;
		private string  _description  = "";
		private eLevel _level = eLevel.none;
		private PermissionRequest.eAction  _action  = PermissionRequest.eAction.view;
		private Object  _param  = null;
		#endregion PRIVATE_MEMBERS

		#region PUBLIC ENUMERATIONS
		public enum eLevel
		{
			none = 0,
			view = 1,
			full = 2
		};//eLevel
		#endregion PUBLIC ENUMERATIONS

	}//PermissionResponse
	/// <summary>
	/// Summary description for PopupNotifier.
	/// </summary>
	public class PopupNotifier : System.Windows.Forms.Form
	{
        #region PRIVATE_CONSTANTS
        private const int OPACITY_MODIFICATION_STEP = 5;
        #endregion PRIVATE_CONSTANTS

		private System.Windows.Forms.Button _btnClose;
        private System.Windows.Forms.Label _lblNotification;

        private string _bgImage = "";
        private Thread _thrdPopup = null;
        private int _popupVelocity = 500; //ms

        private int _displayDuration = 5000;//ms
        private System.Windows.Forms.Timer _displayControlTimer = null;
        private Notification _notification = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// ctor
        /// </summary>
        public PopupNotifier()
        {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            _displayControlTimer = new System.Windows.Forms.Timer();
            _displayControlTimer.Tick += new EventHandler(this.OnDisplayControlTimer);

            //set initail position , out of visible screen
            this.Location = new System.Drawing.Point(this.Location.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom +1);
            
            //hide initially
            this.Opacity = 0;            
            this.Visible = true;
		}

        /// <summary>
        /// Show notification
        /// </summary>
        public void Popup(Notification notification) 
        {
            _notification = notification;

            //bg image
            _bgImage = Util.WorkingDir + "\\res\\notifier.png";

            // A missing or unreadable background file is ignored, and the previous image and size
            // are kept.
            try
            {
                Image img = Image.FromFile(_bgImage);
                if (null != this.BackgroundImage) this.BackgroundImage.Dispose();
                this.BackgroundImage = img;
                this.Size = new System.Drawing.Size(img.Width, img.Height);
            }
            catch (Exception) { }

            // A link popup's handlers and styling are taken off first, so the next popup starts plain.
            _imageHolder.MouseHover -= new EventHandler(this.OnUrlMouseHover);
            _imageHolder.MouseLeave -= new EventHandler(this.OnUrlMouseLeave);
            _imageHolder.Click -= new EventHandler(this.OnUrlClick);
            _lblNotification.Click -= new EventHandler(this.OnUrlClick);
            _lblNotification.MouseHover -= new EventHandler(this.OnUrlMouseHover);
            _lblNotification.MouseLeave -= new EventHandler(this.OnUrlMouseLeave);
            _lblNotification.Font = new Font(_lblNotification.Font, FontStyle.Regular);
            _lblNotification.ResetForeColor();

            Image oldIcon = _imageHolder.Image;
            try
            {
                switch(_notification.Type)
                {
                    case Notification.eType.tError:   _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\error.png");    break;
                    case Notification.eType.tWarning: _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\warning.png");  break;
                    case Notification.eType.tInfo:    _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\info.png");     break;
                    case Notification.eType.tQuestion:_imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\question.png"); break;
                    // Handlers are attached for this type only; they were taken off above.
                    case Notification.eType.tUrlLink: 
                    _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\url_link.png");
                    _imageHolder.MouseHover += new EventHandler(this.OnUrlMouseHover);
                    _imageHolder.MouseLeave += new EventHandler(this.OnUrlMouseLeave);
                    _imageHolder.Click += new EventHandler(this.OnUrlClick);
                    _lblNotification.Click += new EventHandler(this.OnUrlClick);                
                    _lblNotification.Font = new Font(_lblNotification.Font.Name, _lblNotification.Font.Size, FontStyle.Underline);
                    _lblNotification.MouseHover += new EventHandler(this.OnUrlMouseHover);
                    _lblNotification.MouseLeave += new EventHandler(this.OnUrlMouseLeave);
                    _lblNotification.ForeColor = Color.Blue;
                    break;
                }
            }
            catch (Exception) { }
            if (null != oldIcon && oldIcon != _imageHolder.Image) oldIcon.Dispose();

            //notification text
            switch(_notification.Type)
            {
                case Notification.eType.tInfo:
                case Notification.eType.tWarning:
                case Notification.eType.tQuestion:
                case Notification.eType.tError:         
                    // Data must not be null here. This switch sits outside the try blocks, so an
                    // exception reaches the caller.
                    _lblNotification.Text = _notification.Data.ToString(); 
                break;
                
                case Notification.eType.tUrlLink:         
                    // For tUrlLink, Data must be a UrlLink. Any other type throws
                    // InvalidCastException to the caller.
                    _lblNotification.Text = ((UrlLink)_notification.Data).Text; 
                break;
            }


            // A duration of -1 means the popup stays until it is closed. The Duration setter
            // clamps negatives to 0, so -1 can only arrive through a constructor. Otherwise the
            // fade time is added: 5000 + 500 = 5500 ms.
            _displayDuration = (-1 == _notification.Duration) ? Int32.MaxValue : _notification.Duration + _popupVelocity;

            //pass for content 
            SetContent(_notification);
            
            // Stops the timer left over from an earlier notification, so it cannot fade out the
            // new one.
            SetDisplayControlTimer(-1);
            ShowWindow(true);
            // Interval counts from the start of the fade-in, which is why the fade time was added
            // to the duration.
            SetDisplayControlTimer(_displayDuration);
        }//Popup

        public void OnUrlMouseHover(object sender, EventArgs e)
        {
            ((Control)sender).Cursor = System.Windows.Forms.Cursors.Hand;    
        }

        public void OnUrlMouseLeave(object sender, EventArgs e)
        {
            ((Control)sender).Cursor = System.Windows.Forms.Cursors.Default;
        }

        public void OnUrlClick(object sender, EventArgs e)
        {
            try
            {
                // The URL goes to the shell. The popup hides only if the start succeeds, because
                // any failure is swallowed before Hide runs.
                System.Diagnostics.Process.Start(((UrlLink)_notification.Data).Url);
                this.Hide();
            }
            catch (Exception) { }

        }//OnUrlClick

        /// <summary>
        /// Close popup
        /// </summary>
        public void Hide()
        {
            //close initially        
            if (0 < this.Opacity)
            {
                ShowWindow(false); 
            }
        }//Hide

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PopupNotifier));
			this._btnClose = new System.Windows.Forms.Button();
			this._lblNotification = new System.Windows.Forms.Label();
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// _btnClose
			// 
			this._btnClose.BackColor = System.Drawing.Color.Transparent;
			this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnClose.ForeColor = System.Drawing.Color.Black;
			this._btnClose.Location = new System.Drawing.Point(307, 11);
			this._btnClose.Name = "_btnClose";
			this._btnClose.Size = new System.Drawing.Size(17, 15);
			this._btnClose.TabIndex = 0;
			this._btnClose.TabStop = false;
			this._btnClose.Text = "X";
			this._btnClose.Click += new System.EventHandler(this.OnBtnClose);
			// 
			// _lblNotification
			// 
			this._lblNotification.BackColor = System.Drawing.Color.Transparent;
			this._lblNotification.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblNotification.Location = new System.Drawing.Point(64, 17);
			this._lblNotification.Name = "_lblNotification";
			this._lblNotification.Size = new System.Drawing.Size(231, 109);
			this._lblNotification.TabIndex = 1;
			this._lblNotification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _imageHolder
			// 
			this._imageHolder.BackColor = System.Drawing.Color.Transparent;
			this._imageHolder.Location = new System.Drawing.Point(11, 18);
			this._imageHolder.Name = "_imageHolder";
			this._imageHolder.Size = new System.Drawing.Size(32, 32);
			this._imageHolder.TabIndex = 2;
			this._imageHolder.TabStop = false;
			// 
			// PopupNotifier
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(329, 137);
			this.Controls.Add(this._imageHolder);
			this.Controls.Add(this._lblNotification);
			this.Controls.Add(this._btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PopupNotifier";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnBtnClose(object sender, System.EventArgs e)
		{
            // Fades out through the same path as the display timer.
            ShowWindow(false); 
		}

        #region Popup Hide
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern System.Boolean SetForegroundWindow (System.IntPtr hWnd);

        private void PopupThreadProc()
        {
            try
            {
                // Places the form at the bottom-right of the primary working area with a 5-pixel
                // margin. This is done for hiding as well as showing.
                // The form itself is changed on its own thread, through BeginInvoke.
                this.BeginInvoke(new MethodInvoker(delegate { this.Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width - 5, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height - 5); }));

                // The thread name carries the show flag as "True" or "False", as set by ShowWindow
                // before Start. Any other name makes Parse throw, and the outer catch then ends
                // the thread without a fade.
                bool show = bool.Parse(Thread.CurrentThread.Name);

                //show
                if (show)
                {
                    this.BeginInvoke(new MethodInvoker(delegate { SetForegroundWindow(this.Handle); }));
                }


                // 2. sleep
                int sleepInterval = show ? (int)(_popupVelocity)/(100/OPACITY_MODIFICATION_STEP) : 0/ OPACITY_MODIFICATION_STEP;
                
                // 3. increase/decrease
                for (int opacity = 0; opacity <= 100; opacity += OPACITY_MODIFICATION_STEP)
                {
                    // Showing ramps opacity from 0.00 to 1.00 in steps of 0.05, and hiding ramps
                    // from 1.00 to 0.00.
                    double stepOpacity = show ? ((double)opacity)/100 :  (1 - ((double)opacity)/100);
                    this.BeginInvoke(new MethodInvoker(delegate { this.Opacity = stepOpacity; }));
                    try
                    {
                        Thread.Sleep(sleepInterval);
                    }
                    catch (Exception ) { }
                }

            }//try
            catch (Exception ) { }
        } //PopupThreadProc


        /// <summary>
        /// A value of zero or less stops the timer, and a positive value restarts it with that
        /// interval.
        /// </summary>
        private void SetDisplayControlTimer(int displayDuration)
        {
            if (0 < displayDuration)
            {
                _displayControlTimer.Interval = (int)displayDuration;
                _displayControlTimer.Start();
            }
            else
            {
                _displayControlTimer.Stop();
            }
        }//SetTimerState
        
        private void OnDisplayControlTimer(object sender, System.EventArgs e)
        {
            // Stopped first so the timer does not tick again during the fade-out.
            _displayControlTimer.Stop();
            ShowWindow(false);
        }

        private void ShowWindow(bool show)
        {
            if (!show)
            {
                SetDisplayControlTimer(-1);
            }
            try
            {
                // Aborts any fade still running and parks the form below the primary screen, so
                // two fades never change Opacity at once.
                if (null != _thrdPopup)
                {
                    _thrdPopup.Abort();
                    _thrdPopup = null;
                    this.Location = new System.Drawing.Point(this.Location.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom +1);
                }
            }
            catch (Exception) { }

            _thrdPopup = new Thread(new System.Threading.ThreadStart(this.PopupThreadProc));
            // Must be set before Start, because PopupThreadProc reads the show flag from the name.
            _thrdPopup.Name = show.ToString(); 
            _thrdPopup.Start();
        }
        #endregion Popup Hide

        #region VIRTUAL_FUNCTIONS
        protected virtual void SetContent(Notification notification) { }
        #endregion VIRTUAL_FUNCTIONS

 
        #region PROPERTIES
        public string BgImage
        {
            get { return _bgImage; }
            set { _bgImage = value; }
        }//BgImage

        /// <summary>
        /// PopupVelosity in ms. Used both to controll transparency changes on popup and overhide property DisplayDuration
        /// </summary>
        public int PopupVelosity
        {
            get { return _popupVelocity; }
            set { _popupVelocity = value; }
        }//PopupVelosity

        public Notification Notification
        {
            get { return _notification; }
        }//Notification
        #endregion PROPERTIES

        private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            switch(e.KeyCode)
            {
                // Escape and Enter both start the fade-out.
                case System.Windows.Forms.Keys.Escape : { this.ShowWindow(false); break; }
                
                case System.Windows.Forms.Keys.Enter : { this.ShowWindow(false); break; }
            }

		}

		private System.Windows.Forms.PictureBox _imageHolder;
	}//PopupNotifier
}
