using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Diagnostics;
using Microsoft.Win32;
using FenviVo.Net;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	public class Settings
	{
		#region Declarations 
		//Registry key linked with this application
		private const string REG_KEY_FENVIVO_GRABBER = "Software\\GLS";

		//Registry value for GUID
		private const string REG_VALUE_GUID = "guid";

		//Version of the settings file format
		private const int VERSION = 2;
		#endregion
        
		#region Implementation
		public event EventHandler Modified;

        /// <summary>
        /// An empty or null file name falls back to "grabber.xml", which is resolved against the
        /// current directory.
        /// </summary>
        public Settings(string file)
		{
			//Automatically creates file type association
			//for STREAM media files so they can be opened with Grabber, and VanPlayer
			SystemDefinitions.CreateMediaFileAssosiation();

			_fileName = (file == null || file.Equals("")) ? "grabber.xml" : file;
			
			_clientSettings = new ClientSettings("", "", Language);
			_user = new UserInfo();

			// The signaling channel picks the resolver type; HTTP uses PresenceServer, anything
			// else DedicatedServer.
			if (_clientSettings.SignalingChannel.Equals(eTransport.Http) == true)
			{
				this._presenceServer = new PresenceServer("", ""); 
			}
			else
			{
				this._presenceServer = new DedicatedServer("", "");
			}

			Logger.Type = _clientSettings.LogLevel;
			Logger.Url  = (_clientSettings.WebLog) ? _clientSettings.LogUrl : "";
		}

		/// <summary>
		/// The finalizer saves unsaved changes, but it runs on the finalizer thread at an
		/// unpredictable time, so callers should not rely on it.
		/// </summary>
		~Settings()
		{
			if (true == _isModified)
			{
				this.Save();
			}
		}

		public bool Load()
		{
			bool isOk = false;
			XmlDocument document = new XmlDocument();

			// When there is no file yet, a default file is written from the current in-memory
			// values.
			if (false == File.Exists(_fileName))
			{
				isOk = Init();
			}
			else
			{
				try
				{
					XmlTextReader reader = new XmlTextReader(_fileName);
					reader.XmlResolver = null;
					try { document.Load(reader); }
					finally { reader.Close(); }

					// Files without a version node count as version 1, where the password is
					// stored as plain text.
					int version = Util.GetXmlNodeData(document, "/grab/version", 1);					

					_user = new UserInfo(Util.GetXmlNodeData(document, "/grab/user_inf/login"), Util.GetXmlNodeData(document, "/grab/user_inf/psw"), Guid);
					_user.Level = UserInfo.eLevel.User;

					// From version 2 on, the password is Base64 over UTF-8. For example, "abc" is
					// stored as "YWJj".
					if (version >= 2)
						_user.Password = Encoding.UTF8.GetString(Convert.FromBase64String(_user.Password)); //decoding the password for version 2 or greater
					


					_checkForUpdateOnStartup = Util.GetXmlNodeData(document, "/grab/check_for_update", true);
					_ipSettingsUrl = Util.GetXmlNodeData(document, "/grab/ip_settings_url"); //no need for a default url, the ip resolver will handle this. 
					_clientSettingsUrl = Util.GetXmlNodeData(document, "/grab/client_settings_url"); //no need for a default url, the ip resolver will handle this. 
					// ClientSettings is rebuilt after the URL and login are read, because it needs
					// both.
					_clientSettings = new ClientSettings(_clientSettingsUrl, _user.Login, Language);  //have to create one so that we could get the configured server ip from client settings 
					Logger.Type = _clientSettings.LogLevel;
					Logger.Url  = (_clientSettings.WebLog) ? _clientSettings.LogUrl : "";				
					isOk = true;
				}
				catch (System.Exception e)
				{
					Logger.WriteLog(e.Message, Logger.ERROR);
					Logger.WriteLog(e.StackTrace, Logger.ERROR);
				}
			}

			return isOk;
		}

		public bool Save()
		{
			bool isOk = false;
			try
			{
				XmlDocument document = new XmlDocument();
				XmlNode node = null;
				XmlNode parent = null;

				// The whole file is rewritten on every save, so values not listed here are not
				// kept.
				document.LoadXml("<grab></grab>");

				node = document.CreateElement("version");
				node.InnerText = VERSION.ToString();
				document.DocumentElement.AppendChild(node);

				parent = document.CreateElement("user_inf");
				document.DocumentElement.AppendChild(parent);

				node = document.CreateElement("login");
				node.InnerText = _user.Login;
				parent.AppendChild(node);
				node = document.CreateElement("psw");
				// This is encoding, not encryption; it must stay matched with the decoding in Load
				// for version 2.
				node.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(_user.Password)); //encoding the password
				parent.AppendChild(node);

				node = document.CreateElement("check_for_update");
				node.InnerText = _checkForUpdateOnStartup.ToString();
				document.DocumentElement.AppendChild(node);

				node = document.CreateElement("client_settings_url");
				node.InnerText = _clientSettingsUrl;
				document.DocumentElement.AppendChild(node);

				node = document.CreateElement("ip_settings_url");
				node.InnerText = _ipSettingsUrl;
				document.DocumentElement.AppendChild(node);

				// Save overwrites the file in place; an exception partway through can leave it
				// truncated.
				XmlTextWriter writer = new XmlTextWriter(_fileName, Encoding.UTF8);
				try { document.Save(writer); }
				finally { writer.Close(); }
				// Clearing the flag here stops the finalizer from saving again.
				_isModified = false; // we are saved, until we are modified again.
				isOk = true;
			}
			catch (System.Exception e)
			{
				Logger.WriteLog(e.Message,Logger.ERROR);
				Logger.WriteLog(e.StackTrace,Logger.ERROR);
			}

			return isOk;
		}
		#endregion

		#region Internal stuff
		private string        _fileName = "";
		private bool          _isModified = false;
		
		private ServerIPResolver	_presenceServer = null;

		#endregion


		#region I/O
		private bool Init()
		{
			bool isOk = false;
			try
			{
				isOk = this.Save();
			}
			catch (System.Exception e)
			{
				Logger.WriteLog(e.Message, Logger.ERROR);
				Logger.WriteLog(e.StackTrace, Logger.ERROR);
			}
			return isOk;
		}

		void NotifyModifiedListeners()
		{
			// Sets the dirty flag before raising the event, so handlers already see the modified
			// state.
			_isModified = true;
			if(Modified != null)
			{
				Modified(this, System.EventArgs.Empty);
			}
		}
		#endregion

		#region User settings
		public ServerIPResolver  PresenceServer
		{
			get{return(_presenceServer);}
			set{_presenceServer = value;}
		}

		//User data
		private UserInfo   _user = null;
		public UserInfo User
		{
			get{return(_user);}
			set{_user = value; this.NotifyModifiedListeners();}
		}
		#endregion

		#region Application execution settings
		//Authenticated ? Yes/No
		private  bool  _isAuthenticated = false;
		public bool IsAuthenticated
		{
			get{return(_isAuthenticated);}
			set{_isAuthenticated = value;}
		}
		#endregion

		#region Client options and preferences
		//Acquired from client settings server.
		private ClientSettings _clientSettings = null;
		public ClientSettings ClientSettings
		{
			get{return(_clientSettings);}
			// The resolver is rebuilt from the current IP settings URL and login, so those must
			// already be loaded; a null value or a null _user will throw here.
			set
			{
				_clientSettings = value;
				// Determine the type of the server to use (PS OR DS) based on the signalling channel-this has to be set before we call ipresover.
				if (this._clientSettings.SignalingChannel.Equals(eTransport.Http))
				{
					this._presenceServer = new PresenceServer(this._ipSettingsUrl, this._user.Login);
				}
				else
				{
					this._presenceServer = new DedicatedServer(this._ipSettingsUrl, this._user.Login);
				}
				this.NotifyModifiedListeners();
			}
		}
 
		//Flag is direct broadcast enabled? Y/N. 
		//This may be configured as a preferece, by user.
		//However, not all cleints will allow this option.
		private bool _directBroadcast = false;
		public bool DirectBroadcast
		{
			// Direct broadcast needs both the user's preference and permission from the client
			// settings.
			get{return(_directBroadcast && _clientSettings.DirectBroadcast);}
			set{_directBroadcast = value;}
		}

		//Media server we are sending captured frames to
		//This data is not saved nor acquired from client settings server,
		//presence server is announcing this property. 
		private  eTransport  _mediaTransport = eTransport.Udp;
		public eTransport MediaTransport
		{
			get{return(_mediaTransport);}
			set{_mediaTransport = value;}
		}

		//Check for update when startup (load) - supported in Windows only
		private Boolean _checkForUpdateOnStartup = true;
		public bool CheckForUpdate
		{
			get{return(_checkForUpdateOnStartup);}
			set{_checkForUpdateOnStartup=value; this.NotifyModifiedListeners();}
		}

		private string		_clientSettingsUrl = ""; 	
		public	string		ClientSettingsUrl
		{
			get{return(_clientSettingsUrl);}
		}

		private string _ipSettingsUrl = "";
		public	string		IPSettingsUrl
		{
			get{return(_ipSettingsUrl);}
		}
		#endregion

		#region Client unique identifier used for authentication
		public Guid Guid
		{
			get
			{
				// Writing to HKLM usually needs administrator rights; any registry or parse
				// failure returns Guid.Empty instead of throwing.
				try
				{
						Guid guid;
						RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY_FENVIVO_GRABBER);
						if (key != null && ((string)key.GetValue(REG_VALUE_GUID)) != null)
						{
							guid = new Guid((string)key.GetValue(REG_VALUE_GUID));
						}
						else
						{
							if (key != null) key.Close();
							key = Registry.LocalMachine.CreateSubKey(REG_KEY_FENVIVO_GRABBER);
							// Creates the ID once per machine; later reads return the same value.
							key.SetValue(REG_VALUE_GUID, System.Guid.NewGuid().ToString().ToUpper());
							guid = new Guid((string)key.GetValue(REG_VALUE_GUID));
						}
						key.Close();
						return guid;
				}
				catch(Exception)
				{
					return Guid.Empty;
				}
			}
		}
		#endregion

		#region Client language
        private string _lang = "en";
		public string Language
		{
            get { return _lang; }
            // An empty value resets the language to "en".
            set { 
                if (!Util.IsStringEmpty(value))
                    _lang = value;
                else
                    _lang = "en";
                // Rebuilds the client settings with the new language; this reads User.Login, so it
                // throws if the user is still null, as it is during construction.
                _clientSettings = new ClientSettings(this.ClientSettingsUrl, this.User.Login, _lang);  //have to xfer the new lang to client settings object, ELSE we will be erasing out the probelms appearance in UI
            }
		}
		#endregion
	}
}
