using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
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
				_motionDetectionSensitivity = Util.GetXmlNodeData(doc.FirstChild, "motion_detection_sensitivity", 95);
				_minMotionDetectionInterval = Util.GetXmlNodeData(doc.FirstChild, "min_motion_alert_interval", 1);
				_activateCaptureOnMotionDetection = Util.GetXmlNodeData(doc.FirstChild, "act_capture_on_motion_detection", true);
				_captureLength = Util.GetXmlNodeData(doc.FirstChild, "capture_length", 1);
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
}
