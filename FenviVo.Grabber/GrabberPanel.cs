/*
 * Builds the main view for one grabber: a preview renderer, a column of five buttons beside it,
 * and a state log list below. The panel subscribes to the grabber's state and encoder events.
 * Encoder frames are scaled into the renderer, with blinking recording and motion marks drawn on
 * top. State events switch Start and Stop and add a log row, and they are moved to the UI thread
 * first. Start and Stop go through GrabControl rather than acting alone. Notifications go out
 * through UIReflectionRequired, and the profile dialog receives the same handlers. Dispose removes
 * the grabber subscriptions.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using System.Threading;
using System.Diagnostics;

using FenviVo.Generic;
using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber {
	public class GrabberPanel: System.Windows.Forms.UserControl, IMultilingualControl {
		private MainFrame _mainFrame;
		private GrabControl _grabControl;
		private Grabber _grabber;
		#region GrabberPanel Components
		private GradientButton _btnStart, _btnStop;
		private GradientButton _btnProfile;
		private GradientButton _btnShowBroadcasted;
		private GradientButton _btnArchive;
		private System.Windows.Forms.Label _lblStatusLog;
		private System.Windows.Forms.ListView _listViewStateLog;
		#endregion
		private System.Windows.Forms.ToolTip _logViewToolTip;
		private Renderer _renderer;

		/// <summary>
		/// Starting one day back makes the first captured frame flip the flag at once, so the
		/// recording mark begins hidden and then alternates every 500 ms.
		/// </summary>
		private DateTime _lastRecIndication	= DateTime.Now.Subtract(TimeSpan.FromDays(1));
		private bool _showRecIndication		= true;

		/// <summary>
		/// Same scheme as the recording mark, but it flips every 200 ms.
		/// </summary>
		private DateTime _lastMotionIndication	= DateTime.Now.Subtract(TimeSpan.FromDays(1));
		private bool _showMotionIndication		= true;

		/// <summary>
		/// Backing delegate for UIReflectionRequired. SetUI invokes it, and it is passed on to the
		/// profile dialog.
		/// </summary>
		private		UICallbackEventHandler	_uiReflectionRequired		= null;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container			components					= null;

		public	GrabberPanel(MainFrame mainFrame, GrabControl grabControl, Grabber grabber) {
			_logViewToolTip = new ToolTip();

			_mainFrame = mainFrame;
			_grabControl = grabControl;
			_grabber = grabber;

			InitializeComponent();
			InitStateLogListView();
		

			//
			// Create renderer box
			//
			int offsetX, offsetY;
			offsetX = offsetY = 10;

			int posX = offsetX;
			int posY = offsetY;
			int scrSize = 32;
			_renderer = new Renderer();
			_renderer.Size = new System.Drawing.Size( 264, 216 );
			_renderer.Location =new System.Drawing.Point(posX, posY);
			_renderer.SetImage( null );
			this.Controls.Add(_renderer);

			//
			// 	Place buttons
			//
			System.Drawing.Size	btnSize		= new Size(130, scrSize + 10);
			// With btnSize height 32+10=42 and renderer height 216, the gap is (216-210)/4 = 1 in
			// integer division. Five buttons then take 5*42+4*1 = 214 pixels, which fits beside
			// the renderer.
			int verOffset = (_renderer.Height - btnSize.Height*5)/4;

			// The button column starts at 10+264+10 = 284.
			posX = _renderer.Location.X + _renderer.Width + 10;
			posY = _renderer.Location.Y+1;

			
			_btnStart = new GradientButton("Start");
			_btnStart.Size= btnSize;
			_btnStart.Click += new System.EventHandler(this.OnBtnStart);
			_btnStart.Location = new System.Drawing.Point(posX, posY);
			this.Controls.Add(_btnStart);
			posY += _btnStart.Height + verOffset;

			_btnStop = new GradientButton("Stop");
			_btnStop.Size = btnSize;
			_btnStop.Click += new System.EventHandler(this.OnBtnStop);
			_btnStop.Location = new System.Drawing.Point(posX, posY);
			this.Controls.Add(_btnStop);
			posY += _btnStop.Height + verOffset;

			_btnProfile = new GradientButton("Profile");
			_btnProfile.Size = btnSize;
			_btnProfile.Click += new System.EventHandler(this.OnBtnProfile);
			_btnProfile.Location = new System.Drawing.Point(posX, posY);
			this.Controls.Add(_btnProfile);
			posY += _btnProfile.Height + verOffset;

			_btnArchive = new GradientButton("Archive");
			_btnArchive.Size = btnSize;
			_btnArchive.Click += new System.EventHandler(this.OnBtnArchive);
			_btnArchive.Location = new System.Drawing.Point(posX, posY);
			this.Controls.Add(_btnArchive);
			posY += _btnProfile.Height + verOffset;

			_btnShowBroadcasted = new GradientButton("Web");
			_btnShowBroadcasted.Size = btnSize;
			_btnShowBroadcasted.Click += new System.EventHandler(this.OnBtnShowroadcasted);
			_btnShowBroadcasted.Location = new System.Drawing.Point(posX, posY);
			this.Controls.Add(_btnShowBroadcasted);
			posY += _btnShowBroadcasted.Height + verOffset;

			//
			//	Create logView
			// 
			_listViewStateLog.Size = new System.Drawing.Size(_btnStart.Location.X+_btnStart.Width - _renderer.Location.X, 185);
			_listViewStateLog.Location = new System.Drawing.Point(_renderer.Location.X, _renderer.Location.Y+_renderer.Height+10);


			//
			// Install buttin icons
			//
			try{
				_btnStart.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\start.png"), scrSize);
			}catch(System.Exception ){}
			try{
				_btnStart.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\start_dis.png"), scrSize);
			}catch(System.Exception ){}
			
			try{
				_btnStop.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\stop.png"), scrSize);
			}catch(System.Exception ){}
			try{
				_btnStop.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\stop_dis.png"), scrSize);
			}catch(System.Exception ){}
			
			try{
				_btnProfile.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\profile.png"), scrSize);
			}catch(System.Exception ){}
			try{
				_btnProfile.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\profile_dis.png"), scrSize);
			}catch(System.Exception ){}
			
			try{
				_btnShowBroadcasted.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\web.png"), scrSize);
			}catch(System.Exception ){}
			try{
				_btnShowBroadcasted.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\web_dis.png"), scrSize);
			}catch(System.Exception ){}

	
			// 
			// Attach event handlers
			//
			if(_grabber != null) {
				_grabber.StateEventHandler		+= new GrabberStateEventHandler(this.OnGrabberStateEvent);
				OnGrabberStateEvent(this, new GrabberStateEventArgs(_grabber.Profile.Mode, _grabber.State));
				_grabber.EncoderEventHandler	+= new FrameEncoderEventHandler(OnEncoderEvent);
			}

			try{
				_btnArchive.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\archive.png"), scrSize);
			}catch(System.Exception ){}
			try{
				_btnArchive.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\archive_dis.png"), scrSize);
			}catch(System.Exception ){}

			//
			// Update linguistic labels
			//
			InitLabels();
		}
		/// <summary>
		/// Replaces the constructor's English texts with entries for the current language. Column
		/// indexes 0 to 2 follow the order set in InitStateLogListView.
		/// </summary>
		public void InitLabels() {
			_btnStart.Text				= LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("start");
			_btnStop.Text				= LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("stop");
			_btnProfile.Text			= LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("profile");
			_btnShowBroadcasted.Text	= LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("web");
			_btnArchive.Text			= LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("archive");

			
			_listViewStateLog.Columns[0].Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("time");
			_listViewStateLog.Columns[1].Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("state");
			_listViewStateLog.Columns[2].Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("description");
			
			Invalidate();
		}
		private void OnEncoderEvent(object  sender, FrameEncoderEventArgs  e) {
			try{
				// Frames are dropped while the main frame's Opacity is not exactly 1.0, so the
				// last image stays on screen.
				if(_mainFrame.Opacity != 1.0) {
					return;
				}
				// A null frame clears the preview instead of being drawn.
				if(e.Data == null) {
					_renderer.SetImage(null);
					return;
				}

				// The frame is encoded to BMP in memory and decoded again, so drawing works on a
				// separate Image. fullImg is disposed before its stream, since an image read by
				// FromStream needs its stream while it lives.
				MemoryStream memStream = new MemoryStream();
				((Image)e.Data).Save( memStream, ImageFormat.Bmp );
				Image fullImg = Image.FromStream(memStream);
				Image tImg = Util.Scale(fullImg, _renderer.Width, _renderer.Height);
				fullImg.Dispose();
				memStream.Dispose();
				if(_grabber.IsCaptureActive) {
					// While capturing, the flag flips at most once per 500 ms, so rec.png blinks
					// at the top-left (5,5) of the scaled image. The file is read from disk on
					// every frame it is shown.
					if(DateTime.Now.Subtract(_lastRecIndication).TotalMilliseconds > 500) {
						_showRecIndication = !_showRecIndication;
						_lastRecIndication = DateTime.Now;
					}
					if(_showRecIndication) {
						try{
							using(Graphics g = System.Drawing.Graphics.FromImage(tImg))
							using(Image recLogo = Image.FromFile(Util.WorkingDir + @"\res\rec.png"))
							g.DrawImage(recLogo, 5, 5);
						}catch(System.Exception ){}
					}
				}
				if(_grabber.Profile.MotionSettings.NotifyOnMotion) {
					// The motion mark shows only within one second of the grabber's last motion.
					// It flips every 200 ms and is drawn 5 pixels from the bottom-left corner.
					if(DateTime.Now.Subtract(_grabber.LastMotionTime).TotalSeconds <= 1) {
						if(DateTime.Now.Subtract(_lastMotionIndication).TotalMilliseconds > 200) {
							_showMotionIndication = !_showMotionIndication;
							_lastMotionIndication = DateTime.Now;
						}
						if(_showMotionIndication) {
							try{
								using(Graphics g = System.Drawing.Graphics.FromImage(tImg))
								using(Image motionLogo = Image.FromFile(Util.WorkingDir + @"\res\motion.png"))
								g.DrawImage(motionLogo, 5, tImg.Height - motionLogo.Height - 5);
							}catch(System.Exception ){}
						}
					}
				}

				_renderer.SetImage(tImg);
			}catch(Exception ex){
				Logger.WriteLog(this.ToString() + ex.Message);
				Logger.WriteLog(this.ToString() + ex.StackTrace);
			}
		}
		private void OnSettingsModified(object sender, EventArgs e) {
		}
		public void SetUI(object sender, UICallbackEventArgs e) {
			// With no subscriber, the notification is dropped.
			if(_uiReflectionRequired != null) {
				_uiReflectionRequired(sender, e);
			}
		}


		private void InitStateLogListView() {
			_listViewStateLog = new ListView();
	
			_listViewStateLog.View = View.Details;

			_listViewStateLog.AllowColumnReorder = true;


			_listViewStateLog.Scrollable = true;
			_listViewStateLog.LabelEdit = false;
			_listViewStateLog.Activation = ItemActivation.Standard;
			_listViewStateLog.GridLines = true;
			_listViewStateLog.MultiSelect = false;
			_listViewStateLog.AllowColumnReorder = true;
			_listViewStateLog.FullRowSelect = true;
			_listViewStateLog.Sorting = SortOrder.None;
			_listViewStateLog.Dock = DockStyle.None;
			_listViewStateLog.Scrollable = true;

			// Mouse movement over a row shows that row's contents as a tooltip.
			_listViewStateLog.SelectedIndexChanged += new System.EventHandler(OnListViewStateLogSelectedIndexChanged);
			_listViewStateLog.MouseMove += new System.Windows.Forms.MouseEventHandler(OnListViewStateLogMouseMove);
			// Widths 130+100+170 = 400 fit inside the 404-pixel list.
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("Time", 130, HorizontalAlignment.Left));
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("State", 100, HorizontalAlignment.Left));
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("Description", 170, HorizontalAlignment.Left));

			this.Controls.Add(_listViewStateLog);
		}

		private void OnListViewStateLogMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)  {
			// Non-empty subitems are joined as "[a]   [b]" and trimmed. Moving off every row
			// removes all tooltips.
			ListViewItem item = _listViewStateLog.GetItemAt(e.X, e.Y);
			if(item != null) {
				string ToolTipMsg = "";
				foreach(ListViewItem.ListViewSubItem subItem in item.SubItems) {
					if(!subItem.Text.Equals("")) {
						ToolTipMsg += string.Format("[{0}]   ", subItem.Text);
					}
				}
				_logViewToolTip.SetToolTip(_listViewStateLog , ToolTipMsg.Trim() );			
			}else {
				_logViewToolTip.RemoveAll();
			}
		}
		

		private void OnListViewStateLogSelectedIndexChanged(object sender, System.EventArgs e) {
		}

		#region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try{
				if( disposing ) {
					// A disposed panel leaves its grabber's events.
					if(_grabber != null) {
						// Removing a newly built delegate works because delegates compare equal
						// when target and method match.
						_grabber.StateEventHandler		-= new GrabberStateEventHandler(this.OnGrabberStateEvent);
						_grabber.EncoderEventHandler	-= new FrameEncoderEventHandler(OnEncoderEvent);
					}
					if (components != null) {
						components.Dispose();
					}
				}
				base.Dispose( disposing );
			}catch(System.Exception ){}

		}
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._lblStatusLog = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _lblStatusLog
			// 
			this._lblStatusLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblStatusLog.ForeColor = System.Drawing.SystemColors.HotTrack;
			this._lblStatusLog.Location = new System.Drawing.Point(21, 20);
			this._lblStatusLog.Name = "_lblStatusLog";
			this._lblStatusLog.Size = new System.Drawing.Size(100, 17);
			this._lblStatusLog.TabIndex = 1;
			this._lblStatusLog.Text = "Status Log";
			this._lblStatusLog.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._lblStatusLog.Visible = false;
			// 
			// GrabberPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._lblStatusLog);
			this.Name = "GrabberPanel";
			this.Size = new System.Drawing.Size(421, 444);
			this.ResumeLayout(false);
		}
		#endregion
		private void OnBtnStart(object sender, System.EventArgs e) {
			Start();
		}
		private void OnBtnStop(object sender, System.EventArgs e) {
			Stop();
		}
		private void Start() {
			// Start does not start the grabber itself. It asks GrabControl for capture activation
			// and shows a warning if that is refused. The buttons change later through state
			// events.
			if(!_grabControl.SendGrabberActivationAllowedRequest(_grabber, eGrabberMode.CAPTURE)) {
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE , new Notification( LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("cannot_connect_to_server"), Notification.eType.tWarning)));
			}
		}
		private void Stop() {
			if(_grabber != null) {
				// Stops the grabber here and then reports the local deactivation to GrabControl.
				// The button update still arrives as a state event.
				_grabber.Stop();
				_grabControl.DistributeGrabberActivationReport(_grabber, eGrabberMode.CAPTURE, eActivationType.local);
			}
		}

		public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e) {
			// State events can arrive from the network or a camera thread. BeginInvoke hands them
			// to the UI thread without blocking the sender.
			if(InvokeRequired) {
				BeginInvoke(new GrabberStateEventHandler(OnGrabberStateEvent), new object[] { sender, e });
				return;
			}
			// Failed and idle states enable Start; all active states, including Paused, enable
			// Stop. States not listed leave the buttons as they are.
			switch(e.State) {
				case eGrabberState.Error:
				{
					Controls2IdleState(true);
					break;
				}
				case eGrabberState.Idle:
				{
					Controls2IdleState(true);
					break;
				}
				case eGrabberState.Preprosessing:
				case eGrabberState.Starting:
				case eGrabberState.Running:
				case eGrabberState.Stopping:
				case eGrabberState.Pausing:	
				case eGrabberState.Paused:	
				{
					Controls2IdleState(false);
					break;
				}
			}

			// Every state event adds a row, including states the switch ignores. Scrolling to
			// Count-1 right after the add always points at a valid index.
			_listViewStateLog.Items.Add(new GrabberStateItem(e.State, e.Description, _mainFrame.Settings));
			_listViewStateLog.EnsureVisible(_listViewStateLog.Items.Count - 1); // Ensure the current item is visible
			_listViewStateLog.Refresh();	
		}
		public Grabber Grabber {
			get{
				return _grabber;
			}
		}
		/// <summary>
		/// Idle enables Start, disables Stop and blanks the preview, so no stale frame stays after
		/// stopping or an error.
		/// </summary>
		private void Controls2IdleState(bool idle) {
			_btnStart.Enabled = idle;
			_btnStop.Enabled = !idle;

			if(idle) {
				_renderer.SetImage( null );
			}
		}

		private void OnBtnProfile(object sender, System.EventArgs e) {
			// The dialog receives the handlers subscribed at this moment only. An alias change
			// retitles the parent, and OK passes the updated status on through GrabControl.
			GrabberProfileDlg dlg = new GrabberProfileDlg(_grabControl, _grabber);
			dlg.TextChanged +=new EventHandler(OnProfileAliasChanged);

			dlg.UIReflectionRequired += this._uiReflectionRequired;

			if(DialogResult.OK == dlg.ShowDialog()) {
				_grabControl.DistributeGrabberStatus(_grabber);
			}
			dlg.Dispose();
		}
		private void OnProfileAliasChanged(object source, EventArgs e) {
			// Assumes the panel has a parent, since its text shows the profile alias.
			Parent.Text = _grabber.Profile.Alias;
		}
		private void OnMouseEnter(object sender, EventArgs args) {
		}
		private void OnMouseLeave(object sender, EventArgs args) {
		}

		private void OnBtnShowroadcasted(object sender, System.EventArgs e) {
			try{
				// Process.Start runs on a new thread, so on failure SetUI calls subscribers on
				// that thread, not the UI thread.
				System.Threading.Thread t = new Thread(new ThreadStart(this.PreviewProc));
				t.Start();
			}catch(System.Exception ){}
		}
		private void PreviewProc(){
			try{
				Process.Start(_grabControl.ClientSettings.CamControlUrl);
			}catch(System.Exception ex){
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE , new Notification(ex.Message , Notification.eType.tError)));
			}
		}

		private void OnBtnArchive(object sender, System.EventArgs e) {
			try{
				// Opens the capture directory through the shell. The "{0}" format returns the path
				// unchanged.
				Process.Start(string.Format(@"{0}" , _grabber.Profile.CaptureDir));
			}catch(System.Exception ex){
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE , new Notification(ex.Message , Notification.eType.tError)));
			}
		}
		#region Events
		#region UIReflectionRequired
		/// <summary>
		/// add and remove lock on the panel, but SetUI reads the delegate without taking that lock.
		/// </summary>
		public event UICallbackEventHandler UIReflectionRequired {
			add {
				lock(this) {
					_uiReflectionRequired += value;
				}
			}
			remove {
				lock(this) {
					_uiReflectionRequired -= value;
				}
			}
		}
		#endregion

		#endregion
	}
}
