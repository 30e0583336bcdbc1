using System;
using System.Collections;

namespace FenviVo.Common
{
	/// <summary>
	/// Thread safe FIFO
	/// </summary>
	public class NotifiableQueue
	{
		/// <summary>
		/// ctor
		/// </summary>
		public NotifiableQueue()
		{
			_queue = Queue.Synchronized(new Queue());
		}//NotifiableQueue
		
		/// <summary>
		/// CountChanged
		/// </summary>
		public event EventHandler CountChanged;
		//notify queue modification
		private void NotifyCountChangedEventListeners()
		{
			if (CountChanged != null)
			{
				CountChanged(this, new EventArgs());
			}
		}//CountChanged
		
		/// <summary>
		/// Enqueue
		/// </summary>
		/// <param name="o">Object to be enqueued</param>
		public void Enqueue(object o)
		{
			// CountChanged handlers run on the enqueuing thread while this lock is held. A handler
			// that waits for another thread using this queue would block that thread.
			lock (this)
			{
				_queue.Enqueue(o);
				NotifyCountChangedEventListeners();
			}
		}//Enqueue
		
		/// <summary>
		/// Dequeue
		/// </summary>
		public object Dequeue() 
		{
			// Returns null when the queue is empty, which cannot be told apart from a null that
			// was enqueued.
			object o = null;

			lock (this)
			{
				if (_queue.Count > 0)
				{
					o = _queue.Dequeue();
					// Raised only when an item was actually removed.
					NotifyCountChangedEventListeners();
				}
			}
			return o;
		}//Dequeue

		/// <summary>
		/// Count
		/// </summary>
		public int Count
		{
			get
			{
				lock (this)
				{
					return _queue.Count;
				}
			}
		}//Count
		
		#region PRIVATE_MEMBERS
		private Queue _queue = null;
		#endregion PRIVATE_MEMBERS
		
	}//NotifiableQueue
}
