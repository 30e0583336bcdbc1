/*
 * Holds the reporter's settings (a connection string, an SMTP host with its credentials, and a
 * recipient string) and persists them as an XML file rooted at reporter. Load parses the file and
 * passes its text to FromXmlNode; if the file is missing, it writes the current values through
 * Init and Save. Save rebuilds the document through ToXmlNode and overwrites the file. Setters
 * raise a modified flag that a successful Save clears, and the finalizer saves while it is still
 * set.
 */
using System;
using System.Text;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
/// <summary>
/// Summary description for Settings.
/// </summary>
	public class ReporterSettings
	{
		// file name
		private string				_fileName = "";

		// modified flag
		private bool				_isModified = false;

		private string				_dbConnString = "";

		// smtp server host
		private string				_smtpHost = "";
		/// <summary>
		/// Replaced by a new instance on each FromXmlNode call; SmtpCredentials hands out this
		/// instance, and edits made through it do not set the modified flag, so Save must be called
		/// explicitly.
		/// </summary>
		private Credentials			_smtpCredentials = new Credentials();

		// recipients
		private string				_recipients = "";

		public ReporterSettings(string file)
		{
			// A null or empty name falls back to reporter.xml, relative to the current directory.
			_fileName = ((file == null) || (file.Equals(""))) ? "reporter.xml" : file;
		}     
   
		~ReporterSettings()
		{
			if (_isModified) Save();	
		}

		public bool LoadFromXml(string xml)
		{
			return FromXmlNode(xml);
		}
		
		public bool Load()
		{
			bool res = false;

			XmlDocument doc = new XmlDocument();

			// A missing file makes Load write the current values and report Save's result.
			if (System.IO.File.Exists(_fileName))
			{
				try
				{
					XmlTextReader reader = new XmlTextReader(_fileName);
					try { doc.Load(reader); }
					finally { reader.Close(); }

					// The parsed document's text is reparsed by FromXmlNode, so LoadFromXml and
					// Load share one reader.
					res = FromXmlNode(doc.InnerXml);
				}
				catch (Exception ex)
				{
					Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
					Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
				}
			}
			else res = Init();

			return res;
		}


		public bool Save()
		{
			bool res = false;

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<reporter></reporter>");

				res = ToXmlNode(doc, doc.DocumentElement);

				if (res)
				{
					XmlTextWriter writer = new XmlTextWriter(_fileName, Encoding.UTF8);
					try { doc.Save(writer); }
					finally { writer.Close(); }
					// Cleared only after the file write succeeds, so a failed Save leaves the flag
					// set for the finalizer.
					_isModified = false;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}


		private bool FromXmlNode(string xml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);

				_dbConnString		= Util.GetXmlNodeData(doc, "/reporter/db_conn_string", "");
				
				_smtpHost			= Util.GetXmlNodeData(doc, "/reporter/smtp/host", "");
				// The credentials element's OuterXml goes to the Credentials constructor; an
				// exception here skips the recipients and returns false, after the connection
				// string and host were already assigned.
				_smtpCredentials	= new Credentials(Util.GetXmlNode(doc, "/reporter/smtp/credentials").OuterXml);

				// Read without a default argument, unlike the two string fields above.
				_recipients			= Util.GetXmlNodeData(doc, "/reporter/mail_recipients");
				
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}
			return false;
		}

		
		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			bool res = false;

			try
			{
				XmlNode node = null;

				node = doc.CreateElement("db_conn_string");
				node.InnerText = _dbConnString;
				parent.AppendChild(node);

				XmlNode smtp = doc.CreateElement("smtp");
				parent.AppendChild(smtp);

				node = doc.CreateElement("host");
				node.InnerText = _smtpHost;
				smtp.AppendChild(node);
				// Credentials appends its own nodes under the smtp element, after host, which is
				// where FromXmlNode reads them from.
				_smtpCredentials.ToXmlNode(doc, smtp);

				node = doc.CreateElement("mail_recipients");
				node.InnerText = _recipients;
				parent.AppendChild(node);

				res = true;
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}

		private bool Init()
		{
			bool res = false;

			try
			{
				res = Save();
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			return res;
		}

		public string DBConnString
		{
			get { return _dbConnString; }

			set
			{
				// Null is stored as an empty string, so the element text is never null.
				_dbConnString = (value == null) ? "" : value;
				_isModified = true;
			}
		}

		public string SmtpHost
		{
			get { return _smtpHost; }

			set
			{
				// Same null-to-empty rule as DBConnString.
				_smtpHost = (value == null) ? "" : value;
				_isModified = true;
			}
		}

		public string Recipients
		{
			get { return _recipients; }
			set
			{
				// Same null-to-empty rule, so ToXmlNode writes empty text when no recipients are
				// set.
				_recipients = (value == null) ? "" : value;
				_isModified = true;
			}
		}

		public Credentials SmtpCredentials
		{
			get { return _smtpCredentials; }
		}
	}
}
