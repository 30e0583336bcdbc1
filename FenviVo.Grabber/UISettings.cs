/*
 * Holds the grabber UI language and eight status colors and persists them as an XML file. The
 * constructor chooses the file name and loads it right away. If the file is missing, the built-in
 * defaults are written out through Save. Load reads each value at a path such as
 * /sysadmin_ui/color_scheme/idle, falling back to the current field value when the node is absent.
 * Every setter marks the object modified and raises Modified. Save clears that flag, and the
 * finalizer saves if changes remain unsaved. Colors are stored as "R;G;B" text.
 */
using System;
using System.Xml;
using System.Drawing;
using System.IO;

using FenviVo.Generic;

namespace FenviVo.Grabber
{
	public class UISettings
	{
		private const string NODE_SYSADMIN_UI = "sysadmin_ui";
		private const string NODE_COLOR_SCHEME = "color_scheme";
		private const string NODE_IDLE = "idle";
		private const string NODE_PREPROCESS = "preprocess";
		private const string NODE_STARTING = "starting";
		private const string NODE_RUNNING = "running";
		private const string NODE_STOPPING = "stopping";
		private const string NODE_PAUSING = "pausing";
		private const string NODE_PAUSED = "paused";
		private const string NODE_ERROR = "error";
		private const string NODE_LANGUAGE = "lang";
		private const string RGB_SEPARATOR = ";";

		private string _fileName = @"";
		/// <summary>
		/// Set by any property setter and cleared only after a successful Save.
		/// </summary>
		private bool _isModified = false;

		private string _lang = @"";
		/// <summary>
		/// Field initializers run before the constructor body, so these defaults already exist when
		/// Load passes them as fallbacks.
		/// </summary>
		private Color _colorIdle = StringToColor("100;174;219");
		private Color _colorStopping = StringToColor("255;140;0");
		private Color _colorPreprosess = StringToColor("130;130;255");
		private Color _colorStarting = StringToColor("213;255;255");
		private Color _colorRunning = StringToColor("187;244;187");
		private Color _colorPaused = StringToColor("245;222;179");
		private Color _colorPausing = StringToColor("192;192;192");
		private Color _colorError = StringToColor("255;113;113");

		public UISettings(string file)
		{
			// A null or empty argument falls back to "grabber_ui.xml", a relative path resolved
			// against the current directory.
			_fileName = ((null == file) || file.Equals(@"")) ? @"grabber_ui.xml" : file;
			Load();
		}

		/// <summary>
		/// Runs on the finalizer thread whenever the garbage collector reclaims the object, and
		/// writes only if changes are still unsaved.
		/// </summary>
		~UISettings()
		{
			if(_isModified)
			{
				Save();
			}
		}

