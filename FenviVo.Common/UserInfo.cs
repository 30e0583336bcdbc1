/*
 * Holds user account data. Credentials is a login and password pair that can be written to and
 * read from a credentials XML element. User adds the challenge bytes sent to that user, and
 * UserInfo adds an identifier and profile fields. Credentials.ToXmlNode writes the same
 * credentials/login and credentials/password layout that the XML constructor reads back.
 */
using System;
using System.Xml;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class Credentials
	{
		protected string _login = "";
		protected string _password = "";

		public Credentials()
		{
		}

		public Credentials(string login, string password)
		{
			_login = login;
			_password = password;
		}

		/// <summary>
		/// Expects a document whose root is credentials; LoadXml throws on malformed XML, and
		/// nothing here catches it.
		/// </summary>
		public Credentials(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			_login = Util.GetXmlNodeData(doc, "/credentials/login");
			_password = Util.GetXmlNodeData(doc, "/credentials/password");
		}

		public bool ToXmlNode(XmlDocument doc, XmlNode parent)
		{
			XmlNode root = doc.CreateElement("credentials");
			parent.AppendChild(root);
			XmlNode node = doc.CreateElement("login");
			node.InnerText = _login;
			root.AppendChild(node);
			node = doc.CreateElement("password");
			node.InnerText = _password;
			root.AppendChild(node);
			return true;
		}

		public string Login
		{
			get { return _login; }
			set { _login = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}
	}

	/// <summary>
	/// A user as the Authenticator knows it: credentials and the challenge sent to the user.
	/// </summary>
	public class User : Credentials
	{
		private byte[] _challenge = null;

		public User(string login, string password) : base(login, password)
		{
		}

		/// <summary>
		/// Copies login and password from the given user and keeps a reference to the challenge
		/// array itself, not a copy.
		/// </summary>
		public User(User user, byte[] challenge) : base(user.Login, user.Password)
		{
			_challenge = challenge;
		}

		public byte[] Challenge
		{
			get { return _challenge; }
		}
	}

	public class UserInfo : Credentials
	{
		/// <summary>
		/// Numeric values are fixed explicitly; Yield.ToXmlNode writes eServiceType as its number,
		/// e.g. premium as "2".
		/// </summary>
		public enum eServiceType { basic = 0, advanced = 1, premium = 2 }
		public enum eLevel { User = 0 }
		public enum eAccessType { Private = 0, Public = 1 }
		public enum eGender { Unspecified = 0, Male = 1, Female = 2 }

		/// <summary>
		/// Guid.Empty until set through the constructor or the Guid property.
		/// </summary>
		private Guid _guid = Guid.Empty;

		public UserInfo()
		{
		}

		public UserInfo(string login, string password, Guid guid) : base(login, password)
		{
			_guid = guid;
		}

		public Guid Guid
		{
			get { return _guid; }
			set { _guid = value; }
		}

		private eLevel _level = eLevel.User;
		public eLevel Level
		{
			get { return _level; }
			set { _level = value; }
		}

		private eAccessType _accessType = eAccessType.Private;
		public eAccessType AccessType
		{
			get { return _accessType; }
			set { _accessType = value; }
		}

		private string _firstName = "";
		public string FirstName
		{
			get { return _firstName; }
			set { _firstName = value; }
		}

		private string _lastName = "";
		public string LastName
		{
			get { return _lastName; }
			set { _lastName = value; }
		}

		private string _email = "";
		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		private eGender _gender = eGender.Unspecified;
		public eGender Gender
		{
			get { return _gender; }
			set { _gender = value; }
		}

		private string _country = "";
		public string Country
		{
			get { return _country; }
			set { _country = value; }
		}
	}
}
