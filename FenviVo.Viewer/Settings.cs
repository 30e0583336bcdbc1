/*
 * Keeps the viewer's language and default directory in an XML file and writes the file again
 * whenever either property changes. The constructor picks the file path and loads it; if the file
 * is missing, Init writes a new one from the current field values through Save. Each setter goes
 * through NotifyModifiedListeners, which raises Modified and then saves. Load and Save log
 * exceptions and return false instead of throwing.
 */
using System;
using System.Xml;

using System.IO;
using System.Text;

using FenviVo.Generic;

namespace FenviVo.Viewer {
	public class Settings {
		private const int VERSION = 1;
		private string _fileName = "";
		private bool _isModified = false;

		private string _defaultDir = "";
		private string _lang = "en";

		public Settings (string file) {
			// A null or empty path falls back to viewer.xml under Util.WorkingDir.
			_fileName = file == null || file.Equals ("") ? Util.WorkingDir + "\\viewer.xml" : file;
			Load ();
		}

		/// <summary>
		/// Writes only if a change was never saved, which happens only when the save in
		/// NotifyModifiedListeners failed.
		/// </summary>
		~Settings() {
			if ( _isModified )
				Save();
		}

		public bool Load () {
			bool result = false;
			XmlDocument doc = new XmlDocument();
			if (!File.Exists (_fileName)) {
				result = Init ();
			} else {
				try {
				XmlTextReader reader = new XmlTextReader(_fileName);
				// With no resolver, external resources referenced by the XML are not fetched while
				// it is read.
				reader.XmlResolver = null;
				try { doc.Load(reader); }
				finally { reader.Close(); }

				_lang = Util.GetXmlNodeData  (doc, "/viewer/language", "en");
				int version = Util.GetXmlNodeData  (doc, "/viewer/version", VERSION);
				_defaultDir = Util.GetXmlNodeData  (doc, "/viewer/default_dir", @"c:\Program Files\FenviVo\Broadcaster\archive");
				// If an exception occurs partway through, fields already assigned keep their new
				// values and Load returns false.
				result = true;
				} catch (Exception ex) {
					Logger.WriteLog (ex.Message, 1);
					Logger.WriteLog (ex.StackTrace, 1);
				}
			}
			return result;
		}

		public bool Save () {
			bool result = false;
			try {
				XmlDocument doc = new XmlDocument();
				// The whole document is rebuilt from the fields, so any other elements in the file
				// are dropped on save.
				doc.LoadXml ("<viewer></viewer>");
				XmlNode langNode = doc.CreateElement ("language");
				langNode.InnerText = _lang;
				doc.DocumentElement.AppendChild (langNode);
				XmlNode versionNode = doc.CreateElement ("version");
				versionNode.InnerText = VERSION.ToString();
				doc.DocumentElement.AppendChild (versionNode);
				XmlNode dirNode = doc.CreateElement ("default_dir");
				dirNode.InnerText = _defaultDir;
				doc.DocumentElement.AppendChild (dirNode);

				XmlTextWriter writer = new XmlTextWriter(_fileName, Encoding.UTF8);
				try { doc.Save(writer); }
				finally { writer.Close(); }

				// Clearing the flag lets the finalizer skip saving.
				_isModified = false;
				result = true;
			} catch (Exception ex) {
				Logger.WriteLog (ex.Message, 1);
				Logger.WriteLog (ex.StackTrace, 1);
			}
			return result;
		}

		private	bool Init () {
			bool result = false;
			try {
				result = Save ();
			} catch (Exception ex) {
				Logger.WriteLog (ex.Message, 1);
				Logger.WriteLog (ex.StackTrace, 1);
			}
			return result;
		}


		void NotifyModifiedListeners () {
			_isModified = true;
			if ( Modified != null )
				Modified ( this, EventArgs.Empty );
			// Listeners run before this write, so they see the new value while the file may still
			// hold the old one.
			Save ();
		}

		public event EventHandler Modified;
		
		public string DefaultDir {
			get { return _defaultDir;}
			set { _defaultDir = value; NotifyModifiedListeners(); }
		}

		public string Language {
			get { return _lang; }
			// When Util.IsStringEmpty reports the value as empty, the language resets to "en".
			set { if ( !Util.IsStringEmpty (value) )
					_lang = value;
				else
					_lang = "en";
				NotifyModifiedListeners();
			}
		}
	}

}
