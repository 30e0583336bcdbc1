using System;

namespace FenviVo.Common
{
	/// <summary>
	/// Class defining notifications that can appear on client side as popups.
	/// </summary>
	public class Notification
	{
		
		#region PUBLIC_ENUMERATIONS
		public enum eType
		{
			tInfo = 0,
			tWarning = 1,
			tQuestion = 2,
			tError = 3,
			tUrlLink = 4
		}//eType
		#endregion PUBLIC_ENUMERATIONS
		
		#region PUBLIC_CONSTANTS
		/// <summary>
		/// Five seconds in milliseconds.
		/// </summary>
		public const int DEFAULT_DURATION = (5*1000);
		#endregion PUBLIC_CONSTANTS


		/// <summary>
		/// ctor
		/// </summary>
        public Notification(object data)
        {
            _data = data;
        }//Notification

		/// <summary>
		/// ctor
		/// </summary>
        public Notification(object data, int duration)
        {
            _data = data;
            _duration = duration;
        }//Notification

		/// <summary>
		/// ctor.
		/// </summary>
        public Notification(object data, int duration, eType type)
        {
            _data = data;
            _duration = duration;
            _type = type;
        }//Notification

		/// <summary>
		/// ctor.
		/// </summary>
        public Notification(object data, eType type)
        {
            _data = data;
            _type = type;
        }//Notification


        //defines notification data, it can be plain strings or composite objects 
        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }//Data
        
        //defines duration of the notification in ms 
        public int Duration
        {
            get { return _duration; }
            set 
            {
                // Negative values are clamped to 0, so the -1 "until closed" value used by
                // PopupNotifier cannot be set here.
                _duration = value;
                if (_duration < 0)
                _duration = 0; 
            }
        }//Duration

 
        //the type of notification is used to mark (color, icon, etc) appropriatly the notification as it is triggered on parent window 
        public eType Type
        {
            get { return _type; }
            set { _type = value; }
        }//Type
        
        //Notification ID is set to the time the notification is created in ticks by defauls
        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }//ID

        //String 
        public override string ToString()
        {
            return Type.ToString() + ", " + ID.ToString() + ",\"" + ((null != Data) ? Data.ToString() : "null") + "\"," + Duration.ToString();
        }//ToString

        //Compare notifications by ID
        public bool Equals(Notification obj)
        {
            if (null != obj)
            {
                return obj.ID == _id;
            }
            
            // With a null argument this falls back to reference equality and returns false.
            return base.Equals(obj);
        }//Equals
        
        #region PRIVATE_MEMBERS
        /// <summary>
        /// Creation time in ticks. Two notifications created within one clock tick share an ID and
        /// compare equal.
        /// </summary>
        private long _id = DateTime.Now.Ticks;
        private object _data = null;
        private int _duration = DEFAULT_DURATION;
        private eType _type = eType.tInfo;
        #endregion PRIVATE_MEMBERS
    }//Notification
	/// <summary>
	/// Link with display text
	/// </summary>
	public class UrlLink
	{
		public UrlLink(string text, string url)
		{
			_text = text;
			_url = url;
		}//UrlLink

		public string Text
		{
			get{ return _text;}
		}//Text

		public string Url
		{
			get{ return _url;}
		}//Url

		#region PRIVATE_MEMBERS
		private string _text;
		private string _url;
		#endregion PRIVATE_MEMBERS
	}//UrlLink
}
