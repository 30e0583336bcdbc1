using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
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
	public class PermissionResponse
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

		#region XML_SERIALIZATION
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			XmlNode root = doc.CreateElement("permission-response");
			parent.AppendChild(root);
			Util.AddXmlNode(root, "cam", _cam.ToString().ToUpper());
			Util.AddXmlNode(root, "success", _success.ToString());
			Util.AddXmlNode(root, "description", _description);
			Util.AddXmlNode(root, "level", _level.ToString());
			Util.AddXmlNode(root, "action", _action.ToString());
			if (_param != null)
				Util.AddXmlNode(root, "param", _param.ToString());
			return true;
		}

		private void FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				XmlNode root = doc.DocumentElement;
				_cam = new Guid(Util.GetXmlNodeData(root, "cam", Guid.Empty.ToString()));
				_success = Util.GetXmlNodeData(root, "success", false);
				_description = Util.GetXmlNodeData(root, "description");
				_level = (eLevel)Enum.Parse(typeof(eLevel), Util.GetXmlNodeData(root, "level", "none"));
				_action = (PermissionRequest.eAction)Enum.Parse(typeof(PermissionRequest.eAction), Util.GetXmlNodeData(root, "action", "view"));
				XmlNode param = Util.GetXmlNode(root, "param");
				_param = (param == null) ? null : param.InnerText;
			}
			catch (Exception e)
			{
				Logger.WriteLog(e.Message, LoggingEvents.InternalError);
				Logger.WriteLog(e.StackTrace, LoggingEvents.InternalError);
			}
		}
		#endregion XML_SERIALIZATION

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
}
