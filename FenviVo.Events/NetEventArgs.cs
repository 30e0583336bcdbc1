using System;
using System.Net;

namespace FenviVo.Events
{
	public delegate void NetEventHandler(object sender, NetEventArgs e);
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
	public delegate void InternalEventHandler(object sender, InternalEventArgs e);

	/// <summary>
	/// A whole message received from an endpoint.
	/// </summary>
	public class NetEventArgs : EventArgs
	{
		/// <summary>
		/// The array is kept as given, so every handler of the event shares the same bytes.
		/// </summary>
		private byte[] _data;
		private IPEndPoint _endpoint;

		public NetEventArgs(byte[] data, IPEndPoint endpoint)
		{
			_data = data;
			_endpoint = endpoint;
		}

		public byte[] Data
		{
			get { return _data; }
		}

		public IPEndPoint EndPoint
		{
			get { return _endpoint; }
		}
	}

	/// <summary>
	/// Carries no data; the event itself is the signal.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
	}

	public class InternalEventArgs : EventArgs
	{
	}
}
