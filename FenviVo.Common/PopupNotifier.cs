/*
 * Shows a borderless, topmost notification window that fades in at the bottom-right of the primary
 * screen and fades out again after a set time, on a key, on the close button or on a link click.
 * Popup fills the icon, text and link handlers from a Notification. ShowWindow then starts a
 * worker thread that steps Opacity through BeginInvoke calls, while a WinForms timer on the UI
 * thread triggers the fade-out. The fade thread and the timer are shared state: ShowWindow aborts
 * any previous fade thread, and hiding stops the timer first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenviVo.Generic;
using System.Threading;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for PopupNotifier.
	/// </summary>
	public class PopupNotifier : System.Windows.Forms.Form
	{
        #region PRIVATE_CONSTANTS
        /// <summary>
        /// Percentage points of opacity per fade step; 100/5 gives 20 steps, so one fade posts 21
        /// values from 0 to 100.
        /// </summary>
        private const int OPACITY_MODIFICATION_STEP = 5;
        #endregion PRIVATE_CONSTANTS

		private System.Windows.Forms.Button _btnClose;
        private System.Windows.Forms.Label _lblNotification;

        private string _bgImage = "";
        /// <summary>
        /// Fade thread currently running, if any; ShowWindow aborts it before starting the next
        /// one.
        /// </summary>
        private Thread _thrdPopup = null;
        /// <summary>
        /// Fade-in time in milliseconds; Popup also adds it to the display time, so the fade-in
        /// does not eat into the time the popup stays up.
        /// </summary>
        private int _popupVelocity = 500; //ms

        /// <summary>
        /// Time until auto-hide, set by Popup; Int32.MaxValue when the notification's duration is
        /// -1.
        /// </summary>
        private int _displayDuration = 5000;//ms
        /// <summary>
        /// A WinForms timer, so OnDisplayControlTimer runs on the UI thread and can call ShowWindow
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer _displayControlTimer = null;
        private Notification _notification = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// ctor
        /// </summary>
        public PopupNotifier()
        {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            _displayControlTimer = new System.Windows.Forms.Timer();
            _displayControlTimer.Tick += new EventHandler(this.OnDisplayControlTimer);

            //set initail position , out of visible screen
            this.Location = new System.Drawing.Point(this.Location.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom +1);
            
            //hide initially
            this.Opacity = 0;            
            // Making the form visible creates its window handle, which BeginInvoke from the fade
            // thread and SetForegroundWindow need; zero opacity and the position below the screen
            // keep it unseen.
            this.Visible = true;
		}

        /// <summary>
        /// Show notification
        /// </summary>
        public void Popup(Notification notification) 
        {
            _notification = notification;

            //bg image
            _bgImage = Util.WorkingDir + "\\res\\notifier.png";

            try
            {
                // If loading fails, the previous background and size stay in place; the old image
                // is disposed only after the new one has loaded.
                Image img = Image.FromFile(_bgImage);
                if (null != this.BackgroundImage) this.BackgroundImage.Dispose();
                this.BackgroundImage = img;
                this.Size = new System.Drawing.Size(img.Width, img.Height);
            }
            catch (Exception) { }

            // A link popup's handlers and styling are taken off first, so the next popup starts plain.
            _imageHolder.MouseHover -= new EventHandler(this.OnUrlMouseHover);
            _imageHolder.MouseLeave -= new EventHandler(this.OnUrlMouseLeave);
            _imageHolder.Click -= new EventHandler(this.OnUrlClick);
            _lblNotification.Click -= new EventHandler(this.OnUrlClick);
            _lblNotification.MouseHover -= new EventHandler(this.OnUrlMouseHover);
            _lblNotification.MouseLeave -= new EventHandler(this.OnUrlMouseLeave);
            _lblNotification.Font = new Font(_lblNotification.Font, FontStyle.Regular);
            _lblNotification.ResetForeColor();

            // The previous icon is kept so it can be disposed once a new one is in place; if
            // loading fails or the type has no case below, the same image stays and is not
            // disposed.
            Image oldIcon = _imageHolder.Image;
            try
            {
                switch(_notification.Type)
                {
                    case Notification.eType.tError:   _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\error.png");    break;
                    case Notification.eType.tWarning: _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\warning.png");  break;
                    case Notification.eType.tInfo:    _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\info.png");     break;
                    case Notification.eType.tQuestion:_imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\question.png"); break;
                    // Handlers are attached for this type only; they were taken off above.
                    case Notification.eType.tUrlLink: 
                    _imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\url_link.png");
                    _imageHolder.MouseHover += new EventHandler(this.OnUrlMouseHover);
                    _imageHolder.MouseLeave += new EventHandler(this.OnUrlMouseLeave);
                    _imageHolder.Click += new EventHandler(this.OnUrlClick);
                    _lblNotification.Click += new EventHandler(this.OnUrlClick);                
                    _lblNotification.Font = new Font(_lblNotification.Font.Name, _lblNotification.Font.Size, FontStyle.Underline);
                    _lblNotification.MouseHover += new EventHandler(this.OnUrlMouseHover);
                    _lblNotification.MouseLeave += new EventHandler(this.OnUrlMouseLeave);
                    _lblNotification.ForeColor = Color.Blue;
                    break;
                }
            }
            catch (Exception) { }
            if (null != oldIcon && oldIcon != _imageHolder.Image) oldIcon.Dispose();

            //notification text
            switch(_notification.Type)
            {
                case Notification.eType.tInfo:
                case Notification.eType.tWarning:
                case Notification.eType.tQuestion:
                case Notification.eType.tError:         
                    _lblNotification.Text = _notification.Data.ToString(); 
                break;
                
                // For links, Data is cast to UrlLink; OnUrlClick casts it again to read the Url.
                case Notification.eType.tUrlLink:         
                    _lblNotification.Text = ((UrlLink)_notification.Data).Text; 
                break;
            }


            // -1 means stay until closed; otherwise the fade-in time is added, e.g. a Duration of
            // 3000 with a velocity of 500 gives a timer of 3500 ms.
            _displayDuration = (-1 == _notification.Duration) ? Int32.MaxValue : _notification.Duration + _popupVelocity;

            //pass for content 
            SetContent(_notification);
            
            // The timer is stopped before the fade-in so a tick left from the previous popup
            // cannot hide the new one, then restarted with the new duration.
            SetDisplayControlTimer(-1);
            ShowWindow(true);
            SetDisplayControlTimer(_displayDuration);
        }//Popup

        /// <summary>
        /// Shows a hand cursor over the icon or label; attached only for link notifications.
        /// </summary>
        public void OnUrlMouseHover(object sender, EventArgs e)
        {
            ((Control)sender).Cursor = System.Windows.Forms.Cursors.Hand;    
        }

        public void OnUrlMouseLeave(object sender, EventArgs e)
        {
            ((Control)sender).Cursor = System.Windows.Forms.Cursors.Default;
        }

        public void OnUrlClick(object sender, EventArgs e)
        {
            try
            {
                // If starting the URL fails, the exception is swallowed and the popup stays open.
                System.Diagnostics.Process.Start(((UrlLink)_notification.Data).Url);
                this.Hide();
            }
            catch (Exception) { }

        }//OnUrlClick

        /// <summary>
        /// Close popup
        /// </summary>
        public void Hide()
        {
            //close initially        
            if (0 < this.Opacity)
            {
                // Fades out only while the form has some opacity, so a popup already faded to zero
                // does not start another fade thread.
                ShowWindow(false); 
            }
        }//Hide

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PopupNotifier));
			this._btnClose = new System.Windows.Forms.Button();
			this._lblNotification = new System.Windows.Forms.Label();
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// _btnClose
			// 
			this._btnClose.BackColor = System.Drawing.Color.Transparent;
			this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this._btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnClose.ForeColor = System.Drawing.Color.Black;
			this._btnClose.Location = new System.Drawing.Point(307, 11);
			this._btnClose.Name = "_btnClose";
			this._btnClose.Size = new System.Drawing.Size(17, 15);
			this._btnClose.TabIndex = 0;
			this._btnClose.TabStop = false;
			this._btnClose.Text = "X";
			this._btnClose.Click += new System.EventHandler(this.OnBtnClose);
			// 
			// _lblNotification
			// 
			this._lblNotification.BackColor = System.Drawing.Color.Transparent;
			this._lblNotification.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblNotification.Location = new System.Drawing.Point(64, 17);
			this._lblNotification.Name = "_lblNotification";
			this._lblNotification.Size = new System.Drawing.Size(231, 109);
			this._lblNotification.TabIndex = 1;
			this._lblNotification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _imageHolder
			// 
			this._imageHolder.BackColor = System.Drawing.Color.Transparent;
			this._imageHolder.Location = new System.Drawing.Point(11, 18);
			this._imageHolder.Name = "_imageHolder";
			this._imageHolder.Size = new System.Drawing.Size(32, 32);
			this._imageHolder.TabIndex = 2;
			this._imageHolder.TabStop = false;
			// 
			// PopupNotifier
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(329, 137);
			this.Controls.Add(this._imageHolder);
			this.Controls.Add(this._lblNotification);
			this.Controls.Add(this._btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PopupNotifier";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnBtnClose(object sender, System.EventArgs e)
		{
            ShowWindow(false); 
		}

        #region Popup Hide
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern System.Boolean SetForegroundWindow (System.IntPtr hWnd);

        /// <summary>
        /// Runs on the thread ShowWindow creates; its name is "True" or "False" from
        /// show.ToString(), which bool.Parse turns back into the direction. Every change to the
        /// form goes through BeginInvoke and is queued in order on the form's own thread.
        /// </summary>
        private void PopupThreadProc()
        {
            try
            {
                // Places the form at the bottom-right of the primary working area with a 5-pixel
                // margin. This is done for hiding as well as showing.
                // The form itself is changed on its own thread, through BeginInvoke.
                this.BeginInvoke(new MethodInvoker(delegate { this.Location = new System.Drawing.Point(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - this.Width - 5, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - this.Height - 5); }));

                bool show = bool.Parse(Thread.CurrentThread.Name);

                //show
                if (show)
                {
                    this.BeginInvoke(new MethodInvoker(delegate { SetForegroundWindow(this.Handle); }));
                }


                // sleep
                int sleepInterval = show ? _popupVelocity/(100/OPACITY_MODIFICATION_STEP) : 0;
                
                // increase/decrease
                for (int opacity = 0; opacity <= 100; opacity += OPACITY_MODIFICATION_STEP)
                {
                    // Fading in, each step sleeps velocity/20 ms (500/20 = 25 ms, about half a
                    // second in all) while opacity rises from 0.0 to 1.0. Fading out sleeps 0, so
                    // all 21 values from 1.0 down to 0.0 are queued at once. The 100/step divisor
                    // uses integer division.
                    double stepOpacity = show ? ((double)opacity)/100 :  (1 - ((double)opacity)/100);
                    // stepOpacity is declared inside the loop body, so each queued delegate
                    // captures its own value and not the last one.
                    this.BeginInvoke(new MethodInvoker(delegate { this.Opacity = stepOpacity; }));
                    try
                    {
                        Thread.Sleep(sleepInterval);
                    }
                    catch (Exception ) { }
                }

            }//try
            catch (Exception ) { }
        } //PopupThreadProc


        /// <summary>
        /// A positive duration (re)starts the timer with that interval; zero or negative, like the
        /// -1 used elsewhere, stops it.
        /// </summary>
        private void SetDisplayControlTimer(int displayDuration)
        {
            if (0 < displayDuration)
            {
                _displayControlTimer.Interval = displayDuration;
                _displayControlTimer.Start();
            }
            else
            {
                _displayControlTimer.Stop();
            }
        }//SetTimerState
        
        private void OnDisplayControlTimer(object sender, System.EventArgs e)
        {
            // Stopped first so the timer fires only once per popup.
            _displayControlTimer.Stop();
            ShowWindow(false);
        }

        private void ShowWindow(bool show)
        {
            if (!show)
            {
                // Stopping the timer before a fade-out keeps a pending tick from starting a second
                // fade-out.
                SetDisplayControlTimer(-1);
            }
            try
            {
                // Aborts any fade still running and parks the form below the primary screen, so
                // two fades never change Opacity at once.
                if (null != _thrdPopup)
                {
                    _thrdPopup.Abort();
                    _thrdPopup = null;
                    this.Location = new System.Drawing.Point(this.Location.X, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Bottom +1);
                }
            }
            catch (Exception) { }

            _thrdPopup = new Thread(new System.Threading.ThreadStart(this.PopupThreadProc));
            // The name carries the direction to PopupThreadProc, which takes no parameter; any
            // other name would make its bool.Parse throw.
            _thrdPopup.Name = show.ToString(); 
            _thrdPopup.Start();
        }
        #endregion Popup Hide

        #region VIRTUAL_FUNCTIONS
        /// <summary>
        /// Hook that Popup calls after the icon and text are set and before the fade-in; empty
        /// here, so derived popups can add their own content.
        /// </summary>
        protected virtual void SetContent(Notification notification) { }
        #endregion VIRTUAL_FUNCTIONS

 
        #region PROPERTIES
        /// <summary>
        /// Popup reassigns this path on each call, so a value set here is replaced at the next
        /// Popup.
        /// </summary>
        public string BgImage
        {
            get { return _bgImage; }
            set { _bgImage = value; }
        }//BgImage

        /// <summary>
        /// PopupVelosity in ms. Used both to controll transparency changes on popup and overhide property DisplayDuration
        /// </summary>
        public int PopupVelosity
        {
            get { return _popupVelocity; }
            set { _popupVelocity = value; }
        }//PopupVelosity

        /// <summary>
        /// Last notification passed to Popup; null until the first call.
        /// </summary>
        public Notification Notification
        {
            get { return _notification; }
        }//Notification
        #endregion PROPERTIES

        /// <summary>
        /// Escape or Enter fades the popup out, as the close button does.
        /// </summary>
        private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            switch(e.KeyCode)
            {
                case System.Windows.Forms.Keys.Escape : { this.ShowWindow(false); break; }
                
                case System.Windows.Forms.Keys.Enter : { this.ShowWindow(false); break; }
            }

		}

		/// <summary>
		/// Icon box; Popup replaces its image and disposes the old one.
		/// </summary>
		private System.Windows.Forms.PictureBox _imageHolder;
	}//PopupNotifier
}
