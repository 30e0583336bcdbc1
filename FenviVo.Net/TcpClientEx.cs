/*
 * Extends TcpClient so that an already accepted socket can be adopted, and exposes the underlying
 * socket through Socket.
 */
using System.Net.Sockets;
using System.Net;

namespace FenviVo.Net
{
	public class TcpClientEx : TcpClient
	{
		public TcpClientEx(Socket s)
		{
			base.Client = s;
		}

		public TcpClientEx(IPEndPoint localEP) : base(localEP)
		{}

		public TcpClientEx()
		{}

		public Socket Socket
		{
			get
			{
				return base.Client;
			}
		}
	}
}
