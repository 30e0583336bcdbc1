/*
 * Holds the presence server's configuration and persists it as an XML file whose root element is
 * presence_server. Load parses the file and hands its text to FromXmlNode, which assigns each
 * field from a fixed element path. If the file is absent, Init calls Save instead, so the current
 * in-memory values are written out. Save builds a fresh document, lets ToXmlNode append one child
 * per field, and overwrites the file. Property setters and Reinit raise a shared modified flag
 * that a successful Save clears, and the finalizer calls Save while that flag is still set.
 */
using System;
using System.Text;
using System.Xml;
using FenviVo.Generic;
using System.Net;

namespace FenviVo.Common
{
/// <summary>
/// Summary description for Settings.
/// </summary>
	public class PresenceServerSettings
	{
		// file name
		private string				_fileName = "";

		// modified flag
		private bool				_isModified = false;

		/// <summary>
		/// Stored as the text of the db_conn_string element; the DBConnString setter turns null
		/// into an empty string.
		/// </summary>
		private string				_dbConnString = "";

		/// <summary>
		/// Both ports are ushort, so values set or read back cannot exceed 65535; these initial
		/// values match the defaults FromXmlNode passes with their paths.
		/// </summary>
		private ushort				_presencePort = 15000;
		private ushort				_dedicatedPort = 15001;
		private int					_maxDedicatedConnections = 1024;

		/// <summary>
		/// From here to _tcpSendTimeout, each initial value equals the default FromXmlNode passes
		/// for the same element.
		/// </summary>
		private int					_clientHandlerPoolSize = 10;
		private int					_adminClientInactivityTimeout = 60000;
		/// <summary>
		/// Persisted under grabber_client_inactivity_timeout, not under an element named after this
		/// field.
		/// </summary>
		private int					_agentInactivityTimeout = 7000;
		private int					_webClientInactivityTimeout = 2000;
		private int					_webRequestTimeout = 10000;
		private int					_tcpSendTimeout = 5000;

		/// <summary>
		/// Only Major and Minor are persisted, as major and minor child elements, so a Build or
		/// Revision set through a property does not survive Save and Load.
		/// </summary>
		private Version				_minGrabberVersion = new Version(1, 0);
		private Version				_minMobileClientVersion = new Version(1, 0);
		/// <summary>
		/// Persisted under min_remote_access_version, with 3.0 as both the initial value and the
		/// read default.
		/// </summary>
		private Version				_minRecordEnabledGrabberVersion = new Version(3, 0);

		private string				_ipUpdateUrl = "";
		/// <summary>
		/// Kept as a TimeSpan but stored in whole seconds: the 10-minute initial value is written
		/// as 600 and read back with TimeSpan.FromSeconds(600).
		/// </summary>
		private TimeSpan			_ipUpdateInterval = TimeSpan.FromMinutes(10.0);

		private int					_freeServiceDays = 7;
		/// <summary>
		/// Stored as the enum value cast to byte and read back by casting a byte to the enum, so
		/// only values 0 to 255 round-trip.
		/// </summary>
		private UserInfo.eServiceType _initialServiceType = UserInfo.eServiceType.basic;
		
		/// <summary>
		/// Uses the same byte round trip as the service type, under the media_transport element.
		/// </summary>
		private eTransport	_mediaTransport = eTransport.tcp;

		private string				_loggerUrl = "";

		private string      		_authoriserUrl = "";

		/// <summary>
		/// Starts as IPAddress.Any; FromXmlNode replaces it only when DNS resolution of the
		/// external_address element succeeds.
		/// </summary>
		private IPAddress			_externalAddress = IPAddress.Any;

		private ulong				_logType = 0;

		public PresenceServerSettings(string file)
		{
			// A null or empty name falls back to presence_server.xml, a relative path resolved
			// against the process's current directory.
			_fileName = ((file == null) || (file.Equals(""))) ? "presence_server.xml" : file;
		}     
   
		/// <summary>
		/// Runs on the finalizer thread at collection time and writes only pending changes; Save
		/// logs and swallows its own failures, so nothing is thrown from here.
		/// </summary>
		~PresenceServerSettings()
		{
			if (_isModified) Save();	
		}

