using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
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
}