		public bool Load()
		{
			bool retVal = false;
			XmlDocument xmlDoc= new XmlDocument();

			// For a missing file, Load returns whatever Init returns. Language stays empty because
			// only the default colors exist.
			if(!File.Exists(_fileName))
			{
				retVal = Init();
			}
			else
			{
				try
				{
					XmlTextReader reader = new XmlTextReader(_fileName);
					// A null resolver stops the reader from fetching any external resources
					// referenced by the document.
					reader.XmlResolver = null;
					// The reader is closed even when parsing throws, and the exception then
					// reaches the outer catch.
					try { xmlDoc.Load(reader); }
					finally { reader.Close(); }

					_lang = Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_LANGUAGE, @"");
					// The fallback is the field's own value converted to text, so a missing node
					// leaves the field unchanged after the round trip.
					_colorIdle = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_IDLE, ColorToString(_colorIdle)));
					_colorStopping = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_STOPPING, ColorToString(_colorStopping)));
					_colorPreprosess = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_PREPROCESS, ColorToString(_colorPreprosess)));
					_colorStarting = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_STARTING, ColorToString(_colorStarting)));
					_colorRunning = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_RUNNING, ColorToString(_colorRunning)));
					_colorPaused = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_PAUSED, ColorToString(_colorPaused)));
					_colorPausing = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_PAUSING, ColorToString(_colorPausing)));
					_colorError = StringToColor(Util.GetXmlNodeData(xmlDoc, "/"+NODE_SYSADMIN_UI+"/"+NODE_COLOR_SCHEME+"/"+NODE_ERROR, ColorToString(_colorError)));

					// Reached only if every read succeeded. On an exception, fields read before it
					// keep their new values, the rest keep their old ones, and false is returned.
					retVal = true;
				}
				catch(Exception e)
				{
					Logger.WriteLog(e.Message, Logger.LOG_ERRORS);
					Logger.WriteLog(e.StackTrace, Logger.LOG_ERRORS);
				}
			}

			return retVal;
		}

		public bool Save()
		{
			bool retVal = false;

			try
			{
				XmlDocument xmlDoc= new XmlDocument();
				// Builds a fresh document each time, so the whole file is rewritten and unknown
				// nodes in the old file are lost.
				xmlDoc.LoadXml("<"+NODE_SYSADMIN_UI+"></"+NODE_SYSADMIN_UI+">");

				XmlElement tempElement = null;
				tempElement = xmlDoc.CreateElement(NODE_LANGUAGE);
				tempElement.InnerText = _lang;
				xmlDoc.DocumentElement.AppendChild(tempElement);

				tempElement = xmlDoc.CreateElement(NODE_COLOR_SCHEME);
				xmlDoc.DocumentElement.AppendChild(tempElement);
				XmlNode colorSchemeNode = tempElement;
				tempElement = xmlDoc.CreateElement(NODE_IDLE);
				tempElement.InnerText = ColorToString(_colorIdle);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_PREPROCESS);
				tempElement.InnerText = ColorToString(_colorPreprosess);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_STARTING);
				tempElement.InnerText = ColorToString(_colorStarting);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_RUNNING);
				tempElement.InnerText = ColorToString(_colorRunning);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_STOPPING);
				tempElement.InnerText = ColorToString(_colorStopping);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_PAUSING);
				tempElement.InnerText = ColorToString(_colorPausing);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_PAUSED);
				tempElement.InnerText = ColorToString(_colorPaused);
				colorSchemeNode.AppendChild(tempElement);
				tempElement = xmlDoc.CreateElement(NODE_ERROR);
				tempElement.InnerText = ColorToString(_colorError);
				colorSchemeNode.AppendChild(tempElement);

				// Creates or overwrites the file with UTF-8 encoding. The writer is closed even if
				// writing fails.
				XmlTextWriter writer = new XmlTextWriter(_fileName, System.Text.Encoding.UTF8);
				try { xmlDoc.Save(writer); }
				finally { writer.Close(); }

				// The flag is cleared only after the write succeeds, so a failed save leaves the
				// finalizer to try again.
				_isModified = false;

				retVal = true;
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERRORS);
			}

			return retVal;
		}

		/// <summary>
		/// Returns Save's result. Save already catches and logs its own exceptions.
		/// </summary>
		private bool Init()
		{
			bool retVal = false;

			try
			{
				retVal = Save();
			}
			catch(Exception e)
			{
				Logger.WriteLog(e.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(e.StackTrace, Logger.LOG_ERRORS);
			}

			return retVal;
		}

		/// <summary>
		/// Raised by every setter, even when the new value equals the old one.
		/// </summary>
		public event EventHandler Modified;

		public string Language
		{
			get
			{
				return _lang;
			}
			set
			{
				// A value that Util.IsStringEmpty treats as empty becomes "en".
				if(!Util.IsStringEmpty(value))
				{
					_lang = value;
				}
				else
				{
					_lang = "en";
				}
				NotifyModifiedListeners();
			}
		}

		public Color ColorIdle
		{
			get
			{
				return _colorIdle;
			}
			set
			{
				_colorIdle = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorPreprosess
		{
			get
			{
				return _colorPreprosess;
			}
			set
			{
				_colorPreprosess = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorStarting
		{
			get
			{
				return _colorStarting;
			}
			set
			{
				_colorStarting = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorRunning
		{
			get
			{
				return _colorRunning;
			}
			set
			{
				_colorRunning = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorStopping
		{
			get
			{
				return _colorStopping;
			}
			set
			{
				_colorStopping = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorPausing
		{
			get
			{
				return _colorPausing;
			}
			set
			{
				_colorPausing = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorPaused
		{
			get
			{
				return _colorPaused;
			}
			set
			{
				_colorPaused = value;
				NotifyModifiedListeners();
			}
		}

		public Color ColorError
		{
			get
			{
				return _colorError;
			}
			set
			{
				_colorError = value;
				NotifyModifiedListeners();
			}
		}

		/// <summary>
		/// Splits the text on ';' and parses the first three parts as bytes. For example,
		/// "255;140;0" gives R=255, G=140, B=0 with full alpha. Extra parts are ignored. Fewer than
		/// three parts, non-numeric text, null or a value above 255 throws, and the exception is
		/// swallowed so the result is White.
		/// </summary>
		private static Color StringToColor(string rgb)
		{
			Color retVal = Color.White;
			try
			{
				string[] RGB = rgb.Split(RGB_SEPARATOR.ToCharArray());
				retVal =  Color.FromArgb(byte.Parse(RGB[0]), byte.Parse(RGB[1]), byte.Parse(RGB[2]));
			}
			catch(Exception)
			{
			}
			return retVal;
		}

		private static string ColorToString(Color color)
		{
			// Writes the color as "R;G;B" and drops alpha. For example, (100,174,219) gives
			// "100;174;219", which StringToColor reads back unchanged.
			return String.Format("{0}{1}{2}{3}{4}", color.R, RGB_SEPARATOR, color.G, RGB_SEPARATOR, color.B);
		}

		private void NotifyModifiedListeners()
		{
			// The flag is set before the handlers run, so it stays set even if a handler throws.
			_isModified = true;
			if(null != Modified)
			{
				Modified(this, System.EventArgs.Empty); 
			}
		}
	}
}
