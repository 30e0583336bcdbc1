using System;
using System.Globalization;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// What one service plan gives: cameras, viewers, bandwidth (kbit/s), frame rate, archive days
	/// and the monthly fee.
	/// </summary>
	public class Yield
	{
		private int		_cams = 1;
		private int		_viewers = 1;
		private int		_bandwidth = 56;
		private int		_frameRate = 10;
		private int		_archiveDays = 30;
		private float	_fee = 0;

		public Yield()
		{
		}

		public Yield(int cams, int viewers, int bandwidth, int frameRate, int archiveDays, float fee)
		{
			_cams = cams;
			_viewers = viewers;
			_bandwidth = bandwidth;
			_frameRate = frameRate;
			_archiveDays = archiveDays;
			_fee = fee;
		}

		public Yield(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlNode root = doc.DocumentElement;
			_cams = Util.GetXmlNodeData(root, "cams", _cams);
			_viewers = Util.GetXmlNodeData(root, "viewers", _viewers);
			_bandwidth = Util.GetXmlNodeData(root, "bandwidth", _bandwidth);
			_frameRate = Util.GetXmlNodeData(root, "frame_rate", _frameRate);
			_archiveDays = Util.GetXmlNodeData(root, "archive_days", _archiveDays);
			_fee = float.Parse(Util.GetXmlNodeData(root, "fee", "0"), CultureInfo.InvariantCulture);
		}

		public bool ToXmlNode(XmlDocument doc, XmlNode parent, UserInfo.eServiceType serviceType)
		{
			XmlElement root = doc.CreateElement("yield");
			root.SetAttribute("service_type", ((int)serviceType).ToString());
			parent.AppendChild(root);
			AddNode(doc, root, "cams", _cams.ToString());
			AddNode(doc, root, "viewers", _viewers.ToString());
			AddNode(doc, root, "bandwidth", _bandwidth.ToString());
			AddNode(doc, root, "frame_rate", _frameRate.ToString());
			AddNode(doc, root, "archive_days", _archiveDays.ToString());
			AddNode(doc, root, "fee", _fee.ToString(CultureInfo.InvariantCulture));
			return true;
		}

		internal static void AddNode(XmlDocument doc, XmlNode parent, string name, string text)
		{
			XmlNode node = doc.CreateElement(name);
			node.InnerText = text;
			parent.AppendChild(node);
		}
	}

	/// <summary>
	/// Frame rate and JPEG quality a viewer asks for.
	/// </summary>
	public class FrameStreamQuality
	{
		private int _frameRate = 10;
		private int _quality = 75;

		public FrameStreamQuality(int frameRate, int quality)
		{
			_frameRate = frameRate;
			_quality = quality;
		}

		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			XmlNode root = doc.CreateElement("stream_quality");
			parent.AppendChild(root);
			Yield.AddNode(doc, root, "frame_rate", _frameRate.ToString());
			Yield.AddNode(doc, root, "quality", _quality.ToString());
			return true;
		}
	}

	/// <summary>
	/// The XML half of PermissionResponse, which the server writes and the client reads.
	/// </summary>
	public partial class PermissionResponse
	{
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			XmlNode root = doc.CreateElement("permission-response");
			parent.AppendChild(root);
			Yield.AddNode(doc, root, "cam", _cam.ToString().ToUpper());
			Yield.AddNode(doc, root, "success", _success.ToString());
			Yield.AddNode(doc, root, "description", _description);
			Yield.AddNode(doc, root, "level", _level.ToString());
			Yield.AddNode(doc, root, "action", _action.ToString());
			if (_param != null)
				Yield.AddNode(doc, root, "param", _param.ToString());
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
	}
}
