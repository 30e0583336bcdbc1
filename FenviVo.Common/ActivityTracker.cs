/*
 * Posts activity events to HTTP endpoints in the background. Log lazily creates a single tracker
 * whose below-normal-priority worker thread drains a message queue, and the worker serializes each
 * TM_LOG message and sends it as a form-encoded POST. Callers never wait on the network, and
 * failures are only logged. Cleanup queues TM_QUIT and joins the worker, after which the next Log
 * starts a fresh tracker.
 */
using System;
using System.Collections;
using System.Text;
using System.Net;
using System.Threading;

using FenviVo.Generic;
using FenviVo.Threading;

namespace FenviVo.Common
{
	public class ActivityTracker
	{
		private static ActivityTracker _this			= null;

		private Thread				_worker		= null;
		private ThreadQueue			_queue		= null;

		private ActivityTracker() 
		{
			_worker		= new Thread( new ThreadStart( LoggerThreadProc ) );
			_worker.Priority	= ThreadPriority.BelowNormal;
			// The queue must exist before Start, because the thread procedure reads _queue as soon
			// as it runs.
			_queue		= new ThreadQueue( _worker );
			_worker.Start();
		}

		private void LoggerThreadProc()
		{
			ThreadMessage msg		= null;

			// Loops until Dequeue returns false; the switch ignores any message other than TM_LOG.
			while( _queue.Dequeue( out msg ) )
			{				
				switch( msg.ID )
				{
					case LoggerThreadMessage.TM_LOG:
					{
						try
						{
							string				url		= ((LoggerThreadMessage)msg).Url;
							ActivityEvent		evnt	= ((LoggerThreadMessage)msg).Event;
							int					timeout = ((LoggerThreadMessage)msg).Timeout;

							// Only URLs starting with http are posted, so an empty URL skips that
							// event. A null URL throws here and is logged like any other failure.
							if( url.Length > 0 && url.StartsWith( @"http" ) )
							{
								string			body		= "";
								Hashtable		data		= evnt.Serialize();

								// Keys come out in Hashtable enumeration order, not insertion
								// order, so the order of pairs in the body varies, for example
								// user=usera&type=2.
								foreach( string key in data.Keys )
								{									
									if( body.Length > 0 )
									{
										body	+= "&";
									}

									body			+= string.Format( @"{0}={1}", key, Uri.EscapeDataString( Convert.ToString( data[ key ] ) ) );
								}

								HttpWebRequest	req			= (HttpWebRequest)WebRequest.Create( url );
		
								req.ContentType				= "application/x-www-form-urlencoded; charset=UTF-8";
								req.Method					= "POST";						
								req.Timeout					= timeout;

								using( System.IO.Stream writer = req.GetRequestStream() )
								{
									byte[]	buffer		= System.Text.Encoding.UTF8.GetBytes( body );

									writer.Write( buffer, 0, buffer.Length );
									writer.Flush();
								}

								// the post completes with its response
								req.GetResponse().Close();
							}
						}
						catch( Exception ex )
						{
							// A failed send drops only that event; the loop goes on with the next
							// message.
							Logger.WriteLog( ex.Message, Logger.LOG_ERRORS );  
							Logger.WriteLog( ex.StackTrace, Logger.LOG_ERRORS );
						}
						break;
					}
				}
			}
		}

		public static void Log( string url, int timeout, ActivityEvent ev )
		{
			// Locking on the type means concurrent first calls create exactly one tracker and one
			// thread.
			lock( typeof( ActivityTracker ) )
			{
				if( _this == null )
				{
					_this = new ActivityTracker();
				}
			}

			_this._queue.Enqueue( new LoggerThreadMessage( LoggerThreadMessage.TM_LOG, url, timeout, ev ) );
		}

		public static void Cleanup()
		{
			if( _this != null )
			{
				_this._queue.Enqueue( new LoggerThreadMessage( ThreadQueue.TM_QUIT ) );
				// Join blocks the caller until the worker thread ends.
				_this._worker.Join();
				_this = null;
			}
		}
	}

	internal class LoggerThreadMessage : ThreadMessage
	{
		public const uint		TM_LOG	= 1001;

		private string			_url	= "";
		/// <summary>
		/// Value in milliseconds, as passed to HttpWebRequest.Timeout; only the quit-message
		/// constructor leaves this default in place.
		/// </summary>
		private int				_timeout= 5000;
		private ActivityEvent	_event	= null;

		public LoggerThreadMessage( uint id ) : base( id )
		{
		}

		public LoggerThreadMessage( uint id, string url, int timeout, ActivityEvent ev ) : base( id )
		{
			_url		= url;
			_event		= ev;
			_timeout	= timeout;
		}

		public string Url
		{
			get
			{
				return _url;
			}
		}

		public int Timeout
		{
			get
			{
				return _timeout;
			}
		}

		public ActivityEvent Event
		{
			get
			{
				return _event;
			}
		}
	}
}