		/// <summary>
		/// Parses settings from XML text instead of the file and leaves the modified flag alone, so
		/// these values are not written by the finalizer unless a setter or Reinit runs afterwards.
		/// </summary>
		public bool LoadFromXml(string xml)
		{
			return FromXmlNode(xml);
		}

		public bool Reinit(PresenceServerSettings settings)
		{
			// The class does not override Equals, so this is reference equality: the copy is
			// skipped, returning false, only for null or for this same instance.
			if ((settings != null) && (!Equals(settings)))
			{
				_dbConnString				= settings.DBConnString;
				_presencePort				= settings.PresencePort;
				_dedicatedPort				= settings.DedicatedPort;
				_maxDedicatedConnections	= settings.MaxDedicatedConnections;
				_clientHandlerPoolSize		= settings.ClientHandlerPoolSize;
				_adminClientInactivityTimeout = settings.AdminClientInactivityTimeout;
				_agentInactivityTimeout		= settings.AgentInactivityTimeout;
				_webClientInactivityTimeout	= settings.WebClientInactivityTimeout;
				_webRequestTimeout			= settings.WebRequestTimeout;
				_tcpSendTimeout				= settings.TcpSendTimeout;
				_minGrabberVersion			= settings.MinGrabberVersion;
				_minRecordEnabledGrabberVersion = settings.MinRecordEnabledGrabberVersion;
				_minMobileClientVersion		= settings.MinMobileClientVersion;
				_ipUpdateUrl				= settings.IpUpdateUrl;
				_ipUpdateInterval			= settings.IpUpdateInterval;
				_freeServiceDays			= settings.FreeServiceDays;
				_initialServiceType			= settings.InitialServiceType;
				_mediaTransport				= settings.MediaTransport;
				_loggerUrl					= settings.LoggerUrl;
				_authoriserUrl				= settings.AuthoriserUrl;
				_logType					= settings.LogType;

				// Set unconditionally, so the copied values are saved by the finalizer even when
				// they equal what was there before.
				_isModified					= true;

				return true;
			}

			return false;
		}

		public bool Load()
		{
			bool res = false;

			XmlDocument doc = new XmlDocument();

			// A missing file is not an error: Init writes the current field values, so the first
			// Load creates the file with defaults and returns Save's result.
			if (System.IO.File.Exists(_fileName))
			{
				try
				{
					// The reader is closed in finally even when parsing fails; the outer catch
					// then logs the error and Load returns false with fields unchanged.
					XmlTextReader reader = new XmlTextReader(_fileName);
					try { doc.Load(reader); }
					finally { reader.Close(); }

					// The document's InnerXml is reparsed by FromXmlNode, so the same path-based
					// reader serves both Load and LoadFromXml.
					res = FromXmlNode(doc.InnerXml);
				}
				catch (Exception ex)
				{
					Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
					Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
				}
			}
			else res = Init();

			return res;
		}


