/*
 * Pairs an event object with a ThreadMessage id that names its kind: a net event, an error event
 * or an internal event.
 */
using System;
using FenviVo.Threading;
using FenviVo.Events;

namespace FenviVo.Net
{
	internal class DispatcherThreadMessage : ThreadMessage
	{
		public const uint TM_DISPATCH_NET_EVENT	= 1001;

		public const uint TM_DISPATCH_ERROR_EVENT	= 1002;
		public const uint TM_DISPATCH_INTERNAL_EVENT = 1003;

		private System.EventArgs _event = null;

		public DispatcherThreadMessage(uint id) : base(id)
		{
		}

		public DispatcherThreadMessage(uint id, System.EventArgs e) : base(id)
		{
			this._event = e;
		}

		public System.EventArgs Event
		{
			get { return this._event; }
		}
	}
}
