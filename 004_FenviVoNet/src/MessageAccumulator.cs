using System;
using System.Net;
using FenviVo.Net;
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

		protected IPEndPoint _endpoint = null;

		public event NetEventHandler NetEventHandler;

		public MessageAccumulator(IPEndPoint endpoint)
		{
			this._endpoint = endpoint;
		}

		public bool Append(byte[] chunk, int index, int length)
		{
			while (length > 0)
			{
				if (this._buffer == null)
				{
					if (length - index < DATA_LENGTH_PART) return false;
					this._expectedLength = System.BitConverter.ToInt32(chunk, index);
					if (this._expectedLength < 0)
						throw new OverflowException(string.Format("invalid message length {0}", this._expectedLength));
					index += DATA_LENGTH_PART;
					length -= DATA_LENGTH_PART;
					this._buffer = new byte[Math.Min(this._expectedLength, Math.Max(length, 0))];
				}
				int missing = Math.Min(length, this._expectedLength - this._currentPos);
				if (this._currentPos + missing > this._buffer.Length)
				{
					long newSize = Math.Min((long)this._expectedLength, Math.Max((long)(this._currentPos + missing), (long)this._buffer.Length * 2));
					byte[] grown = new byte[(int)newSize];
					Util.CopyArray(this._buffer, 0, grown, 0, this._currentPos);
					this._buffer = grown;
				}
				Util.CopyArray(chunk, index, this._buffer, this._currentPos, missing);
				this._currentPos += missing;
				index += missing;
				length -= missing;
				if (this._expectedLength == this._currentPos)
				{
					if (this.NetEventHandler != null) this.NetEventHandler(this, new NetEventArgs(this._buffer, this._endpoint));
					this._buffer = null;
					this._currentPos = 0;
					return true;
				}
			}
			return false;
		}

		public void Reset()
		{
			this._buffer = null;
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
