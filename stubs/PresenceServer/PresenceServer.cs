// Stand-in for the product's presence server: accepts grabbers on the dedicated port, answers
// pings, registers and signs in users kept in users.xml, reports their account status, answers
// permission requests and logs grabber reports. Over HTTP on the presence port it serves the files
// beside its settings file (ip.xml, client_settings.xml), where users.xml is kept too. Everything
// listens on 127.0.0.1.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;
using FenviVo.Net;

namespace FenviVo.PresenceServer
{
	public class PresenceServer : ICommHandlerOwner
	{
		private string _folder;
		private string _usersFile;
		private PresenceServerSettings _settings;
		private TcpListenerEx _listener;
		private HttpListener _http;
		private Hashtable _users = Hashtable.Synchronized(new Hashtable());
		private Hashtable _signedIn = Hashtable.Synchronized(new Hashtable());
		private ArrayList _handlers = ArrayList.Synchronized(new ArrayList());
		private XmlDocument _usersDoc = new XmlDocument();

		public static void Main(string[] args)
		{
			PresenceServer server = new PresenceServer(Path.Combine(Util.WorkingDir, "presence_server.xml"));
			server.Start();
			Console.WriteLine("presence server: http on {0}, grabbers on {1}", server._settings.PresencePort, server._settings.DedicatedPort);
			Thread.Sleep(Timeout.Infinite);
		}

		public PresenceServer(string settingsFile)
		{
			_folder = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
			_usersFile = Path.Combine(_folder, "users.xml");
			_settings = new PresenceServerSettings(settingsFile);
			_settings.Load();
			if (File.Exists(_usersFile))
				_usersDoc.Load(_usersFile);
			else
				_usersDoc.LoadXml("<users></users>");
			foreach (XmlElement user in _usersDoc.DocumentElement.ChildNodes)
				_users[user.GetAttribute("login")] = new User(user.GetAttribute("login"), user.GetAttribute("password"));
		}

		public void Start()
		{
			_listener = new TcpListenerEx(IPAddress.Loopback, _settings.DedicatedPort);
			_listener.Start();
			new Thread(new ThreadStart(AcceptProc)) { IsBackground = true }.Start();

			_http = new HttpListener();
			_http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", _settings.PresencePort));
			_http.Start();
			new Thread(new ThreadStart(HttpProc)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Stops listening and drops the grabbers' connections.
		/// </summary>
		public void Stop()
		{
			_listener.Stop();
			_http.Stop();
			foreach (TcpCommHandler handler in _handlers.ToArray())
				handler.UnInit();
		}

		private void AcceptProc()
		{
			try
			{
				while (true)
				{
					TcpCommHandler handler = new TcpCommHandler(new TcpClientEx(_listener.AcceptSocket()));
					handler.Owner = this;
					handler.NetEventHandler += new NetEventHandler(OnNetEvent);
					_handlers.Add(handler);
					handler.Init();
				}
			}
			catch (Exception) {}
		}

		private void HttpProc()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = _http.GetContext();
					string file = Path.Combine(_folder, Path.GetFileName(context.Request.Url.AbsolutePath));
					if (File.Exists(file))
					{
						byte[] data = File.ReadAllBytes(file);
						context.Response.ContentType = "text/xml";
						context.Response.OutputStream.Write(data, 0, data.Length);
					}
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			}
			catch (Exception) {}
		}

		public void RemoveFromList(CommHandler handler)
		{
			_handlers.Remove(handler);
			_signedIn.Remove(handler);
		}

		private void OnNetEvent(object sender, NetEventArgs e)
		{
			TcpCommHandler handler = (TcpCommHandler)sender;
			NetMessage reply = null;
			switch (NetMessage.ExtractID(e.Data))
			{
				case (ushort)NetMessage.Messages.PingReq:
					reply = new PingReply(eOriginatorType.Server, new PingReq(e.Data).Ticks);
					break;
				case (ushort)NetMessage.Messages.RegistrationReq:
					reply = Register(new RegistrationReq(e.Data).User);
					break;
				case (ushort)NetMessage.Messages.AuthenticationReq:
					reply = Authenticate(handler, new AuthenticationReq(e.Data));
					break;
				case (ushort)NetMessage.Messages.PermissionReq:
					reply = Permit(handler, new PermissionReq(e.Data).Request);
					break;
				case (ushort)NetMessage.Messages.GrabberReport:
					Console.WriteLine(new GrabberReport(e.Data));
					break;
			}
			if (reply != null)
				handler.Send(reply.ToByteArray());
		}

		private NetMessage Register(UserInfo user)
		{
			lock (_usersDoc)
			{
				if (Util.IsStringEmpty(user.Login) || _users.Contains(user.Login))
					return new RegistrationResp(eOriginatorType.Server, eUserAccountStatus.Rejected, string.Format("The user name {0} is taken", Util.UndecorateLogin(user.Login)));
				XmlElement node = _usersDoc.CreateElement("user");
				node.SetAttribute("login", user.Login);
				node.SetAttribute("password", user.Password);
				node.SetAttribute("created", DateTime.UtcNow.ToString("o"));
				node.SetAttribute("disabled", "False");
				_usersDoc.DocumentElement.AppendChild(node);
				_usersDoc.Save(_usersFile);
				_users[user.Login] = new User(user.Login, user.Password);
			}
			Console.WriteLine("registered {0}", user.Login);
			return new RegistrationResp(eOriginatorType.Server, eUserAccountStatus.Active, "");
		}

		private NetMessage Authenticate(TcpCommHandler handler, AuthenticationReq req)
		{
			Authenticator authenticator = new Authenticator(_users);
			if (!authenticator.SetChallenge(req.Login, req.Challenge) || !authenticator.Authenticate(req.Login, req.ChallengeResponse))
				return new AuthenticationResp(eOriginatorType.Server, eAuthenticationResult.Failed, eUserAccountStatus.Inactive, "Wrong user name or password");
			_signedIn[handler] = req.Login;
			Console.WriteLine("signed in {0}", req.Login);
			return new AuthenticationResp(eOriginatorType.Server, eAuthenticationResult.Successful, Status(req.Login), "");
		}

		/// <summary>
		/// Disabled when marked so in the users file, expired after the free days, else active.
		/// </summary>
		private eUserAccountStatus Status(string login)
		{
			XmlElement node = (XmlElement)_usersDoc.DocumentElement.SelectSingleNode(string.Format("user[@login='{0}']", login.Replace("'", "")));
			if (bool.Parse(node.GetAttribute("disabled")))
				return eUserAccountStatus.Disabled;
			if (DateTime.Parse(node.GetAttribute("created")).ToUniversalTime().AddDays(_settings.FreeServiceDays) < DateTime.UtcNow)
				return eUserAccountStatus.Expired;
			return eUserAccountStatus.Active;
		}

		private NetMessage Permit(TcpCommHandler handler, PermissionRequest request)
		{
			string login = (string)_signedIn[handler];
			bool success = login != null && Status(login) == eUserAccountStatus.Active;
			Console.WriteLine("{0}: {1}", request, success);
			return new PermissionResp(eOriginatorType.Server, new PermissionResponse(request.Cam, success,
				success ? "" : "Not allowed: sign in with an account in service", success ? PermissionResponse.eLevel.full : PermissionResponse.eLevel.none, request.Action));
		}
	}
}
