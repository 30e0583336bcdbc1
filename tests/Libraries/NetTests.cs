using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FenviVo.Events;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	public class MessageAccumulatorTests
	{
		private static byte[] Frame(params byte[] body)
		{
			byte[] data = new byte[4 + body.Length];
			System.BitConverter.GetBytes(body.Length).CopyTo(data, 0);
			body.CopyTo(data, 4);
			return data;
		}

		[Fact]
		public void DeliversMessagesWholeHoweverTheStreamIsCut()
		{
			List<byte[]> got = new List<byte[]>();
			MessageAccumulator acc = new MessageAccumulator(null);
			acc.NetEventHandler += delegate(object s, NetEventArgs e) { got.Add(e.Data); };

			byte[] stream = new byte[0];
			foreach (byte[] f in new[] { Frame(1, 2, 3, 4, 5), Frame(6), Frame(7, 8) })
			{
				byte[] n = new byte[stream.Length + f.Length];
				stream.CopyTo(n, 0);
				f.CopyTo(n, stream.Length);
				stream = n;
			}
			// cuts: inside the first length, inside the first body, then the rest (two messages and
			// the second's length split off the last one)
			int[] cuts = { 2, 7, 14, stream.Length };
			int pos = 0;
			foreach (int cut in cuts)
			{
				acc.Append(stream, pos, cut - pos);
				pos = cut;
			}

			Assert.Equal(3, got.Count);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, got[0]);
			Assert.Equal(new byte[] { 6 }, got[1]);
			Assert.Equal(new byte[] { 7, 8 }, got[2]);
		}
	}
}

namespace FenviVo.Tests
{
	public class TcpCommHandlerTests : ICommHandlerOwner
	{
		private ManualResetEvent _removed = new ManualResetEvent(false);

		public void RemoveFromList(CommHandler handler)
		{
			_removed.Set();
		}

		[Fact]
		public void MessagesArriveWholeBothWaysAndAClosedPeerIsReportedToTheOwner()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			TcpCommHandler client = new TcpCommHandler(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
			client.Owner = this;
			byte[] toClient = null;
			AutoResetEvent clientGot = new AutoResetEvent(false);
			client.NetEventHandler += delegate(object s, NetEventArgs e) { toClient = e.Data; clientGot.Set(); };
			Assert.True(client.Init());

			TcpCommHandlerAsync server = new TcpCommHandlerAsync(new TcpClientEx(listener.AcceptSocket()));
			byte[] toServer = null;
			AutoResetEvent serverGot = new AutoResetEvent(false);
			server.NetEventHandler += delegate(object s, NetEventArgs e) { toServer = e.Data; serverGot.Set(); };
			Assert.True(server.Init());

			byte[] big = new byte[100000];
			new System.Random(1).NextBytes(big);
			Assert.True(client.Send(big));
			Assert.True(serverGot.WaitOne(5000));
			Assert.Equal(big, toServer);

			Assert.True(server.Send(new byte[] { 9, 8, 7 }));
			Assert.True(clientGot.WaitOne(5000));
			Assert.Equal(new byte[] { 9, 8, 7 }, toClient);

			server.UnInit();
			Assert.True(_removed.WaitOne(5000));
			Assert.False(client.IsActive);
			listener.Stop();
		}

		[Fact]
		public void ASendThatFailsLaterClosesTheHandlerAndTheNextSendAnswers()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			TcpClient peer = new TcpClient();
			peer.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
			TcpCommHandlerAsync server = new TcpCommHandlerAsync(new TcpClientEx(listener.AcceptSocket()));
			server.Owner = this;
			// the peer resets the connection
			peer.Client.LingerState = new LingerOption(true, 0);
			peer.Close();
			Thread.Sleep(200);

			Assert.True(server.Send(new byte[] { 1 }));
			Assert.True(_removed.WaitOne(5000));
			Task<bool> next = Task.Run(() => server.Send(new byte[] { 2 }));
			Assert.True(next.Wait(5000), "the next send hangs");
			Assert.False(next.Result);
			Assert.False(server.IsActive);
			listener.Stop();
		}
	}

	public class ConnectivityTests
	{
		[Fact]
		public void LevelsFollowTheHalfRoundtrip()
		{
			Assert.Equal(ConnectivityEventArgs.eLevel.lHigh, new ConnectivityEventArgs(299).Level);
			Assert.Equal(ConnectivityEventArgs.eLevel.lMedium, new ConnectivityEventArgs(300).Level);
			Assert.Equal(ConnectivityEventArgs.eLevel.lLow, new ConnectivityEventArgs(899).Level);
			Assert.Equal(ConnectivityEventArgs.eLevel.lNone, new ConnectivityEventArgs(900).Level);
		}

		private static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// A requester on loopback that answers with an empty page and, when told to, first
		/// connects back to the endpoint in the request and writes OK.
		/// </summary>
		private static HttpListener Requester(int port, bool connectBack)
		{
			HttpListener http = new HttpListener();
			http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			http.Start();
			new Thread(delegate()
			{
				HttpListenerContext ctx = http.GetContext();
				if (connectBack)
				{
					string[] ep = ctx.Request.Url.Query.Substring("?ep=".Length).Split(':');
					using (TcpClient c = new TcpClient(ep[0], int.Parse(ep[1])))
						c.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("OK"), 0, 2);
				}
				ctx.Response.Close();
			}) { IsBackground = true }.Start();
			return http;
		}

		[Fact]
		public void ValidatorSucceedsOnlyWhenTheRequesterConnectsBack()
		{
			int httpPort = FreePort();
			HttpListener http = Requester(httpPort, true);
			ConnectivityValidator ok = new ConnectivityValidator(string.Format("http://127.0.0.1:{0}/?ep=", httpPort), new IPEndPoint(IPAddress.Loopback, FreePort()), 2000);
			Assert.True(ok.ValidateConnectivity());
			http.Stop();

			http = Requester(httpPort, false);
			ConnectivityValidator silent = new ConnectivityValidator(string.Format("http://127.0.0.1:{0}/?ep=", httpPort), new IPEndPoint(IPAddress.Loopback, FreePort()), 1000);
			Assert.False(silent.ValidateConnectivity());
			http.Stop();
		}

		[Fact]
		public void ValidatorAnswersNoWhenTheRequestFails()
		{
			ConnectivityValidator dead = new ConnectivityValidator(string.Format("http://127.0.0.1:{0}/?ep=", FreePort()), new IPEndPoint(IPAddress.Loopback, FreePort()), 1000);
			Task<bool> answer = Task.Run(() => dead.ValidateConnectivity());
			Assert.True(answer.Wait(10000), "no answer");
			Assert.False(answer.Result);
		}
	}
}
