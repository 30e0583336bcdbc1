/*
 * Describes service plans and stream settings as XML. Yield holds a plan's limits and fee, reads
 * them from the root's child elements with its own defaults standing in for missing ones, and
 * writes them under a yield element tagged with the service type. FrameStreamQuality writes the
 * stream_quality element that PermissionRequest.ToXmlNode places under its param.
 */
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
			// Each current field value is the default, so a missing element leaves the field at
			// its initial value, e.g. a missing frame_rate keeps 10.
			_cams = Util.GetXmlNodeData(root, "cams", _cams);
			_viewers = Util.GetXmlNodeData(root, "viewers", _viewers);
			_bandwidth = Util.GetXmlNodeData(root, "bandwidth", _bandwidth);
			_frameRate = Util.GetXmlNodeData(root, "frame_rate", _frameRate);
			_archiveDays = Util.GetXmlNodeData(root, "archive_days", _archiveDays);
			// Parsed with the invariant culture to match ToXmlNode, so a fee of 9.5 round-trips as
			// "9.5" under any locale.
			_fee = float.Parse(Util.GetXmlNodeData(root, "fee", "0"), CultureInfo.InvariantCulture);
		}

		public bool ToXmlNode(XmlDocument doc, XmlNode parent, UserInfo.eServiceType serviceType)
		{
			XmlElement root = doc.CreateElement("yield");
			// The service type is written as its number, and the XML constructor does not read it
			// back.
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
}
