/*
 * Holds an alert (type, subject, message, optional icon, command, URL, display duration and
 * recipient logins) and converts it to and from XML. ToXmlNode appends an alert element with one
 * child per field, writing the icon as hex and nesting the recipients under a recipients element.
 * The string constructor parses that same layout back, so the element names in both methods must
 * stay matched. Constructors set the fields, and read-only properties expose them.
 */
using System;
using System.Collections;
using System.Xml;

using FenviVo.Generic;

namespace FenviVo.Common
{
	public class Alert
	{
		private ActivityEvent.eType	_type			= ActivityEvent.eType.generic;

		/// <summary>
		/// The parameterless and XML constructors keep this empty list. The other constructors
		/// replace it with the caller's own list, so later changes the caller makes show through
		/// Recipients.
		/// </summary>
		private ArrayList			_recipients		= new ArrayList();
		private string				_subject		= "";
		private	string				_msg			= "";
		private byte[]				_icon			= null;

		private string				_command		= "";
		private string				_url			= "";

		/// <summary>
		/// FromXmlNode passes the same 10000 as the default when reading the duration.
		/// </summary>
		private int					_duration		= 10000;

		public Alert()
		{			
		}

		public Alert( ActivityEvent.eType type, ArrayList recipients, string subject, string msg, byte[] icon, int duration )
		{
			_type			= type;
			_recipients		= recipients;
			_subject		= subject;
			_msg			= msg;
			_icon			= icon;
			_duration		= duration;
		}

		public Alert( ActivityEvent.eType type, ArrayList recipients, string subject, string msg, byte[] icon, int duration, string command, string url )
		{
			_type			= type;
			_recipients		= recipients;
			_subject		= subject;
			_msg			= msg;
			_icon			= icon;
			_duration		= duration;

			_command		= command;
			_url			= url;
		}

		public Alert( string xml )
		{
			FromXmlNode( xml );
		}

		public ActivityEvent.eType Type
		{
			get
			{
				return _type;
			}
		}

		public ArrayList Recipients
		{
			get
			{
				return _recipients;
			}
		}

		public string Subject
		{
			get
			{
				return _subject;
			}
		}

		public string Message
		{
			get
			{
				return _msg;
			}
		}

		public byte[] Icon
		{
			get
			{
				return _icon;
			}
		}

		public string Command
		{
			get
			{
				return _command;
			}
		}

		public string Url
		{
			get
			{
				return _url;
			}
		}

		public int Duration
		{
			get
			{
				return _duration;
			}
		}

		public override string ToString()
		{
			return string.Format( "Alert: type: {0}, subj: {1}, msg: {2}, cmd: {3}, url: {4}, duration: {5}", _type, _subject, _msg, _command, _url, _duration );
		}

		/// <summary>
		/// Logs and returns false if anything throws, for example when the recipients list holds a
		/// non-string item and the foreach cast fails. The alert element is appended to parent
		/// first, so a partly filled node can remain in the document after a failure.
		/// </summary>
		public bool ToXmlNode( XmlDocument doc, XmlNode parent )
		{
			// create node
			XmlNode		sNode;
			XmlNode		sChild;
			XmlNode		sRecipsNode;

			try
			{
				sNode					= doc.CreateElement( @"alert" );
				parent.AppendChild( sNode );

				sChild					= null;

				// create type
				sChild					= doc.CreateElement( @"type" );
				// Written as the integer value of the type and cast back to the enum in
				// FromXmlNode.
				sChild.InnerText		= ((int)_type).ToString();
				sNode.AppendChild( sChild );

				// create subject
				sChild					= doc.CreateElement( @"subject" );
				sChild.InnerText		= _subject;
				sNode.AppendChild( sChild );

				// create msg
				sChild					= doc.CreateElement( @"msg" );
				sChild.InnerText		= _msg;
				sNode.AppendChild( sChild );
			
				// create cmd
				sChild					= doc.CreateElement( @"cmd" );
				sChild.InnerText		= _command;
				sNode.AppendChild( sChild );

				// create url
				sChild					= doc.CreateElement( @"url" );
				sChild.InnerText		= _url;
				sNode.AppendChild( sChild );

				// create icon
				sChild					= doc.CreateElement( @"icon" );
				sChild.InnerText		= Util.ByteArray2HexString( _icon, @"" );
				sNode.AppendChild( sChild );
				
				// create duration
				sChild					= doc.CreateElement( @"duration" );
				sChild.InnerText		= _duration.ToString();
				sNode.AppendChild( sChild );

				// create recipients
				sRecipsNode				= doc.CreateElement( @"recipients" );
				sNode.AppendChild( sRecipsNode );

				foreach( string user in _recipients )
				{
					sChild				= doc.CreateElement( @"recipient" );
					sChild.InnerText	= user;
					sRecipsNode.AppendChild( sChild );
				}
				return true;
			}
			catch( Exception e )
			{
				Logger.WriteLog( e.Message, Logger.LOG_ERRORS );
				Logger.WriteLog( e.StackTrace, Logger.LOG_ERRORS );

				return false;
			}
		}

		/// <summary>
		/// Reads the first five fields relative to the document's first node, but the icon and
		/// recipients through absolute /alert paths. The text is therefore expected to start
		/// directly with the alert element.
		/// </summary>
		private void FromXmlNode( string xml )
		{
			try
			{
				XmlDocument			doc			= new XmlDocument();
				doc.LoadXml( xml );

				// extract type
				_type							= (ActivityEvent.eType)Util.GetXmlNodeData( doc.FirstChild, @"type", 0 );

				// extract subject
				_subject						= Util.GetXmlNodeData( doc.FirstChild, @"subject" );

				// extract msg
				_msg							= Util.GetXmlNodeData( doc.FirstChild, @"msg" );

				// extract cmd
				_command						= Util.GetXmlNodeData( doc.FirstChild, @"cmd" );

				// extract url
				_url							= Util.GetXmlNodeData( doc.FirstChild, @"url" );

				// extract icon
				_icon							= Util.HexString2ByteArray( Util.GetXmlNodeData( doc, @"/alert/icon" ) );

				// extract duration
				_duration						= Util.GetXmlNodeData( doc.FirstChild, @"duration", 10000 );

				// extract recipients
				XmlNodeList			sRecipList	= doc.SelectNodes( @"/alert/recipients/recipient" );

				foreach( XmlNode user in sRecipList )
				{
					// Recipients are appended to the existing list in document order, and
					// duplicates are kept.
					_recipients.Add( user.InnerText );
				}
			}
			catch( Exception e )
			{
				Logger.WriteLog( e.Message, Logger.LOG_ERRORS );
				Logger.WriteLog( e.StackTrace, Logger.LOG_ERRORS );
				// Errors are logged and rethrown, so new Alert(xml) fails instead of returning a
				// partly filled alert.
				throw;
			}
		}
	}
}
