using System;
using System.Net;
using System.Threading;

namespace FenviVo.Generic
{
	/// <summary>
	/// Writes log lines whose level is in the Type mask to the standard error stream, and posts
	/// them to Url when one is set.
	/// </summary>
	public class Logger
	{
		public const ulong LOG_ERRORS	= 1;
		public const ulong ERROR		= LOG_ERRORS;
		public const ulong LOG_NET		= 2;
		public const ulong LOG_INET		= 8;
		public const ulong INFO			= 16;
		public const ulong LOG_THREADS	= 128;

		private static ulong	_type	= LOG_ERRORS;
		private static string	_url	= "";

		public static void WriteLog(string msg)
		{
			WriteLog(msg, INFO);
		}

		public static void WriteLog(string msg, ulong level)
		{
			if ((_type & level) == 0)
				return;

			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, msg);
			Console.Error.WriteLine(line);

			string url = _url;
			if (!Util.IsStringEmpty(url))
			{
				ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					try
					{
						new WebClient().UploadString(url, line);
					}
					catch (Exception) {}
				});
			}
		}

		/// <summary>
		/// Mask of the levels that are written.
		/// </summary>
		public static ulong Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public static string Url
		{
			get { return _url; }
			set { _url = (value == null) ? "" : value; }
		}
	}

	public class LoggingEvents
	{
		public const ulong Error					= Logger.LOG_ERRORS;
		public const ulong InternalError			= Logger.LOG_ERRORS;
		public const ulong Information_BaseLogic	= Logger.INFO;
	}
}
