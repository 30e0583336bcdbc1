using System;
using System.Text;
using System.Xml;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Net
{
	public delegate void ConnectivityEventHandler(object sender, ConnectivityEventArgs e);

	/// <summary>
	/// A message on the wire: a 2-byte ID, one byte originator type, then a UTF-8 XML body.
	/// A message built from bytes that do not parse is not valid.
	/// </summary>
	public abstract class NetMessage
	{
		/// <summary>
		/// These numbers go on the wire as the first two bytes of each message.
		/// </summary>
		public enum Messages : ushort
		{
			PingReq				= 1,
			PingReply			= 2,
			RegistrationReq		= 3,
			RegistrationResp	= 4,
			AuthenticationReq	= 5,
			AuthenticationResp	= 6,
			PermissionReq		= 7,
			PermissionResp		= 8,
			GrabberReport		= 9
		}

		/// <summary>
		/// Two bytes of ID and one byte of originator type.
		/// </summary>
		private const int HEADER_LENGTH = 3;

		private Messages			_id;
		private eOriginatorType		_originatorType = eOriginatorType.undefined;
		/// <summary>
		/// Only the parsing constructor sets this to false.
		/// </summary>
		private bool				_isValid = true;

		protected NetMessage(Messages id, eOriginatorType originatorType)
		{
			_id = id;
			_originatorType = originatorType;
		}

		protected NetMessage(Messages id, byte[] data)
		{
			_id = id;
			try
			{
				// A wrong ID marks the message invalid, but the header is still read; FromXml runs
				// only for a matching ID.
				_isValid = (ExtractID(data) == (ushort)id);
				// Data shorter than three bytes throws here and ends up as an invalid message.
				_originatorType = (eOriginatorType)data[2];
				XmlDocument doc = new XmlDocument();
				// No external DTD or entity is fetched while parsing received bytes.
				doc.XmlResolver = null;
				doc.LoadXml(Encoding.UTF8.GetString(data, HEADER_LENGTH, data.Length - HEADER_LENGTH));
				if (_isValid)
					FromXml(doc.DocumentElement);
			}
			catch (Exception ex)
			{
				// Any exception, including one from a subclass's FromXml on a missing or bad
				// element, makes the message invalid. Fields not yet read keep their defaults.
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				_isValid = false;
			}
		}

		/// <summary>
		/// Null or fewer than two bytes give 0, which is no message ID.
		/// </summary>
		public static ushort ExtractID(byte[] data)
		{
			return (data != null && data.Length >= 2) ? BitConverter.ToUInt16(data, 0) : (ushort)0;
		}

		public byte[] ToByteArray()
		{
			XmlDocument doc = new XmlDocument();
			// Every body has a msg root element.
			doc.LoadXml("<msg></msg>");
			ToXml(doc, doc.DocumentElement);
			byte[] body = Encoding.UTF8.GetBytes(doc.OuterXml);
			byte[] data = new byte[HEADER_LENGTH + body.Length];
			// Both ends use BitConverter and so the machine's byte order. On a little-endian
			// machine PingReq = 1 goes as 01 00.
			Util.CopyArray(BitConverter.GetBytes((ushort)_id), 0, data, 0, 2);
			data[2] = (byte)_originatorType;
			Util.CopyArray(body, 0, data, HEADER_LENGTH, body.Length);
			return data;
		}

		protected abstract void ToXml(XmlDocument doc, XmlNode root);

		protected abstract void FromXml(XmlNode root);

		public bool IsValid
		{
			get { return _isValid; }
		}

		public eOriginatorType OriginatorType
		{
			get { return _originatorType; }
		}
	}

	/// <summary>
	/// Carries the time it was sent, which the reply echoes, so the round trip can be measured.
	/// A request made without a time takes the time of each sending.
	/// </summary>
	public class PingReq : NetMessage
	{
		protected long _ticks = 0;

		public PingReq(eOriginatorType originatorType) : base(Messages.PingReq, originatorType) {}

		public PingReq(byte[] data) : base(Messages.PingReq, data) {}

		protected PingReq(Messages id, eOriginatorType originatorType, long ticks) : base(id, originatorType)
		{
			_ticks = ticks;
		}

		protected PingReq(Messages id, byte[] data) : base(id, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			// A ticks of 0 takes the time of serialising, so each resend carries a new time. A
			// reply copies the ticks it was given.
			Util.AddXmlNode(root, "ticks", (_ticks != 0) ? _ticks : DateTime.Now.Ticks);
		}

		protected override void FromXml(XmlNode root)
		{
			// long.Parse throws on a missing or bad value, which makes the message invalid.
			_ticks = long.Parse(Util.GetXmlNodeData(root, "ticks"));
		}

		public long Ticks
		{
			get { return _ticks; }
		}
	}

	public class PingReply : PingReq
	{
		public PingReply(eOriginatorType originatorType, long ticks) : base(Messages.PingReply, originatorType, ticks) {}

		public PingReply(byte[] data) : base(Messages.PingReply, data) {}
	}

	public class RegistrationReq : NetMessage
	{
		/// <summary>
		/// An empty user until a constructor sets one.
		/// </summary>
		private UserInfo _user = new UserInfo();

		public RegistrationReq(eOriginatorType originatorType, UserInfo user) : base(Messages.RegistrationReq, originatorType)
		{
			_user = user;
		}

		public RegistrationReq(byte[] data) : base(Messages.RegistrationReq, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			// The credentials element comes first; FromXml reads it back as credentials/login and
			// credentials/password.
			_user.ToXmlNode(doc, root);
			Util.AddXmlNode(root, "guid", _user.Guid);
			Util.AddXmlNode(root, "access_type", (int)_user.AccessType);
			Util.AddXmlNode(root, "first_name", _user.FirstName);
			Util.AddXmlNode(root, "last_name", _user.LastName);
			Util.AddXmlNode(root, "email", _user.Email);
			Util.AddXmlNode(root, "gender", (int)_user.Gender);
			Util.AddXmlNode(root, "country", _user.Country);
		}

		protected override void FromXml(XmlNode root)
		{
			// new Guid throws on a missing or bad guid, which makes the message invalid.
			_user = new UserInfo(Util.GetXmlNodeData(root, "credentials/login"), Util.GetXmlNodeData(root, "credentials/password"), new Guid(Util.GetXmlNodeData(root, "guid")));
			// The cast does not check the number against the enum's values.
			_user.AccessType = (UserInfo.eAccessType)Util.GetXmlNodeData(root, "access_type", 0);
			_user.FirstName = Util.GetXmlNodeData(root, "first_name");
			_user.LastName = Util.GetXmlNodeData(root, "last_name");
			_user.Email = Util.GetXmlNodeData(root, "email");
			_user.Gender = (UserInfo.eGender)Util.GetXmlNodeData(root, "gender", 0);
			_user.Country = Util.GetXmlNodeData(root, "country");
		}

		public UserInfo User
		{
			get { return _user; }
		}
	}

	public class RegistrationResp : NetMessage
	{
		protected eUserAccountStatus	_status = eUserAccountStatus.Inactive;
		protected string				_errorDescription = "";

		public RegistrationResp(eOriginatorType originatorType, eUserAccountStatus status, string errorDescription) : base(Messages.RegistrationResp, originatorType)
		{
			_status = status;
			_errorDescription = errorDescription;
		}

		public RegistrationResp(byte[] data) : base(Messages.RegistrationResp, data) {}

		protected RegistrationResp(Messages id, eOriginatorType originatorType, eUserAccountStatus status, string errorDescription) : base(id, originatorType)
		{
			_status = status;
			_errorDescription = errorDescription;
		}

		protected RegistrationResp(Messages id, byte[] data) : base(id, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			Util.AddXmlNode(root, "status", _status);
			Util.AddXmlNode(root, "error", _errorDescription);
		}

		/// <summary>
		/// Enum.Parse accepts a name or a number and throws on anything else, which makes the
		/// message invalid.
		/// </summary>
		protected override void FromXml(XmlNode root)
		{
			_status = (eUserAccountStatus)Enum.Parse(typeof(eUserAccountStatus), Util.GetXmlNodeData(root, "status"));
			_errorDescription = Util.GetXmlNodeData(root, "error");
		}

		public eUserAccountStatus UserAccountStatus
		{
			get { return _status; }
		}

		public string ErrorDescription
		{
			get { return _errorDescription; }
		}
	}

	/// <summary>
	/// Signs in with the login, a fresh challenge and the response made from the password and
	/// that challenge; the password itself is not sent.
	/// </summary>
	public class AuthenticationReq : NetMessage
	{
		private string _login = "";
		private byte[] _challenge = null;
		private byte[] _challengeResponse = null;

		public AuthenticationReq(eOriginatorType originatorType, Credentials user) : base(Messages.AuthenticationReq, originatorType)
		{
			_login = user.Login;
			// A new 16-byte challenge for each request, taken from a new GUID.
			_challenge = Guid.NewGuid().ToByteArray();
			_challengeResponse = Authenticator.CreateChallengeResponse(user.Password, _challenge);
		}

		public AuthenticationReq(byte[] data) : base(Messages.AuthenticationReq, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			Util.AddXmlNode(root, "login", _login);
			// Both arrays go as hex text and are read back with HexString2ByteArray.
			Util.AddXmlNode(root, "challenge", Util.ByteArray2HexString(_challenge));
			Util.AddXmlNode(root, "response", Util.ByteArray2HexString(_challengeResponse));
		}

		protected override void FromXml(XmlNode root)
		{
			_login = Util.GetXmlNodeData(root, "login");
			_challenge = Util.HexString2ByteArray(Util.GetXmlNodeData(root, "challenge"));
			_challengeResponse = Util.HexString2ByteArray(Util.GetXmlNodeData(root, "response"));
		}

		public string Login
		{
			get { return _login; }
		}

		public byte[] Challenge
		{
			get { return _challenge; }
		}

		public byte[] ChallengeResponse
		{
			get { return _challengeResponse; }
		}
	}

	/// <summary>
	/// Adds the result to a registration response, so it also carries the account status and error
	/// text.
	/// </summary>
	public class AuthenticationResp : RegistrationResp
	{
		/// <summary>
		/// Failed unless a constructor or FromXml sets it.
		/// </summary>
		private eAuthenticationResult _result = eAuthenticationResult.Failed;

		public AuthenticationResp(eOriginatorType originatorType, eAuthenticationResult result, eUserAccountStatus status, string errorDescription) : base(Messages.AuthenticationResp, originatorType, status, errorDescription)
		{
			_result = result;
		}

		public AuthenticationResp(byte[] data) : base(Messages.AuthenticationResp, data) {}

		protected override void ToXml(XmlDocument doc, XmlNode root)
		{
			// The base writes status and error first; FromXml reads them in the same order.
			base.ToXml(doc, root);
			Util.AddXmlNode(root, "result", _result);
		}

		protected override void FromXml(XmlNode root)
		{
			base.FromXml(root);
			_result = (eAuthenticationResult)Enum.Parse(typeof(eAuthenticationResult), Util.GetXmlNodeData(root, "result"));
		}

		public eAuthenticationResult Result
		{
			get { return _result; }
		}
	}
}
