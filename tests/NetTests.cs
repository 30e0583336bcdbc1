using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
