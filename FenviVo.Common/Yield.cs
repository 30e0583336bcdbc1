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
			Util.AddXmlNode(root, "cams", _cams.ToString());
			Util.AddXmlNode(root, "viewers", _viewers.ToString());
			Util.AddXmlNode(root, "bandwidth", _bandwidth.ToString());
			Util.AddXmlNode(root, "frame_rate", _frameRate.ToString());
			Util.AddXmlNode(root, "archive_days", _archiveDays.ToString());
			Util.AddXmlNode(root, "fee", _fee.ToString(CultureInfo.InvariantCulture));
			return true;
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
			Util.AddXmlNode(root, "frame_rate", _frameRate.ToString());
			Util.AddXmlNode(root, "quality", _quality.ToString());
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
	}
}
