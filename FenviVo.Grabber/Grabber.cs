using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using FenviVo.Audio;
using FenviVo.Video;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	public enum eGrabberState { Idle, Preprosessing, Starting, Running, Stopping, Pausing, Paused, Error }

	public enum eGrabberMode { CAPTURE }

	public class GrabberStateEventArgs : EventArgs
	{
		private eGrabberMode _mode;
		private eGrabberState _state;
		private string _description = "";

		public GrabberStateEventArgs(eGrabberMode mode, eGrabberState state)
		{
			_mode = mode;
			_state = state;
		}

		public GrabberStateEventArgs(eGrabberMode mode, eGrabberState state, string description) : this(mode, state)
		{
			_description = description;
		}

		public eGrabberState State
		{
			get { return _state; }
		}

		public string Description
		{
			get { return _description; }
		}
	}

	public class FrameEncoderEventArgs : EventArgs
	{
		private Image _data;

		public FrameEncoderEventArgs(Image data)
		{
			_data = data;
		}

		/// <summary>
		/// The frame; null when the camera stopped.
		/// </summary>
		public Image Data
		{
			get { return _data; }
		}
	}

	public class GrabberProfileEventArgs : EventArgs
	{
	}

	/// <summary>
	/// What the user set for one camera.
	/// </summary>
	public class GrabberProfile
	{
		private Guid _guid;
		private string _alias;
		private bool _public = false;
		private bool _audioOn = false;
		private string _audioDevice = "";
		private bool _saveCapture = false;
		/// <summary>
		/// By default captures go to an "archive" folder in the working directory.
		/// </summary>
		private string _captureDir = Path.Combine(Util.WorkingDir, "archive");
		private MotionSettings _motionSettings = new MotionSettings();
		private eGrabberMode _mode = eGrabberMode.CAPTURE;

		public GrabberProfile(Guid guid, string alias)
		{
			_guid = guid;
			_alias = alias;
		}

		public GrabberProfile(XmlNode node)
		{
			// new Guid throws when the text is not a GUID, so a profile without a readable guid
			// cannot be loaded.
			_guid = new Guid(Util.GetXmlNodeData(node, "guid"));
			_alias = Util.GetXmlNodeData(node, "alias");
			_public = Util.GetXmlNodeData(node, "public", _public);
			_audioOn = Util.GetXmlNodeData(node, "audio_on", _audioOn);
			_audioDevice = Util.GetXmlNodeData(node, "audio_device", _audioDevice);
			_saveCapture = Util.GetXmlNodeData(node, "save_capture", _saveCapture);
			_captureDir = Util.GetXmlNodeData(node, "capture_dir", _captureDir);
			// Without a motion_settings element the default settings stay.
			XmlNode motion = Util.GetXmlNode(node, "motion_settings");
			if (motion != null)
				_motionSettings = new MotionSettings(motion.OuterXml);
		}

		public void ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			XmlNode root = doc.CreateElement("profile");
			parent.AppendChild(root);
			// The GUID is written in upper case; new Guid reads either case.
			Util.AddXmlNode(root, "guid", _guid.ToString().ToUpper());
			Util.AddXmlNode(root, "alias", _alias);
			Util.AddXmlNode(root, "public", _public.ToString());
			Util.AddXmlNode(root, "audio_on", _audioOn.ToString());
			Util.AddXmlNode(root, "audio_device", _audioDevice);
			Util.AddXmlNode(root, "save_capture", _saveCapture.ToString());
			Util.AddXmlNode(root, "capture_dir", _captureDir);
			_motionSettings.ToXmlNode(doc, root);
		}

		public override string ToString()
		{
			return string.Format("alias {0}, public {1}, audio {2} ({3}), capture {4} ({5}), motion: {6}",
				_alias, _public, _audioOn, _audioDevice, _saveCapture, _captureDir, _motionSettings);
		}

		public Guid Guid { get { return _guid; } }
		public string Alias { get { return _alias; } set { _alias = value; } }
		public bool Public { get { return _public; } set { _public = value; } }
		public bool AudioOn { get { return _audioOn; } set { _audioOn = value; } }
		public string AudioDevice { get { return _audioDevice; } set { _audioDevice = value; } }
		public bool SaveCapture { get { return _saveCapture; } set { _saveCapture = value; } }
		public string CaptureDir { get { return _captureDir; } set { _captureDir = value; } }
		public MotionSettings MotionSettings { get { return _motionSettings; } }
		/// <summary>
		/// Mode is not part of the XML, so a loaded profile always starts in CAPTURE.
		/// </summary>
		public eGrabberMode Mode { get { return _mode; } set { _mode = value; } }
	}

	/// <summary>
	/// One camera: previews its frames, records them (with the sound) to a capture file, and
	/// detects motion.
	/// </summary>
	public class Grabber
	{
		/// <summary>
		/// Asked of the device and written to every capture file.
		/// </summary>
		public const int FRAME_RATE = 10;

		private int _id;
		private GrabberProfile _profile;
		private VideoDevice _device;
		private eGrabberState _state = eGrabberState.Idle;
		private IMotionDetector _motionDetector = new MotionDetector();
		private WavePlayerRecorder _recorder = null;
		private CaptureFileWriter _writer = null;
		/// <summary>
		/// MaxValue means recording goes on until Stop.
		/// </summary>
		private DateTime _captureEnd = DateTime.MaxValue;
		private DateTime _lastMotionTime = DateTime.MinValue;
		/// <summary>
		/// MinValue means the first motion is always reported.
		/// </summary>
		private DateTime _lastMotionReport = DateTime.MinValue;

		public event GrabberStateEventHandler StateEventHandler;
		public event FrameEncoderEventHandler EncoderEventHandler;
		/// <summary>
		/// Motion, at most once in the profile's interval.
		/// </summary>
		public event EventHandler MotionDetected;

		public Grabber(int id, GrabberProfile profile, VideoDevice device)
		{
			_id = id;
			_profile = profile;
			_device = device;
		}

		/// <summary>
		/// Starts the camera; GrabControl calls it once the server allows it.
		/// </summary>
		public void Start()
		{
			// OnFrame takes the same lock, so no frame is handled halfway through starting or
			// stopping.
			lock (this)
			{
				// Starts only from Idle. Without a device the state stays Idle, so Stop returns at
				// once.
				if (_state != eGrabberState.Idle || _device == null)
					return;
				SetState(eGrabberState.Preprosessing, _profile.Alias);
				_motionDetector.Reset();
				// The motion level is worked out only when motion notification is on, the same
				// condition OnFrame checks.
				_motionDetector.MotionLevelCalculation = _profile.MotionSettings.NotifyOnMotion;
				SetState(eGrabberState.Starting, "");
				// Continuous recording starts here with no end. Recording on motion waits for
				// DetectMotion to start it.
				if (_profile.SaveCapture && !_profile.MotionSettings.ActivateCaptureOnMotionDetection)
					StartCapture(DateTime.MaxValue);
				// The handler is attached before the device starts, so the first frame is not
				// missed.
				_device.FrameReady += new VideoFrameEventHandler(OnFrame);
				_device.Start(FRAME_RATE);
				SetState(eGrabberState.Running, "");
			}
		}

		public void Stop()
		{
			lock (this)
			{
				if (_state == eGrabberState.Idle)
					return;
				SetState(eGrabberState.Stopping, "");
				_device.Stop();
				// A new delegate for the same method and target equals the one added in Start, so
				// this removes it.
				_device.FrameReady -= new VideoFrameEventHandler(OnFrame);
				StopCapture();
				// A null frame tells listeners the camera has stopped.
				if (EncoderEventHandler != null)
					EncoderEventHandler(this, new FrameEncoderEventArgs(null));
				SetState(eGrabberState.Idle, "");
			}
		}

		/// <summary>
		/// Listeners are called on the caller's thread, inside the lock.
		/// </summary>
		private void SetState(eGrabberState state, string description)
		{
			_state = state;
			if (StateEventHandler != null)
				StateEventHandler(this, new GrabberStateEventArgs(_profile.Mode, state, description));
		}

		private void StartCapture(DateTime end)
		{
			try
			{
				Directory.CreateDirectory(_profile.CaptureDir);
				// The name is the alias plus the local time to the second, as
				// "alias_yyyyMMdd_HHmmss.lsm".
				string file = Path.Combine(_profile.CaptureDir, string.Format("{0}_{1:yyyyMMdd_HHmmss}.lsm", _profile.Alias, DateTime.Now));
				_writer = new CaptureFileWriter(file, FRAME_RATE);
				_captureEnd = end;
				if (_profile.AudioOn)
				{
					_recorder = new WavePlayerRecorder(WavePlayerRecorder.eConfig.PhoneFormat);
					_recorder.DataAvailable += new WaveDataEventHandler(OnSound);
					_recorder.StartRecording(_profile.AudioDevice);
				}
				// Keeps the state and reports the file name as its description.
				SetState(_state, file);
			}
			catch (Exception ex)
			{
				// A failure sets the Error state with the exception's message.
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				SetState(eGrabberState.Error, ex.Message);
			}
		}

		private void StopCapture()
		{
			// The recorder stops before the writer closes, so no sound arrives for a closed file
			// from here on.
			if (_recorder != null)
				_recorder.StopRecording();
			_recorder = null;
			if (_writer != null)
				_writer.Close();
			_writer = null;
		}

		private void OnSound(object sender, byte[] pcm)
		{
			// One mu-law byte for each PCM byte.
			byte[] data = new byte[pcm.Length];
			MuLawEncoder.MuLawEncode(pcm, ref data);
			// _writer is read once, and a write that races Close is dropped through the caught
			// ObjectDisposedException.
			CaptureFileWriter writer = _writer;
			try
			{
				if (writer != null)
					writer.Write(eFrameFormat.MuLaw, data);
			}
			catch (ObjectDisposedException) {}
		}

		private void OnFrame(object sender, Bitmap frame)
		{
			lock (this)
			{
				// Frames that arrive while starting or stopping are dropped.
				if (_state != eGrabberState.Running)
					return;
				if (_writer != null)
				{
					MemoryStream jpeg = new MemoryStream();
					frame.Save(jpeg, ImageFormat.Jpeg);
					_writer.Write(eFrameFormat.jpeg, jpeg.ToArray());
					// The end is checked after writing, so the frame that passes it is still
					// saved.
					if (DateTime.Now > _captureEnd)
						StopCapture();
				}
				if (_profile.MotionSettings.NotifyOnMotion)
					DetectMotion(ref frame);
				if (EncoderEventHandler != null)
					EncoderEventHandler(this, new FrameEncoderEventArgs(frame));
			}
		}

		/// <summary>
		/// Motion is a share of changed picture above the sensitivity, in tenths of a percent.
		/// </summary>
		private void DetectMotion(ref Bitmap frame)
		{
			_motionDetector.ProcessFrame(ref frame);
			// e.g. a level of 0.025 gives 25, which counts as motion when the sensitivity is below
			// 25.
			if (_motionDetector.MotionLevel * 1000 <= _profile.MotionSettings.MotionDetectionSensitivity)
				return;
			_lastMotionTime = DateTime.Now;
			// Each motion restarts the capture length from now, so recording goes on while motion
			// keeps up.
			if (_profile.SaveCapture && _profile.MotionSettings.ActivateCaptureOnMotionDetection)
			{
				if (_writer == null)
					StartCapture(DateTime.Now.AddMinutes(_profile.MotionSettings.CaptureLength));
				else
					_captureEnd = DateTime.Now.AddMinutes(_profile.MotionSettings.CaptureLength);
			}
			// Reports are limited to one per MinMotionDetectionInterval minutes. Recording is
			// extended on every motion all the same.
			if (_lastMotionTime.Subtract(_lastMotionReport).TotalMinutes >= _profile.MotionSettings.MinMotionDetectionInterval)
			{
				_lastMotionReport = _lastMotionTime;
				if (MotionDetected != null)
					MotionDetected(this, EventArgs.Empty);
			}
		}

		public int ID { get { return _id; } }
		public GrabberProfile Profile { get { return _profile; } }
		public eGrabberState State { get { return _state; } }
		public bool IsCaptureActive { get { return _writer != null; } }
		public DateTime LastMotionTime { get { return _lastMotionTime; } }
	}
}
