/*
 * Rebuilds length-prefixed messages from a TCP byte stream, where each message is a 4-byte length
 * in machine byte order followed by that many bytes. Append accepts the stream split at any point,
 * keeps a partial prefix or a partial body between calls, and raises NetEventHandler with each
 * finished message and the endpoint. Reset throws away partial state, and the handlers call it
 * when a connection ends.
 */
using System;
using System.Net;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Net
{
	public class MessageAccumulator
	{
		private const int DATA_LENGTH_PART = 4;

		protected byte[] _buffer = null;

		protected int _currentPos = 0;

		private int _expectedLength = 0;

		private byte[] _lengthPart = new byte[DATA_LENGTH_PART];

		private int _lengthPos = 0;

		protected IPEndPoint _endpoint = null;

		public event NetEventHandler NetEventHandler;

		public MessageAccumulator(IPEndPoint endpoint)
		{
			this._endpoint = endpoint;
		}

		/// <summary>
		/// Delivers every message the chunk completes; true when the chunk ends on a message
		/// boundary, with nothing left pending.
		/// </summary>
		public bool Append(byte[] chunk, int index, int length)
		{
			bool delivered = false;
			while (length > 0)
			{
				delivered = false;
				if (this._buffer == null)
				{
					int part = Math.Min(DATA_LENGTH_PART - this._lengthPos, length);
					Util.CopyArray(chunk, index, this._lengthPart, this._lengthPos, part);
					this._lengthPos += part;
					index += part;
					length -= part;
					// Fewer than four prefix bytes have arrived so far; they stay in _lengthPart,
					// and the next call completes the prefix.
					if (this._lengthPos < DATA_LENGTH_PART) return false;
					this._lengthPos = 0;
					this._expectedLength = System.BitConverter.ToInt32(this._lengthPart, 0);
					if (this._expectedLength < 0)
						throw new OverflowException(string.Format("invalid message length {0}", this._expectedLength));
					// The body buffer starts at what this chunk can supply rather than the
					// declared length, so memory grows only as bytes arrive. For example, a length
					// of 10000 with 96 bytes left in the chunk gives a 96-byte buffer.
					this._buffer = new byte[Math.Min(this._expectedLength, Math.Max(length, 0))];
				}
				int missing = Math.Min(length, this._expectedLength - this._currentPos);
				if (this._currentPos + missing > this._buffer.Length)
				{
					// The buffer at least doubles, capped at the declared length. With expected
					// 10000, 96 bytes held and 4096 arriving, missing is 4096 and the new size is
					// min(10000, max(4192, 192)) = 4192.
					long newSize = Math.Min((long)this._expectedLength, Math.Max((long)(this._currentPos + missing), (long)this._buffer.Length * 2));
					byte[] grown = new byte[(int)newSize];
					Util.CopyArray(this._buffer, 0, grown, 0, this._currentPos);
					this._buffer = grown;
				}
				Util.CopyArray(chunk, index, this._buffer, this._currentPos, missing);
				this._currentPos += missing;
				index += missing;
				length -= missing;
				// A declared length of zero completes at once and delivers an empty message.
				if (this._expectedLength == this._currentPos)
				{
					if (this.NetEventHandler != null) this.NetEventHandler(this, new NetEventArgs(this._buffer, this._endpoint));
					this._buffer = null;
					this._currentPos = 0;
					delivered = true;
				}
			}
			return delivered;
		}

		public void Reset()
		{
			this._buffer = null;
			this._currentPos = 0;
			this._lengthPos = 0;
		}

		public IPEndPoint Endpoint
		{
			get
			{
				return this._endpoint;
			}
		}
	}
}
