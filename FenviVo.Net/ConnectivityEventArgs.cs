using System;

namespace FenviVo.Net
{
	public class ConnectivityEventArgs : System.EventArgs
	{
		public enum eLevel
		{
			lHigh = 0,
			lMedium,
			lLow,
			lNone
		}

		private ConnectivityEventArgs.eLevel _level = ConnectivityEventArgs.eLevel.lNone;
		private int _halfRoundtrip = 0;

		public ConnectivityEventArgs(ConnectivityEventArgs.eLevel level, int halfRoundtrip)
		{
			this._level = level;
			this._halfRoundtrip = halfRoundtrip;
		}
		public ConnectivityEventArgs(int halfRoundtrip)
		{
			this._level = this.TimeToLevel(halfRoundtrip);
			this._halfRoundtrip = halfRoundtrip;
		}

		private ConnectivityEventArgs.eLevel TimeToLevel(int halfRoundtrip) 
		{
			ConnectivityEventArgs.eLevel level = ConnectivityEventArgs.eLevel.lNone;
			if (halfRoundtrip < 300)
				level = ConnectivityEventArgs.eLevel.lHigh;
			else if (halfRoundtrip >= 300 && halfRoundtrip < 600)
				level = ConnectivityEventArgs.eLevel.lMedium;
			else if (halfRoundtrip >= 600 && halfRoundtrip < 900)
				level = ConnectivityEventArgs.eLevel.lLow;
			return level;
		}

		public ConnectivityEventArgs.eLevel Level
		{
			get { return this._level; }
		}

		public int HalfRoundtrip
		{
			get { return this._halfRoundtrip; }
		}

		public override string ToString()
		{
			return string.Format("ConnectivityEvent:level={0}:half_roundtrip={1}", this._level, this._halfRoundtrip);
		}
	}
}
