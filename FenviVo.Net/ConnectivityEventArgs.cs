/*
 * Carries a connectivity level and the half-roundtrip time it was judged from; the single-argument
 * constructor works out the level from that time.
 */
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

		private eLevel _level = eLevel.lNone;
		private int _halfRoundtrip = 0;

		public ConnectivityEventArgs(eLevel level, int halfRoundtrip)
		{
			this._level = level;
			this._halfRoundtrip = halfRoundtrip;
		}
		public ConnectivityEventArgs(int halfRoundtrip)
		{
			this._level = this.TimeToLevel(halfRoundtrip);
			this._halfRoundtrip = halfRoundtrip;
		}

		/// <summary>
		/// The buckets are 300 wide: 250 gives lHigh, 450 gives lMedium, 750 gives lLow, and 900 or
		/// more gives lNone, while a negative value falls into lHigh.
		/// </summary>
		private eLevel TimeToLevel(int halfRoundtrip) 
		{
			eLevel level = eLevel.lNone;
			if (halfRoundtrip < 300)
				level = eLevel.lHigh;
			else if (halfRoundtrip >= 300 && halfRoundtrip < 600)
				level = eLevel.lMedium;
			else if (halfRoundtrip >= 600 && halfRoundtrip < 900)
				level = eLevel.lLow;
			return level;
		}

		public eLevel Level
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
