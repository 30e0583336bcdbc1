using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Used to notify UI (GrabUI)
	/// about user account status changes.
	/// This info is received in AuthenticationResp
	/// </summary>
	public class UserAccountStatusChnagedNotification
	{
		#region Declarations 
		/// <summary>
		/// Defaults to Inactive when no status is given; the single-argument constructor leaves the
		/// description empty.
		/// </summary>
		private eUserAccountStatus _status = eUserAccountStatus.Inactive;
		private string             _description = "";
		#endregion

		#region Implementation
		public UserAccountStatusChnagedNotification(eUserAccountStatus status)
		{
			_status = status;
		}

		public UserAccountStatusChnagedNotification(eUserAccountStatus status, string description)
		{
			_status = status;
			_description = description;
		}

		public eUserAccountStatus Status
		{
			get{return(_status);}
		}

		public string Description
		{
			get{return(_description);}
		}
		#endregion
	}
}
