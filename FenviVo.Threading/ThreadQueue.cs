using System.Collections;
using System.Threading;

namespace FenviVo.Threading
{
	public class ThreadMessage
	{
		private uint _id;

		public ThreadMessage(uint id)
		{
			_id = id;
		}

		public uint ID
		{
			get { return _id; }
		}
	}

	/// <summary>
	/// Message queue of a worker thread. The message with ID TM_QUIT ends the worker's loop.
	/// </summary>
	public class ThreadQueue
	{
		public const uint TM_QUIT = 1;

		private Queue _queue = new Queue();
		private Thread _worker = null;

		public ThreadQueue(Thread worker)
		{
			_worker = worker;
		}

		public void Enqueue(ThreadMessage msg)
		{
			lock (_queue)
			{
				_queue.Enqueue(msg);
				Monitor.Pulse(_queue);
			}
		}

		/// <summary>
		/// Waits for the next message; false for the quit message.
		/// </summary>
		public bool Dequeue(out ThreadMessage msg)
		{
			lock (_queue)
			{
				while (_queue.Count == 0)
					Monitor.Wait(_queue);
				msg = (ThreadMessage)_queue.Dequeue();
			}
			return msg.ID != TM_QUIT;
		}
	}
}
