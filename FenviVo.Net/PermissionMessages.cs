using System;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	public class PermissionReq : NetMessage
	{
		private PermissionRequest _request = new PermissionRequest();

		public PermissionReq(eOriginatorType originatorType, PermissionRequest request) : base(Messages.PermissionReq, originatorType)
		{
			_request = request;
		}

		public PermissionReq(byte[] data) : base(Messages.PermissionReq, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			_request.ToXmlNode(doc, root);
		}

		protected override void FromXml(XmlNode root)
		{
			// cam must be a GUID string and action the name of an eAction member, or the Guid
			// constructor or Enum.Parse throws. Only param falls back to null when it is absent.
			_request = new PermissionRequest(Util.GetXmlNodeData(root, "permission-request/login"),
				new Guid(Util.GetXmlNodeData(root, "permission-request/cam")),
				(PermissionRequest.eAction)Enum.Parse(typeof(PermissionRequest.eAction), Util.GetXmlNodeData(root, "permission-request/action")),
				Util.GetXmlNodeData(root, "permission-request/param", null));
		}

		public PermissionRequest Request
		{
			get { return _request; }
		}
	}

	public class PermissionResp : NetMessage
	{
		private PermissionResponse _response = new PermissionResponse();

		public PermissionResp(eOriginatorType originatorType, PermissionResponse response) : base(Messages.PermissionResp, originatorType)
		{
			_response = response;
		}

		public PermissionResp(byte[] data) : base(Messages.PermissionResp, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			_response.ToXmlNode(doc, root);
		}

		protected override void FromXml(XmlNode root)
		{
			// The whole first child of root is passed on as XML text, so the response must be
			// root's first node. A root with no child throws here.
			_response = new PermissionResponse(root.FirstChild.OuterXml);
		}

		public PermissionResponse Response
		{
			get { return _response; }
		}
	}

	/// <summary>
	/// What a grabber tells the server about one camera: its status (profile), a start or stop,
	/// or a detected motion.
	/// </summary>
	public class GrabberReport : NetMessage
	{
		public enum eType { Status, Activation, Motion }

		private eType	_type = eType.Status;
		private string	_login = "";
		private Guid	_cam = Guid.Empty;
		private string	_text = "";

		public GrabberReport(eOriginatorType originatorType, eType type, string login, Guid cam, string text) : base(Messages.GrabberReport, originatorType)
		{
			_type = type;
			_login = login;
			_cam = cam;
			_text = text;
		}

		public GrabberReport(byte[] data) : base(Messages.GrabberReport, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			Util.AddXmlNode(root, "type", _type);
			Util.AddXmlNode(root, "login", _login);
			Util.AddXmlNode(root, "cam", _cam);
			Util.AddXmlNode(root, "text", _text);
		}

		protected override void FromXml(XmlNode root)
		{
			_type = (eType)Enum.Parse(typeof(eType), Util.GetXmlNodeData(root, "type"));
			_login = Util.GetXmlNodeData(root, "login");
			_cam = new Guid(Util.GetXmlNodeData(root, "cam"));
			_text = Util.GetXmlNodeData(root, "text");
		}

		/// <summary>
		/// The server prints reports with this text, and the tests look for "Status report from"
		/// and "Activation report from", so keep the format.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} report from {1}, cam {2}: {3}", _type, _login, _cam, _text);
		}
	}
}