		public bool Save()
		{
			bool res = false;

			try
			{
				XmlDocument doc = new XmlDocument();
				// A fresh root is built on each call, so the file is rewritten in full from the
				// fields rather than merged with its previous content.
				doc.LoadXml("<presence_server></presence_server>");

				res = ToXmlNode(doc, doc.DocumentElement);

				if (res)
				{
					// XmlTextWriter creates or overwrites the file; the flag is cleared only after
					// a successful write, so a failed Save leaves it set for the finalizer to try
					// again.
					XmlTextWriter writer = new XmlTextWriter(_fileName, Encoding.UTF8);
					try { doc.Save(writer); }
					finally { writer.Close(); }
					_isModified = false;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}


		/// <summary>
		/// Not marking the object modified is what keeps freshly loaded values from being rewritten
		/// by the finalizer.
		/// </summary>
		private bool FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// Fields are assigned in order after parsing, so an exception partway leaves the
				// earlier fields updated and the later ones at their previous values before false
				// is returned.
				doc.LoadXml(xml);

				_dbConnString				= Util.GetXmlNodeData(doc, "/presence_server/db_conn_string", "");
				_presencePort				= Util.GetXmlNodeData(doc, "/presence_server/presence_port", (ushort)15000);
				_dedicatedPort				= Util.GetXmlNodeData(doc, "/presence_server/dedicated_port", (ushort)15001);
				_maxDedicatedConnections	= Util.GetXmlNodeData(doc, "/presence_server/max_dedicated_connections", 1024);
				_clientHandlerPoolSize		= Util.GetXmlNodeData(doc, "/presence_server/client_handler_pool_size", 10);
				_adminClientInactivityTimeout = Util.GetXmlNodeData(doc, "/presence_server/admin_client_inactivity_timeout", 60000);
				_agentInactivityTimeout		= Util.GetXmlNodeData(doc, "/presence_server/grabber_client_inactivity_timeout", 7000);
				_webClientInactivityTimeout	= Util.GetXmlNodeData(doc, "/presence_server/web_client_inactivity_timeout", 2000);
				_webRequestTimeout			= Util.GetXmlNodeData(doc, "/presence_server/web_request_timeout", 10000);
				_tcpSendTimeout				= Util.GetXmlNodeData(doc, "/presence_server/tcp_send_timeout", 5000);

				// Each version is rebuilt from separate major and minor elements; Version throws
				// on a negative component, which ends the whole read with false.
				_minGrabberVersion			= new Version(Util.GetXmlNodeData(doc, "/presence_server/min_grabber_version/major", 1),
														  Util.GetXmlNodeData(doc, "/presence_server/min_grabber_version/minor", 0));
				_minRecordEnabledGrabberVersion = new Version(Util.GetXmlNodeData(doc, "/presence_server/min_remote_access_version/major", 3),
															  Util.GetXmlNodeData(doc, "/presence_server/min_remote_access_version/minor", 0));
				_minMobileClientVersion		= new Version(Util.GetXmlNodeData(doc, "/presence_server/min_mobile_client_version/major", 1),
														  Util.GetXmlNodeData(doc, "/presence_server/min_mobile_client_version/minor", 0));

				_ipUpdateUrl				= Util.GetXmlNodeData(doc, "/presence_server/ip_update/url", "");
				// The element holds seconds, so 600 becomes a 10-minute interval.
				_ipUpdateInterval			= TimeSpan.FromSeconds(Util.GetXmlNodeData(doc, "/presence_server/ip_update/interval", 600));

				_freeServiceDays			= Util.GetXmlNodeData(doc, "/presence_server/free_service_days", 999);
				// The byte is cast straight to the enum without a range check, so a number with no
				// named member becomes an undefined enum value.
				_initialServiceType			= (UserInfo.eServiceType)Util.GetXmlNodeData(doc, "/presence_server/service_type", (byte)0);

				_mediaTransport				= (eTransport)Util.GetXmlNodeData(doc, "/presence_server/media_transport", (byte)0);
			
				_loggerUrl					= Util.GetXmlNodeData(doc, "/presence_server/logger_url", "");
				_authoriserUrl				= Util.GetXmlNodeData(doc, "/presence_server/authoriser_url", "");
				// A resolution failure is swallowed here so the remaining settings still load, and
				// the previous external address stays in place.
				try
				{
					IPAddress[] ip			=	System.Net.Dns.GetHostByName(Util.GetXmlNodeData(doc, "/presence_server/external_address", "127.0.0.1")).AddressList;
					_externalAddress		=	ip[ip.Length - 1];
				}
				catch (Exception)
				{}

				_logType					= Util.GetXmlNodeData(doc, "/presence_server/log_type", Logger.LOG_ERRORS);

				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}
			return false;
		}

		
		/// <summary>
		/// Appends children to the caller's parent using the same names and nesting that
		/// FromXmlNode reads, so the output round-trips; if an exception occurs, nodes already
		/// appended stay in the parent and false is returned.
		/// </summary>
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			bool res = false;

