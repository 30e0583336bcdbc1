/*
 * Extends TcpListener only to expose its protected listening socket through a public Socket
 * property.
 */
using System.Net;
using System.Net.Sockets;

namespace FenviVo.Net
{
	public class TcpListenerEx : TcpListener
	{
		public TcpListenerEx(IPEndPoint localEP) : base(localEP)
		{}

		public TcpListenerEx(IPAddress localIP, int localPort) : base(localIP, localPort)
		{}

		public Socket Socket
		{
			get
			{
				return base.Server;
			}
		}
	}
}
