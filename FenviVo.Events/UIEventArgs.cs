using System;

namespace FenviVo.Events
{
	public delegate void UICallbackEventHandler(object sender, UICallbackEventArgs e);

	/// <summary>
	/// What the user asked for.
	/// </summary>
	public class UIEventArgs : EventArgs
	{
		public enum eType { REGISTER, LOGIN, SIGN_OUT }

		private eType _type;

		public UIEventArgs(eType type)
		{
			_type = type;
		}

		public eType Type
		{
			get { return _type; }
		}
	}

	/// <summary>
	/// What the window is asked to show.
	/// </summary>
	public class UICallbackEventArgs : EventArgs
	{
		public enum eType
		{
			NOTIFICATION_MESSAGE,
			NOTIFICATION_MESSAGE_CLOSE,
			REQUEST_CREDENTIALS,
			MODE_CHANGE,
			INFO_MESSAGE,
			INFO_MESSAGE_ID,
			SCHEDULER_STATE_CHANGE,
			REGISTRATION_REQUEST,
			STATE_CHANGE
		}

		private eType _type;
		/// <summary>
		/// What Data holds depends on Type. The states send a string id with INFO_MESSAGE_ID, text
		/// with INFO_MESSAGE, a Notification with NOTIFICATION_MESSAGE, and a GrabControl.eState as
		/// a byte with STATE_CHANGE.
		/// </summary>
		private object _data;

		/// <summary>
		/// Data is null.
		/// </summary>
		public UICallbackEventArgs(eType type) : this(type, null)
		{
		}

		public UICallbackEventArgs(eType type, object data)
		{
			_type = type;
			_data = data;
		}

		public eType Type
		{
			get { return _type; }
		}

		public object Data
		{
			get { return _data; }
		}
	}
}