			try
			{
				XmlNode node = doc.CreateElement("db_conn_string");
				node.InnerText = _dbConnString;
				parent.AppendChild(node);

				node = doc.CreateElement("presence_port");
				node.InnerText = _presencePort.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("dedicated_port");
				node.InnerText = _dedicatedPort.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("max_dedicated_connections");
				node.InnerText = _maxDedicatedConnections.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("client_handler_pool_size");
				node.InnerText = _clientHandlerPoolSize.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("admin_client_inactivity_timeout");
				node.InnerText = _adminClientInactivityTimeout.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("grabber_client_inactivity_timeout");
				node.InnerText = _agentInactivityTimeout.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("web_client_inactivity_timeout");
				node.InnerText = _webClientInactivityTimeout.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("web_request_timeout");
				node.InnerText = _webRequestTimeout.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("tcp_send_timeout");
				node.InnerText = _tcpSendTimeout.ToString();
				parent.AppendChild(node);

				// Each version is written as a container element holding major and minor children,
				// matching the two-part paths FromXmlNode reads.
				XmlNode min_grabber_version = doc.CreateElement("min_grabber_version");
				parent.AppendChild(min_grabber_version);

				node = doc.CreateElement("major");
				node.InnerText = _minGrabberVersion.Major.ToString();
				min_grabber_version.AppendChild(node);
				node = doc.CreateElement("minor");
				node.InnerText = _minGrabberVersion.Minor.ToString();
				min_grabber_version.AppendChild(node);

				XmlNode min_remote_access_version = doc.CreateElement("min_remote_access_version");
				parent.AppendChild(min_remote_access_version);

				node = doc.CreateElement("major");
				node.InnerText = _minRecordEnabledGrabberVersion.Major.ToString();
				min_remote_access_version.AppendChild(node);
				node = doc.CreateElement("minor");
				node.InnerText = _minRecordEnabledGrabberVersion.Minor.ToString();
				min_remote_access_version.AppendChild(node);

				XmlNode min_mobile_client_version = doc.CreateElement("min_mobile_client_version");
				parent.AppendChild(min_mobile_client_version);

				node = doc.CreateElement("major");
				node.InnerText = _minMobileClientVersion.Major.ToString();
				min_mobile_client_version.AppendChild(node);
				node = doc.CreateElement("minor");
				node.InnerText = _minMobileClientVersion.Minor.ToString();
				min_mobile_client_version.AppendChild(node);

				XmlNode ip_update = doc.CreateElement("ip_update");
				parent.AppendChild(ip_update);

				node = doc.CreateElement("url");
				node.InnerText = _ipUpdateUrl;
				ip_update.AppendChild(node);
				node = doc.CreateElement("interval");
				// The cast truncates to whole seconds, so an interval of 90.7 seconds is written
				// as 90.
				node.InnerText = ((int)_ipUpdateInterval.TotalSeconds).ToString();
				ip_update.AppendChild(node);

				node = doc.CreateElement("free_service_days");
				node.InnerText = _freeServiceDays.ToString();
				parent.AppendChild(node);
			
				node = doc.CreateElement("service_type");
				// Cast to byte so the stored number matches the byte FromXmlNode reads back.
				node.InnerText = ((byte)_initialServiceType).ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("media_transport");
				node.InnerText = ((byte)_mediaTransport).ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("logger_url");
				node.InnerText = _loggerUrl;
				parent.AppendChild(node);

				node = doc.CreateElement("authoriser_url");
				node.InnerText = _authoriserUrl;
				parent.AppendChild(node);

				node = doc.CreateElement("external_address");
				node.InnerText = _externalAddress.ToString();
				parent.AppendChild(node);

				node = doc.CreateElement("log_type");
				node.InnerText = _logType.ToString();
				parent.AppendChild(node);
				
				res = true;
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}

