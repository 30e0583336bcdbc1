/*
 * Builds the client's settings from an XML document fetched from a base URL plus the login, and
 * builds a sorted list of country names from the framework's culture data. All of the work happens
 * in the constructors. The settings read stops at the first exception, so fields read before it
 * keep their loaded values and the rest keep their initial values. After construction the objects
 * only expose what was read.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// The client's settings, served as XML by the product's server. The login is appended to the
	/// URL; what cannot be loaded keeps its default.
	/// </summary>
	public class ClientSettings
	{
		private string		_url = "http://streaming.example/sys/client_settings.xml?user=";
		private string		_language = "en";

		private eTransport	_signalingChannel = eTransport.tcp;
		private ulong		_logLevel = Logger.LOG_ERRORS;
		private bool		_webLog = false;
		private string		_logUrl = "";
		private bool		_directBroadcast = false;
		private string		_rechargeUrl = "http://www.broadcaster.example/recharge";
		private string		_helpUrl = "http://www.broadcaster.example/help";
		private string		_supportEmail = "support@broadcaster.example";
		private string		_camControlUrl = "http://www.broadcaster.example/cams";

		public ClientSettings(string url, string login, string language)
		{
			// Only a url that Util.IsStringEmpty accepts as non-empty replaces the built-in base
			// address.
			if (!Util.IsStringEmpty(url))
				_url = url;
			_language = language;

			// Each read passes the field's current value as its fallback, in this order.
			try
			{
				XmlDocument doc = new XmlDocument();
				// The login goes through Util.UndecorateLogin and is appended straight onto the
				// base, which already ends with the query parameter name, so no separator is added
				// here.
				doc.Load(_url + Util.UndecorateLogin(login));
				XmlNode root = doc.DocumentElement;
				// The value is read as a byte and cast back to eTransport.
				_signalingChannel = (eTransport)Util.GetXmlNodeData(root, "signaling_channel", (byte)_signalingChannel);
				_logLevel = Util.GetXmlNodeData(root, "log_level", _logLevel);
				_webLog = Util.GetXmlNodeData(root, "web_log", _webLog);
				_logUrl = Util.GetXmlNodeData(root, "log_url", _logUrl);
				_directBroadcast = Util.GetXmlNodeData(root, "direct_broadcast", _directBroadcast);
				_rechargeUrl = Util.GetXmlNodeData(root, "recharge_url", _rechargeUrl);
				_helpUrl = Util.GetXmlNodeData(root, "help_url", _helpUrl);
				_supportEmail = Util.GetXmlNodeData(root, "support_email", _supportEmail);
				_camControlUrl = Util.GetXmlNodeData(root, "cam_control_url", _camControlUrl);
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so the object is still built.
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
			}
		}

		public eTransport SignalingChannel { get { return _signalingChannel; } }
		public ulong LogLevel { get { return _logLevel; } }
		public bool WebLog { get { return _webLog; } }
		public string LogUrl { get { return _logUrl; } }
		public bool DirectBroadcast { get { return _directBroadcast; } }
		public string RechargeUrl { get { return _rechargeUrl; } }
		public string HelpUrl { get { return _helpUrl; } }
		public string SupportEmail { get { return _supportEmail; } }
		public string CamControlUrl { get { return _camControlUrl; } }
	}

	/// <summary>
	/// The names of the countries the system knows, in English.
	/// </summary>
	public class CountryListResolver
	{
		private ArrayList _countries = new ArrayList();

		/// <summary>
		/// Several cultures can map to one region, which is why names are checked with Contains
		/// before they are added. Cultures that RegionInfo rejects throw and are skipped.
		/// </summary>
		public CountryListResolver()
		{
			foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
			{
				try
				{
					string name = new RegionInfo(culture.Name).EnglishName;
					if (!_countries.Contains(name))
						_countries.Add(name);
				}
				catch (Exception) {}
			}
			// ArrayList.Sort uses the default comparer, which orders the strings by the current
			// culture.
			_countries.Sort();
		}

		public ArrayList CountryList
		{
			// The live list is returned, so a caller's changes alter this resolver's list.
			get { return _countries; }
		}
	}
}
