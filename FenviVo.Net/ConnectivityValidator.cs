/*
 * Checks whether a port can be reached from outside. It listens on the endpoint's port on all
 * local addresses and has a web request sent to connRequestUrl followed by the endpoint text. It
 * succeeds only if the first connection that arrives sends the two ASCII bytes "OK". RequesterProc
 * runs on its own thread and, depending on the reply, stops the listener, which unblocks
 * AcceptSocket.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenviVo.Generic;

namespace FenviVo.Net
{
	public class ConnectivityValidator
	{
		private string _connRequestUrl = "";
		private IPEndPoint _ep = null;
		private int _timeout = 0;
		private TcpListenerEx _server = null;
		private AutoResetEvent _connectedEvent = new AutoResetEvent(false);

		public ConnectivityValidator(string connRequestUrl, IPEndPoint ep, int timeout)
		{
			this._connRequestUrl = connRequestUrl;
			this._ep = ep;
			this._timeout = timeout;
		}

		public bool ValidateConnectivity()
		{
			bool ok = false;
			Logger.WriteLog(string.Format("validating connectivity: {0}/{1}", this._ep, this._timeout), Logger.LOG_INET);
			try
			{
                this._server = new TcpListenerEx(IPAddress.Any, this._ep.Port);
				this._server.Start();
				// The listener is started before the requester thread, and that thread also waits
				// half a second, so the port is open when the call back comes.
				new Thread(new ThreadStart(this.RequesterProc)).Start();
				// Blocks until a connection arrives or another thread stops the listener; a stop
				// makes this call throw, and the result stays false.
				Socket socket = this._server.AcceptSocket();
				if (socket != null)
				{
					byte[] buf = new byte[2];
					// A single Receive that returns fewer than two bytes counts as failure.
					ok = (socket.Receive(buf) == buf.Length && System.Text.Encoding.ASCII.GetString(buf) == "OK");
					this._connectedEvent.Set();
					socket.Close();
				}
			} catch (Exception exc)
			{
				Logger.WriteLog(exc.Message, Logger.LOG_INET);
				Logger.WriteLog(exc.StackTrace, Logger.LOG_ERRORS);
			} finally
			{
				try
				{
					if (this._server != null) this._server.Stop();
				} catch (Exception)
				{
				}
				this._server = null;
			}
			Logger.WriteLog(string.Format("connectivity validation succeeded: {0}", ok), Logger.LOG_INET);
			return ok;
		}

		private void RequesterProc()
		{
			try
			{
				Thread.Sleep(500);
				WebClient c = new WebClient();
				byte[] bt = c.DownloadData(string.Format("{0}{1}", this._connRequestUrl, this._ep.ToString()));
				if (bt.Length > 0)
				{
					if (this._server != null) 
						this._server.Stop();
				}
				else
					if (!this._connectedEvent.WaitOne(this._timeout, false))
					{
						this._server.Stop();
					}
			} 
			catch(Exception) 
			{
				// a request that fails is an answer of "no"
				if (this._server != null)
					this._server.Stop();
			}
		}
	}
}