		/// <summary>
		/// Called by Load when no file exists; Save already catches its own exceptions, so this
		/// handler only covers what might escape it.
		/// </summary>
		private bool Init()
		{
			bool res = false;

			try
			{
				res = Save();
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}
		
		public string DBConnString
		{
			get { return _dbConnString; }

			set
			{
				// Null is stored as empty, so the db_conn_string element gets empty text rather
				// than null.
				_dbConnString = (value == null) ? "" : value;
				_isModified = true;
			}
		}

		public ushort PresencePort
		{
			get { return _presencePort; }

			set
			{
				_presencePort = value;
				_isModified = true;
			}
		}

		public ushort DedicatedPort
		{
			get { return _dedicatedPort; }

			set
			{
				_dedicatedPort = value;
				_isModified = true;
			}
		}

		public int MaxDedicatedConnections
		{
			get { return _maxDedicatedConnections; }

			set
			{
				_maxDedicatedConnections = value;
				_isModified = true;
			}
		}

		public int ClientHandlerPoolSize
		{
			get { return _clientHandlerPoolSize; }

			set
			{
				_clientHandlerPoolSize = value;
				_isModified = true;
			}
		}

		/// <summary>
		/// Persisted under grabber_client_inactivity_timeout.
		/// </summary>
		public int AgentInactivityTimeout
		{
			get { return _agentInactivityTimeout; }

			set
			{
				_agentInactivityTimeout = value;
				_isModified = true;
			}
		}

		public int AdminClientInactivityTimeout
		{
			get { return _adminClientInactivityTimeout; }

			set
			{
				_adminClientInactivityTimeout = value;
				_isModified = true;
			}
		}

		public int FreeServiceDays
		{
			get { return _freeServiceDays; }

			set
			{
				_freeServiceDays = value;
				_isModified = true;
			}
		}
		
		public int WebClientInactivityTimeout
		{
			get { return _webClientInactivityTimeout; }

			set
			{
				_webClientInactivityTimeout = value;
				_isModified = true;
			}
		}
		public int WebRequestTimeout
		{
			get { return _webRequestTimeout; }

			set
			{
				_webRequestTimeout = value;
				_isModified = true;
			}
		}

		/// <summary>
		/// The given reference is stored as is; only its Major and Minor survive a save.
		/// </summary>
		public Version MinGrabberVersion
		{
			get { return _minGrabberVersion; }

			set
			{
				_minGrabberVersion = value;
				_isModified = true;
			}
		}

		/// <summary>
		/// Persisted under min_remote_access_version.
		/// </summary>
		public Version MinRecordEnabledGrabberVersion
		{
			get { return _minRecordEnabledGrabberVersion; }

			set
			{
				_minRecordEnabledGrabberVersion = value;
				_isModified = true;
			}
		}

		public Version MinMobileClientVersion
		{
			get { return _minMobileClientVersion; }

			set
			{
				_minMobileClientVersion = value;
				_isModified = true;
			}
		}

		public string IpUpdateUrl
		{
			get { return _ipUpdateUrl; }

			set
			{
				// Unlike DBConnString, this setter stores null as given.
				_ipUpdateUrl = value;
				_isModified = true;
			}
		}

		public TimeSpan IpUpdateInterval
		{
			get { return _ipUpdateInterval; }

			set
			{
				_ipUpdateInterval = value;
				_isModified = true;
			}
		}

		public UserInfo.eServiceType InitialServiceType
		{
			get { return _initialServiceType; }

			set
			{
				_initialServiceType = value;
				_isModified = true;
			}
		}

		public eTransport MediaTransport
		{
			get { return _mediaTransport; }

			set
			{
				_mediaTransport = value;
				_isModified = true;
			}
		}

		public string LoggerUrl
		{
			get { return _loggerUrl; }

			set
			{
				_loggerUrl = value;
				_isModified = true;
			}
		}

		public string AuthoriserUrl
		{
			get { return _authoriserUrl; }

			set
			{
				_authoriserUrl = value;
				_isModified = true;
			}
		}

		/// <summary>
		/// Persisted as its ToString text and resolved again through DNS on load.
		/// </summary>
		public IPAddress ExternalAddress
		{
			get { return _externalAddress; }
			set
			{
				_externalAddress = value;
				_isModified = true;
			}
		}

		public ulong LogType
		{
			get { return _logType; }
			set
			{
				_logType = value;
				_isModified = true;
			}
		}

		public int TcpSendTimeout
		{
			get { return _tcpSendTimeout; }
			set
			{
				// Negative values are ignored without raising the modified flag, so the previous
				// timeout stays; zero is accepted.
				if (value >= 0)
				{
					_tcpSendTimeout = value;
					_isModified = true;
				}
			}
		}
	}
}
