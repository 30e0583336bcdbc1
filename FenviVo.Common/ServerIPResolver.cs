/*
 * Looks up a server's endpoints from an XML document fetched by URL, with the user's login
 * appended to the URL. The base constructor builds the URL; each derived constructor then names
 * its server element and calls Resolve. Resolve reads that element's ip/address and ip/port,
 * resolves the address through DNS, and pairs each returned address with the single port. Any
 * failure is logged and replaced by one loopback endpoint on port 1234, so IP is non-null once a
 * derived constructor has run.
 */
using System;
using System.Net;
using System.Xml;

using FenviVo.Generic;

namespace FenviVo.Common
{
	public abstract class ServerIPResolver
	{
		protected const string			NODE_SERVER = "server";
		protected const string			NODE_PRESENCE = "presence";
		protected const string			NODE_DEDICATED = "dedicated";
		protected const string			NODE_MEDIA = "media";
		protected const string			NODE_MOBILE_MEDIA_BROADCASTER = "mobile_media_broadcaster";
		protected const string			NODE_MOBILE_MEDIA_CLIENT = "mobile_media_client";
		protected const string			NODE_IP = "ip";
		protected const string			NODE_ADDRESS = "address";
		protected const string			NODE_PORT = "port";

		protected string				_url = "http://streaming.example/sys/ip.xml?user=";
		protected string				_server = "";

		protected IPEndPoint[]			_ip = null;

		protected ServerIPResolver(string url, string user)
		{
			// A null or empty URL keeps the built-in default; either way the undecorated login is
			// appended, so a supplied URL must end where the user value belongs.
			if (url != null && !url.Equals(""))
			{
				_url = url;
			}

			_url += Util.UndecorateLogin(user);
		}

		protected ServerIPResolver(string user)
		{
			// Always uses the built-in URL with the undecorated login appended.
			_url += Util.UndecorateLogin(user);
		}

		/// <summary>
		/// Always returns true; a caller can detect failure only by the loopback endpoint left in
		/// IP.
		/// </summary>
		protected bool Resolve()
		{
			try
			{
				XmlDocument xmlIP = new XmlDocument();
				xmlIP.Load(_url);
				XmlNode server = Util.GetXmlNode(xmlIP, NODE_SERVER);
				// The address path is relative to the server node, for example presence/ip/address
				// for PresenceServer.
				IPAddress[] ip = Dns.GetHostByName(Util.GetXmlNodeData(server, _server + "/ip/address")).AddressList;
				_ip = new IPEndPoint[ip.Length];
				for (int i = 0; i < _ip.Length; i++)
				{
					// The port is parsed again for each address; a host that resolves to two
					// addresses with port 15000 yields two endpoints, both on 15000.
					this._ip[i] = new IPEndPoint(ip[i], int.Parse(Util.GetXmlNodeData(server, _server + "/ip/port")));
					Logger.WriteLog(string.Format("IP resolver {0}: resolved - {1}", _server, this._ip[i]), Logger.LOG_INET);
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
				try
				{
					this._ip = new IPEndPoint[]{new IPEndPoint(IPAddress.Loopback, 1234)};
				}
				catch (Exception)
				{
				}
			}
			
			return true;
		}

		public IPEndPoint[] IP
		{
			get { return _ip; }
		}
	}
	
	public class DedicatedServer: ServerIPResolver
	{
		public DedicatedServer(string url, string user) : base(url, user)
		{
			// _server must be set before Resolve runs, because the base constructor has already
			// run with it still empty.
			this._server = NODE_DEDICATED;
			Resolve();
		}

		public DedicatedServer(string user) : base(user)
		{
			this._server = NODE_DEDICATED;
			Resolve();
		}
	}

	public class PresenceServer: ServerIPResolver
	{
		public PresenceServer(string url, string user) : base(url, user)
		{
			this._server = NODE_PRESENCE;
			Resolve();
		}

		public PresenceServer(string user) : base(user)
		{
			this._server = NODE_PRESENCE;
			Resolve();
		}
	}

	public class MediaServer : ServerIPResolver
	{
		public MediaServer(string url, string user) : base(url, user)
		{
			this._server = NODE_MEDIA;
			Resolve();
		}

		public MediaServer(string user) : base(user)
		{
			this._server = NODE_MEDIA;
			Resolve();
		}
	}

	public class MobileMediaServerBroadcasterSide : ServerIPResolver
	{
		public MobileMediaServerBroadcasterSide(string url, string user) : base(url, user)
		{
			this._server = NODE_MOBILE_MEDIA_BROADCASTER;
			Resolve();
		}

		public MobileMediaServerBroadcasterSide(string user) : base(user)
		{
			this._server = NODE_MOBILE_MEDIA_BROADCASTER;
			Resolve();
		}
	}

	public class MobileMediaServerClientSide : ServerIPResolver
	{
		public MobileMediaServerClientSide(string url, string user) : base(url, user)
		{
			this._server = NODE_MOBILE_MEDIA_CLIENT;
			Resolve();
		}

		public MobileMediaServerClientSide(string user) : base(user)
		{
			this._server = NODE_MOBILE_MEDIA_CLIENT;
			Resolve();
		}
	}
}
